/*
 * Runs the game's front end: a main menu screen, plus a state machine that hands control to the
 * skirmish, campaign, internet lobby and internet game flows. _masterGameLoop reads
 * _currentMenuAction on each pass and calls the matching screen method. Those methods, and the
 * button and popup handlers, talk to the loop only by setting _currentMenuAction and _running.
 * _showMainMenu runs its own input and render loop until a handler sets an action other than None.
 * The constructor must run before Run, because it stores the input devices and form, builds the
 * controls and publishes the instance in the static ThisMenu.
 */
using System.Windows.Forms;
using System.Drawing;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectPlay;
using LOL;
using LOL.RenderEngine;
using TorrobexHoldings;


public class LOLMainMenu
{

    
    /// <summary>
    /// Pixel position of the main menu widget sprite; the header label is placed relative to its
    /// top, at 166 + 15 = 181.
    /// </summary>
    private const int _mainMenuWidgetLeft = 13;
    private const int _mainMenuWidgetTop = 166;

    /// <summary>
    /// Pixel position of the profile panel sprite; the greeting is drawn at (417 + 16, 531 + 11) =
    /// (433, 542) and the profile button uses top 531 + 12 = 543.
    /// </summary>
    private const int _mainMenuProfileLeft = 417;
    private const int _mainMenuProfileTop = 531;
    
    /// <summary>
    /// Actions the master loop dispatches on. None is a sentinel used inside _showMainMenu, whose
    /// loop keeps running while the action is None, so setting any other value ends the menu
    /// screen. PauseForLobby and ExitApplication both stop the master loop.
    /// </summary>
    public enum MenuResults
    {
        None,
        MainMenu,
        StartSkirmishGame,
        StartInternetGame,
        JoinSILobby,
        EnterCampaign,
        PauseForLobby,
        ExitApplication,
        RejoinSILobby
    }


    private Form _gameForm = null;
    private ChatLobby _chatLobby;

    private bool _waitingOnLobbyForm = false;

    private DIMouse _mouse = null;
    private DIKeyboard _keyboard = null;
    private GameInProgress _myGameInProgress = null;

    private ModInfo _selectedModInfo = null;
    /// <summary>
    /// Refers to the most recently constructed menu; it is set in the constructor, and
    /// _showMainMenu reaches SelectedModInfo through it.
    /// </summary>
    public static LOLMainMenu ThisMenu;

    private UIControlContainer _UIControls;

    /// <summary>
    /// Filled through an out parameter by ConnectScreen.ConnectToLobbyServer; Dispose cancels and
    /// disposes it.
    /// </summary>
    private Client _lobbyClient = null;
    public Client GameClient
    {
        get { return _gameClient; }
        set { _gameClient = value; }
    }
    /// <summary>
    /// Filled through an out parameter by ConnectScreen.ConnectToGameServer. It is also passed to
    /// GameInProgress for skirmish games, where it is still null if no internet game has connected
    /// yet.
    /// </summary>
    private Client _gameClient = null;

    /// <summary>
    /// Starts at MainMenu; every screen method must leave a new value here, or the master loop runs
    /// the same case again.
    /// </summary>
    private MenuResults _currentMenuAction = MenuResults.MainMenu;
    /// <summary>
    /// Game ID returned by the chat lobby; zero means no game was arranged, so control goes back to
    /// the main menu.
    /// </summary>
    private int _destinationGameID = 0;

    private bool _running = false;

    private bool _showFPS = true;
    /// <summary>
    /// Latest frame-rate figure from the main menu loop, drawn when Global.ShowFPS is on.
    /// </summary>
    private int _fps = 0;

    /// <summary>
    /// The single popup shown over the menu. While _showPopup is true, keyboard and mouse input
    /// also go to it and it is drawn over the controls, so _showPopup must be false whenever this
    /// is null.
    /// </summary>
    private UIPopup _uiPopup = null;
    private bool _showPopup = false;

    /// <summary>
    /// Static pass-through to SavedGameState for callers that only hold the menu type.
    /// </summary>
    public static string GetGameStateStringFromSaveFile(string filePath)
    {
        string gameStateString = SavedGameState.GetGameStateStringFromSaveFile(filePath);
        return gameStateString;
    }
    public Form GameForm
    {
        get { return _gameForm; }
    }

