using System.Globalization;
using LandOfLegendsApp;
using LOL.RenderEngine;

/// <summary>
/// Starts the game once for the tests as Main does, up to the main menu loop: the game window with
/// its device, sound, input and fonts, the Default mod over the shipped data, the menu and the
/// resources it loads. The tests run in the folder the data is copied to, as the game does.
/// </summary>
public static class TestGame
{
    public static LandOfLegends Form;
    public static DIMouse Mouse;
    public static DIKeyboard Keyboard;
    public static ModInfo ModInfo;
    public static LOLMainMenu Menu;

    public static LOLMainMenu Start()
    {
        if (Menu == null)
        {
            Form = new LandOfLegends();
            Mouse = new DIMouse(Form);
            Keyboard = new DIKeyboard(Form);
            Global.CultureInfo = new CultureInfo("en-US", false);
            Global.NumFormatInfo = Global.CultureInfo.NumberFormat;
            ModInfo = new ModInfo("Default");
            Menu = new LOLMainMenu(Mouse, Keyboard, Form, ModInfo);
            LoadScreen.LoadFullGameResources(Mouse, Keyboard);
            LoadScreen.LoadMenuResources(true);
        }
        return Menu;
    }
}
