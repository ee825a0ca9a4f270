/*
 * Runs the campaign menu as a self-contained loop: ShowCampaignScreen stores the input devices and
 * menu objects in static fields, builds a UIControlContainer of tabs and mission summaries, then
 * polls the mouse and keyboard and redraws until the cancel button clears the loop flag. Each
 * mission gets a summary control, and the first four in a tab are clickable; a click picks the
 * mission and either starts it or, when a .sav file exists for it, opens a popup to load or
 * restart it. Playing a mission runs a whole game from inside a click handler, and on return the
 * controls are rebuilt with the previously viewed tab selected. Changing campaign tears down only
 * the campaign-specific controls and rebuilds them, so the control key names must match everywhere
 * they are built, looked up or removed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;
using IWClient;
using LOL;
using LOL.RenderEngine;
using TorrobexHoldings;

public class CampaignScreen
{
    /// <summary>
    /// Y coordinate of the row of tab controls; tabs are 55 high and the mission summaries start
    /// lower, at y 122.
    /// </summary>
    private const int _topOfTabbedWidget = 70;

    #region private variables
    /// <summary>
    /// Cleared only by _returnToMainMenu; ShowCampaignScreen's loop exits on its next check once
    /// this is false.
    /// </summary>
    private static bool _inLoop;
    /// <summary>
    /// Refreshed once per loop pass and drawn only when Global.ShowFPS is set.
    /// </summary>
    private static int _fps;

    private static DIMouse _mouse;
    private static DIKeyboard _keyboard;

    /// <summary>
    /// Holds every control on the screen, keyed by name; _initializeUIControls replaces it
    /// wholesale, so controls and handlers tied to the old container are dropped after each
    /// mission.
    /// </summary>
    private static UIControlContainer _UIControls;

    private static ModInfo _modInfo;   // mod that the player is currently playing
    private static CampaignMission _chosenCampaignMission;   // The mission that the user has just clicked to play
    /// <summary>
    /// Rebuilt by each call to _setupCampaignSpecificControls; its SelectedCampaignTab decides
    /// which tab the start handlers take their mission from.
    /// </summary>
    private static UICampaignTabSet _uiCampaignTabSet;
    private static LOLMainMenu _mainMenu;
    private static System.Windows.Forms.Form _gameForm;

    private static int _lastSelectedTab;   // stays around after a mission is played to make it easier to know which set of missions to display
    
    /// <summary>
    /// Null while no popup is open; _showPopup must be set along with it, because input and drawing
    /// go to the popup whenever that flag is true.
    /// </summary>
    private static UIPopup _campaignPopup;   // Loosely a popup window that can do anything
    private static bool _showPopup;   // Quick variable to spedcify whether a popup window should be shown or not
    private static CampaignInfo _lastSelectedCampaign;     // The last campaign drawn (use to know that _UIControls should or should not be recreated after a campaign switch)

    #endregion

    #region private methods
    /// <summary>
    /// Removes the controls added by _setupCampaignSpecificControls, using _lastSelectedCampaign so
    /// the keys match the campaign the controls were built for even after the menu's current
    /// campaign has changed. For example, tab 1 with two missions removes Tab1Mission0,
    /// Tab1Mission1, then Tab1, and SelectedCampaignName goes last.
    /// </summary>
    private static void _tearDownCampaignSpecificControls()
    {
        for (int t = 0; t < _lastSelectedCampaign.CampaignTabs.Length; t++)
        {
            for (int m = 0; m < _lastSelectedCampaign.CampaignTabs[t].CampaignMissions.Length; m++)
            {
                _UIControls.Remove("Tab" + t.ToString() + "Mission" + m.ToString());
            }
            _UIControls.Remove("Tab" + t.ToString());
        }
        _UIControls.Remove("SelectedCampaignName");
    }

    /// <summary>
    /// Builds one tab control per campaign tab and one mission summary per mission into
    /// _UIControls, reading the campaign from LOLMainMenu.ThisMenu rather than _modInfo. A
    /// selectedTab of -1 asks for a tab chosen from the player's progress; any other value is used
    /// as the tab index directly. Only the selected tab's summaries are left visible.
    /// </summary>
    private static void _setupCampaignSpecificControls(int selectedTab)
    {
        string _missionStyle = "";
        int SelectedCampaignTab = selectedTab;
        bool SetAsSelectedTab = false;
        bool[] missionsCompleted, missionsUnlocked, saveExists;
        UICampaignMissionSummary missionSummary = null;
        CampaignMission CurrentMission = null;

        CampaignInfo thisCampaign = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign;
        _lastSelectedCampaign = thisCampaign; // Let other method know what the last drawn campaign was

        UICampaignTab[] uiCampaignTabs = new UICampaignTab[thisCampaign.CampaignTabs.Length];
        _uiCampaignTabSet = new UICampaignTabSet(uiCampaignTabs.Length);

        // If SelectedCampaignTab = -1, then that is the flag to try and get the last played tab
        // This is accomplished first by determining the level of the user
        // Then by finding the highest tab that has a finished mission available
        // If that turns out to be the first tab, then we compare it to the first and the last tabs, to see if the first one should be shown, or the last one
        if (SelectedCampaignTab == -1)
        {
            // Falls back to tab 0 when no tab has an unlocked mission.
            SelectedCampaignTab = 0;

            // First we try to find the last opened tab (This tab we will find is actually the second to last, because it will be the last tab with an unlocked mission)
            bool[] foundFinishedMissionsInTab = new bool[thisCampaign.CampaignTabs.Length];
            // Marks each tab holding at least one unlocked mission; mission keys are the tab name
            // plus the one-based position, so the second mission of a tab named Alpha is checked
            // as Alpha2.
            for (int t = 0; t < thisCampaign.CampaignTabs.Length; t++)
            {
                foundFinishedMissionsInTab[t] = false;
                for (int m = 0; m < thisCampaign.CampaignTabs[t].CampaignMissions.Length; m++)
                {
                    CurrentMission = thisCampaign.CampaignTabs[t].CampaignMissions[m];
                    if (thisCampaign.IsMissionUnlocked(thisCampaign.CampaignTabs[t].Name + (m + 1).ToString()))
                    {
                        foundFinishedMissionsInTab[t] = true;
                        break;
                    }
                }
            }
            // Scanning from the last tab down picks the highest marked tab; if tabs 0 and 1 have
            // unlocked missions and tab 2 has none, tab 1 is chosen.
            for (int t = thisCampaign.CampaignTabs.Length - 1; t >= 0; t--)
            {
                if (foundFinishedMissionsInTab[t])
                {
                    SelectedCampaignTab = t;
                    break;
                }
            }

            // Check the first tab to see if all of it's missions are done
            bool firstTabFinished = true;
            // Tab 0 counts as finished only if every mission in it is completed, looked up by
            // campaign name and mission ID.
            for (int m = 0; m < thisCampaign.CampaignTabs[0].CampaignMissions.Length; m++)
            {
                CurrentMission = thisCampaign.CampaignTabs[0].CampaignMissions[m];
                if (!UserProfile.CurrentUserProfile.IsMissionCompleted(LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name, CurrentMission.ID))
                {
                    firstTabFinished = false;
                    break;
                }
            }

            // Check all other tabs to see if any missions are completed
            bool anyMissionCompletedInTab = false;
            // Starts at tab 1 because tab 0 was checked above; the break leaves only the inner
            // loop, but the flag stays true once any completed mission is found.
            for (int t = 1; t < thisCampaign.CampaignTabs.Length; t++)
            {
                for (int m = 0; m < thisCampaign.CampaignTabs[t].CampaignMissions.Length; m++)
                {
                    CurrentMission = thisCampaign.CampaignTabs[t].CampaignMissions[m];
                    if (UserProfile.CurrentUserProfile.IsMissionCompleted(LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name, CurrentMission.ID))
                    {
                        anyMissionCompletedInTab = true;
                        break;
                    }
                }
            }

            // If no missions are complted at all, we need to highlight the first tab
            if (!firstTabFinished && !anyMissionCompletedInTab)
            {
                // So with tab 1 unlocked, tab 0 unfinished and nothing completed in tabs 1 onward,
                // the display returns to tab 0 instead of tab 1.
                SelectedCampaignTab = 0;
            }
        }

        // Creating the tab controls
        for (int t = 0; t < thisCampaign.CampaignTabs.Length; t++)
        {
            if (SelectedCampaignTab == t)
                SetAsSelectedTab = true;
            else
                SetAsSelectedTab = false;

            // Picks the tab artwork: index 0 gets the left-edge style, index 8 the right-edge
            // style, and every other index gets the centre style, including a last tab whose index
            // is below 8.
            if (t == 0)
                _missionStyle = "CampaignTabLeft";
            else if (t == 8)
                _missionStyle = "CampaignTabRight";
            else
                _missionStyle = "CampaignTabCenter";

            // Per-mission flags for this tab, passed both to each mission summary and to the tab
            // control itself.
            missionsCompleted = new bool[thisCampaign.CampaignTabs[t].CampaignMissions.Length];
            missionsUnlocked = new bool[thisCampaign.CampaignTabs[t].CampaignMissions.Length];
            saveExists = new bool[thisCampaign.CampaignTabs[t].CampaignMissions.Length];
            
            string thisCampaignName = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name; // We access this object with another method later on
            for (int m = 0; m < missionsCompleted.Length; m++)
            {
                CurrentMission = thisCampaign.CampaignTabs[t].CampaignMissions[m];
                // Completion and unlock state are both looked up by tab name plus one-based
                // mission position.
                missionsCompleted[m] = UserProfile.CurrentUserProfile.IsMissionCompleted(thisCampaign.Name, thisCampaign.CampaignTabs[t].Name + (m + 1).ToString());
                missionsUnlocked[m] = thisCampaign.IsMissionUnlocked(thisCampaign.CampaignTabs[t].Name + (m + 1).ToString());

                // Checking if a saved game exists to set the canPlayersLoadSaveGame property (do all this junk just to get file name without extension and path)
                string filename = thisCampaign.CampaignTabs[t].CampaignMissions[m].MapInfo.Filename;
                // Derives the save path from the map file name: the text after the last backslash,
                // minus its extension. For Maps\Forest.map this gives Forest, and the save is
                // PathToCampaignSaves + campaign name + \Forest.sav, with backslashes swapped for
                // the platform separator. A name with no dot makes LastIndexOf return -1, and
                // Substring then throws ArgumentOutOfRangeException.
                string temp = filename.Substring(filename.LastIndexOf("\\") + 1);
                temp = temp.Substring(0, temp.LastIndexOf("."));
                temp = (Global.PathToCampaignSaves + thisCampaignName + "\\" + temp + ".sav").Replace('\\', Path.DirectorySeparatorChar);
                saveExists[m] = false;
                if (System.IO.File.Exists(temp))
                {
                    saveExists[m] = true;
                }

                // Summaries are stacked 101 pixels apart from y 122 with height 99, so mission 3
                // sits at y 425; every tab's summaries share this area and visibility decides
                // which set shows.
                missionSummary = new UICampaignMissionSummary(_UIControls, thisCampaign.CampaignTabs[t].CampaignMissions[m], m, 23, 122 + (101 * m), 755, 99, missionsUnlocked[m], missionsCompleted[m], saveExists[m]);
                // The key must match the one rebuilt by the teardown and visibility helpers. Only
                // positions 0 to 3 get a click handler below, so a summary at index 4 or higher is
                // added but starts nothing when clicked.
                _UIControls.Add("Tab" + t.ToString() + "Mission" + m.ToString(), missionSummary);

                // Tie event handler to mission summary
                if (m == 0)
                    _UIControls["Tab" + t.ToString() + "Mission" + m.ToString()].OnClick += new UIControl.ClickEventHandler(_startButton1Click);
                else if (m == 1)
                    _UIControls["Tab" + t.ToString() + "Mission" + m.ToString()].OnClick += new UIControl.ClickEventHandler(_startButton2Click);
                else if (m == 2)
                    _UIControls["Tab" + t.ToString() + "Mission" + m.ToString()].OnClick += new UIControl.ClickEventHandler(_startButton3Click);
                else if (m == 3)
                    _UIControls["Tab" + t.ToString() + "Mission" + m.ToString()].OnClick += new UIControl.ClickEventHandler(_startButton4Click);
            }

            // Tabs are 86 wide at x = 13 + 86t, so tab 8 spans 701 to 787; a tab is enabled unless
            // its campaign tab is marked disabled.
            uiCampaignTabs[t] = new UICampaignTab(_UIControls, _uiCampaignTabSet, 86, 55, t, 13 + (t * 86), _topOfTabbedWidget, thisCampaign.CampaignTabs[t].Name, _missionStyle, SetAsSelectedTab, !thisCampaign.CampaignTabs[t].IsDisabled, missionsCompleted, missionsUnlocked, saveExists);
            _uiCampaignTabSet.AddTab(uiCampaignTabs[t], t);
            _UIControls.Add("Tab" + t.ToString(), uiCampaignTabs[t]);
            ((UICampaignTab)_UIControls["Tab" + t.ToString()]).OnTabChange += new UICampaignTab.TabChangeEventHandler(_handleTabClick);
            // The selected tab's summaries are shown and Select(false) is called on it; every
            // other tab's summaries are hidden.
            if (uiCampaignTabs[t].IsSelected)
            {
                _makeMissionsVisibleForTab(t);
                uiCampaignTabs[t].Select(false);
            }
            else
            {
                _makeMissionsNotVisibleForTab(t);
            }
        }

        // Campaign name beside the Campaign: label from _initializeUIControls; it is
        // campaign-specific, so the teardown removes it by this key.
        _UIControls.Add("SelectedCampaignName", new UILabel(_UIControls, thisCampaign.Name, "CardNameFont", 143, 553, System.Drawing.Color.Black, System.Drawing.Color.Black));
    }

    /// <summary>
    /// Builds a fresh container, so handlers tied to the old controls are left behind;
    /// campaign-specific controls go in first, then the fixed cancel button, header, campaign label
    /// and change button.
    /// </summary>
    private static void _initializeUIControls(int selectedTab)
    {
        _UIControls = new UIControlContainer();
        #region Widgets

        _setupCampaignSpecificControls(selectedTab);

        _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 634, 558, "CancelButton"));
        // Cancel ends this screen's loop and returns control to the caller of ShowCampaignScreen.
        _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_returnToMainMenu);

        // The header text colour comes from a packed RGB integer with alpha forced to 255.
        _UIControls.Add("CampaignScreenLabel", new UILabel(_UIControls, "Campaign", "MainMenuHeaderFont", 581, 10, System.Drawing.Color.FromArgb(255, System.Drawing.Color.FromArgb(15900416)), System.Drawing.Color.Gold));

        _UIControls.Add("SelectedCampaignLabel", new UILabel(_UIControls, "Campaign:", "CardNameFont", 27, 553, System.Drawing.Color.Black, System.Drawing.Color.Black));

        _UIControls.Add("ChangeCampaignButton", new UIButton(_UIControls, 64, 20, 293, 554, "ChangeButtonSmall"));
        _UIControls["ChangeCampaignButton"].OnClick += new UIControl.ClickEventHandler(_changeCampaignButtonClick);
        #endregion
    }

    /// <summary>
    /// While a popup is showing, the base controls still receive the mouse but are told they sit
    /// under it, and the popup then gets the same mouse state.
    /// </summary>
    private static void _processMouse(bool underPopup)
    {
        _mouse.Update();
        _UIControls.ProcessMouse(_mouse, underPopup);
        if (underPopup)
        {
            _campaignPopup.ProcessMouse(_mouse);
        }
    }
    /// <summary>
    /// Reads buffered key events and then the current key state; as with the mouse, input goes to
    /// the base controls first and then to the open popup.
    /// </summary>
    private static void _processKeyboard(bool underPopup)
    {
        _keyboard.UpdateBufferedData();
        _keyboard.Update();   //  Update the keyboard object

        BufferedDataCollection keysPressed = _keyboard.KeysPressed;
        if (keysPressed != null)
        {
            foreach (BufferedData keyData in keysPressed)
            {
            }
        }

        _UIControls.ProcessKeyboard(_keyboard, underPopup);
        if (underPopup)
        {
            _campaignPopup.ProcessKeyboard(_keyboard);
        }

    }
    private static void _renderGraphicsLoop(bool showingPopup)
    {
        // Returning early skips the whole frame, including the popup and FPS text, until the scene
        // can begin again.
        if (Global.DrawingWrapper.SceneBegin(System.Drawing.Color.Olive) == false)
            return;   // If the scene cannot begin (because the graphics adapter is re-initing, don't draw)

        // Drawing the background
        int _spriteWidth = Global.DrawingWrapper.GetSpriteSize("CampaignBackground").Width;
        // Tiles the background over 800 by 600: with a 256-wide sprite, columns start at 0, 256,
        // 512 and 768, so the last column runs past the right edge.
        int _spriteHeight = Global.DrawingWrapper.GetSpriteSize("CampaignBackground").Height;
        Global.DrawingWrapper.SpriteBegin("CampaignBackground");
        for (int w = 0; (w * _spriteWidth) < 800; w++)
        {
            for (int h = 0; (h * _spriteHeight) < 600; h++)
            {
                Global.DrawingWrapper.DrawSprite(1, 0, (w * _spriteWidth), (h * _spriteHeight));
            }
        }
        Global.DrawingWrapper.SpriteEnd();

        // Drawing the background
        Global.DrawingWrapper.SpriteBegin("CampaignMissionBackground");
        // Panels are drawn after the tiles and before the controls: the mission panel behind the
        // summaries, the profile panel behind the campaign name row.
        Global.DrawingWrapper.DrawSprite(1, 0, 13, 125);
        Global.DrawingWrapper.SpriteEnd();

        // Drawing the background
        Global.DrawingWrapper.SpriteBegin("MainMenuProfileBackground");
        Global.DrawingWrapper.DrawSprite(1, 0, 13, 542);
        Global.DrawingWrapper.SpriteEnd();

        // Controls are drawn over the panels, and the popup, when shown, over the controls.
        _UIControls.Draw();

        if (_showPopup)
        {
            _campaignPopup.Draw(true);
        }

        // FPS text is drawn last so nothing covers it.
        if (Global.ShowFPS == true)
        {
            Global.DrawingWrapper.FontBegin("GeneralFont");
            Global.DrawingWrapper.DrawText("FPS:  " + _fps, 730, 1, Color.Black);
            Global.DrawingWrapper.FontEnd();
        }

        // Pairs with the successful SceneBegin at the top of the method.
        Global.DrawingWrapper.SceneEnd();
    }

    private static MapInfo _getMapInfoFromMissionName(string missionName)
    {
        // Delegates to the mod's current campaign; _modInfo is set by ShowCampaignScreen, so this
        // depends on that call having run.
        return _modInfo.CurrentCampaign.GetMapInfoFromMissionName(missionName);
    }
    private static CampaignInfo _getCampaignInfoFromCampaignName(string campaignName)
    {
        // Linear search returning the first campaign whose name matches exactly, or null if none
        // does; GetUpperBound(0) is the last index, hence the <= test.
        for (int i = 0; i <= _modInfo.Campaigns.GetUpperBound(0); i++)
        {
            if (_modInfo.Campaigns[i].Name == campaignName)
            {
                return _modInfo.Campaigns[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Looks controls up by their Tab{n}Mission{m} keys, so the tab must belong to the menu's
    /// current campaign and its summaries must already be in _UIControls.
    /// </summary>
    private static void _makeMissionsVisibleForTab(int tabNum)
    {
        for (int m = 0; m < LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[tabNum].CampaignMissions.Length; m++)
        {
            _UIControls["Tab" + tabNum.ToString() + "Mission" + m.ToString()].IsVisible = true;
        }
    }

    /// <summary>
    /// Mirror of _makeMissionsVisibleForTab, used when a tab loses selection or is built
    /// unselected.
    /// </summary>
    private static void _makeMissionsNotVisibleForTab(int tabNum)
    {
        for (int m = 0; m < LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[tabNum].CampaignMissions.Length; m++)
        {
            _UIControls["Tab" + tabNum.ToString() + "Mission" + m.ToString()].IsVisible = false;
        }
    }

    #endregion

    #region public methods
    /// <summary>
    /// Blocks until the player cancels, handling input, drawing and Windows messages on each pass.
    /// Everything it stores is static, so the handlers triggered from the loop read these fields
    /// rather than parameters.
    /// </summary>
    public static void ShowCampaignScreen(DIMouse mouse, DIKeyboard keyboard, ModInfo modInfo, LOLMainMenu mainMenu, System.Windows.Forms.Form gameForm)
    {
        _inLoop = true;
        _showPopup = false;
        QPTimer timer = new QPTimer();
        timer.Start(QPTimer.Counter);

        _mouse = mouse;
        _keyboard = keyboard;

        _modInfo = modInfo;
        _mainMenu = mainMenu;
        _gameForm = gameForm;

        // -1 lets _setupCampaignSpecificControls pick the tab from the player's progress.
        _initializeUIControls(-1);

        // Main controlling loop
        while (_inLoop)
        {
            // The timer is recorded at the top of each pass and restarted from the recorded time
            // at the bottom, so each pass measures its own length.
            timer.Record();
            _processMouse(_showPopup);
            _processKeyboard(_showPopup);

            // FPS is the reciprocal of the timer's TicksPerSecond value, truncated to an integer.
            _fps = (int)(1.0f / timer.TicksPerSecond);
            _renderGraphicsLoop(_showPopup);

            // Lets the form process pending Windows messages, since this loop otherwise holds the
            // UI thread.
            Application.DoEvents();
            timer.Start(timer.RecordTime);
        }
    }

    #endregion

    #region event handlers
    /// <summary>
    /// Only clears the flag; the current pass still finishes drawing before ShowCampaignScreen
    /// returns.
    /// </summary>
    private static void _returnToMainMenu()
    {
        _inLoop = false;
    }
    /// <summary>
    /// Plays _chosenCampaignMission from the start on this thread, blocking the campaign screen
    /// until the game and its game over screen finish.
    /// </summary>
    private static void _startCampaignMission()
    {
        // Saved first because _initializeUIControls at the end replaces _uiCampaignTabSet.
        _lastSelectedTab = _uiCampaignTabSet.SelectedCampaignTab.TabNumber;

        GameOverScreen.GameOverAction rematchResult = GameOverScreen.GameOverAction.None;

        // We have to make sure the capitols and cities and network types are set up for this campaign mission!
        Race raceOne = ((Race)Race.Races[_chosenCampaignMission.Player1Info.CapitolRaceID]);
        // Both races come from the mission's capitol race IDs; the profile's player is player 1
        // and moves first, and the mission's named opponent is player 2.
        Race raceTwo = ((Race)Race.Races[_chosenCampaignMission.Player2Info.CapitolRaceID]);
        GameSetup.GameSetupPlayerInfo player1 = new GameSetup.GameSetupPlayerInfo(UserProfile.CurrentUserProfile.Name, GameSetup.PlayerRole.TopPlayer, false, raceOne.ID, GameSetup.TurnOrderPreference.First, _modInfo.GetPlayerColorsFromColorName(_chosenCampaignMission.Player1Info.ColorName), -1, -1);
        GameSetup.GameSetupPlayerInfo player2 = new GameSetup.GameSetupPlayerInfo(_chosenCampaignMission.Player2Info.Name, GameSetup.PlayerRole.BottomPlayer, false, raceTwo.ID, GameSetup.TurnOrderPreference.Second, _modInfo.GetPlayerColorsFromColorName(_chosenCampaignMission.Player2Info.ColorName), -1, -1);

        // Main game loop - it should look identical to the one for start local game!!
        Race neutralRace1 = Race.ChooseRandomRaceNotInList(new Race[] { raceOne, raceTwo }, false);
        // Two neutral races are drawn at random, each call passing the players' races, and for the
        // second the first pick, as the list to avoid.
        Race neutralRace2 = Race.ChooseRandomRaceNotInList(new Race[] { raceOne, raceTwo, neutralRace1 }, false);

        // MapInfo's static capitol and city types are found by race ID plus Capitol or City and
        // have to be set before the game starts.
        MapInfo.Player1CapitolType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[raceOne.ID + "Capitol"]);
        MapInfo.Player1CityType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[raceOne.ID + "City"]);
        MapInfo.Player2CapitolType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[raceTwo.ID + "Capitol"]);
        MapInfo.Player2CityType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[raceTwo.ID + "City"]);

        // The game over action queue is reset before every game.
        GameOverScreen.GameOverScreenActionQueueEvent.InitActionQueue();
        bool isMultiplayerGame = false;
        GameSetup.GameSetupInfo gsetupInfo = new GameSetup.GameSetupInfo(_modInfo.Name, player1, player2, isMultiplayerGame, _chosenCampaignMission.MapInfo, neutralRace1, neutralRace2, GameSetup.TypeOfSetup.Campaign, _chosenCampaignMission, true);
        
        // The game is given _chosenCampaignMission.Clone() rather than the campaign's own mission
        // object.
        GameInProgress thisGame = new GameInProgress(gsetupInfo, _mouse, _keyboard, _gameForm, _mainMenu, _modInfo, null, null, _chosenCampaignMission.Clone());
        GameOverInfo gameResult = thisGame.StartGame();
        
        // A game ended by save-and-quit skips the game over screen; any other ending shows it, and
        // choosing rematch replays the same mission through a recursive call, which rebuilds the
        // controls before this level rebuilds them again.
        if (gameResult.GameOverReason != "Saved and Quit")
        {
            GameOverScreen gameOverScreen = new GameOverScreen(gameResult, _mouse, _keyboard);
            rematchResult = gameOverScreen.RenderGameOverScreen();
            if (rematchResult == GameOverScreen.GameOverAction.Rematch)
            {
                _startCampaignMission();
            }
        }


        // Remake campaign screen controls and display
        _initializeUIControls(_lastSelectedTab);
        // The rebuild uses the saved tab, so the player comes back to the tab they left, with its
        // missions shown.
        _uiCampaignTabSet.UICampaignTabs[_lastSelectedTab].Select(false);
        _makeMissionsVisibleForTab(_lastSelectedTab);
    }

    /// <summary>
    /// Raised by a tab control on change; hides the old tab's summaries before showing the new
    /// one's.
    /// </summary>
    private static void _handleTabClick(int newTab, int oldTab)
    {
        _makeMissionsNotVisibleForTab(oldTab);
        _makeMissionsVisibleForTab(newTab);
    }

    /// <summary>
    /// Each start handler maps a summary position to that mission in the currently selected tab;
    /// handlers exist for positions 0 to 3.
    /// </summary>
    private static void _startButton1Click()
    {
        _chosenCampaignMission = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[_uiCampaignTabSet.SelectedCampaignTab.TabNumber].CampaignMissions[0];
        _loadOrStartNewMission();
    }
    private static void _startButton2Click()
    {
        _chosenCampaignMission = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[_uiCampaignTabSet.SelectedCampaignTab.TabNumber].CampaignMissions[1];
        _loadOrStartNewMission();
    }
    private static void _startButton3Click()
    {
        _chosenCampaignMission = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[_uiCampaignTabSet.SelectedCampaignTab.TabNumber].CampaignMissions[2];
        _loadOrStartNewMission();
    }
    private static void _startButton4Click()
    {
        _chosenCampaignMission = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[_uiCampaignTabSet.SelectedCampaignTab.TabNumber].CampaignMissions[3];
        _loadOrStartNewMission();
    }

    /// <summary>
    /// Uses the same save path rule as _setupCampaignSpecificControls. If the save exists, it opens
    /// a popup whose load, new-game and cancel events go to the handlers below and returns at once,
    /// leaving the main loop to route input to the popup; otherwise the mission starts immediately.
    /// </summary>
    private static void _loadOrStartNewMission()
    {
        // Do we already have a saved game for this mission?
        string filename = _chosenCampaignMission.MapInfo.Filename;
        string temp = filename.Substring(filename.LastIndexOf("\\") + 1);
        temp = temp.Substring(0, temp.LastIndexOf("."));
        temp = (Global.PathToCampaignSaves + LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name + "\\" + temp + ".sav").Replace('\\', Path.DirectorySeparatorChar);
        if (System.IO.File.Exists(temp))
        {
            // Show a popup to decide between resuming and starting anew
            _showPopup = true;
            _campaignPopup = new UILoadGameOrNewGamePopup(new Size(346, 275), "You can either load your previously saved game, or start a new game.  Either option will delete your previous saved game.", "PopupBackground");
            ((UILoadGameOrNewGamePopup)_campaignPopup).OnLoadGame += new UILoadGameOrNewGamePopup.DismissEventHandler(_loadAndDeleteSaveGame);
            ((UILoadGameOrNewGamePopup)_campaignPopup).OnNewGame += new UILoadGameOrNewGamePopup.DismissEventHandler(_deleteSaveGameAndStartNewMission);
            ((UILoadGameOrNewGamePopup)_campaignPopup).OnCancel += new UILoadGameOrNewGamePopup.DismissEventHandler(_cancelLoadGame);
        }
        else
        {
            // Just start a new campaign mission as usual
            _startCampaignMission();
        }
    }

    /// <summary>
    /// Opens the campaign chooser; the chooser updates the menu's current campaign itself, and its
    /// dismissal triggers the rebuild.
    /// </summary>
    private static void _changeCampaignButtonClick()
    {

        // Show the change campaign popup, which displays all of the available campaigns, in a usercontrol that they can choose from
        _showPopup = true;
        _campaignPopup = new UIChangeCampaignPopup("PopupTemplate", new Size(40, 40), _modInfo.Campaigns, LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name);
        ((UIChangeCampaignPopup)_campaignPopup).OnDismiss += new UIChangeCampaignPopup.DismissEventHandler(_changeCampaignPopupDismiss);
    }

    /// <summary>
    /// Runs on every dismissal, whether or not a different campaign was picked: the handler is
    /// unhooked, the popup hidden, the current campaign saved to the profile and the campaign
    /// controls rebuilt. Teardown must come before setup, because setup overwrites
    /// _lastSelectedCampaign, which teardown needs to find the old controls.
    /// </summary>
    private static void _changeCampaignPopupDismiss()
    {
        // Tear-down popup and disassociate event handlers from the popup control
        ((UIChangeCampaignPopup)_campaignPopup).OnDismiss -= new UIChangeCampaignPopup.DismissEventHandler(_changeCampaignPopupDismiss);
        _campaignPopup = null;
        _showPopup = false;

        // The model has already been updated by the change campaign dialog: make sure to save this change to disk.
        UserProfile.CurrentUserProfile.SelectedCampaign = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name;
        UserProfile.SaveCurrentUserProfile();

        _tearDownCampaignSpecificControls();
        _setupCampaignSpecificControls(-1);
    }

    /// <summary>
    /// Resumes a saved mission: the popup is closed, the save is read, its state string yields the
    /// setup info, and the file is deleted unless the game profile is a dev profile.
    /// </summary>
    private static void _loadAndDeleteSaveGame()
    {
        // Hide popup window
        _campaignPopup = null;
        _showPopup = false;

        string filename = _chosenCampaignMission.MapInfo.Filename;
        string temp = filename.Substring(filename.LastIndexOf("\\") + 1);
        temp = temp.Substring(0, temp.LastIndexOf("."));
        temp = (Global.PathToCampaignSaves + LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name + "\\" + temp + ".sav").Replace('\\', Path.DirectorySeparatorChar);

        _lastSelectedTab = _uiCampaignTabSet.SelectedCampaignTab.TabNumber;
        // The tab is saved before the game for the same reason as in _startCampaignMission.
        SavedGameState gameState = SavedGameState.LoadGameFromFile(temp);
        string stateString = gameState.GetGameState();
        GameSetup.GameSetupInfo setupInfo = GameInProgress.GetGameSetupInfo(LOLMainMenu.ThisMenu.SelectedModInfo, stateString, _chosenCampaignMission);

        // Need to delete the save game since it is now in progress
        if (!GameProfile.CurrentGameProfile.IsDev)
        {
            File.Delete(temp);
        }

        // Capitol and city types come from the races stored in the saved setup, not from the
        // mission's player info.
        MapInfo.Player1CapitolType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[setupInfo.Player1.RaceID + "Capitol"]);
        MapInfo.Player1CityType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[setupInfo.Player1.RaceID + "City"]);
        MapInfo.Player2CapitolType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[setupInfo.Player2.RaceID + "Capitol"]);
        MapInfo.Player2CityType = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[setupInfo.Player2.RaceID + "City"]);

        GameOverScreen.GameOverScreenActionQueueEvent.InitActionQueue();
        GameInProgress thisGame = new GameInProgress(setupInfo, _mouse, _keyboard, _gameForm, _mainMenu, _modInfo, null, null, _chosenCampaignMission.Clone());
        // The game starts from the saved state string instead of a fresh map.
        GameOverInfo gameResult = thisGame.StartGame(stateString);

        GameOverScreen.GameOverAction rematchResult;

        // A rematch after a loaded game starts the mission fresh through _startCampaignMission,
        // not from the save.
        if (gameResult.GameOverReason != "Saved and Quit")
        {
            GameOverScreen gameOverScreen = new GameOverScreen(gameResult, _mouse, _keyboard);
            rematchResult = gameOverScreen.RenderGameOverScreen();
            if (rematchResult == GameOverScreen.GameOverAction.Rematch)
            {
                _startCampaignMission();
            }
        }

        // Remake campaign screen controls and display
        _initializeUIControls(_lastSelectedTab);
        _uiCampaignTabSet.UICampaignTabs[_lastSelectedTab].Select(false);
        _makeMissionsVisibleForTab(_lastSelectedTab);
    }

    /// <summary>
    /// Deletes the existing save, which dev profiles keep, and then plays the mission from the
    /// start.
    /// </summary>
    private static void _deleteSaveGameAndStartNewMission()
    {
        // Hide popup window
        _campaignPopup = null;
        _showPopup = false;

        // Find saved game path
        string filename = _chosenCampaignMission.MapInfo.Filename;
        string temp = filename.Substring(filename.LastIndexOf("\\") + 1);
        temp = temp.Substring(0, temp.LastIndexOf("."));
        temp = (Global.PathToCampaignSaves + LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name + "\\" + temp + ".sav").Replace('\\', Path.DirectorySeparatorChar);

        // Need to delete the save game since it is now in progress
        if (!GameProfile.CurrentGameProfile.IsDev)
        {
            File.Delete(temp);
        }

        _startCampaignMission();
    }

    /// <summary>
    /// Closes the popup and leaves the save file in place.
    /// </summary>
    private static void _cancelLoadGame()
    {
        _campaignPopup = null;
        _showPopup = false;
    }

    #endregion

}