    public ModInfo SelectedModInfo
    {
        get { return _selectedModInfo; }
    }

    public bool Running
    {
        get { return _running; }
        set { _running = value; }
    }

    public MenuResults CurrentMenuAction
    {
        get { return _currentMenuAction; }
        set { _currentMenuAction = value; }
    }

    /// <summary>
    /// Used once by the next skirmish. _newSkirmishGame copies its state string and clears the
    /// field, so a rematch starts with an empty state string.
    /// </summary>
    private SavedGameState _gameStateToUse = null;
    public SavedGameState GameStateToUse
    {
        get { return _gameStateToUse; }
        set { _gameStateToUse = value; }
    }

    /// <summary>
    /// Builds the menu controls. The five menu buttons share the same size arguments and differ
    /// only in the last coordinate, which steps by 55 from 281 to 501. There is also a header label
    /// and a small profile button. Each click handler only sets fields that the loops act on.
    /// </summary>
    public LOLMainMenu(DIMouse mouse, DIKeyboard keyboard, Form GameForm, ModInfo selectedModInfo)
    {
        // Published first, so ThisMenu is valid as soon as construction returns.
        ThisMenu = this;
        _mouse = mouse;
        _keyboard = keyboard;
        _gameForm = GameForm;
        _selectedModInfo = selectedModInfo;
        _UIControls = new UIControlContainer();
        _UIControls.Add("ButtonMainMenuCampaign", new UIButton(_UIControls, 275, 41, 83, 281, "MainMenuCampaign"));
        _UIControls["ButtonMainMenuCampaign"].OnClick += new UIControl.ClickEventHandler(_enterCampaign);

        _UIControls.Add("ButtonMainMenuTheSIGN", new UIButton(_UIControls, 275, 41, 83, 336, "MainMenuInternet"));
        _UIControls["ButtonMainMenuTheSIGN"].OnClick += new UIControl.ClickEventHandler(_joinSILobby);
        // The internet button starts disabled, and nothing in this class enables it.
        _UIControls["ButtonMainMenuTheSIGN"].IsEnabled = false;

        _UIControls.Add("ButtonMainMenuSkirmish", new UIButton(_UIControls, 275, 41, 83, 391, "MainMenuSkirmish"));
        _UIControls["ButtonMainMenuSkirmish"].OnClick += new UIControl.ClickEventHandler(_startSkirmishGame);

        _UIControls.Add("ButtonMainMenuOptions", new UIButton(_UIControls, 275, 41, 83, 446, "MainMenuOptions"));
        _UIControls["ButtonMainMenuOptions"].OnClick += new UIControl.ClickEventHandler(_optionsButtonClick);

        _UIControls.Add("ButtonMainMenuQuit", new UIButton(_UIControls, 275, 41, 83, 501, "MainMenuQuit"));
        _UIControls["ButtonMainMenuQuit"].OnClick += new UIControl.ClickEventHandler(_quitButtonClick);

        // Header placed 15 pixels below the widget top.
        _UIControls.Add("LabelLandOfLegends", new UILabel(_UIControls, "Main Menu", "MainMenuHeaderFont", 111, _mainMenuWidgetTop + 15, Color.FromArgb(255, Color.FromArgb(15900416)), Color.Gold));

        _UIControls.Add("ButtonMainMenuProfile", new UIButton(_UIControls, 64, 20, 695, (_mainMenuProfileTop + 12), "ChangeButtonSmall"));
        _UIControls["ButtonMainMenuProfile"].OnClick += new UIControl.ClickEventHandler(_changeProfileButtonClick);

    }

    /// <summary>
    /// Blocks inside the master loop and returns only after _running goes false.
    /// </summary>
    public void Run()
    {
        _masterGameLoop(MenuResults.MainMenu);
    }

    /// <summary>
    /// Sets both fields so that an inner screen loop checking _running and the master loop both
    /// stop, and the master loop sees the exit action.
    /// </summary>
    public void ExitApplication()
    {
        _currentMenuAction = MenuResults.ExitApplication;
        _running = false;
    }

