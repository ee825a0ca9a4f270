using Xunit;

public class KeyGeneratorTests
{
    [Fact]
    public void DecryptKeyRefusesAKeyItDidNotGenerate()
    {
        KeyGenerator.Encode encode = new KeyGenerator.Encode();

        Assert.Equal(0, encode.DecryptKey("AAAAAAAAAAAAAAAA"));
        Assert.Equal(0, encode.DecryptKey(""));
        Assert.Equal(0, encode.DecryptKey(null));
    }
}
