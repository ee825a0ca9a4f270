using System.Windows.Forms;

/// <summary>
/// The window a registration key is entered in. LandOfLegends.ValidateRegistrationKey checks the
/// key and closes it once the key is accepted.
/// </summary>
public class Registration : Form
{
}