    #region "Dispose"
    /// <summary>
    /// Cancels pending asynchronous operations before disposing each client. Null or already
    /// disposed clients are skipped, and exceptions are swallowed so a failure on the game client
    /// still lets the lobby client be disposed.
    /// </summary>
    public void Dispose()
    {
        if ((_gameClient != null) && !_gameClient.Disposed)
        {
            try
            {
                _gameClient.CancelAsyncOperation(CancelFlags.AllOperations);
                _gameClient.Dispose(true);
            }
            catch { }
        }

        if ((_lobbyClient != null) && !_lobbyClient.Disposed)
        {
            try
            {
                _lobbyClient.CancelAsyncOperation(CancelFlags.AllOperations);
                _lobbyClient.Dispose(true);
            }
            catch { }
        }
    }
    #endregion

    private void _exitApplication()
    {
        Application.Exit();
    }

    /// <summary>
    /// `action` persists across passes, so RejoinSILobby reuses the result of the last login
    /// screen. Before any login it is None, and _launchLobby(None) opens no connection and falls
    /// back to MainMenu.
    /// </summary>
    private void _masterGameLoop(MenuResults startMenuAction)
    {
        LobbyLoginScreenResults action = LobbyLoginScreenResults.None;
        _currentMenuAction = startMenuAction;
        _running = true;

        while (_running)
        {
            switch (_currentMenuAction)
            {
                case MenuResults.MainMenu:
                    _showMainMenu();
                    break;

                case MenuResults.StartSkirmishGame:
                    _newSkirmishGame(null);
                    break;

                case MenuResults.StartInternetGame:
                    _startInternetGame();
                    break;

                case MenuResults.RejoinSILobby:
                    _launchLobby(action);
                    break;

                case MenuResults.JoinSILobby:
                    // Login and lobby run in one pass; if the lobby leaves the action at
                    // JoinSILobby, the next pass shows the login screen again.
                    action = _showLoginScreen();
                    _launchLobby(action);
                    break;

                case MenuResults.EnterCampaign:
                    // Blocks until the campaign screen returns, then always goes back to the main
                    // menu.
                    CampaignScreen.ShowCampaignScreen(_mouse, _keyboard, _selectedModInfo, this, _gameForm);
                    _currentMenuAction = MenuResults.MainMenu;
                    break;

                case MenuResults.ExitApplication:
                    _running = false;
                    break;

                // Leaves the loop without exiting the application; LobbyShutdown later re-enters
                // it at the main menu.
                case MenuResults.PauseForLobby:
                    _running = false;
                    break;
            }
        }

        // Only the exit action reaches here; ExitApplication sets the fields again and does not
        // call Application.Exit.
        if (_currentMenuAction == MenuResults.ExitApplication)
        {
            ExitApplication();
        }
    }

    /// <summary>
    /// Refreshes the buffered keyboard state every frame; keys are forwarded only to a visible
    /// popup.
    /// </summary>
    private void _processKeyboard(bool underPopup)
    {
        _keyboard.UpdateBufferedData();
        _keyboard.Update();
        BufferedDataCollection keyBufferData = _keyboard.KeysPressed;

        if (underPopup)
        {
            _uiPopup.ProcessKeyboard(_keyboard);
        }
    }

    /// <summary>
    /// Menu controls always get the mouse, along with the popup flag; the popup gets it too only
    /// while shown.
    /// </summary>
    private void _processMouse(bool underPopup)
    {
        _mouse.Update();
        _UIControls.ProcessMouse(_mouse, underPopup);
        if (underPopup)
            _uiPopup.ProcessMouse(_mouse);
    }

    private void _startGame()
    {

    }

