// Stand-in for Managed DirectX 1.1 Direct3DX (namespace Microsoft.DirectX.Direct3DX): the game only
// imports the namespace (ConnectScreen.cs) and uses none of its types, so it holds one placeholder.
namespace Microsoft.DirectX.Direct3DX
{
    internal static class NamespacePlaceholder
    {
    }
}
