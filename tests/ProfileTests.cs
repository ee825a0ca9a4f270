/*
 * Drives the profile and preferences popups without the game loop. InputForm raises key and mouse
 * events on its own window, updates its DIKeyboard or DIMouse, then calls the popup's
 * ProcessKeyboard or ProcessMouse once, so each Type or ClickAt call is one frame. Each test
 * starts the shared game, makes a fresh default profile, drives a popup, then checks the current
 * profile, GameProfile and stored values.
 */
using System.Drawing;
using System.Windows.Forms;
using LOL.RenderEngine;
using TorrobexHoldings;
using Xunit;

/// <summary>
/// Profiles and preferences as the main menu's Change and Options buttons reach them: the popups
/// get a window's key and mouse events, one frame at a time, and keep their settings in the registry.
/// </summary>
public class ProfileTests
{
    // A window laid out as the game's 800x600 whose key and mouse events a test raises.
    class InputForm : Form
    {
        public DIKeyboard Keyboard;
        public DIMouse Mouse;

        public InputForm()
        {
            ClientSize = new Size(800, 600);
            Keyboard = new DIKeyboard(this);
            // Type reads keys through UpdateBufferedData, so buffering must be set up before any
            // test types.
            Keyboard.SetUpBuffered(100);
            Mouse = new DIMouse(this);
        }

        // Types the keys, then runs one frame of the popup's keyboard handling.
        public void Type(UIPopup popup, params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                OnKeyDown(new KeyEventArgs(key));
                // Shift stays down for the rest of the call, so later keys come out capitalized:
                // Shift then U gives U, and a later call with M and A adds ma, making Uma.
                if (key != Keys.ShiftKey)
                    OnKeyUp(new KeyEventArgs(key));
            }
            // The buffered data is pulled and the keyboard updated before the popup reads it, so
            // keys typed in this call are seen in this same frame.
            Keyboard.UpdateBufferedData();
            Keyboard.Update();
            popup.ProcessKeyboard(Keyboard);
            // Releasing Shift after the frame keeps the next call unshifted.
            OnKeyUp(new KeyEventArgs(Keys.ShiftKey));
        }