    /// <summary>
    /// Draws one frame in fixed layer order: background, widget, profile panel, greeting, controls,
    /// popup, then FPS. If SceneBegin fails, the whole frame is skipped.
    /// </summary>
    private void _updateGraphics(bool underPopup)
    {

        if (!Global.DrawingWrapper.SceneBegin(Color.Olive))
            return;

        LoadScreen.DrawLoadScreenBackground();

        
        Global.DrawingWrapper.SpriteBegin("MainMenuWidget");
        Global.DrawingWrapper.DrawSprite(1f, 0, _mainMenuWidgetLeft, _mainMenuWidgetTop);
        Global.DrawingWrapper.SpriteEnd();

        Global.DrawingWrapper.SpriteBegin("MainMenuProfileBackground");
        Global.DrawingWrapper.DrawSprite(1f,0 , _mainMenuProfileLeft, _mainMenuProfileTop);
        Global.DrawingWrapper.SpriteEnd();

        // The check uses the selected profile name, but the greeting shows the name from
        // UserProfile, which _showMainMenu loads at entry.
        if (GameProfile.CurrentGameProfile.SelectedProfile != "")
        {
            Global.DrawingWrapper.FontBegin("CardNameFont");
            Global.DrawingWrapper.DrawText("Welcome, " + UserProfile.CurrentUserProfile.Name, (_mainMenuProfileLeft + 16), (_mainMenuProfileTop + 11), Color.Black);
            Global.DrawingWrapper.FontEnd();
        }

        _UIControls.Draw();

        if (_showPopup)
            _uiPopup.Draw(true);

        if (Global.ShowFPS)
        {
            Global.DrawingWrapper.FontBegin("GeneralBoldFont");
            Global.DrawingWrapper.DrawText("FPS:  " + _fps.ToString(), 730, 1, Color.Black);
            Global.DrawingWrapper.FontEnd();
        }

        Global.DrawingWrapper.SceneEnd();
    }

    /// <summary>
    /// Blocks until a handler sets an action or _running goes false. When no profile is selected
    /// yet, it forces the name-entry popup first; otherwise it loads the profile and its campaign
    /// before the loop starts.
    /// </summary>
    private void _showMainMenu()
    {
        // Buffered keyboard input is set up again on each entry, since other screens use the same
        // keyboard.
        _keyboard.SetUpBuffered(100);

        QPTimer mainMenuTimer = new QPTimer();
        mainMenuTimer.Start(QPTimer.Counter);
        // Cleared so the loop below runs until a button or popup handler picks the next action.
        _currentMenuAction = MenuResults.None;
        _showPopup = false;

        if(GameProfile.CurrentGameProfile.SelectedProfile == "")
        {
            _uiPopup = new UIEnterNamePopup(false, "PopupTemplate", new Size(40, 40));
            ((UIEnterNamePopup)_uiPopup).OnDismiss += new UIEnterNamePopup.DismissEventHandler(_profileNamePopupDismiss);
            _showPopup = true;
        }
        else
        {
            UserProfile.LoadCurrentUserProfile(GameProfile.CurrentGameProfile.SelectedProfile);
            // Points the mod's current campaign at the one saved in the loaded user profile.
            ThisMenu.SelectedModInfo.CurrentCampaign = ThisMenu.SelectedModInfo.GetCampaignInfoFromCampaignName(UserProfile.CurrentUserProfile.SelectedCampaign);
        }


        while (_currentMenuAction == MenuResults.None && _running)
        {
            // Record marks the end of the previous frame; the FPS figure below is read from that
            // measurement.
            mainMenuTimer.Record();

            _processKeyboard(_showPopup);
            _processMouse(_showPopup);
            _fps = (int)(1f / mainMenuTimer.TicksPerSecond);
            _updateGraphics(_showPopup);
            // Restarts from the recorded time, so each frame is measured from the previous Record
            // and not from after rendering.
            mainMenuTimer.Start(mainMenuTimer.RecordTime);
            // Pumps Windows messages so the form stays responsive while this loop owns the thread.
            Application.DoEvents();
        }

    }

    private LobbyLoginScreenResults _showLoginScreen()
    {
        LobbyLoginScreenResults results = LobbyLoginScreenResults.None;
        results = LoginScreen.ShowLoginScreen(_mouse, _keyboard);
        return results;
    }

