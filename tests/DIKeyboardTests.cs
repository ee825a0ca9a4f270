using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class DIKeyboardTests
{
    // A game window whose key events a test can raise, as the user's typing does.
    class KeyForm : Form
    {
        public void Down(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        public void Up(Keys key) { OnKeyUp(new KeyEventArgs(key)); }
        public void Type(Keys key) { Down(key); Up(key); }
    }

    static string _typeInto(UITextbox textbox, DIKeyboard keyboard)
    {
        keyboard.UpdateBufferedData();
        keyboard.Update();
        textbox.ProcessKeyboardBuffer(keyboard, false);
        return textbox.Value;
    }

    [Fact]
    public void TextboxGetsTheCharactersOfTypedKeysWithAndWithoutShift()
    {
        using (KeyForm form = new KeyForm())
        using (DIKeyboard keyboard = new DIKeyboard(form))
        {
            keyboard.SetUpBuffered(100);
            UITextbox textbox = new UITextbox(null, 0, 0, 200, 20, "GeneralFont", 20, Color.White, Color.Black, false, 0, "");

            form.Type(Keys.A);
            form.Type(Keys.D1);
            form.Type(Keys.Space);
            Assert.Equal("a1 ", _typeInto(textbox, keyboard));

            form.Down(Keys.ShiftKey);
            form.Type(Keys.B);
            form.Type(Keys.D1);
            Assert.Equal("a1 B!", _typeInto(textbox, keyboard));

            form.Up(Keys.ShiftKey);
            form.Type(Keys.F1);
            form.Type(Keys.Tab);
            Assert.Equal("a1 B!", _typeInto(textbox, keyboard));
        }
    }
}