        public void ClickAt(UIPopup popup, int x, int y)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Mouse.Update();
            popup.ProcessMouse(Mouse);
            // A second Update after the popup has read the click moves the mouse state on past
            // this press.
            Mouse.Update();
        }
    }

    static UIChangeProfilePopup _changeProfilePopup()
    {
        // Every call builds a new popup, so a reopened popup starts from the current profile.
        return new UIChangeProfilePopup("PopupTemplate", new Size(40, 40));
    }

    [Fact]
    public void ProfileMadeInTheChangeProfilePopupBecomesTheSelectedOneAndStaysSoWhenReopened()
    {
        TestGame.Start();
        UserProfile.CreateDefaultUserProfile("Tess");
        using (InputForm form = new InputForm())
        {
            UIChangeProfilePopup popup = _changeProfilePopup();
            form.ClickAt(popup, 437, 432);
            form.Type(popup, Keys.ShiftKey, Keys.U);
            form.Type(popup, Keys.M, Keys.A);
            // Two Enters are needed: the first submits the typed name, and the second closes the
            // change popup with the new profile selected.
            form.Type(popup, Keys.Return);
            form.Type(popup, Keys.Return);
            Assert.Equal("Uma", UserProfile.CurrentUserProfile.Name);

            // Reopened, the popup has the current profile highlighted, so Enter keeps it.
            form.Type(_changeProfilePopup(), Keys.Return);
            Assert.Equal("Uma", UserProfile.CurrentUserProfile.Name);
            Assert.Equal("Uma", GameProfile.CurrentGameProfile.SelectedProfile);
            // The selection is also written to the registry under the game settings path.
            Assert.Equal("Uma", Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "SelectedProfile"));
        }
    }

    [Fact]
    public void NamePopupRefusesAnEmptyNameAndOneThatExistsInAnyCase()
    {
        TestGame.Start();
        UserProfile.CreateDefaultUserProfile("Vera");
        UIEnterNamePopup popup = new UIEnterNamePopup(true, "PopupTemplate", new Size(40, 40));
        string given = null;
        popup.OnDismiss += name => given = name;
        using (InputForm form = new InputForm())
        {
            // An empty name is refused: Enter with nothing typed does not raise OnDismiss, so
            // given stays null.
            form.Type(popup, Keys.Return);
            Assert.Null(given);
            // Enter closes the note that says why, then the name box has the keys again.
            form.Type(popup, Keys.Return);
            // Unshifted keys give vera, which differs from the existing Vera only in case and is
            // still refused.
            form.Type(popup, Keys.V, Keys.E, Keys.R, Keys.A);
            form.Type(popup, Keys.Return);
            Assert.Null(given);
            form.Type(popup, Keys.Return);
            form.Type(popup, Keys.Escape);
            // Escape on a popup built with true dismisses it with an empty string, not null.
            Assert.Equal("", given);

            // The first run's popup has no Cancel: Escape leaves it up, and Enter gives a name
            // typed in the same frame.
            UIEnterNamePopup firstRun = new UIEnterNamePopup(false, "PopupTemplate", new Size(40, 40));
            string first = null;
            firstRun.OnDismiss += name => first = name;
            form.Type(firstRun, Keys.Escape);
            Assert.Null(first);
            form.Type(firstRun, Keys.Z, Keys.E, Keys.D, Keys.Return);
            Assert.Equal("zed", first);
        }
    }

    [Fact]
    public void ProfileIsSavedAndLoadedBackWithItsSettings()
    {
        TestGame.Start();
        ModInfo mod = LOLMainMenu.ThisMenu.SelectedModInfo;
        string raceID = Race.GetRaceFromName(Race.GetPlayableRaceNameList(false, false)[0]).ID;
        UserProfile.CreateDefaultUserProfile("Wren");
        UserProfile wren = UserProfile.CurrentUserProfile;
        wren.FavoriteColorName = mod.PlayerColorNames[1];
        wren.FavoriteColor2Name = mod.PlayerColorNames[0];
        wren.FavoriteRaceID = raceID;
        wren.ShowGrid = true;
        wren.ShowBattleAnimations = false;
        wren.SelectedCampaign = mod.Campaigns[mod.Campaigns.Length - 1].Name;
        UserProfile.SaveCurrentUserProfile();
        // Creating another profile replaces the current one, so the load below must rebuild Wren
        // from storage, which NotSame confirms.
        UserProfile.CreateDefaultUserProfile("Xena");

        UserProfile.LoadCurrentUserProfile("Wren");
        UserProfile loaded = UserProfile.CurrentUserProfile;
        Assert.NotSame(wren, loaded);
        Assert.Equal("Wren", loaded.Name);
        Assert.Equal(mod.PlayerColorNames[1], loaded.FavoriteColorName);
        Assert.Equal(mod.PlayerColorNames[0], loaded.FavoriteColor2Name);
        Assert.Equal(raceID, loaded.FavoriteRaceID);
        Assert.True(loaded.ShowGrid);
        Assert.False(loaded.ShowBattleAnimations);
        Assert.Equal(wren.SelectedCampaign, loaded.SelectedCampaign);
    }

    [Fact]
    public void PreferencesPopupSavesTheMusicAndSoundSwitchesAndTheSoundFollowsThem()
    {
        TestGame.Start();
        UserProfile.CreateDefaultUserProfile("Yuri");
        bool music = GameProfile.CurrentGameProfile.PlayMusic;
        bool sound = GameProfile.CurrentGameProfile.PlaySound;
        using (InputForm form = new InputForm())
        {
            // Two passes flip both switches and then flip them back. The expected value is the
            // opposite of the start when i is 0 and the start again when i is 1, so the profile
            // ends as it was found.
            for (int i = 0; i < 2; i++)
            {
                UIPreferencesPopup popup = new UIPreferencesPopup("PopupTemplate", new Size(40, 40), true);
                form.ClickAt(popup, 480, 380);
                form.ClickAt(popup, 480, 410);
                form.Type(popup, Keys.Return);
                Assert.Equal(i == 0 ? !sound : sound, Global.SoundWrapper.IsSoundFXTurnedOn);
                Assert.Equal(i == 0 ? !music : music, Global.SoundWrapper.IsMusicTurnedOn);

                // Reloading from storage shows the switches were saved, not only applied to the
                // sound wrapper.
                GameProfile.LoadCurrentGameProfile();
                Assert.Equal(i == 0 ? !sound : sound, GameProfile.CurrentGameProfile.PlaySound);
                Assert.Equal(i == 0 ? !music : music, GameProfile.CurrentGameProfile.PlayMusic);
            }
        }
    }
}