    /// <summary>
    /// Turns a login result into the next action. ExitToMainMenu and ExitApplication map directly.
    /// LoginToLobbyServer connects and runs the lobby. If the connection ends in neither
    /// LoginComplete nor ExitApplication, a rejoin goes to the main menu, while a JoinSILobby
    /// action is left as is, so the login screen shows again.
    /// </summary>
    private void _launchLobby(LobbyLoginScreenResults loginScreenResults)
    {
        // Reset so a failed or skipped lobby never leaves an old game ID behind.
        _destinationGameID = 0;
        if (loginScreenResults == LobbyLoginScreenResults.ExitToMainMenu)
        {
            _currentMenuAction = MenuResults.MainMenu;
        }

        else if (loginScreenResults == LobbyLoginScreenResults.ExitApplication)
        {
            _currentMenuAction = MenuResults.ExitApplication;
        }
        else
        {
            _chatLobby = new ChatLobby(_mouse, _keyboard, this);
            ServerConnectResult serverConnectResult = ServerConnectResult.None;

            // Log in to lobby server.
            if (loginScreenResults == LobbyLoginScreenResults.LoginToLobbyServer)
            {
                // The only path that opens a lobby connection; for any other result,
                // serverConnectResult stays None.
                serverConnectResult = ConnectScreen.ConnectToLobbyServer(GameProfile.CurrentGameProfile.LobbyServerAddress, ChatLobby.LobbyServerPort, ChatLobby.LobbyServerGuid, ChatLobby.ServerConnectTimeout, out _lobbyClient, _mouse, _keyboard, _chatLobby);
            }


            if (serverConnectResult == ServerConnectResult.ExitApplication)
                _currentMenuAction = MenuResults.ExitApplication;

            else if (serverConnectResult == ServerConnectResult.LoginComplete)
            {
                // Lobby
                ClientRole challengeRole;
                // Blocks for the lobby session and returns the arranged game ID, with the local
                // role through the out parameter.
                _destinationGameID = _chatLobby.StartClient(out challengeRole);
                // Stored statically because _startInternetGame reads the role from
                // InternetGameSettings, not from this class.
                InternetGameSettings.DestinationGameID = _destinationGameID;
                InternetGameSettings.ClientRoleInGame = challengeRole;

                if (_destinationGameID == 0)
                    _currentMenuAction = MenuResults.MainMenu;
                else
                {
                    _currentMenuAction = MenuResults.StartInternetGame;
                }
                // Dropped after its session; _launchLobby creates a new lobby on each call.
                _chatLobby = null;
            }
            else if (_currentMenuAction == MenuResults.RejoinSILobby)
            {
                // Reached when no lobby login completed on a rejoin, for example when the previous
                // login result was None.
                _currentMenuAction = MenuResults.MainMenu;
            }


        }
    }

    /// <summary>
    /// Plays internet games until no rematch is requested. Each pass resets the rematch and cancel
    /// flags, builds a new GameSetup, connects, exchanges setup state, plays and shows the
    /// game-over screen. If the connection fails, PlayRematch stays false and the loop ends. The
    /// action is always RejoinSILobby afterward.
    /// </summary>
    private void _startInternetGame()
    {
        do
        {
            InternetGameSettings.DidCancelInternetGame = false;
            InternetGameSettings.PlayRematch = false;
            GameSetup.GameSetupPlayerInfo topPlayerInfo = null;
            GameSetup.GameSetupPlayerInfo bottomPlayerInfo = null;
            // Both players start as null; the local player is inserted once the connection
            // succeeds.
            GameSetup gameSetup = new GameSetup(_selectedModInfo, true, false, topPlayerInfo, bottomPlayerInfo, GameSetup.TypeOfSetup.NetworkUnrated);

            ServerConnectResult serverConnectResult = ServerConnectResult.None;
            serverConnectResult = ConnectScreen.ConnectToGameServer(GameProfile.CurrentGameProfile.GameServerAddress, Global.GameServerPort, Global.GameServerGuid, Global.ServerConnectTimeout, out _gameClient, _mouse, _keyboard, gameSetup);

            // GameSetup
            if (serverConnectResult == ServerConnectResult.LoginComplete)
            {
                // The connection is registered with InternetGameSettings and PacketSender before
                // any state strings are sent.
                InternetGameSettings.SetConnectionToGameServer(_gameClient);
                PacketSender.InitializePacketSender(_gameClient);
                GameSetup.GameSetupPlayerInfo setupPlayerInfo;
                GameSetup.PlayerRole selectedRole;
                Color[] selectedColors;
                // The challenger becomes the top player with the first colour set and gets map
                // selection. The challengee becomes the bottom player with the second colour set.
                // Any other role leaves setupPlayerInfo null.
                switch (InternetGameSettings.ClientRoleInGame)
                {
                    case ClientRole.Challenger :
                        selectedRole = GameSetup.PlayerRole.TopPlayer;
                        selectedColors = _selectedModInfo.PlayerColors[0];
                        setupPlayerInfo = new GameSetup.GameSetupPlayerInfo(InternetGameSettings.Username, selectedRole, false, selectedColors, InternetGameSettings.UserID, InternetGameSettings.XP);
                        gameSetup.SetupMapSelectionViewForUnrankedPlayer();
                        break;

                    case ClientRole.Challengee :
                        selectedRole = GameSetup.PlayerRole.BottomPlayer;
                        selectedColors = _selectedModInfo.PlayerColors[1];
                        setupPlayerInfo = new GameSetup.GameSetupPlayerInfo(InternetGameSettings.Username, selectedRole, false, selectedColors, InternetGameSettings.UserID, InternetGameSettings.XP);
                        break;

                    default :
                        setupPlayerInfo = null;
                        break;
                    
                }

                gameSetup.ReplaceExistingPlayerWithNewPlayer(setupPlayerInfo);

                gameSetup.SetupLocalChatBoxes(false);
                gameSetup.SetupMiscUnratedView();

                string stateString = gameSetup.TurnInternetPlayerSetupInfoIntoStateString(setupPlayerInfo);
                // Only the challenger sends map setup, so the server gets map data from one side
                // only, while each side sends its own player slot.
                if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
                {
                    gameSetup.SendStateStringToGameServer("SetupTopPlayer", stateString);
		            gameSetup.SendStateStringToGameServer("MapSetup", gameSetup.TurnMapSetupInfoIntoStateString());
                }
                if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
                {
                    gameSetup.SendStateStringToGameServer("SetupBottomPlayer", stateString);
                }

                // Blocks on the setup screen; null means no game was started, so the code goes
                // back to the lobby.
                GameSetup.GameSetupInfo gameSetupInfo = gameSetup.ShowSetupScreen(_mouse, _keyboard);

                if (gameSetupInfo != null)
                {
                    _myGameInProgress = new GameInProgress(gameSetupInfo, _mouse, _keyboard, _gameForm, this, _selectedModInfo, _gameClient, gameSetup, null);
                    GameOverInfo gameOverInfo = _myGameInProgress.StartGame();
                    //show gameOverInfo        
                    GameOverScreen gameOverScreen = new GameOverScreen(gameOverInfo, _mouse, _keyboard);
                    gameOverScreen.RenderGameOverScreen();
                    _currentMenuAction = MenuResults.RejoinSILobby;
                    
                }
                else
                {
                    _currentMenuAction = MenuResults.RejoinSILobby;
                }

            }
        }
        while (InternetGameSettings.PlayRematch);
        
        _currentMenuAction = MenuResults.RejoinSILobby;
    }

    /// <summary>
    /// Shows the skirmish setup screen, seeded with gameSetupInfo, which is null on the first call
    /// and the previous setup on a rematch. It then plays the game and shows the game-over screen.
    /// A rematch recurses, so each rematch adds a stack frame; the action always ends at MainMenu.
    /// </summary>
    private void _newSkirmishGame(GameSetup.GameSetupInfo gameSetupInfo)
    {
        GameOverScreen.GameOverAction gameOverAction = GameOverScreen.GameOverAction.None;
        GameSetup.GameSetupInfo currentGameSetupInfo = null;

        string gameState = "";

        // currentGameSetupInfo is still null here, so the setup screen is always shown.
        if (currentGameSetupInfo == null)
            currentGameSetupInfo = GameSetup.ShowNewSkirmishSetupScreen(_mouse, _keyboard, _selectedModInfo,gameSetupInfo);
        if (currentGameSetupInfo != null)
        {
            _myGameInProgress = new GameInProgress(currentGameSetupInfo, _mouse, _keyboard, _gameForm, this, _selectedModInfo, _gameClient, null, null);
            if (_gameStateToUse != null)
            {
                // Consumed once: the field is cleared so the recursive rematch call passes an
                // empty state string.
                gameState = _gameStateToUse.GetGameState();
                _gameStateToUse = null;
            }
            GameOverInfo gameOverInfo = _myGameInProgress.StartGame(gameState);
            GameOverScreen gameOverScreen = new GameOverScreen(gameOverInfo, _mouse, _keyboard);
            gameOverAction = gameOverScreen.RenderGameOverScreen();

            if (gameOverAction == GameOverScreen.GameOverAction.Rematch)
            {
                // When the rematch chain returns, control falls through to MainMenu below.
                _newSkirmishGame(currentGameSetupInfo);
            }
            _currentMenuAction = MenuResults.MainMenu;
        }
        else
        {
            _currentMenuAction = MenuResults.MainMenu;
        }

    }

    #region Public methods
    /// <summary>
    /// Re-enters the master loop at the main menu, for example after PauseForLobby stopped it.
    /// </summary>
    public void LobbyShutdown()
    {
        _masterGameLoop(MenuResults.MainMenu);
    }

    /// <summary>
    /// The button handlers only set the action; _showMainMenu's loop sees a value other than None
    /// and returns to the master loop.
    /// </summary>
    public void _startSkirmishGame()
    {
        _currentMenuAction = MenuResults.StartSkirmishGame;
    }

    public void _joinSILobby()
    {
        _currentMenuAction = MenuResults.JoinSILobby;
    }

    public void _enterCampaign()
    {
        _currentMenuAction = MenuResults.EnterCampaign;
    }

    /// <summary>
    /// Both branches choose exit.
    /// </summary>
    public void _quitButtonClick()
    {
        bool hasNag = true;
        if(hasNag)
            _currentMenuAction = MenuResults.ExitApplication;
        else
            _currentMenuAction = MenuResults.ExitApplication;
    }

    /// <summary>
    /// Closes the popup before exiting, so no later frame forwards input to a null popup.
    /// </summary>
    public void _nagDeclineClick()
    {
        _showPopup = false;
        _uiPopup = null;
        _currentMenuAction = MenuResults.ExitApplication;
    }

    public void _nagAcceptClick()
    {
        _showPopup = false;
        _uiPopup = null;
        // Hands Global.Donate to the operating system shell, then exits.
        System.Diagnostics.Process.Start(Global.Donate);
        _currentMenuAction = MenuResults.ExitApplication;
    }

    /// <summary>
    /// Replaces any current popup; from the next frame, input goes to the new popup.
    /// </summary>
    public void _optionsButtonClick()
    {
        _showPopup = true;
        _uiPopup = new UIPreferencesPopup("PopupTemplate", new Size(40, 40), true);
        ((UIPreferencesPopup)_uiPopup).OnDismiss += new UIPreferencesPopup.DismissEventHandler(_optionsPopupDismiss);
    }

    public void _changeProfileButtonClick()
    {
        _showPopup = true;
        _uiPopup = new UIChangeProfilePopup("PopupTemplate", new Size(40, 40));
        ((UIChangeProfilePopup)_uiPopup).OnDismiss += new UIChangeProfilePopup.DismissEventHandler(_changeProfilePopupDismiss);
    }

    /// <summary>
    /// Clears both fields together, so input and drawing stop reaching the popup.
    /// </summary>
    public void _optionsPopupDismiss()
    {
        ((UIPreferencesPopup)_uiPopup).OnDismiss += new UIPreferencesPopup.DismissEventHandler(_optionsPopupDismiss);
        _uiPopup = null;
        _showPopup = false;
    }

    /// <summary>
    /// Unsubscribes before dropping the reference, then hides the popup.
    /// </summary>
    public void _changeProfilePopupDismiss()
    {
        ((UIChangeProfilePopup)_uiPopup).OnDismiss -= new UIChangeProfilePopup.DismissEventHandler(_changeProfilePopupDismiss);
        _uiPopup = null;
        _showPopup = false;
    }

    /// <summary>
    /// Creates a default user profile from the entered name, then closes the popup. The profile
    /// campaign is loaded only when _showMainMenu runs again.
    /// </summary>
    public void _profileNamePopupDismiss(string newName)
    {
        UserProfile.CreateDefaultUserProfile(newName);
        ((UIEnterNamePopup)_uiPopup).OnDismiss += new UIEnterNamePopup.DismissEventHandler(_profileNamePopupDismiss);
        _uiPopup = null;
        _showPopup = false;
    }
    #endregion
}
