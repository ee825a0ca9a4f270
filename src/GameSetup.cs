/*
 * Runs the pre-game setup screen for local skirmish and two-player internet games and hands back a
 * GameSetupInfo describing the players, races, map and two extra random races, or null when setup
 * ends without a start. ShowSetupScreen polls input, draws, and drains a static queue that the
 * DirectPlay Receive handler fills from network messages under a lock. In internet games the
 * challenger owns the top slot and the challengee the bottom. Each side broadcasts its own widgets
 * as a pipe-separated key=value string and rebuilds the other slot from the strings it receives.
 * Widgets are found by string keys, so controls must be added before handlers read them.
 */
using System; 
using System.Drawing; 
using System.Collections; 
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectPlay;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using LobbyClientTest1;
using IWClient;
using LOL;
using LOL.RenderEngine;

/// <summary>
/// One instance serves one setup session. The constructor resets the shared queues, the setup
/// methods add widgets, and ShowSetupScreen disposes both widget containers when its loop ends, so
/// the instance's widgets are gone once it returns.
/// </summary>
public class GameSetup
{
    /// <summary>
    /// Stores the slot data and the setup kind, and creates the two widget containers; map widgets
    /// live apart from player and button widgets in _UIMapControls. SetUpQueue swaps in a fresh
    /// static event queue, so messages left over from an earlier screen are dropped before
    /// ClientConnectComplete attaches this screen's Receive handler.
    /// </summary>
    public GameSetup(ModInfo modInfo, bool topPlayerIsLocal, bool bottomPlayerIsLocal, GameSetupPlayerInfo topPlayerInfo, GameSetupPlayerInfo bottomPlayerInfo, TypeOfSetup typeOfSetup)
    {
        _modInfo = modInfo;
        _topPlayerIsLocal = topPlayerIsLocal;
        _bottomPlayerIsLocal = bottomPlayerIsLocal;
        _topPlayer = topPlayerInfo;
        _bottomPlayer = bottomPlayerInfo;
        _typeOfSetup = typeOfSetup;
        _formResults = FormResults.None;

        _UIControls = new UIControlContainer();
        _UIMapControls = new UIControlContainer();

		GameStateQueueEvent.SetUpQueue();
		GameOverScreen.GameOverScreenActionQueueEvent.InitActionQueue();

    }

    /// <summary>
    /// Result record handed to the game: the mod name, both player slots, the rating and AI flags,
    /// the chosen map, the two random races and any campaign mission. Only the two player slots can
    /// be replaced after construction; the constructor fixes everything else.
    /// </summary>
    public class GameSetupInfo
    {
        private string _modName;
        private GameSetupPlayerInfo _player1;
        private GameSetupPlayerInfo _player2;
        private bool _isRated;
        private bool _vsAI;
        private MapInfo _map;
        private CampaignMission _campaignMission;
        private Race _randomRace1;
        private Race _randomRace2;
		private TypeOfSetup _typeOfSetup;

        public string ModName { get { return _modName; } }

        public GameSetupPlayerInfo Player1 
        { 
            get { return _player1; }
            set { _player1 = value; }
        }
        public GameSetupPlayerInfo Player2 
        { 
            get { return _player2; }
            set { _player2 = value; }
        }

        public CampaignMission CampaignMission { get { return _campaignMission; } }
        /// <summary>
        /// Counts first, then fills an exactly sized array in the same order: player 1's race;
        /// player 2's race only if its ID differs; each random race only if it is set and the map
        /// reports using it; then every campaign extra race. Example: both players have the same
        /// race ID, the map uses only random race 1, and there is no campaign, so raceCount is 1 +
        /// 0 + 1 = 2, giving {player 1 race, random race 1}. The two passes must test identical
        /// conditions, or the fill overruns the array or leaves null slots.
        /// </summary>
        public Race[] GetRacesForGame()
        {
            int raceCount = 1;
            if (_player1.RaceID != _player2.RaceID)
            {
                raceCount++;
            }
            if (_randomRace1 != null)
            {
                if (Map.UsesRandom1Race())
                {
                    raceCount++;
                }
            }
            if (_randomRace2 != null)
            {
                if (Map.UsesRandom2Race())
                {
                    raceCount++;
                }
            }
            if (_campaignMission != null)
            {
                raceCount += _campaignMission.ExtraRaces.Length;
            }
            Race[] racesForGame = new Race[raceCount];
			raceCount = 0;
            // Race.Races is indexed by race ID here, so RaceID must hold an ID rather than a
            // display name for this lookup to find an entry.
            racesForGame[raceCount++] = ((Race)Race.Races[_player1.RaceID]);
            if (_player1.RaceID != _player2.RaceID)
            {
                racesForGame[raceCount++] = ((Race)Race.Races[_player2.RaceID]);
            }
            if (_randomRace1 != null)
            {
                if (Map.UsesRandom1Race())
                {
                    racesForGame[raceCount++] = _randomRace1;
                }
            }
            if (_randomRace2 != null)
            {
                if (Map.UsesRandom2Race())
                {
                    racesForGame[raceCount++] = _randomRace2;
                }
            }
            if (_campaignMission != null)
            {
                for (int i = 0; i < _campaignMission.ExtraRaces.Length; i++)
                {
                    racesForGame[raceCount++] = _campaignMission.ExtraRaces[i];
                }
            }
            return racesForGame;
        }

        public bool IsRated { get { return _isRated; } }
        public bool VsAI { get { return _vsAI; } }
        public MapInfo Map { get { return _map; } }
        public TypeOfSetup TypeOfSetup { get { return _typeOfSetup; } }

        public GameSetupInfo(string modName, GameSetupPlayerInfo player1, GameSetupPlayerInfo player2, bool isRated, MapInfo map, Race randomRace1, Race randomRace2, TypeOfSetup typeOfSetup, CampaignMission campaignMission, bool vsAI)
        {
            _modName = modName;
            _player1 = player1;
            _player2 = player2;
            _isRated = isRated;
            _map = map;
            _randomRace1 = randomRace1;
            _randomRace2 = randomRace2;
			_typeOfSetup = typeOfSetup;
            _campaignMission = campaignMission;
            _vsAI = vsAI;
        }



    }

    /// <summary>
    /// Read-only description of one slot. Every constructor derives Level from XP through
    /// PlayerObject.GetLevelFromXP, so skirmish players built with XP -1 get whatever level that
    /// method returns for -1. Only the ten-argument overload sets the random-race and random-map
    /// flags; the others leave them false.
    /// </summary>
    public class GameSetupPlayerInfo
    {
        /// <summary>
        /// These defaults apply before a constructor body runs. Callers in this class pass -1 for
        /// UserID and XP when building skirmish players.
        /// </summary>
        private string _playerUsername = "";
        private int _userID = -1;
        private int _xp = 0;
        private int _level = 0;
        private PlayerRole _playerRole;
        private string _raceID = "";
        private TurnOrderPreference _turnOrderPreference;
        private Color[] _teamColorScheme;
        private bool _choseRandomRace = false;
        private bool _choseRandomMap = false;
        private bool _isDemoPlayer = false;

        public string PlayerUsername { get { return _playerUsername; } }
        public int UserID { get { return _userID; } }
        public int XP { get { return _xp; } }
        public int Level { get { return _level; } }
        public PlayerRole PlayerRole { get { return _playerRole; } }
        public string RaceID { get { return _raceID; } }
        public TurnOrderPreference TurnOrderPreference { get { return _turnOrderPreference; } }
        public Color[] TeamColorScheme { get { return _teamColorScheme; } }
        public bool ChoseRandomRace { get { return _choseRandomRace; } }
        public bool ChoseRandomMap { get { return _choseRandomMap; } }
        public bool IsDemoPlayer { get { return _isDemoPlayer; } }

        /// <summary>
        /// Full overload used once race and turn order are final, by _startSkirmishGame and
        /// _setupGameSetupInfoForInternetGame. Both record whether the race and the map were picked
        /// as Random before they were resolved.
        /// </summary>
        public GameSetupPlayerInfo(string playerUsername, PlayerRole playerRole, bool isDemoPlayer, string raceID, TurnOrderPreference turnOrderPreference, Color[] teamColorScheme, int userID, int xp, bool choseRandomRace, bool choseRandomMap)
        {
            _playerUsername = playerUsername;
            _playerRole = playerRole;
            _isDemoPlayer = isDemoPlayer;
            _raceID = raceID;
            _turnOrderPreference = turnOrderPreference;
            _teamColorScheme = teamColorScheme;
            _userID = userID;
            _xp = xp;
            _level = PlayerObject.GetLevelFromXP(_xp);
            _choseRandomRace = choseRandomRace;
            _choseRandomMap = choseRandomMap;
        }

        /// <summary>
        /// Used when race and turn preference are known but no random choice is recorded, such as
        /// the top skirmish player built from the profile and a remote internet player first seen
        /// in a state string.
        /// </summary>
        public GameSetupPlayerInfo(string playerUsername, PlayerRole playerRole, bool isDemoPlayer, string raceID, TurnOrderPreference turnOrderPreference, Color[] teamColorScheme, int userID, int xp)
        {
            _playerUsername = playerUsername;
            _playerRole = playerRole;
            _isDemoPlayer = isDemoPlayer;
            _raceID = raceID;
            _turnOrderPreference = turnOrderPreference;
            _teamColorScheme = teamColorScheme;
            _userID = userID;
            _xp = xp;
            _level = PlayerObject.GetLevelFromXP(_xp);
        }

        /// <summary>
        /// Overload with no race: RaceID is empty and turn preference is DontCare.
        /// _setupSectionViewForSkirmishPlayer skips race selection when RaceID is empty.
        /// </summary>
        public GameSetupPlayerInfo(string playerUsername, PlayerRole playerRole, bool isDemoPlayer, Color[] teamColorScheme, int userID, int xp)
        {
            _playerUsername = playerUsername;
            _playerRole = playerRole;
            _isDemoPlayer = isDemoPlayer;
            _teamColorScheme = teamColorScheme;
            _raceID = "";
            _turnOrderPreference = GameSetup.TurnOrderPreference.DontCare;
            _userID = userID;
            _xp = xp;
            _level = PlayerObject.GetLevelFromXP(_xp);
        }

        /// <summary>
        /// Like the overload above but with a race; turn preference still defaults to DontCare.
        /// ShowNewSkirmishSetupScreen builds the bottom skirmish player with it, using the race
        /// "Random".
        /// </summary>
        public GameSetupPlayerInfo(string playerUsername, PlayerRole playerRole, bool isDemoPlayer, string raceID, Color[] teamColorScheme, int userID, int xp)
        {
            _playerUsername = playerUsername;
            _playerRole = playerRole;
            _isDemoPlayer = isDemoPlayer;
            _teamColorScheme = teamColorScheme;
            _raceID = raceID;
            _turnOrderPreference = GameSetup.TurnOrderPreference.DontCare;
            _userID = userID;
            _xp = xp;
            _level = PlayerObject.GetLevelFromXP(_xp);
        }
    }

    /// <summary>
    /// One key/state pair received from the network. The queue is static, so every GameSetup
    /// instance shares it. DataRecieve enqueues from the DirectPlay callback and
    /// _processDirectPlayEvents dequeues on the setup loop, both inside a lock on the queue object.
    /// </summary>
    public class GameStateQueueEvent
    {
        public static Queue EventQueue;
        /// <summary>
        /// Replaces the queue object rather than clearing it, which discards any pending events.
        /// The GameSetup constructor calls it before any Receive handler for the new screen is
        /// attached.
        /// </summary>
        public static void SetUpQueue()
        {
            EventQueue = new Queue();
        }

        public string Key { get { return _key; } }
        public string State { get { return _state; } }

        private string _key = "";
        private string _state = "";

        public GameStateQueueEvent(string key, string state)
        {
            _key = key;
            _state = state;
        }

    }

    /// <summary>
    /// FormResults stays None until a start (PlayGame) or a cancel, disconnect or game-over
    /// (Cancel) ends the loop. ShowNewSkirmishSetupScreen returns a result only for PlayGame.
    /// </summary>
    public enum FormResults { None, Cancel, PlayGame };
    public enum TypeOfSetup { Skirmish, NetworkUnrated, NetworkRated, Campaign, LoadSkirmishGame, LoadNetworkGame };
    public enum PlayerRole { TopPlayer, BottomPlayer, Observer };
    /// <summary>
    /// The turn-order radio buttons carry the values "1", "2" and "0", which the parsers in this
    /// class map to First, Second and DontCare.
    /// </summary>
    public enum TurnOrderPreference { First, Second, DontCare };

    /// <summary>
    /// Callback raised by DataRecieve for every received packet, after this class has read the
    /// fields it needs. The packet is disposed right after the callback returns, so subscribers
    /// must finish with it inside the call.
    /// </summary>
    public delegate void LoginHandlerFunction(GameMessageType messageType, Microsoft.DirectX.DirectPlay.NetworkPacket recievedPacket);

    public event LoginHandlerFunction LoginHander;

    /// <summary>
    /// Used both as the width of each skirmish name textbox and as the height of the
    /// name-validation popup.
    /// </summary>
    private const int _playerSetupBoxHeight = 200;
    private const double _GroupPhotoScrollTime = 0.25;

    private GameSetupPlayerInfo _topPlayer = null;
    private GameSetupPlayerInfo _bottomPlayer = null;
    private GameSetupInfo _gameSetupInfo = null;

    private Race _randomRace1 = null;
    private Race _randomRace2 = null;

    private TypeOfSetup _typeOfSetup;
    private FormResults _formResults;
    /// <summary>
    /// Set by ClientConnectComplete and used directly by the send paths. A failed Send is caught
    /// and logged rather than thrown.
    /// </summary>
    private Microsoft.DirectX.DirectPlay.Client _gameClient;

    private UIControlContainer _UIControls = null;
    /// <summary>
    /// The map picker, minimap and description live in this second container, so
    /// CreateOrUpdateChallengeeMapFromStateString can test for them and build them when missing.
    /// Each frame passes input and drawing through both containers.
    /// </summary>
    private UIControlContainer _UIMapControls = null;
    /// <summary>
    /// _uiPopup is the modal popup. While _showingPopup is true, the loop passes underPopup to both
    /// containers, feeds input to the popup as well, and draws the popup last.
    /// </summary>
    private UIPopup _uiPopup = null;

    private DIMouse _mouse = null;
    private DIKeyboard _keyboard = null;
    private bool _running = true;

    private MapInfo _displayedMap = null;

    private int _fps = 0;
    /// <summary>
    /// _inLoop keeps ShowSetupScreen polling. The paths that end setup clear it: start, load,
    /// cancel, the BeginGame string, GameOver, PlayerLoggedOff and the cancelled-setup popup.
    /// </summary>
    private bool _inLoop = true;

    private ModInfo _modInfo = null;

    private bool _topPlayerIsLocal = false;
    private bool _bottomPlayerIsLocal = false;

    private UIRadioButtonGroup _topPlayerTurnPreferenceRadioGroup = null;
    private UIRadioButtonGroup _bottomPlayerTurnPreferenceRadioGroup = null;
    private UIRadioButtonGroup _skirmishOpponentRadioGroup = null;

    /// <summary>
    /// Snapshot of the keyboard's pressed keys, taken each frame in _processKeyboard.
    /// </summary>
    BufferedDataCollection KeysPressedNow;

    bool _connected = false;
    bool _loggedIn = false;

    /// <summary>
    /// _startGameHandshakeID is the challengee's own counter, raised on each Ready check.
    /// _recievedStartGameHandshakeID is the challenger's copy of the last counter received, and
    /// stays -1 until a ChallengeeReady number arrives. The challenger echoes its copy in
    /// BeginGameChallenger, and the challengee goes on only if that equals its current counter.
    /// </summary>
    private int _startGameHandshakeID = 0;
    private int _recievedStartGameHandshakeID = -1;
    /// <summary>
    /// Defaults to true and holds a decided value only after _packageUnratedGameSetupString has run
    /// in this session.
    /// </summary>
    private bool _packagedChallengerGoingFirst = true;

    private bool _showingPopup = false;
    
    

    public GameSetupPlayerInfo TopPlayerInfo { get { return _topPlayer; } }
    public GameSetupPlayerInfo BottomPlayerInfo { get { return _bottomPlayer; } }

    /// <summary>
    /// Maps the challenger to the top slot and the challengee to the bottom; any other client role
    /// gets null. The placement-string properties below return the matching control prefixes, which
    /// are joined into control keys such as "StringPicker" + prefix + "Race".
    /// </summary>
    public GameSetupPlayerInfo LocalInternetPlayerInfo
    {
        get
        {
            if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
            {
                return TopPlayerInfo;
            }
            else if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
            {
                return BottomPlayerInfo;
            }
            else
                return null;
        }
    }

    public string LocalInternetPlayerPlacementString
    {
        get
        {
            if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
            {
                return "TopPlayer";
            }
            else if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
            {
                return "BottomPlayer";
            }
            else
                return "";
        }
    }

    /// <summary>
    /// Mirror image of LocalInternetPlayerInfo: the slot that belongs to the other side.
    /// </summary>
    public GameSetupPlayerInfo RemoteInternetPlayerInfo
    {
        get
        {
            if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
            {
                return BottomPlayerInfo;
            }
            else if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
            {
                return TopPlayerInfo;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Returns the other side's control prefix.
    /// CreateOrUpdateInternetPlayerSetupWidgetsFromStateString uses it to find the remote pickers
    /// it updates.
    /// </summary>
    public string RemoteInternetPlayerPlacementString
    {
        get
        {
            if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
            {
                return "BottomPlayer";
            }
            else if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
            {
                return "TopPlayer";
            }
            else
                return "";
        }
    }

    /// <summary>
    /// Builds and runs a skirmish screen. A non-null gameSetupInfo is a rematch: its players and
    /// map are reused and the AI choice is restored. Otherwise the top player comes from the
    /// current profile (name, favorite race, favorite color), and the bottom is "Player 2" on
    /// Random with the profile's second favorite color. Returns the built info only when the loop
    /// ended with PlayGame and both players are set; cancel or any other ending gives null.
    /// </summary>
    public static GameSetup.GameSetupInfo ShowNewSkirmishSetupScreen(DIMouse mouse, DIKeyboard keyboard, ModInfo modInfo, GameSetupInfo gameSetupInfo)
    {
        GameSetupPlayerInfo player1, player2;
        bool rematch;
        if (gameSetupInfo != null)
        {
            player1 = gameSetupInfo.Player1;
            player2 = gameSetupInfo.Player2;
            rematch = true;
        }
        else
        {
            Color[] defaultTeamColorScheme1 = modInfo.GetPlayerColorsFromColorName(UserProfile.CurrentUserProfile.FavoriteColor2Name);
            player1 = new GameSetupPlayerInfo(UserProfile.CurrentUserProfile.Name, GameSetup.PlayerRole.TopPlayer, false, UserProfile.CurrentUserProfile.FavoriteRaceID, GameSetup.TurnOrderPreference.DontCare, modInfo.GetPlayerColorsFromColorName(UserProfile.CurrentUserProfile.FavoriteColorName), -1, -1);
            player2 = new GameSetupPlayerInfo("Player 2", GameSetup.PlayerRole.BottomPlayer, false, "Random", defaultTeamColorScheme1, -1, -1);
            rematch = false;
        }
        
        // Both slots are marked local because one machine controls both players in a skirmish.
        GameSetup ui = new GameSetup(modInfo, true, true, player1, player2, TypeOfSetup.Skirmish);
        // The top slot must be set up before the bottom, because the bottom section hooks the
        // top's turn-order buttons and mirrors them.
        ui._setupSectionViewForSkirmishPlayer(player1, rematch);
        ui._setupSectionViewForSkirmishPlayer(player2, rematch);
        if (gameSetupInfo != null)
            ui.SetupMapSelectionView(gameSetupInfo.Map.Name, false);
        else
            ui.SetupMapSelectionView("", false);
        ui._setupMiscSkirmishView();
        // Passing true builds the Human/AI radio group instead of chat boxes. The group has to
        // exist before the rematch selection and the click hooks below.
        ui.SetupLocalChatBoxes(true);
        
        if (gameSetupInfo != null)
        {
            // The AI button is selected with false, and the name swap is applied by calling the
            // handler directly, before the click handlers are attached below.
            if (gameSetupInfo.VsAI)
            {
                ui._skirmishOpponentRadioGroup.SelectButton((UIRadioButton)ui._UIControls["RadioButtonSkirmishAI"], false);
                ui._makeBottomPlayerAIPlayerForSkirmish();                
            }
        }
        ((UIRadioButton)ui._UIControls["RadioButtonSkirmishHuman"]).OnClick += new UIControl.ClickEventHandler(ui._makeBottomPlayerHumanPlayerForSkirmish);
        ((UIRadioButton)ui._UIControls["RadioButtonSkirmishAI"]).OnClick += new UIControl.ClickEventHandler(ui._makeBottomPlayerAIPlayerForSkirmish);

        // Blocks in the polling loop until start, load or cancel.
        GameSetupInfo skirmishSetupInfo = ui.ShowSetupScreen(mouse, keyboard);

        // A game loaded from a save also ends with PlayGame, so the loaded setup comes back
        // through this same check.
        if (skirmishSetupInfo != null && skirmishSetupInfo.Player1 != null && skirmishSetupInfo.Player2 != null && ui._formResults == FormResults.PlayGame)
        {

            return skirmishSetupInfo;
        }
        else
            return null;
    }    

    /// <summary>
    /// Maps a display name back to its race ID by scanning every race. "Random" passes through
    /// unchanged; any other unknown name yields an empty string, which the preview and race lookups
    /// then receive as is.
    /// </summary>
    private static string _getRaceIDFromRaceName(string raceName)
    {
        foreach (Race race in Race.Races.Values)
        {
            if (race.Name == raceName)
            {
                return race.ID;
            }
        }
        if (raceName == "Random")
        {
            return "Random";
        }
        else
            return "";
    }
    
    /// <summary>
    /// Resets the mouse, turns on buffered keyboard input with size 100, then loops until _inLoop
    /// is cleared. Each pass reads mouse and keyboard, measures the frame, draws, applies queued
    /// network events and lets Windows Forms process messages. Both widget containers are disposed
    /// on exit, and _gameSetupInfo is returned; it stays null if nothing built it.
    /// </summary>
    public GameSetupInfo ShowSetupScreen(DIMouse mouse, DIKeyboard keyboard)
    {
        

        _inLoop = true;
        _mouse = mouse;
        _mouse.ResetMouse();
        _keyboard = keyboard;
        QPTimer loopTimer = new QPTimer();
        loopTimer.Start(QPTimer.Counter);


        _keyboard.SetUpBuffered(100);
        while (_inLoop)
        {
            loopTimer.Record();

            // Input is routed before drawing, so a click that changes a picker shows in the same
            // frame. The popup flag is read fresh for each step because a handler can open or
            // close the popup during the pass.
            _processMouse(_showingPopup);
            _processKeyboard(_showingPopup);
            // The FPS figure is the reciprocal of the timer's TicksPerSecond value after Record.
            // The timer then restarts from the recorded time, so each pass measures only itself.
            _fps = (int)(1f / loopTimer.TicksPerSecond);
            loopTimer.Start(loopTimer.RecordTime);
            _renderStatusGraphicsLoop(_showingPopup);
            // Network events are applied here on the loop's own thread, so widgets are changed
            // from this loop and not from the DirectPlay callback.
            _processDirectPlayEvents();

            // Pumps window messages; without it the window stops responding while this loop runs.
            System.Windows.Forms.Application.DoEvents();
        }

        _UIControls.Dispose();
        _UIMapControls.Dispose();
        return _gameSetupInfo;
    }

    /// <summary>
    /// Swaps the slot chosen by the new info's role and rebuilds that slot's widgets. An Observer
    /// role matches neither slot, so nothing is stored and the widget setup returns at once.
    /// </summary>
    public void ReplaceExistingPlayerWithNewPlayer(GameSetupPlayerInfo playerInfo)
    {
        GameSetup.PlayerRole playerRole = playerInfo.PlayerRole;
        GameSetupPlayerInfo oldPlayerInfo = null;
        if (playerRole == PlayerRole.TopPlayer)
        {
            oldPlayerInfo = _topPlayer;
        }
        if (playerRole == PlayerRole.BottomPlayer)
        {
            oldPlayerInfo = _bottomPlayer;
        }

        _tearDownInternetUnratedSectionViewForPlayer(oldPlayerInfo);

        if (playerRole == PlayerRole.TopPlayer)
        {
            _topPlayer = playerInfo;
        }
        if (playerRole == PlayerRole.BottomPlayer)
        {
            _bottomPlayer = playerInfo;
        }

        _setupSectionViewForInternetUnratedPlayer(playerInfo);
    }
	
	/// <summary>
	/// Takes the connected DirectPlay client and attaches the Receive and SessionTerminated
	/// handlers. Until this runs, _gameClient is null and no network events reach the queue, and
	/// the sends in this class rely on it being set.
	/// </summary>
	public void ClientConnectComplete(Microsoft.DirectX.DirectPlay.Client gameClient)
	{
		_gameClient = gameClient;
		_connected = true;
		_loggedIn = true;
        _gameClient.Receive += new Microsoft.DirectX.DirectPlay.ReceiveEventHandler(DataRecieve);
        _gameClient.SessionTerminated += new Microsoft.DirectX.DirectPlay.SessionTerminatedEventHandler(ServerDisconnect);

	}

    /// <summary>
    /// Builds the map picker from the mod's maps plus a final "Random" entry, then shows mapName,
    /// or Random when mapName is empty. With __limitToDemoMaps, only maps of Level 1 or below are
    /// listed, counted in a first pass to size the array. Example: levels {0, 1, 2, 1} give three
    /// names plus "Random" in four slots.
    /// </summary>
    public void SetupMapSelectionView(string mapName, bool __limitToDemoMaps)
    {
        MapInfo[] maps = _modInfo.Maps;
        int numVisibleMaps = 0;
        string[] mapNameList;

        int count = 0;
        if (__limitToDemoMaps)
        {
            for (int i = 0; i <= maps.GetUpperBound(0); i++)
            {
                if (maps[i].Level <= 1)
                {
                    numVisibleMaps++;
                }
            }
            mapNameList = new string[numVisibleMaps + 1];

            for (int i = 0; i <= maps.GetUpperBound(0); i++)
            {
                if (maps[i].Level <= 1)
                {
                    mapNameList[count] = maps[i].Name;
                    count++;
                }
            }
        }
        else
        {
            // Without the filter, every map keeps its own index, with one extra slot for Random.
            mapNameList = new string[maps.Length + 1];
            for (int i = 0; i <= maps.GetUpperBound(0); i++)
            {
                mapNameList[i] = maps[i].Name;
            }
        }
        // "Random" takes the last slot in both branches. _getMapFromMapName finds no map by that
        // name, and the display code treats that null as the random choice.
        mapNameList[mapNameList.Length - 1] = "Random";
        _UIMapControls.Add("StringPickerMaps", new UIStringPicker(_UIControls, 615, 180, 130, "GeneralBoldFont", System.Drawing.Color.Black, System.Drawing.Color.Black, mapNameList, 0));
        ((UIStringPicker)_UIMapControls["StringPickerMaps"]).OnChange += new UIStringPicker.ChangeEventHandler(_changeDisplayedMapEvent);
        // The minimap starts with no map; the _changeDisplayedMap call below fills it.
        _UIMapControls.Add("UIMiniMap", new UIMiniMap(_UIControls, 625, 25, null, true));
        _UIMapControls.Add("UIMapDescription", new UIFadingLabel(_UIControls, "Waiting on challenger", "GeneralFont", 620, 205, System.Drawing.Color.Black, System.Drawing.Color.FromArgb(231, 165, 99), System.Drawing.Color.Black, FontHandler.TextAlign.Left, 160));
        if (mapName != "")
        {
            _changeDisplayedMap(mapName, false);
        }
        else
        {
            _changeDisplayedMap("Random", false);
        }
    }

    /// <summary>
    /// Internet version of the map picker: it lists only maps whose Level is at most
    /// InternetGameSettings.DestinationGameLevel, plus Random. Only the challenger can change the
    /// map. Its picker broadcasts a MapSetup string on each change, while the challengee's picker
    /// is disabled and moves only when MapSetup strings are received.
    /// </summary>
    public void SetupMapSelectionViewForUnrankedPlayer()
    {        
        MapInfo[] maps = _modInfo.Maps;
        int numVisibleMaps = 0;
        string[] mapNameList;

        for (int i = 0; i <= maps.GetUpperBound(0); i++)
        {
            if (maps[i].Level <= InternetGameSettings.DestinationGameLevel)
            {
                numVisibleMaps++;
            }
        }
        mapNameList = new string[numVisibleMaps + 1];

        int count = 0;
        for (int i = 0; i <= maps.GetUpperBound(0); i++)
        {
            if (maps[i].Level <= InternetGameSettings.DestinationGameLevel)
            {
                mapNameList[count] = maps[i].Name;
                count++;
            }
        }
        mapNameList[mapNameList.Length - 1] = "Random";

        // Locked on the map container; the player-section setup locks _UIControls the same way.
        lock (_UIMapControls)
        {
            _UIMapControls.Add("StringPickerMaps", new UIStringPicker(_UIControls, 615, 180, 130, "GeneralBoldFont", System.Drawing.Color.Black, System.Drawing.Color.Black, mapNameList, 0));


            if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
            {
                ((UIStringPicker)_UIMapControls["StringPickerMaps"]).OnChange += new UIStringPicker.ChangeEventHandler(_changeDisplayedMapForUnrankedChallengerPlayerEvent);
            }
            else
            {
                ((UIStringPicker)_UIMapControls["StringPickerMaps"]).OnChange += new UIStringPicker.ChangeEventHandler(_changeDisplayedMapEvent);
                ((UIStringPicker)_UIMapControls["StringPickerMaps"]).Disable();
            }
            _UIMapControls.Add("UIMiniMap", new UIMiniMap(_UIControls, 625, 25, null, true));
            _UIMapControls.Add("UIMapDescription", new UIFadingLabel(_UIControls, "Waiting on challenger", "GeneralFont", 625, 205, System.Drawing.Color.Black, System.Drawing.Color.FromArgb(231, 165, 99), System.Drawing.Color.Black, FontHandler.TextAlign.Left, 155));
        }

        // Shows Random first, then rereads whatever the picker now holds through the other
        // overload, so the minimap and description follow the picker's value.
        _changeDisplayedMap("Random", false);
        _changeDisplayedMap(true, false);

    }

    /// <summary>
    /// Convenience overload that asks the server to store the string.
    /// </summary>
    public void SendStateStringToGameServer(string key, string stateString)
    {
        SendStateStringToGameServer(key, stateString, true);
    }

    /// <summary>
    /// The packet holds the message type, key, state string and store flag, in that order, matching
    /// what DataRecieve reads for SendStateString. It is sent guaranteed and with NoLoopback, so
    /// this client does not receive its own string. A failed Send is caught and noted in the
    /// message history, and the "SENT" line is written afterwards in either case.
    /// </summary>
    public void SendStateStringToGameServer(string key, string stateString, bool shouldServerStoreString)
    {
        NetworkPacket newPacket = new NetworkPacket();
        newPacket.Write(GameMessageType.SendStateString);
        newPacket.Write(key);
        newPacket.Write(stateString);
        newPacket.Write(shouldServerStoreString);

        try
        {
            _gameClient.Send(newPacket, 0, Microsoft.DirectX.DirectPlay.SendFlags.Guaranteed | Microsoft.DirectX.DirectPlay.SendFlags.NoLoopback);
        }
        catch
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
        }
        newPacket.Dispose();
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- SETUP: SendStateString: key=" + key + " statestring=" + stateString);
    }

    /// <summary>
    /// Serializes one slot's current widgets as Name, UserID, XP, Race, Color, TurnPreference and
    /// HasDemo, each as key=value joined by '|'. Name, race and color come from the widgets rather
    /// than from playerInfo, and race is the picker's display name. Example for a top player:
    /// "Name=alpha|UserID=7|XP=120|Race=Random|Color=&lt;hex&gt;|TurnPreference=0|HasDemo=False". A
    /// null player gives an empty string.
    /// </summary>
    public string TurnInternetPlayerSetupInfoIntoStateString(GameSetupPlayerInfo playerInfo)
    {
        if (playerInfo == null)
        {
            return "";
        }

        string report;

        string prefix = "";
        if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
        {
            prefix = "TopPlayer";
        }
        else
        {
            prefix = "BottomPlayer";
        }

        report = "";
        report = report + "Name=" + _UIControls[prefix + "Name"].Value + "|";
        report = report + "UserID=" + playerInfo.UserID.ToString() + "|";
        report = report + "XP=" + playerInfo.XP.ToString() + "|";
        report = report + "Race=" + _UIControls["StringPicker" + prefix + "Race"].Value + "|";
        string colorHexString = "";
        Color c = ((UIColorPicker)_UIControls["ColorPicker" + prefix + "Color"]).ChosenColor;
        colorHexString = Global.TurnColorIntoHexString(c);
        report = report + "Color=" + colorHexString + "|";

        // The selected button's value is "1", "2" or "0", the same codes the receiver's switch
        // accepts.
        if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
        {
            report = report + "TurnPreference=" + _topPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value + "|";
        }
        else
        {
            report = report + "TurnPreference=" + _bottomPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value + "|";
        }

        // HasDemo is written as False here. bool.ToString yields "False", which bool.TryParse on
        // the receiving side accepts.
        bool playerHasDemo = false;
        report = report + "HasDemo=" + playerHasDemo.ToString();
        return report;
    }

    /// <summary>
    /// Applies the other side's setup string to its slot. Strings about this client's own role are
    /// ignored; strings from the challenger go to the top slot and strings from the challengee to
    /// the bottom; any other role is dropped. The first string for an empty slot creates that
    /// player's widgets, and later strings only move remote widgets whose values differ.
    /// </summary>
    public void CreateOrUpdateInternetPlayerSetupWidgetsFromStateString(ClientRole clientRole, string stateString)
    {
        if (InternetGameSettings.ClientRoleInGame == clientRole)
        {
        }
        else
        {
            PlayerRole playerRole;
            GameSetupPlayerInfo oldPlayerInfo;
            if (clientRole == ClientRole.Challenger)
            {
                oldPlayerInfo = _topPlayer;
                playerRole = PlayerRole.TopPlayer;
            }
            else
            {
                if (clientRole == ClientRole.Challengee)
                {
                    oldPlayerInfo = _bottomPlayer;
                    playerRole = PlayerRole.BottomPlayer;
                }
                else
                {
                    return;
                }
            }

            // Each piece is split on its first '=' only, so values may contain '='. Pieces without
            // '=' are skipped, and a repeated key keeps its last value.
            string[] components = stateString.Split(new char[] { '|' });
            string[] tuple;
            Hashtable keys = new Hashtable();
            for (int i = 0; i <= components.GetUpperBound(0); i++)
            {
                tuple = components[i].Split(new char[] { '=' }, 2);
                if (tuple.Length == 2)
                {
                    keys[tuple[0]] = tuple[1];
                }
            }

            string playerName = (string)keys["Name"];
            string raceName = (string)keys["Race"];
            string teamColorName = (string)keys["Color"];
            string turnPreference = (string)keys["TurnPreference"];
            int userID;
            int xp;
            int colorValue;
            bool hasDemo;
            // A missing Name or Race, or an unparsable UserID, XP, hex Color or HasDemo, drops the
            // whole string and leaves the screen unchanged.
            if (playerName == null || raceName == null
                || !int.TryParse((string)keys["UserID"], System.Globalization.NumberStyles.Integer, Global.NumFormatInfo, out userID)
                || !int.TryParse((string)keys["XP"], System.Globalization.NumberStyles.Integer, Global.NumFormatInfo, out xp)
                || !int.TryParse(teamColorName, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo, out colorValue)
                || !bool.TryParse((string)keys["HasDemo"], out hasDemo))
            {
                return;
            }

            Color chosenColor = Color.FromArgb(colorValue);
            TurnOrderPreference order = TurnOrderPreference.DontCare;
            // Only "1", "2" and "0" are accepted; anything else, including a missing
            // TurnPreference, drops the string.
            switch (turnPreference)
            {
                case "1":
                    order = TurnOrderPreference.First;
                    break;
                case "2":
                    order = TurnOrderPreference.Second;
                    break;
                case "0":
                    order = TurnOrderPreference.DontCare;
                    break;
                default:
                    return;
            }
            // First contact for this slot. When the challenger's slot appears on the challengee's
            // screen, the Ready checkbox becomes usable. When the challengee's slot appears on the
            // challenger's screen, the not-ready label is added.
            if (oldPlayerInfo == null)
            {
                if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee && playerRole == PlayerRole.TopPlayer)
                {
                    _UIControls["ReadyCheckbox"].IsEnabled = true;
                    _UIControls["ColorDupeLabel"].IsVisible = false;
                }
                if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger && playerRole == PlayerRole.BottomPlayer)
                {
                    _UIControls.Add("ReadyLabel", new UILabel(_UIControls, "Opponent is not yet ready", "GeneralBoldFont", 620, 440, System.Drawing.Color.Gold, System.Drawing.Color.DarkGray));
                    _UIControls["ReadyLabel"].IsEnabled = false;
                }
                // The remote team colours are recovered as the full scheme whose primary colour
                // matches the received colour.
                GameSetupPlayerInfo newPlayerInfo = new GameSetupPlayerInfo(playerName, playerRole, hasDemo, raceName, order, _getTeamColorsFromChosenColor(chosenColor), userID, xp);
                ReplaceExistingPlayerWithNewPlayer(newPlayerInfo);
                ShowSystemMessage(playerName + " has connected.");
            }
            else
            {
                // Each remote widget is moved only when its value differs from the received one.
                if (raceName != _UIControls["StringPicker" + RemoteInternetPlayerPlacementString + "Race"].Value)
                {
                    ((UIStringPicker)_UIControls["StringPicker" + RemoteInternetPlayerPlacementString + "Race"]).ChooseItem(raceName,true);
                }
                if (chosenColor != ((UIColorPicker)_UIControls["ColorPicker" + RemoteInternetPlayerPlacementString + "Color"]).ChosenColor)
                {
                    ((UIColorPicker)_UIControls["ColorPicker" + RemoteInternetPlayerPlacementString + "Color"]).ChooseItem(chosenColor,true);
                    // On the challengee, a colour change that makes both teams match disables
                    // Ready and shows the duplicate-colour warning.
                    if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee && _UIControls["ColorPickerTopPlayerColor"] != null)
                    {
                        if (((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor == ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor)
                        {
                            ((UICheckbox)_UIControls["ReadyCheckbox"]).IsEnabled = false;
                            _UIControls["ColorDupeLabel"].IsVisible = true;
                        }
                    }
                    
                }
                // Each side mirrors only the opposing slot's turn buttons: the challenger updates
                // the bottom group and the challengee the top. The button key is built from the
                // code, so "2" selects "RadioButtonBottomPlayer2", the Second button.
                if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger && turnPreference != _bottomPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value)
                {
                    _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer" + turnPreference], true);
                }
                if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee && turnPreference != _topPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value)
                {
                    _topPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonTopPlayer" + turnPreference], true);
                }
            }
        }
	}

    /// <summary>
    /// Reads MapName from a "MapName=..." string and moves the map picker to it, building the map
    /// widgets first if they do not exist yet. A string without MapName is ignored.
    /// </summary>
    public void CreateOrUpdateChallengeeMapFromStateString(string stateString)
    {
        string[] components = stateString.Split(new char[] { '|' });
        string[] tuple;
        Hashtable keys = new Hashtable();
        for (int i = 0; i <= components.GetUpperBound(0); i++)
        {
            tuple = components[i].Split(new char[] { '=' }, 2);
            if (tuple.Length == 2)
            {
                keys[tuple[0]] = tuple[1];
            }
        }
        string mapName = (string)keys["MapName"];
        if (mapName == null)
        {
            return;
        }

        if (!_UIMapControls.Controls.ContainsKey("StringPickerMaps"))
        {
            SetupMapSelectionViewForUnrankedPlayer();
        }

        ((UIStringPicker)_UIMapControls["StringPickerMaps"]).ChooseItem(mapName, true);
    }

    /// <summary>
    /// Splits the string into at most two pieces, so the Message value keeps any '|' it contains:
    /// "Username=u|Message=a|b" yields the message "a|b". The line is coloured with the sender's
    /// team colour, turned into that scheme's Highlight entry when a scheme's Primary matches;
    /// otherwise the primary colour itself is used.
    /// </summary>
    public void ProcessChatMessage(string stateString)
    {
        string[] components = stateString.Split(new char[] { '|' }, 2);
        string[] tuple;
        Hashtable keys = new Hashtable();
        for (int i = 0; i <= components.GetUpperBound(0); i++)
        {
            tuple = components[i].Split(new char[] { '=' }, 2);
            if (tuple.Length == 2)
            {
                keys[tuple[0]] = tuple[1];
            }
        }

        string username = (string)keys["Username"];
        string message = (string)keys["Message"];

        Color chosenColor;
        // The sender is the other side, so the challenger shows the line in the bottom player's
        // colour and the challengee in the top player's.
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
        {
            chosenColor = ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor;
        }
        else
        {
            chosenColor = ((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor;
        }
        for (int j = 0; j <= _modInfo.PlayerColors.GetUpperBound(0); j++)
        {
            if (_modInfo.PlayerColors[j][(int)Unit.PlayerColorTypes.Primary] == chosenColor)
            {
                chosenColor = _modInfo.PlayerColors[j][(int)Unit.PlayerColorTypes.Highlight];
                break;
            }
        }

        ((UITextarea)_UIControls["Historybox"]).AddMessage(username + ":  " + message, chosenColor);
        
    }
    
    /// <summary>
    /// System lines are framed with *** and drawn in white.
    /// </summary>
    public void ShowSystemMessage(string message)
    {
        ((UITextarea)_UIControls["Historybox"]).AddMessage("*** " + message + " ***", System.Drawing.Color.White);
    }

    /// <summary>
    /// Produces "MapName=" plus the picker's current value, which is "Random" when that entry is
    /// chosen. CreateOrUpdateChallengeeMapFromStateString reads it back.
    /// </summary>
    public string TurnMapSetupInfoIntoStateString()
    {
        string report;

        report = "MapName=" + _UIMapControls["StringPickerMaps"].Value;
        
        return report;
    }

    /// <summary>
    /// Internet games get a history box, a chat textbox and a send button. Skirmish games get the
    /// Human/AI radio group in the same area instead.
    /// </summary>
    public void SetupLocalChatBoxes(bool isSkirmish)
    {
        if (!isSkirmish)
        {
            _UIControls.Add("Historybox", new UITextarea(_UIControls, 10, 440, 50, 590, 110, 15, "GeneralFont", System.Drawing.Color.Black, System.Drawing.Color.White));
            _UIControls.Add("Chatbox", new UITextbox(_UIControls, 10, 565, 514, 20, "GeneralFont", 255, System.Drawing.Color.Black, System.Drawing.Color.White, false, 3, ""));

            ((UITextbox)_UIControls["Chatbox"]).OnSubmit += new UITextbox.OnSubmitEventHandler(_sendChatMessage);
            _UIControls.Add("ButtonSendChat", new UIButton(_UIControls, 64, 20, 534, 565, "SendButtonSmall"));
            _UIControls["ButtonSendChat"].OnClick += new UIControl.ClickEventHandler(_submitChatbox);
            ((UITextarea)_UIControls["Historybox"]).AddMessageQueue(InternetGameSettings.ChatHistory);
            ((UITextarea)_UIControls["Historybox"]).ScrollToBottom();
            // The saved chat history is loaded into the box and then cleared, so it is shown once.
            // _setupGameSetupInfoForInternetGame saves the history again when a network game
            // begins.
            InternetGameSettings.ChatHistory = null;

        }
        else
        {
            // _skirmishOpponentRadioGroup exists only after this branch runs; _startSkirmishGame
            // and the rematch code read it.
            _skirmishOpponentRadioGroup = new UIRadioButtonGroup("RadioButtons");

            _UIControls.Add("LabelSkirmish", new UILabel(_UIControls, "What type of game would you like?", "CardNameFont", 20, 445, System.Drawing.Color.Gold, System.Drawing.Color.DarkGray));
            _UIControls.Add("RadioButtonSkirmishHuman", new UIRadioButton(_UIControls, _skirmishOpponentRadioGroup, "Human", 60, 485));
            _UIControls.Add("LabelSkirmishHuman", new UILabel(_UIControls, "Player vs Player", "GeneralBoldFont", 85, 488, System.Drawing.Color.Gold, System.Drawing.Color.DarkGray));
            _UIControls.Add("RadioButtonSkirmishAI", new UIRadioButton(_UIControls, _skirmishOpponentRadioGroup, "AI", 60, 520));
            _UIControls.Add("LabelSkirmishAI", new UILabel(_UIControls, "Player vs Computer AI", "GeneralBoldFont", 85, 523, System.Drawing.Color.Gold, System.Drawing.Color.DarkGray));
        }
    }

    /// <summary>
    /// Adds the buttons each role needs. The challenger's Start button begins disabled and is
    /// enabled only by a ChallengeeReady message that carries a handshake number. The challenger's
    /// not-ready label is added later, when the challengee's slot first appears. The challengee
    /// gets a Ready checkbox whose check and uncheck send ready messages, plus a hidden warning
    /// that is shown while both teams use the same colour.
    /// </summary>
    public void SetupMiscUnratedView()
    {

        _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 623, 540, "CancelButton"));
        _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_cancelGameSetup);        
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
        {
            _UIControls.Add("ButtonReady", new UIButton(_UIControls, 153, 26, 623, 500, "StartButton"));
            _UIControls["ButtonReady"].OnClick += new UIControl.ClickEventHandler(_beginUnratedStartGameHandshake);
            _UIControls["ButtonReady"].IsEnabled = false;
        }
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
        {
            _UIControls.Add("ColorDupeLabel", new UILabel(_UIControls, "Players must use different colors", "GeneralBoldFont", 620, 440, System.Drawing.Color.DarkGray, System.Drawing.Color.DarkGray, FontHandler.TextAlign.Center, 160));
            _UIControls["ColorDupeLabel"].IsVisible = false;
            _UIControls.Add("ReadyCheckboxLabel", new UILabel(_UIControls, "Ready!", "12ptBoldFont", 690, 490, System.Drawing.Color.Gold, System.Drawing.Color.DarkGray));
            _UIControls.Add("ReadyCheckbox", new UICheckbox(_UIControls, 660, 490, false));
            ((UICheckbox)_UIControls["ReadyCheckbox"]).OnCheck += new UICheckbox.CheckEventHandler(_sendUnratedReadyMessageToChallenger);
            ((UICheckbox)_UIControls["ReadyCheckbox"]).OnUncheck += new UICheckbox.UncheckEventHandler(_sendUnratedNotReadyMessageToChallenger);
            // The colour check runs only if both slots' pickers already exist; otherwise the first
            // state string from the other side performs it.
            if (_UIControls["ColorPickerBottomPlayerColor"] != null && _UIControls["ColorPickerTopPlayerColor"] != null)
            {
                if (((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor == ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor)
                {
                    _UIControls["ReadyCheckbox"].IsEnabled = false;
                    _UIControls["ColorDupeLabel"].IsVisible = true;
                }
            }
        }
    }

    /// <summary>
    /// Skirmish buttons: load a save, start with the current choices, or cancel.
    /// </summary>
    private void _setupMiscSkirmishView()
    {
        _UIControls.Add("LoadButton", new UIButton(_UIControls, 153, 26, 623, 450, "LoadButton"));
        _UIControls["LoadButton"].OnClick += new UIControl.ClickEventHandler(_loadGameClick);

        _UIControls.Add("ButtonReady", new UIButton(_UIControls, 153, 26, 623, 510, "StartButton"));
        _UIControls["ButtonReady"].OnClick += new UIControl.ClickEventHandler(_startSkirmishGame);
        _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 623, 550, "CancelButton"));
        _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_cancelGameSetup);
    }

    private void _tearDownInternetUnratedSectionViewForPlayer(GameSetupPlayerInfo oldPlayerInfo)
    {
        if (oldPlayerInfo == null)
        {
            return;
        }
    }

    /// <summary>
    /// Builds one slot's widgets for an internet game: name, hidden demo flag, level, race picker,
    /// colour picker, turn buttons and group photo preview. The local slot is editable, and each
    /// change rebroadcasts this client's setup string. The remote slot is disabled and only follows
    /// received strings. Null info and Observers are skipped.
    /// </summary>
    private void _setupSectionViewForInternetUnratedPlayer(GameSetupPlayerInfo playerInfo)
    {
        // The lock on the player container is held for the whole build; the map setup locks its
        // own container.
        lock (_UIControls)
        {
            if (playerInfo == null)
            {
                return;
            }
            if (playerInfo.PlayerRole == PlayerRole.Observer)
            {
                return;
            }

            int xOffset, yOffset;
            bool localPlayer;
            // The slot is local when its role matches this client's: top for the challenger,
            // bottom for the challengee.
            if ((playerInfo.PlayerRole == PlayerRole.TopPlayer && InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
                || (playerInfo.PlayerRole == PlayerRole.BottomPlayer && InternetGameSettings.ClientRoleInGame == ClientRole.Challengee))
            {
                localPlayer = true;
            }
            else
            {
                localPlayer = false;
            }
            int teamColorYOffset;
            int groupPhotoYOffset = 0;
            string controlPrefix = "";

            UIRadioButtonGroup localPlayerTurnPreferenceRadioGroup;
            string[] raceNameList = Race.GetPlayableRaceNameList(true, playerInfo.IsDemoPlayer);
            Color[] colorList = _getValidColorsList();
            int groupPhotoOrder = 0;
            localPlayerTurnPreferenceRadioGroup = new UIRadioButtonGroup("RadioButtons");
            // Layout: the top slot sits at x 0 with its labels from y 0, and the bottom slot at x
            // 350 with its labels from y 226. The photo preview takes yOffset and
            // groupPhotoYOffset as its first two position values.
            if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
            {
                _topPlayerTurnPreferenceRadioGroup = localPlayerTurnPreferenceRadioGroup;
                teamColorYOffset = 0;
                controlPrefix = "TopPlayer";
                xOffset = 0;
                yOffset = 298;
                groupPhotoOrder = 0;
                groupPhotoYOffset = teamColorYOffset + 11;
            }
            else
            {
                _bottomPlayerTurnPreferenceRadioGroup = localPlayerTurnPreferenceRadioGroup;
                teamColorYOffset = 226;
                controlPrefix = "BottomPlayer";
                xOffset = 350;
                yOffset = 12;
                groupPhotoOrder = 1;
                groupPhotoYOffset = teamColorYOffset;
            }

            _UIControls.Add(controlPrefix + "Name", new UILabel(_UIControls, playerInfo.PlayerUsername, "12ptBoldFont", xOffset + 20, teamColorYOffset + 20, System.Drawing.Color.Gold, System.Drawing.Color.DarkGray));
            // Hidden label that holds IsDemoPlayer as text; _packageUnratedGameSetupString reads
            // it back with bool.Parse.
            _UIControls.Add(controlPrefix + "HasDemo", new UILabel(_UIControls, playerInfo.IsDemoPlayer.ToString(), "12ptBoldFont", xOffset, teamColorYOffset, System.Drawing.Color.Gold, System.Drawing.Color.DarkGray));
            ((UILabel)_UIControls[controlPrefix + "HasDemo"]).IsVisible = false;
            // Width of the name plus two spaces, so the level label starts just after the rendered
            // name.
            int nameLen = Global.BitmapFontHandler["12ptBoldFont"].GetWidthForString(playerInfo.PlayerUsername + "  ");
            if (playerInfo.IsDemoPlayer)
            {
                _UIControls.Add(controlPrefix + "Level", new UILabel(_UIControls, "(demo player)", "GeneralBoldFont", xOffset + 20 + nameLen, teamColorYOffset + 23, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            }
            else
            {
                _UIControls.Add(controlPrefix + "Level", new UILabel(_UIControls, "(level " + playerInfo.Level.ToString() + ")", "GeneralBoldFont", xOffset + 20 + nameLen, teamColorYOffset + 23, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            }
            _UIControls.Add("Label" + controlPrefix + "Race", new UILabel(_UIControls, "Race:", "12ptBoldFont", xOffset + 20, teamColorYOffset + 50, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            _UIControls.Add("StringPicker" + controlPrefix + "Race", new UIStringPicker(_UIControls, xOffset + 75, teamColorYOffset + 50, 90, "GeneralBoldFont", System.Drawing.Color.Black, System.Drawing.Color.Black, raceNameList, 0));
            _UIControls.Add("Label" + controlPrefix + "TeamColor", new UILabel(_UIControls, "Team Color:", "12ptBoldFont", xOffset + 20, teamColorYOffset + 80, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            _UIControls.Add("ColorPicker" + controlPrefix + "Color", new UIColorPicker(_UIControls, xOffset + 125, teamColorYOffset + 80, 30, colorList, groupPhotoOrder));
            _UIControls.Add("Label" + controlPrefix + "TurnPreference", new UILabel(_UIControls, "Turn Preference:", "12ptBoldFont", xOffset + 20, teamColorYOffset + 110, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            // Turn buttons are keyed "RadioButton" + prefix + code, with codes "1", "2" and "0";
            // the state-string code uses these keys to select them.
            _UIControls.Add("RadioButton" + controlPrefix + "1", new UIRadioButton(_UIControls, localPlayerTurnPreferenceRadioGroup, "1", xOffset + 30, teamColorYOffset + 135));
            _UIControls.Add("Label" + controlPrefix + "PlayerTurn1", new UILabel(_UIControls, "1st", "GeneralBoldFont", xOffset + 55, teamColorYOffset + 135 + 3, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            _UIControls.Add("RadioButton" + controlPrefix + "2", new UIRadioButton(_UIControls, localPlayerTurnPreferenceRadioGroup, "2", xOffset + 110, teamColorYOffset + 135));
            _UIControls.Add("Label" + controlPrefix + "PlayerTurn2", new UILabel(_UIControls, "2nd", "GeneralBoldFont", xOffset + 135, teamColorYOffset + 135 + 3, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            _UIControls.Add("RadioButton" + controlPrefix + "0", new UIRadioButton(_UIControls, localPlayerTurnPreferenceRadioGroup, "0", xOffset + 30, teamColorYOffset + 160));
            _UIControls.Add("Label" + controlPrefix + "PlayerTurn0", new UILabel(_UIControls, "Don't Care", "GeneralBoldFont", xOffset + 55, teamColorYOffset + 160 + 3, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
            // The preview starts from the race and colour the pickers hold at this point, so it
            // must be built after them.
            _UIControls.Add("GroupPhoto" + controlPrefix, new UIGroupPhotoPreview(_UIControls, yOffset, groupPhotoYOffset, playerInfo.PlayerRole == PlayerRole.TopPlayer, _getRaceIDFromRaceName(_UIControls["StringPicker" + controlPrefix + "Race"].Value), _getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).ChosenColor), _modInfo.ReplacementColor, playerInfo.PlayerRole == PlayerRole.TopPlayer));
            // Local widgets rebroadcast on every change. All six turn-button handlers send the
            // same full setup string.
            if (localPlayer)
            {
                ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).OnChange += new UIStringPicker.ChangeEventHandler(_updateUnrankedLocalPlayerRaceEvent);
                ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).OnChange += new UIColorPicker.ChangeEventHandler(_updateUnrankedLocalPlayerColorEvent);
                if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
                {
                    _UIControls["RadioButtonTopPlayer1"].OnClick += _updateUnrankedTopPlayerGoFirst;
                    _UIControls["RadioButtonTopPlayer2"].OnClick += _updateUnrankedTopPlayerGoSecond;
                    _UIControls["RadioButtonTopPlayer0"].OnClick += _updateUnrankedTopPlayerDontCare;
                }
                if (playerInfo.PlayerRole == PlayerRole.BottomPlayer)
                {
                    _UIControls["RadioButtonBottomPlayer1"].OnClick += _updateUnrankedBottomPlayerGoFirst;
                    _UIControls["RadioButtonBottomPlayer2"].OnClick += _updateUnrankedBottomPlayerGoSecond;
                    _UIControls["RadioButtonBottomPlayer0"].OnClick += _updateUnrankedBottomPlayerDontCare;
                }
            }
            else            
            {
                ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).Disable();
                ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).Disable();
                // Remote turn buttons are disabled like the pickers. The pickers are still hooked,
                // so values moved by received strings update the preview.
                localPlayerTurnPreferenceRadioGroup.DisableButtons();
                ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).OnChange += new UIStringPicker.ChangeEventHandler(_updateUnrankedRemotePlayerRaceEvent);
                ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).OnChange += new UIColorPicker.ChangeEventHandler(_updateUnrankedRemotePlayerColorEvent);
            }
            // Both slots start on Don't Care, selected with false.
            if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
            {
                _topPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonTopPlayer0"], false);
            }
            else
            {
                _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer0"], false);
            }
            // The local slot is set from the profile's favorite race and colour and then sent
            // once, so the other side learns this player's starting choices.
            if (localPlayer)
            {
                if (UserProfile.CurrentUserProfile.FavoriteRaceID == "Random")
                {
                    ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).ChooseItem(UserProfile.CurrentUserProfile.FavoriteRaceID, true);
                }
                else
                {
                    ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).ChooseItem(Race.GetRaceFromID(UserProfile.CurrentUserProfile.FavoriteRaceID).Name, true);
                }
                
                // The colour picker is set from the third entry of the favorite scheme, the same
                // index used for the other slots' colours.
                Color[] teamColorScheme = LOLMainMenu.ThisMenu.SelectedModInfo.GetPlayerColorsFromColorName(UserProfile.CurrentUserProfile.FavoriteColorName);
                ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).ChooseItem(teamColorScheme[2], true);
                SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));
            }
            else
            {
                // Remote choices come from the received info, and the preview is then set directly
                // as well.
                if (playerInfo.RaceID == "Random")
                {
                    ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).ChooseItem(playerInfo.RaceID,false);
                }
                else
                {
                    ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).ChooseItem(Race.GetRaceFromID(playerInfo.RaceID).Name, false);
                }
                ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).ChooseItem(playerInfo.TeamColorScheme[2], false);

                ((UIGroupPhotoPreview)_UIControls["GroupPhoto" + controlPrefix]).ChangeRace(playerInfo.RaceID, false);                
                ((UIGroupPhotoPreview)_UIControls["GroupPhoto" + controlPrefix]).ChangeColor(_getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).ChosenColor), false);
            }
            // Final duplicate-colour check for the challengee, run after either slot is built.
            if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee && _UIControls["ColorPickerTopPlayerColor"] != null)
            {
                if (((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor == ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor)
                {
                    ((UICheckbox)_UIControls["ReadyCheckbox"]).IsEnabled = false;
                    _UIControls["ColorDupeLabel"].IsVisible = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Builds one skirmish slot: an editable name box with a hidden "Computer AI" label at the same
    /// spot, race and colour pickers, turn buttons and the preview. For a rematch, the previous
    /// race, colour and turn preference are restored. Null info and Observers are skipped.
    /// </summary>
    private void _setupSectionViewForSkirmishPlayer(GameSetupPlayerInfo playerInfo, bool rematchSettings)
    {
        if (playerInfo == null)
        {
            return;
        }
        if (playerInfo.PlayerRole == PlayerRole.Observer)
        {
            return;
        }
        
        int xOffset, yOffset;
        int teamColorYOffset;
        int groupPhotoYOffset = 0;
        string controlPrefix = "";
        // Each slot gets a new group, and the matching field is set so that later code reaches
        // this slot's group.
        UIRadioButtonGroup localPlayerTurnPreferenceRadioGroup = new UIRadioButtonGroup("RadioButtons");
        int groupPhotoOrder;
        int tabIndex;
        if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
        {
            _topPlayerTurnPreferenceRadioGroup = localPlayerTurnPreferenceRadioGroup;
            teamColorYOffset = 11;
            controlPrefix = "TopPlayer";
            xOffset = 0;
            yOffset = 298;
            tabIndex = 1;
            groupPhotoOrder = 0;
            groupPhotoYOffset = teamColorYOffset;
        }
        else
        {
            _bottomPlayerTurnPreferenceRadioGroup = localPlayerTurnPreferenceRadioGroup;
            teamColorYOffset = 226;
            controlPrefix = "BottomPlayer";
            xOffset = 350;
            yOffset = 12;
            tabIndex = 2;
            groupPhotoOrder = 1;
            groupPhotoYOffset = teamColorYOffset;
        }

        _UIControls.Add(controlPrefix + "Name", new UITextbox(_UIControls, xOffset + 20, teamColorYOffset + 20, _playerSetupBoxHeight, 25, "12ptBoldFont", 20, System.Drawing.Color.Black, System.Drawing.Color.FromArgb(255,System.Drawing.Color.FromArgb(246,121,0)), false, tabIndex, playerInfo.PlayerUsername));
        // The AI label overlays the name box, and the Human/AI buttons switch which of the two is
        // visible.
        _UIControls.Add(controlPrefix + "AIName", new UILabel(_UIControls, "Computer AI", "12ptBoldFont", xOffset + 20, teamColorYOffset + 20, System.Drawing.Color.Black, System.Drawing.Color.Black));
        _UIControls[controlPrefix + "AIName"].IsVisible = false;
        _UIControls.Add("Label" + controlPrefix + "Race", new UILabel(_UIControls, "Race:", "12ptBoldFont", xOffset + 20, teamColorYOffset + 50, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
        _UIControls.Add("Label" + controlPrefix + "TeamColor", new UILabel(_UIControls, "Team Color:", "12ptBoldFont", xOffset + 20, teamColorYOffset + 80, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
        _UIControls.Add("Label" + controlPrefix + "TurnPreference", new UILabel(_UIControls, "Turn Preference:", "12ptBoldFont", xOffset + 20, teamColorYOffset + 110, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
        _UIControls.Add("RadioButton" + controlPrefix + "1", new UIRadioButton(_UIControls, localPlayerTurnPreferenceRadioGroup, "1", xOffset + 30, teamColorYOffset + 135));
        _UIControls.Add("Label" + controlPrefix + "PlayerTurn1", new UILabel(_UIControls, "1st", "GeneralBoldFont", xOffset + 55, teamColorYOffset + 135 + 3, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
        _UIControls.Add("RadioButton" + controlPrefix + "2", new UIRadioButton(_UIControls, localPlayerTurnPreferenceRadioGroup, "2", xOffset + 110, teamColorYOffset + 135));
        _UIControls.Add("Label" + controlPrefix + "PlayerTurn2", new UILabel(_UIControls, "2nd", "GeneralBoldFont", xOffset + 135, teamColorYOffset + 135 + 3, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));
        _UIControls.Add("RadioButton" + controlPrefix + "0", new UIRadioButton(_UIControls, localPlayerTurnPreferenceRadioGroup, "0", xOffset + 30, teamColorYOffset + 160));
        _UIControls.Add("Label" + controlPrefix + "PlayerTurn0", new UILabel(_UIControls, "Don't Care", "GeneralBoldFont", xOffset + 55, teamColorYOffset + 160 + 3, System.Drawing.Color.Black, System.Drawing.Color.DarkGray));

        // Skirmish passes false for the demo flag that the internet version takes from
        // IsDemoPlayer.
        string[] raceNameList = Race.GetPlayableRaceNameList(true, false);
        Color[] colorList = _getValidColorsList();
        _UIControls.Add("StringPicker" + controlPrefix + "Race", new UIStringPicker(_UIControls, xOffset + 75, teamColorYOffset + 50, 90, "GeneralBoldFont", System.Drawing.Color.Black, System.Drawing.Color.Black, raceNameList, 0));
        _UIControls.Add("ColorPicker" + controlPrefix + "Color", new UIColorPicker(_UIControls, xOffset + 125, teamColorYOffset + 80, 30, colorList, groupPhotoOrder));
        // An empty RaceID keeps the picker's initial item. "Random" is chosen by that text, and
        // any other ID by its race's name.
        if (playerInfo.RaceID != "")
        {
            if (playerInfo.RaceID == "Random")
            {
                ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).ChooseItem(playerInfo.RaceID,false);
            }
            else
            {
                ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).ChooseItem(Race.GetRaceFromID(playerInfo.RaceID).Name, false);
            }
        }
        ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).ChooseItem(playerInfo.TeamColorScheme[2], false);

        _UIControls.Add("GroupPhoto" + controlPrefix, new UIGroupPhotoPreview(_UIControls, yOffset, groupPhotoYOffset, playerInfo.PlayerRole == PlayerRole.TopPlayer, _getRaceIDFromRaceName(_UIControls["StringPicker" + controlPrefix + "Race"].Value), _getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).ChosenColor), _modInfo.ReplacementColor, playerInfo.PlayerRole == PlayerRole.TopPlayer));

        // The top slot gets the ordinary handlers and starts on Don't Care.
        if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
        {
            ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).OnChange += new UIStringPicker.ChangeEventHandler(_updateTopPlayerRaceEvent);
            ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).OnChange += new UIColorPicker.ChangeEventHandler(_updateTopPlayerColorEvent);
            _topPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonTopPlayer0"], false);
        }
        else
        {
            ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).OnChange += new UIStringPicker.ChangeEventHandler(_updateBottomPlayerRaceEvent);
            ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).OnChange += new UIColorPicker.ChangeEventHandler(_updateBottomPlayerColorEvent);
            
            // In a skirmish, the bottom turn buttons are disabled and made to mirror the top: top
            // 1st selects bottom 2nd, top 2nd selects bottom 1st, and Don't Care selects Don't
            // Care. This hooks the top's buttons, which is why the top slot is set up first.
            if (_typeOfSetup == TypeOfSetup.Skirmish)
            {
                localPlayerTurnPreferenceRadioGroup.DisableButtons();
                _updateSkirmishTopPlayerDontCare();
                _UIControls["RadioButtonTopPlayer1"].OnClick += _updateSkirmishTopPlayerGoFirst;
                _UIControls["RadioButtonTopPlayer2"].OnClick += _updateSkirmishTopPlayerGoSecond;
                _UIControls["RadioButtonTopPlayer0"].OnClick += _updateSkirmishTopPlayerDontCare;
            }
        }
        // Rematch: race and colour are chosen again from the stored info, and the preview is set
        // directly. GetRaceFromID needs a real ID; info built by _startSkirmishGame holds resolved
        // IDs and never "Random".
        if (rematchSettings)
        {
            ((UIStringPicker)_UIControls["StringPicker" + controlPrefix + "Race"]).ChooseItem(Race.GetRaceFromID(playerInfo.RaceID).Name, false);
            ((UIColorPicker)_UIControls["ColorPicker" + controlPrefix + "Color"]).ChooseItem(playerInfo.TeamColorScheme[2], false);

            ((UIGroupPhotoPreview)_UIControls["GroupPhoto" + controlPrefix]).ChangeRace(Race.GetRaceFromName(_UIControls["StringPicker" + controlPrefix + "Race"].Value).ID, false);
            ((UIGroupPhotoPreview)_UIControls["GroupPhoto" + controlPrefix]).ChangeColor(playerInfo.TeamColorScheme, false);

            // Restores the saved turn preference. For the bottom slot this is the opposite of the
            // top's resolved order, because _startSkirmishGame stores the inverse.
            if (playerInfo.PlayerRole == PlayerRole.TopPlayer)
            {
                switch (playerInfo.TurnOrderPreference)
                {
                    case TurnOrderPreference.First:
                        _topPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonTopPlayer1"], false);
                        break;
                    case TurnOrderPreference.Second:
                        _topPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonTopPlayer2"], false);
                        break;
                    case TurnOrderPreference.DontCare:
                        _topPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonTopPlayer0"], false);
                        break;
                }
            }
            else
            {
                switch (playerInfo.TurnOrderPreference)
                {
                    case TurnOrderPreference.First:
                        _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer1"], false);
                        break;
                    case TurnOrderPreference.Second:
                        _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer2"], false);
                        break;
                    case TurnOrderPreference.DontCare:
                        _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer0"], false);
                        break;
                }
            }
        }
    }
    
    /// <summary>
    /// Updates the mouse state, then lets both containers handle it. Under a popup they still
    /// receive the input, with underPopup set, and the popup gets it last.
    /// </summary>
    private void _processMouse(bool underPopup)
    {
        _mouse.Update();        
        
        _UIControls.ProcessMouse(_mouse, underPopup);
        _UIMapControls.ProcessMouse(_mouse, underPopup);
        if (underPopup)
           _uiPopup.ProcessMouse(_mouse);
    }

    /// <summary>
    /// Buffered data is read before the immediate state, and KeysPressedNow is captured for this
    /// frame.
    /// </summary>
    private void _processKeyboard(bool underPopup)
    {
        _keyboard.UpdateBufferedData();
        _keyboard.Update();
        KeysPressedNow = _keyboard.KeysPressed;

        _UIControls.ProcessKeyboard(_keyboard, underPopup);
        _UIMapControls.ProcessKeyboard(_keyboard, underPopup);
        if (underPopup)
            _uiPopup.ProcessKeyboard(_keyboard);
    }

    /// <summary>
    /// Skips the frame if the scene cannot begin. The draw order decides what covers what:
    /// background tile, player widgets, map widgets, popup, then the optional FPS text at the top
    /// right.
    /// </summary>
    private void _renderStatusGraphicsLoop(bool showingPopup)
    {
        if (!Global.DrawingWrapper.SceneBegin(Color.Olive))
            return;

        Global.DrawingWrapper.SpriteBegin("SetupBackground");
        Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, 0, 0);

        Global.DrawingWrapper.SpriteEnd();

        _UIControls.Draw();
        _UIMapControls.Draw();
        

        if (showingPopup)
        {
            _uiPopup.Draw(true);
        }
        if (Global.ShowFPS)
        {
            Global.DrawingWrapper.FontBegin("GeneralFont");
            Global.DrawingWrapper.DrawText("FPS:  " + _fps.ToString(), 730, 1, System.Drawing.Color.Black);
            Global.DrawingWrapper.FontEnd();
        }

        Global.DrawingWrapper.SceneEnd();
    }

    /// <summary>
    /// Drains every queued network event while holding the queue lock, so DataRecieve waits until
    /// the drain ends. Keys are dispatched by name: setup strings, map, chat, the ready and
    /// begin-game handshake steps, the final BeginGame string, game over and logoff. A game-over or
    /// logoff breaks out of the loop and leaves any later events in the queue.
    /// </summary>
    private void _processDirectPlayEvents()
    {
        string key = "";
        string stateString = "";

        ClientRole keyPlayerRole = ClientRole.None;
        lock (GameStateQueueEvent.EventQueue)
        {
            while (GameStateQueueEvent.EventQueue.Count > 0)
            {
                GameStateQueueEvent eventToProcess = (GameStateQueueEvent)GameStateQueueEvent.EventQueue.Dequeue();
                key = eventToProcess.Key;
                stateString = eventToProcess.State;

                // Keys of "SetupTopPlayer" are taken as the challenger's; any other "Setup..."
                // suffix is taken as the challengee's.
                if (key.Length >= 5)
                {
                    if (key.Substring(0, 5) == "Setup")
                    {
                        if (key.Substring(5) == "TopPlayer")
                        {
                            keyPlayerRole = ClientRole.Challenger;
                        }
                        else
                        {
                            keyPlayerRole = ClientRole.Challengee;
                        }
                        CreateOrUpdateInternetPlayerSetupWidgetsFromStateString(keyPlayerRole, stateString);
                        // When the challenger changes anything, the challengee's Ready is cleared
                        // so it must confirm the new settings. The same happens for a map change
                        // below.
                        if (key.Substring(5) == "TopPlayer" && InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
                        {
                            ((UICheckbox)_UIControls["ReadyCheckbox"]).Uncheck();
                        }
                    }
                }
                if (key == "MapSetup")
                {
                    CreateOrUpdateChallengeeMapFromStateString(stateString);
                    if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
                    {
                        ((UICheckbox)_UIControls["ReadyCheckbox"]).Uncheck();
                    }
                }
                if (key == "Chat")
                {
                    ProcessChatMessage(stateString);
					Global.MakeWindowFlashAndBeepIfNotActive();
                }
                // Challenger side. "false" withdraws readiness and disables Start. An integer is
                // the challengee's handshake number, stored for the Start click to echo. Any other
                // text is ignored.
                if (key == "ChallengeeReady")
                {
                    int readyHandshakeID;
                    if (stateString == "false")
                    {
                        _UIControls["ReadyLabel"].Value = "Opponent is not yet ready";
                        _UIControls["ReadyLabel"].IsEnabled = false;
                        _UIControls["ReadyLabel"].XLocation = 620;
                        _UIControls["ButtonReady"].IsEnabled = false;
                        ShowSystemMessage("Your opponent is no longer ready to play.");
                    }
                    else if (int.TryParse(stateString, System.Globalization.NumberStyles.Integer, Global.NumFormatInfo, out readyHandshakeID))
                    {
                        _UIControls["ReadyLabel"].Value = "Opponent is ready!";
                        _UIControls["ReadyLabel"].IsEnabled = true;
                        _UIControls["ButtonReady"].IsEnabled = true;
                        _UIControls["ReadyLabel"].XLocation = 640;
                        _recievedStartGameHandshakeID = readyHandshakeID;
                        ShowSystemMessage("Your opponent is ready to play.  Press the \"Start\" button to begin!");
						Global.MakeWindowFlashAndBeepIfNotActive();
                    }
                }
                // Challengee side. The game goes on only if Ready is still checked and the echoed
                // number equals the current counter. Example: the challengee checks Ready (1),
                // unchecks it, then checks again (2); a Start sent with 1 arrives, fails the test,
                // Ready is cleared and the challenger is told to cancel.
                if (key == "BeginGameChallenger")
                {
                    int beginHandshakeID;
                    if (((UICheckbox)_UIControls["ReadyCheckbox"]).IsChecked && int.TryParse(stateString, System.Globalization.NumberStyles.Integer, Global.NumFormatInfo, out beginHandshakeID) && beginHandshakeID == _startGameHandshakeID)
                    {
                        ShowSystemMessage("Game Commencing -- Handling final handshaking...");
                        SendStateStringToGameServer("BeginGameChallengee", _recievedStartGameHandshakeID.ToString(), false);
                    }
                    else
                    {
                        ShowSystemMessage("Game Start cancelled -- Failed to synch with opponent...  (Try again -- this is usually due to a rare lag-induced timing issue.)");
                        ((UICheckbox)_UIControls["ReadyCheckbox"]).Uncheck();
                        SendStateStringToGameServer("CancelBeginGameChallengee", _recievedStartGameHandshakeID.ToString(), false);
                    }
                    Global.MakeWindowFlashAndBeepIfNotActive();
                }
                // Challenger side: the challengee refused, so the controls locked by Start are
                // released.
                if (key == "CancelBeginGameChallengee")
                {
                    _enableChallengerControlsOnStartCancel();
                }
                // Challenger side, final step. This client picks the random races, map and turn
                // order, packs them into the setup string and sends a BeginGame packet with the
                // first-mover flag. The game begins when a BeginGame string is received.
                if (key == "BeginGameChallengee")
                {
                    string gameSetupString = _packageUnratedGameSetupString();
                    bool challengerGoingFirst = _packagedChallengerGoingFirst;
                    NetworkPacket newPacket = new NetworkPacket();
                    newPacket.Write(GameMessageType.BeginGame);
                    newPacket.Write(gameSetupString);
                    newPacket.Write(challengerGoingFirst);
                    try
                    {
                        _gameClient.Send(newPacket, 0, Microsoft.DirectX.DirectPlay.SendFlags.Guaranteed | Microsoft.DirectX.DirectPlay.SendFlags.NoLoopback);
                    }
                    catch
                    {
                        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
                    }
                    newPacket.Dispose();
                    InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- SETUP: BeginGame: gameSetupString=" + gameSetupString);
                    ShowSystemMessage("Making final decisions and packaging game state for server and clients");
					Global.MakeWindowFlashAndBeepIfNotActive();
                }
                // The final string is parsed into _gameSetupInfo, which ends the loop.
                if (key == "BeginGame")
                {
                    _setupGameSetupInfoForInternetGame(stateString);
					Global.MakeWindowFlashAndBeepIfNotActive();

                }
                // Shows the game-over screen, then ends setup as Cancel. The received text is
                // shown when DidCancelInternetGame is false; otherwise a fixed cancel message is
                // shown. The break stops the drain, so events queued after this one stay in the
                // queue.
                if (key == "GameOver")
                {
                    InternetGameSettings.IsGameOver = true;
                    InternetGameSettings.InInternetGame = false;

                    GameOverInfo ginfo;
                    if (!InternetGameSettings.DidCancelInternetGame)
                    {
                        ginfo = new GameOverInfo(GameOverType.SetupCancel, stateString, stateString, null, GameInProgress.ThisGame, Player.Players);
                    }
                    else
                    {
                        ginfo = new GameOverInfo(GameOverType.SetupCancel, "You have cancelled the game.", "You have cancelled the game.", null, GameInProgress.ThisGame, Player.Players);
                    }
                    GameOverScreen gameOverScreen = new GameOverScreen(ginfo, _mouse, _keyboard);
                    gameOverScreen.RenderGameOverScreen();                    
                    _formResults = FormResults.Cancel;
                    _inLoop = false;
                    break;
                }
                // The other player left: shows who, marks the game over and ends setup as Cancel.
                if (key == "PlayerLoggedOff")
                {
                    InternetGameSettings.IsGameOver = true; 
                    string loggedOffUser = stateString;
                    GameOverInfo ginfo = new GameOverInfo(GameOverType.SetupCancel, loggedOffUser + " left or was disconnected.", loggedOffUser + " left or was disconnected.", null, GameInProgress.ThisGame, Player.Players);
                    GameOverScreen gameOverScreen = new GameOverScreen(ginfo, _mouse, _keyboard);
                    gameOverScreen.RenderGameOverScreen();                    
                    _formResults = FormResults.Cancel;
                    _inLoop = false;
					Global.MakeWindowFlashAndBeepIfNotActive();
                    break;
                }
                
                
            }
        }
    }

    /// <summary>
    /// Parses the 21-field string built by _packageUnratedGameSetupString, reading fields by
    /// position. Fields 0-4 are P1's ID, XP, name, race and colour, and 5-9 are the same for P2.
    /// Then come the map, two random races, the challenger ID, the game ID and six flags. Every
    /// numeric, hex, boolean and random-race field is checked first, so the later Parse calls
    /// cannot throw on them. Any bad field, or fewer than 21 pieces, leaves setup running
    /// unchanged.
    /// </summary>
    private void _setupGameSetupInfoForInternetGame(string gameSetupString)
    {
        string[] components = gameSetupString.Split(new char[] { '|' });
        if (components.Length < 21)
        {
            return;
        }
        int parsedInt;
        bool parsedBool;
        // Integer fields: both IDs, both XP values, the challenger ID and the game ID. Each value
        // is the text after the first '='.
        foreach (int index in new int[] { 0, 1, 5, 6, 13, 14 })
        {
            if (!int.TryParse(components[index].Substring(components[index].IndexOf("=") + 1), System.Globalization.NumberStyles.Integer, Global.NumFormatInfo, out parsedInt))
            {
                return;
            }
        }
        // Colour fields are parsed as hex.
        foreach (int index in new int[] { 4, 9 })
        {
            if (!int.TryParse(components[index].Substring(components[index].IndexOf("=") + 1), System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo, out parsedInt))
            {
                return;
            }
        }
        for (int index = 15; index <= 20; index++)
        {
            if (!bool.TryParse(components[index].Substring(components[index].IndexOf("=") + 1), out parsedBool))
            {
                return;
            }
        }
        // Both random races must exist in Race.Races, because their IDs are used below to pick
        // city terrain.
        if (Race.Races[components[11].Substring(components[11].IndexOf("=") + 1)] == null || Race.Races[components[12].Substring(components[12].IndexOf("=") + 1)] == null)
        {
            return;
        }
        int player1ID = int.Parse(components[0].Substring(components[0].IndexOf("=") + 1, components[0].Length - (components[0].IndexOf("=") + 1)), Global.NumFormatInfo);
        int player1XP = int.Parse(components[1].Substring(components[1].IndexOf("=") + 1, components[1].Length - (components[1].IndexOf("=") + 1)), Global.NumFormatInfo);
        string player1Username = components[2].Substring(components[2].IndexOf("=") + 1, components[2].Length - (components[2].IndexOf("=") + 1));
        string player1RaceID = components[3].Substring(components[3].IndexOf("=") + 1, components[3].Length - (components[3].IndexOf("=") + 1));
        Color[] player1TeamColor = _getTeamColorsFromChosenColor(Color.FromArgb(int.Parse(components[4].Substring(components[4].IndexOf("=") + 1, components[4].Length - (components[4].IndexOf("=") + 1)), System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo)));
        int player2ID = int.Parse(components[5].Substring(components[5].IndexOf("=") + 1, components[5].Length - (components[5].IndexOf("=") + 1)), Global.NumFormatInfo);
        int player2XP = int.Parse(components[6].Substring(components[6].IndexOf("=") + 1, components[6].Length - (components[6].IndexOf("=") + 1)), Global.NumFormatInfo);
        string player2Username = components[7].Substring(components[7].IndexOf("=") + 1, components[7].Length - (components[7].IndexOf("=") + 1));
        string player2RaceID = components[8].Substring(components[8].IndexOf("=") + 1, components[8].Length - (components[8].IndexOf("=") + 1));
        Color[] player2TeamColor = _getTeamColorsFromChosenColor(Color.FromArgb(int.Parse(components[9].Substring(components[9].IndexOf("=") + 1, components[9].Length - (components[9].IndexOf("=") + 1)), System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo)));
        string mapName = components[10].Substring(components[10].IndexOf("=") + 1, components[10].Length - (components[10].IndexOf("=") + 1));
        _randomRace1 = (Race)Race.Races[components[11].Substring(components[11].IndexOf("=") + 1, components[11].Length - (components[11].IndexOf("=") + 1))];
        _randomRace2 = (Race)Race.Races[components[12].Substring(components[12].IndexOf("=") + 1, components[12].Length - (components[12].IndexOf("=") + 1))];
        int challengerUserID = int.Parse(components[13].Substring(components[13].IndexOf("=") + 1, components[13].Length - (components[13].IndexOf("=") + 1)), Global.NumFormatInfo);
        int gameID = int.Parse(components[14].Substring(components[14].IndexOf("=") + 1));
        bool isRated = bool.Parse(components[15].Substring(components[15].IndexOf("=") + 1, components[15].Length - (components[15].IndexOf("=") + 1)));
        bool player1ChoseRandomRace = bool.Parse(components[16].Substring(components[16].IndexOf("=") + 1, components[16].Length - (components[16].IndexOf("=") + 1)));
        bool player2ChoseRandomRace = bool.Parse(components[17].Substring(components[17].IndexOf("=") + 1, components[17].Length - (components[17].IndexOf("=") + 1)));
        bool choseRandomMap = bool.Parse(components[18].Substring(components[18].IndexOf("=") + 1, components[18].Length - (components[18].IndexOf("=") + 1)));
        bool player1HasDemo = bool.Parse(components[19].Substring(components[19].IndexOf("=") + 1, components[19].Length - (components[19].IndexOf("=") + 1)));
        bool player2HasDemo = bool.Parse(components[20].Substring(components[20].IndexOf("=") + 1, components[20].Length - (components[20].IndexOf("=") + 1)));
        bool player1IsChallenger;
        // P1 is whoever moves first. If that is the challenger (the user IDs match), P1 fills the
        // top slot with First; otherwise P2 is the challenger, fills the top slot and gets Second.
        // Example: ChallengerUserID=42 with P1UserID=42 puts P1 on top as First.
        if (challengerUserID == player1ID)
        {
            player1IsChallenger = true;
        }
        else
        {
            player1IsChallenger = false;
        }

        if (player1IsChallenger)
        {
            _topPlayer = new GameSetupPlayerInfo(player1Username, PlayerRole.TopPlayer, player1HasDemo, player1RaceID, TurnOrderPreference.First, player1TeamColor, player1ID, player1XP, player1ChoseRandomRace, choseRandomMap);
            _bottomPlayer = new GameSetupPlayerInfo(player2Username, PlayerRole.BottomPlayer, player2HasDemo, player2RaceID, TurnOrderPreference.Second, player2TeamColor, player2ID, player2XP, player2ChoseRandomRace, choseRandomMap);
        }
        else
        {
            _topPlayer = new GameSetupPlayerInfo(player2Username, PlayerRole.TopPlayer, player2HasDemo, player2RaceID, TurnOrderPreference.Second, player2TeamColor, player2ID, player2XP, player2ChoseRandomRace, choseRandomMap);
            _bottomPlayer = new GameSetupPlayerInfo(player1Username, PlayerRole.BottomPlayer, player1HasDemo, player1RaceID, TurnOrderPreference.First, player1TeamColor, player1ID, player1XP, player1ChoseRandomRace, choseRandomMap);
        }
        // The rating comes from InternetGameSettings.isRated, and an unknown map name yields a
        // null Map.
        _gameSetupInfo = new GameSetupInfo(_modInfo.Name, _topPlayer, _bottomPlayer, InternetGameSettings.isRated, _getMapFromMapName(mapName), _randomRace1, _randomRace2, _typeOfSetup, null, false);

        // MapInfo's static capitol and city types are looked up by race ID plus "Capitol" or
        // "City", with Player1 meaning the first mover, as in _startSkirmishGame and
        // _loadGameDismiss.
        MapInfo.Player1CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[player1RaceID + "Capitol"];
        MapInfo.Player1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[player1RaceID + "City"];
        MapInfo.Player2CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[player2RaceID + "Capitol"];
        MapInfo.Player2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[player2RaceID + "City"];
        MapInfo.Random1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_randomRace1.ID + "City"];
        MapInfo.Random2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_randomRace2.ID + "City"];

        _inLoop = false;
        _formResults = FormResults.PlayGame;

        // Network games carry the chat history into the next screen; other kinds drop it.
        if (_typeOfSetup == TypeOfSetup.NetworkUnrated || _typeOfSetup == TypeOfSetup.NetworkRated)
        {
            InternetGameSettings.ChatHistory = new UITextarea.UITextAreaLineHistory(((UITextarea)_UIControls["Historybox"]).MessageHistory);
        }
        else
        {
            InternetGameSettings.ChatHistory = null;
        }
    }

    /// <summary>
    /// Decides from the two turn-button groups ("1" first, "2" second, "0" don't care). Equal
    /// choices, including both wanting first, go to a coin flip, where Random.Next(1, 3) returns 1
    /// or 2. Otherwise a non-zero choice by the top player decides; if the top does not care, the
    /// bottom's choice decides it the opposite way. Example: top "0" and bottom "2" give true; top
    /// "2" and bottom "1" give false.
    /// </summary>
    private bool _isChallengerGoingFirst()
    {
        bool challengerGoingFirst = true;
        if (_topPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value == _bottomPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value)
        {
            int coinFlip = Global.Random.Next(1, 3);
            if (coinFlip == 1)
            {
                challengerGoingFirst = true;
            }
            else
            {
                challengerGoingFirst = false;
            }
        }
        else
        {
            if (_topPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value != "0")
            {
                if (_topPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value == "1")
                {
                    challengerGoingFirst = true;
                }
                else
                {
                    challengerGoingFirst = false;
                }
            }
            else
            {
                if (_bottomPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value == "1")
                {
                    challengerGoingFirst = false;
                }
                else
                {
                    challengerGoingFirst = true;
                }
            }
        }
        return challengerGoingFirst;
    }

    /// <summary>
    /// Builds the final setup string on the challenger. It resolves Random races, decides turn
    /// order, picks two further random races and a map, and writes the fields in the fixed order
    /// _setupGameSetupInfoForInternetGame reads. P1 is the first mover, so which slot is written
    /// first depends on the preferences or the coin flip.
    /// </summary>
    private string _packageUnratedGameSetupString()
    {
        // Demo flags are read back from the hidden HasDemo labels, so those labels must exist for
        // both slots.
        bool p1HasDemo = bool.Parse(((UILabel)_UIControls["TopPlayerHasDemo"]).Value);
        bool p2HasDemo = bool.Parse(((UILabel)_UIControls["BottomPlayerHasDemo"]).Value);
        string report = "";
        string player = "TopPlayer";
        bool challengerGoingFirst = true;
        GameSetupPlayerInfo playerInfo = _topPlayer;

        Race firstPlayerRace;
        Race secondPlayerRace;
        bool firstPlayerHasDemo = false;
        bool secondPlayerHasDemo = false;

        string firstPlayerRaceName = _UIControls["StringPickerTopPlayerRace"].Value;
        string secondPlayerRaceName = _UIControls["StringPickerBottomPlayerRace"].Value;

        bool choseRandomRace1 = false;
        bool choseRandomRace2 = false;
        bool choseRandomMap = false;
        bool tempChoseRandom1 = false;

        // A Random top race avoids the bottom's concrete race; if both are Random, the top race is
        // drawn freely and the bottom then avoids it. Each draw passes that player's own demo
        // flag.
        if (firstPlayerRaceName == "Random")
        {
            tempChoseRandom1 = true;
            if (secondPlayerRaceName != "Random")
            {
                firstPlayerRaceName = Race.ChooseRandomRaceNotInList(new Race[] { (Race)Race.Races[Race.GetRaceFromName(secondPlayerRaceName).ID] }, p1HasDemo).Name;
            }
            else
            {
                firstPlayerRaceName = Race.ChooseRandomRaceNotInList(new Race[] { }, p1HasDemo).Name;
            }
        }

        bool tempChoseRandom2 = false;
        if (secondPlayerRaceName == "Random")
        {
            tempChoseRandom2 = true;
            secondPlayerRaceName = Race.ChooseRandomRaceNotInList(new Race[] { (Race)Race.Races[Race.GetRaceFromName(firstPlayerRaceName).ID] }, p2HasDemo).Name;
        }

        // If both preferences match, this is a coin flip. Its result is kept so the BeginGame
        // packet's first-mover flag matches the order written into the string.
        challengerGoingFirst = _isChallengerGoingFirst();
        _packagedChallengerGoingFirst = challengerGoingFirst;
        // Races, random-choice flags and demo flags are swapped as a set, so the first-prefixed
        // values describe the first mover.
        if (challengerGoingFirst)
        {
            player = "TopPlayer";
            playerInfo = _topPlayer;
            firstPlayerRace = (Race)Race.Races[_getRaceIDFromRaceName(firstPlayerRaceName)];
            secondPlayerRace = (Race)Race.Races[_getRaceIDFromRaceName(secondPlayerRaceName)];
            choseRandomRace1 = tempChoseRandom1;
            choseRandomRace2 = tempChoseRandom2;
            firstPlayerHasDemo = p1HasDemo;
            secondPlayerHasDemo = p2HasDemo;
        }
        else
        {
            player = "BottomPlayer";
            playerInfo = _bottomPlayer;
            firstPlayerRace = (Race)Race.Races[_getRaceIDFromRaceName(secondPlayerRaceName)];
            secondPlayerRace = (Race)Race.Races[_getRaceIDFromRaceName(firstPlayerRaceName)];
            choseRandomRace1 = tempChoseRandom2;
            choseRandomRace2 = tempChoseRandom1;
            firstPlayerHasDemo = p2HasDemo;
            secondPlayerHasDemo = p1HasDemo;
        }
        bool forceThreePlayerStyleRandomization = false;

        // If either player has the demo flag, both extra races use that flag in their draw. Random
        // race 2 avoids both players and random race 1.
        if (firstPlayerHasDemo || secondPlayerHasDemo)
        {
            forceThreePlayerStyleRandomization = true;
        }

        Race random1Race = Race.ChooseRandomRaceNotInList(new Race[] { firstPlayerRace, secondPlayerRace }, forceThreePlayerStyleRandomization);
        Race random2Race = Race.ChooseRandomRaceNotInList(new Race[] { firstPlayerRace, secondPlayerRace, random1Race }, forceThreePlayerStyleRandomization);

        report = report + "P1UserID=" + playerInfo.UserID.ToString() + "|";
        report = report + "P1XP=" + playerInfo.XP.ToString() + "|";
        report = report + "P1Username=" + _UIControls[player + "Name"].Value + "|";
        report = report + "P1Race=" + firstPlayerRace.ID + "|";
		report = report + "P1Color=" + Global.TurnColorIntoHexString(((UIColorPicker)_UIControls["ColorPicker" + player + "Color"]).ChosenColor) + "|";

        // Switches the widget prefix to the other slot for the P2 fields.
        if (player == PlayerRole.BottomPlayer.ToString())
        {
            player = "TopPlayer";
            playerInfo = _topPlayer;
        }
        else
        {
            player = "BottomPlayer";
            playerInfo = _bottomPlayer;
        }
        report = report + "P2UserID=" + playerInfo.UserID.ToString() + "|";
        report = report + "P2XP=" + playerInfo.XP.ToString() + "|";
        report = report + "P2Username=" + _UIControls[player + "Name"].Value + "|";
        report = report + "P2Race=" + secondPlayerRace.ID + "|";
		report = report + "P2Color=" + Global.TurnColorIntoHexString(((UIColorPicker)_UIControls["ColorPicker" + player + "Color"]).ChosenColor) + "|";

        string mapName = _UIMapControls["StringPickerMaps"].Value;
        // A Random map is resolved here, so both clients receive the same concrete map name.
        if (mapName == "Random")
        {
            choseRandomMap = true;
            mapName = _modInfo.GetNameOfRandomMapForLevel(10);
        }
        report = report + "MapName=" + mapName + "|";
        report = report + "Random1Race=" + random1Race.ID + "|";
        report = report + "Random2Race=" + random2Race.ID + "|";
        // The top slot belongs to the challenger, so its ID lets the receiver place P1 and P2.
        report = report + "ChallengerUserID=" + _topPlayer.UserID.ToString() + "|";
        report = report + "GameID=" + InternetGameSettings.DestinationGameID.ToString() + "|";       
        if (InternetGameSettings.isRated)
        {
            report = report + "IsRated=true|";
        }
        else
        {
            report = report + "IsRated=false|";
        }
        report = report + "P1ChoseRandomRace=" + choseRandomRace1.ToString() + "|";
        report = report + "P2ChoseRandomRace=" + choseRandomRace2.ToString() + "|";
        report = report + "ChoseRandomMap=" + choseRandomMap.ToString() + "|";
        report = report + "P1HasDemo=" + firstPlayerHasDemo.ToString() + "|";
        report = report + "P2HasDemo=" + secondPlayerHasDemo.ToString();
        return report;
    }

    /// <summary>
    /// Returns the Primary colour of each scheme in scheme order, so index i of the picker list
    /// matches scheme i.
    /// </summary>
    private Color[] _getValidColorsList()
    {
        Color[][] allScheme = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColors;

        Color[][] availableSchemes = allScheme;

        Color[] validColorsList = new Color[availableSchemes.Length];
        Color[] colorScheme;
        for (int i = 0; i <= availableSchemes.GetUpperBound(0); i++)
        {
            colorScheme = availableSchemes[i];
            validColorsList[i] = colorScheme[(int)Unit.PlayerColorTypes.Primary];
        }
        return validColorsList;
    }

    /// <summary>
    /// Finds the first scheme whose Primary equals the colour. A colour that matches none falls
    /// back to scheme 0 instead of failing.
    /// </summary>
    private Color[] _getTeamColorsFromChosenColor(Color chosenColor)
    {
        Color[][] allScheme = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColors;
        
        for (int i = 0; i <= allScheme.GetUpperBound(0); i++)
        {
            if (allScheme[i][(int)Unit.PlayerColorTypes.Primary].Equals(chosenColor))
            {
                return allScheme[i];
            }
        }
        return allScheme[0];
    }

    /// <summary>
    /// Exact name match over the mod's maps. "Random" and unknown names give null, which the
    /// display treats as the random entry.
    /// </summary>
    private MapInfo _getMapFromMapName(string mapName)
    {
        for (int i = 0; i <= _modInfo.Maps.GetUpperBound(0); i++)
        {
            if (_modInfo.Maps[i].Name == mapName)
            {
                return _modInfo.Maps[i];
            }
        }
        return null;
    }

    private void _updatePlayerCityTypes()
    {
    }

    /// <summary>
    /// Offline, once the bottom picker exists, the two slots may not share a colour. A clash steps
    /// the top picker once more in the direction the user moved, and the preview is not updated in
    /// that step. In internet games, or before the other picker exists, the preview follows the
    /// picker at once, and the challengee's Ready gating handles clashes instead.
    /// </summary>
    private void _updateTopPlayerColor(bool selectedNextItem, bool showAnimation)
    {
        if (!InternetGameSettings.InInternetGame && _UIControls.Controls.Contains("ColorPickerBottomPlayerColor"))
        {
            if (((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor.Equals(((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor))
            {
                if (selectedNextItem)
                {
                    ((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChooseNextItem();
                }
                else
                {
                    ((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChoosePreviousItem();
                }
            }
            else
            {
                ((UIGroupPhotoPreview)_UIControls["GroupPhotoTopPlayer"]).ChangeColor(_getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor), showAnimation);
            }
        }
        else
        {
            ((UIGroupPhotoPreview)_UIControls["GroupPhotoTopPlayer"]).ChangeColor(_getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor), showAnimation);
        }
    }

    /// <summary>
    /// Same rule as the top colour update, applied to the bottom picker.
    /// </summary>
    private void _updateBottomPlayerColor(bool selectedNextItem, bool showAnimation)
    {
        if (!InternetGameSettings.InInternetGame && _UIControls.Controls.Contains("ColorPickerTopPlayerColor"))
        {
            if (((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor.Equals(((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor))
            {
                if (selectedNextItem)
                {
                    ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChooseNextItem();
                }
                else
                {
                    ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChoosePreviousItem();
                }
            }
            else
            {
                ((UIGroupPhotoPreview)_UIControls["GroupPhotoBottomPlayer"]).ChangeColor(_getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor), showAnimation);
            }
        }
        else
        {
            ((UIGroupPhotoPreview)_UIControls["GroupPhotoBottomPlayer"]).ChangeColor(_getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor), showAnimation);
        }
    }

    /// <summary>
    /// Shows the picked race in the preview, with "Random" passed through as its own ID. The
    /// direction flag is not used.
    /// </summary>
    private void _updateTopPlayerRace(bool selectedNextItem, bool showAnimation)
    {
        ((UIGroupPhotoPreview)_UIControls["GroupPhotoTopPlayer"]).ChangeRace(_getRaceIDFromRaceName(_UIControls["StringPickerTopPlayerRace"].Value), showAnimation);
    }

    private void _updateBottomPlayerRace(bool selectedNextItem, bool showAnimation)
    {
        ((UIGroupPhotoPreview)_UIControls["GroupPhotoBottomPlayer"]).ChangeRace(_getRaceIDFromRaceName(_UIControls["StringPickerBottomPlayerRace"].Value), showAnimation);
    }    

    /// <summary>
    /// Displays whatever the map picker holds, with the map's description, or the random-map text
    /// when no map matches.
    /// </summary>
    private void _changeDisplayedMap(bool selectedNextItem, bool showAnimation)
    {
        _displayedMap = _getMapFromMapName( _UIMapControls["StringPickerMaps"].Value);
        ((UIMiniMap)_UIMapControls["UIMiniMap"]).ChangeMap(_displayedMap, showAnimation);
        if (_displayedMap != null)
        {
            ((UIFadingLabel)_UIMapControls["UIMapDescription"]).ChangeText(_displayedMap.Description, showAnimation);
        }
        else
        {
            ((UIFadingLabel)_UIMapControls["UIMapDescription"]).ChangeText("Selects a random map.", showAnimation);
        }
    }

    /// <summary>
    /// Same display, but from a given name; it also moves the picker to that name and is used for
    /// the first display.
    /// </summary>
    private void _changeDisplayedMap(string mapName, bool showAnimation)
    {
        _displayedMap = _getMapFromMapName(mapName);


        ((UIMiniMap)_UIMapControls["UIMiniMap"]).ChangeMap(_displayedMap, showAnimation);
        if (_displayedMap != null)
        {
            ((UIFadingLabel)_UIMapControls["UIMapDescription"]).ChangeText(_displayedMap.Description, showAnimation);
        }
        else
        {
            ((UIFadingLabel)_UIMapControls["UIMapDescription"]).ChangeText("Selects a random map.", showAnimation);
        }
        ((UIStringPicker)_UIMapControls["StringPickerMaps"]).ChooseItem(mapName, showAnimation);
    }	

    /// <summary>
    /// Challenger only: shows the change, then broadcasts the new MapName.
    /// </summary>
    private void _changeDisplayedMapForUnrankedChallengerPlayer(bool selectedNextItem, bool showAnimation)
    {
        _changeDisplayedMap(selectedNextItem, showAnimation);
        SendStateStringToGameServer("MapSetup", TurnMapSetupInfoIntoStateString());
    }

    /// <summary>
    /// Locks the challenger's choices while the handshake is in flight, so they cannot change
    /// before the packaged string is built.
    /// </summary>
    private void _disableChallengerControlsOnStartPress()
    {
        ShowSystemMessage("Starting game -- Synching with opponent...");

        _UIMapControls["StringPickerMaps"].IsEnabled = false;
        _UIControls["StringPickerTopPlayerRace"].IsEnabled = false;
        _UIControls["ColorPickerTopPlayerColor"].IsEnabled = false;
        _topPlayerTurnPreferenceRadioGroup.DisableButtons();
        _UIControls["ButtonReady"].IsEnabled = false;
        _UIControls["ButtonCancel"].IsEnabled = false;
    }

    /// <summary>
    /// Reverses the Start lock after the challengee cancels.
    /// </summary>
    private void _enableChallengerControlsOnStartCancel()
    {
        if (_UIControls == null)
        {
            return;
        }
        ShowSystemMessage("Game Start cancelled -- Failed to synch with opponent...  (Try again -- this is usually due to a rare lag-induced timing issue.)");

        if (_UIControls.Controls.Contains("UIMiniMap")) //hacky - seems that when the host leaves, without the check, it causes an error
        {
            _UIControls["UIMiniMap"].IsEnabled = true;
        }
        if (_UIControls.Controls.Contains("StringPickerTopPlayerRace")) //hacky - seems that when the host leaves, without the check, it causes an error
        {
            _UIControls["StringPickerTopPlayerRace"].IsEnabled = true;
        }
        if (_UIControls.Controls.Contains("ColorPickerTopPlayerColor")) //hacky - seems that when the host leaves, without the check, it causes an error
        {
            _UIControls["ColorPickerTopPlayerColor"].IsEnabled = true;
        }
        _topPlayerTurnPreferenceRadioGroup.EnableButtons();
        if (_UIControls.Controls.Contains("ButtonReady")) //hacky - seems that when the host leaves, without the check, it causes an error
        {
            _UIControls["ButtonReady"].IsEnabled = true;
        }
        if (_UIControls.Controls.Contains("ButtonCancel")) //hacky - seems that when the host leaves, without the check, it causes an error
        {
            _UIControls["ButtonCancel"].IsEnabled = true;
        }
    }

    /// <summary>
    /// Shows the AI label in place of the bottom name box. _startSkirmishGame separately names the
    /// bottom player "Computer AI" when AI is selected.
    /// </summary>
    private void _makeBottomPlayerAIPlayerForSkirmish()
    {
        _UIControls["BottomPlayerName"].IsVisible = false;
        _UIControls["BottomPlayerAIName"].IsVisible = true;
    }

    private void _makeBottomPlayerHumanPlayerForSkirmish()
    {
        _UIControls["BottomPlayerName"].IsVisible = true;
        _UIControls["BottomPlayerAIName"].IsVisible = false;
    }

    /// <summary>
    /// The challenger's Start: locks its controls and echoes the last handshake number received
    /// with ChallengeeReady, which the challengee checks against its counter.
    /// </summary>
    private void _beginUnratedStartGameHandshake()
    {
        _disableChallengerControlsOnStartPress();
        SendStateStringToGameServer("BeginGameChallenger", _recievedStartGameHandshakeID.ToString(), false);
    }
    /// <summary>
    /// The Send button calls the chat textbox's Submit rather than sending directly.
    /// </summary>
    private void _submitChatbox()
    {
        ((UITextbox)_UIControls["Chatbox"]).Submit();
    }
    private void _localEchoChatMessage(string submittedText)
    {
        ((UITextarea)_UIControls["Historybox"]).AddMessage("Local:  " + submittedText, System.Drawing.Color.White);
    }

    /// <summary>
    /// Colours the line with this client's own team Highlight, as ProcessChatMessage does for the
    /// sender on the other side. It then clears the box, echoes the line locally and sends
    /// "Username=...|Message=..." without asking the server to store it.
    /// </summary>
    private void _sendChatMessage(string submittedText)
    {
        Color chosenColor;
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
        {
            chosenColor = ((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor;
        }
        else
        {
            chosenColor = ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor;
        }
        for (int j = 0; j <= _modInfo.PlayerColors.GetUpperBound(0); j++)
        {
            if (_modInfo.PlayerColors[j][(int)Unit.PlayerColorTypes.Primary] == chosenColor)
            {
                chosenColor = _modInfo.PlayerColors[j][(int)Unit.PlayerColorTypes.Highlight];
                break;
            }
        }
        ((UITextbox)_UIControls["Chatbox"]).Value = "";
        ((UITextarea)_UIControls["Historybox"]).AddMessage(InternetGameSettings.Username + ":  " + submittedText, chosenColor);
        SendStateStringToGameServer("Chat", "Username=" + InternetGameSettings.Username + "|Message=" + submittedText, false);
    }

    /// <summary>
    /// Skirmish mirror for the bottom slot: top first selects bottom second, top second selects
    /// bottom first, and Don't Care selects Don't Care. Each select passes true.
    /// </summary>
    private void _updateSkirmishTopPlayerGoFirst()
    {
        _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer2"], true);
    }

    private void _updateSkirmishTopPlayerGoSecond()
    {
        _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer1"], true);
    }

    private void _updateSkirmishTopPlayerDontCare()
    {
        _bottomPlayerTurnPreferenceRadioGroup.SelectButton((UIRadioButton)_UIControls["RadioButtonBottomPlayer0"], true);
    }
    /// <summary>
    /// Every turn-button handler on the internet screen resends the full local setup string. The
    /// string reads the currently selected button, so the top and bottom variants behave alike.
    /// </summary>
    private void _updateUnrankedTopPlayerGoFirst()
    {
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo)); 
    }

    private void _updateUnrankedTopPlayerGoSecond()
    {
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));      
    }

    private void _updateUnrankedTopPlayerDontCare()
    {
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));      
    }

    private void _updateUnrankedBottomPlayerGoFirst()
    {
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));      
    }

    private void _updateUnrankedBottomPlayerGoSecond()
    {
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));      
    }

    private void _updateUnrankedBottomPlayerDontCare()
    {
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));      
    }

    /// <summary>
    /// Local race change: updates this client's preview, then resends.
    /// </summary>
    private void _updateUnrankedLocalPlayerRaceEvent(bool selectedNextItem)
    {
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
        {
            _updateTopPlayerRace(selectedNextItem, true);
        }
        else
        {
            _updateBottomPlayerRace(selectedNextItem, true);
        }
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));
    }

    /// <summary>
    /// Local colour change: updates the preview, and on the challengee re-evaluates Ready before
    /// resending. A match disables Ready and shows the warning; otherwise Ready is enabled again.
    /// </summary>
    private void _updateUnrankedLocalPlayerColorEvent(bool selectedNextItem)
    {
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challenger)
        {
            _updateTopPlayerColor(selectedNextItem, true);
        }
        else
        {
            _updateBottomPlayerColor(selectedNextItem, true);
        }
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee && _UIControls["ReadyCheckbox"] != null)
        {
            if (_UIControls["ColorPickerTopPlayerColor"] != null && ((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor == ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor)
            {
                ((UICheckbox)_UIControls["ReadyCheckbox"]).IsEnabled = false;
                _UIControls["ColorDupeLabel"].IsVisible = true;
            }
            else
            {
                ((UICheckbox)_UIControls["ReadyCheckbox"]).IsEnabled = true;
                _UIControls["ColorDupeLabel"].IsVisible = false;
            }
        }
        SendStateStringToGameServer("Setup" + LocalInternetPlayerPlacementString, TurnInternetPlayerSetupInfoIntoStateString(LocalInternetPlayerInfo));
    }

    /// <summary>
    /// Remote race change from a received string: updates the preview only, with no resend.
    /// </summary>
    private void _updateUnrankedRemotePlayerRaceEvent(bool selectedNextItem)
    {
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
        {
            _updateTopPlayerRace(selectedNextItem, true);
        }
        else
        {
            _updateBottomPlayerRace(selectedNextItem, true);
        }
    }

    /// <summary>
    /// Remote colour change. On the challengee the top slot is the remote one, and Ready is gated
    /// on a colour match; the challenger only updates the bottom preview.
    /// </summary>
    private void _updateUnrankedRemotePlayerColorEvent(bool selectedNextItem)
    {
        if (InternetGameSettings.ClientRoleInGame == ClientRole.Challengee)
        {
            _updateTopPlayerColor(selectedNextItem, true);
            if (_UIControls["ColorPickerTopPlayerColor"] != null && ((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor == ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor)
            {
                ((UICheckbox)_UIControls["ReadyCheckbox"]).IsEnabled = false;
                _UIControls["ColorDupeLabel"].IsVisible = true;
            }
            else
            {
                ((UICheckbox)_UIControls["ReadyCheckbox"]).IsEnabled = true;
                _UIControls["ColorDupeLabel"].IsVisible = false;
            }
        }
        else
        {
            _updateBottomPlayerColor(selectedNextItem, true);
        }
    }

    /// <summary>
    /// The challengee checks Ready: the counter rises so every ready announcement carries a new
    /// number, the challenger is told, and the bottom slot's controls lock until Ready is cleared.
    /// </summary>
    private void _sendUnratedReadyMessageToChallenger()
    {
        _startGameHandshakeID++;
        SendStateStringToGameServer("ChallengeeReady", _startGameHandshakeID.ToString(), false);
        ((UIStringPicker)_UIControls["StringPickerBottomPlayerRace"]).Disable();
        ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).Disable();
        _bottomPlayerTurnPreferenceRadioGroup.DisableButtons();
        ShowSystemMessage("You are now ready to play!  The game will begin when the player clicks the \"OK\" button!");
    }

    /// <summary>
    /// The challengee clears Ready: sends "false" and unlocks the bottom slot's controls.
    /// </summary>
    private void _sendUnratedNotReadyMessageToChallenger()
    {
        SendStateStringToGameServer("ChallengeeReady", "false", false);
        ((UIStringPicker)_UIControls["StringPickerBottomPlayerRace"]).Enable();
        ((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).Enable();
        _bottomPlayerTurnPreferenceRadioGroup.EnableButtons();
        ShowSystemMessage("You are no longer ready.  (You must check the \"Ready\" checkbox again before your opponent can start the game.)");
    }

    /// <summary>
    /// The skirmish picker handlers forward to the update methods with animation on.
    /// </summary>
    private void _updateTopPlayerColorEvent(bool selectedNextItem)
    {
        _updateTopPlayerColor(selectedNextItem, true);
    }

    private void _updateBottomPlayerColorEvent(bool selectedNextItem)
    {
        _updateBottomPlayerColor(selectedNextItem, true);
    }

    private void _updateTopPlayerRaceEvent(bool selectedNextItem)
    {
        _updateTopPlayerRace(selectedNextItem, true);
    }

    private void _updateBottomPlayerRaceEvent(bool selectedNextItem)
    {
        _updateBottomPlayerRace(selectedNextItem, true);
    }

    private void _changeDisplayedMapEvent(bool selectedNextItem)
    {
        _changeDisplayedMap(selectedNextItem, true);
    }

    private void _changeDisplayedMapForUnrankedChallengerPlayerEvent(bool selectedNextItem)
    {
        _changeDisplayedMapForUnrankedChallengerPlayer(selectedNextItem, true);
    }

    /// <summary>
    /// Ends setup as Cancel, tells the server this player left when in an internet game, and drops
    /// the saved chat history.
    /// </summary>
    private void _cancelGameSetup()
    {
        _formResults = FormResults.Cancel;
        _inLoop = false;
        if (InternetGameSettings.InInternetGame)
        {
            InternetGameSettings.SendSetupLogoffMessage();
        }
        InternetGameSettings.ChatHistory = null;
    }

    /// <summary>
    /// Builds both skirmish players from the widgets. Names must be non-empty and differ; otherwise
    /// a popup explains and setup continues. Turn order comes from the top's buttons, with a coin
    /// flip for Don't Care, and the bottom gets the opposite. Random races are resolved so the two
    /// players differ, the map is resolved if Random, two extra races avoid both players and each
    /// other, and MapInfo's static terrain types are set with Player1 meaning the first mover.
    /// </summary>
    private void _startSkirmishGame()
    {
        if (_UIControls["TopPlayerName"].Value == "" || _UIControls["BottomPlayerName"].Value == "" || _UIControls["TopPlayerName"].Value == _UIControls["BottomPlayerName"].Value)
        {
            _uiPopup = new UIInfoPopup(new System.Drawing.Size(300, _playerSetupBoxHeight), "You must enter a unique name for each player.", "PopupTemplate", new System.Drawing.Size(40, 40));
            ((UIInfoPopup)_uiPopup).OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
            _showingPopup = true;
        } 
        else
        {
            bool vsAI = false;
            if (_skirmishOpponentRadioGroup.SelectedUIRadioButton.Value == "AI")
                vsAI = true;

            string tempName;
            string tempRaceName;
            TurnOrderPreference tempTurnOrder = GameSetup.TurnOrderPreference.First;
            // The bottom buttons mirror the top in skirmish, so only the top group is read. A
            // value other than the three codes leaves First.
            switch (_topPlayerTurnPreferenceRadioGroup.SelectedUIRadioButton.Value)
            {
                case "1":
                    tempTurnOrder = GameSetup.TurnOrderPreference.First;
                    break;
                case "2":
                    tempTurnOrder = GameSetup.TurnOrderPreference.Second;
                    break;
                case "0":
                    int coinFlip = Global.Random.Next(1, 3);
                    if (coinFlip == 1)
                    {
                        tempTurnOrder = GameSetup.TurnOrderPreference.First;
                    }
                    else
                    {
                        tempTurnOrder = GameSetup.TurnOrderPreference.Second;
                    }
                    break;
            }

            Color[] tempTeamColorScheme;
            bool choseRandomMap = false;
            string mapName = _UIMapControls["StringPickerMaps"].Value;
            int mapLevel = -1; 
            if (mapName == "Random")
            {
                choseRandomMap = true;
                mapName = _modInfo.GetNameOfRandomMapForLevel(mapLevel);
            }


            tempName = _UIControls["TopPlayerName"].Value;
            tempRaceName = _UIControls["StringPickerTopPlayerRace"].Value;
            tempTeamColorScheme = _getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPickerTopPlayerColor"]).ChosenColor);
            bool tempRaceRandom = false;
            // A Random top race avoids the bottom's concrete race; if the bottom is also Random,
            // any race may be drawn. The bottom is resolved afterwards, avoiding the top's result.
            if (tempRaceName == "Random")
            {
                tempRaceRandom = true;
                if (_UIControls["StringPickerBottomPlayerRace"].Value != "Random")
                {
                    tempRaceName = Race.ChooseRandomRaceNotInList(new Race[] { (Race)Race.Races[Race.GetRaceFromName(_UIControls["StringPickerBottomPlayerRace"].Value).ID] }, false).Name;
                }
                else
                {
                    tempRaceName = Race.ChooseRandomRaceNotInList(new Race[] { }, false).Name;
                }
            }
            _topPlayer = new GameSetupPlayerInfo(tempName, PlayerRole.TopPlayer, false, Race.GetRaceFromName(tempRaceName).ID, tempTurnOrder, tempTeamColorScheme, -1, -1, tempRaceRandom, choseRandomMap);

            tempName = _UIControls["BottomPlayerName"].Value;
            tempRaceName = _UIControls["StringPickerBottomPlayerRace"].Value;
            // The bottom gets the opposite order of the top, so tempTurnOrder now holds the
            // bottom's order.
            if (tempTurnOrder == TurnOrderPreference.First)
            {
                tempTurnOrder = TurnOrderPreference.Second;
            }
            else
            {
                tempTurnOrder = TurnOrderPreference.First;
            }
            tempTeamColorScheme = _getTeamColorsFromChosenColor(((UIColorPicker)_UIControls["ColorPickerBottomPlayerColor"]).ChosenColor);
            tempRaceRandom = false;

            if (tempRaceName == "Random")
            {
                tempRaceRandom = true;
                tempRaceName = Race.ChooseRandomRaceNotInList(new Race[] { (Race)Race.Races[_topPlayer.RaceID] }, false).Name;
            }

            // In AI mode the textbox value is replaced by "Computer AI".
            if (vsAI)
            {
                tempName = "Computer AI";
            }
            _bottomPlayer = new GameSetupPlayerInfo(tempName, PlayerRole.BottomPlayer, false, Race.GetRaceFromName(tempRaceName).ID, tempTurnOrder, tempTeamColorScheme, -1, -1, tempRaceRandom, choseRandomMap);

            Race firstPlayerRace;
            Race secondPlayerRace;

            // Bottom second means top first. Example: the top picks "2", so the top is Second and
            // the bottom First; this test fails, and the bottom's race becomes Player1's terrain.
            if (tempTurnOrder == TurnOrderPreference.Second)
            {
                firstPlayerRace = (Race)Race.Races[_topPlayer.RaceID];
                secondPlayerRace = (Race)Race.Races[_bottomPlayer.RaceID];
                MapInfo.Player1CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_topPlayer.RaceID + "Capitol"];
                MapInfo.Player1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_topPlayer.RaceID + "City"];
                MapInfo.Player2CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_bottomPlayer.RaceID + "Capitol"];
                MapInfo.Player2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_bottomPlayer.RaceID + "City"];
            }
            else
            {
                firstPlayerRace = (Race)Race.Races[_bottomPlayer.RaceID];
                secondPlayerRace = (Race)Race.Races[_topPlayer.RaceID];
                MapInfo.Player1CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_bottomPlayer.RaceID + "Capitol"];
                MapInfo.Player1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_bottomPlayer.RaceID + "City"];
                MapInfo.Player2CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_topPlayer.RaceID + "Capitol"];
                MapInfo.Player2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_topPlayer.RaceID + "City"];
            }

            // Random race 2 also avoids random race 1. Both are kept on the instance and passed
            // into GameSetupInfo.
            _randomRace1 = Race.ChooseRandomRaceNotInList(new Race[] { firstPlayerRace, secondPlayerRace }, false);
            _randomRace2 = Race.ChooseRandomRaceNotInList(new Race[] { firstPlayerRace, secondPlayerRace, _randomRace1 }, false);

            MapInfo.Random1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_randomRace1.ID + "City"];
            MapInfo.Random2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[_randomRace2.ID + "City"];           

            _inLoop = false;
            _formResults = FormResults.PlayGame;
            // A skirmish game is created unrated.
            _gameSetupInfo = new GameSetupInfo(_modInfo.Name, _topPlayer, _bottomPlayer, false, _getMapFromMapName(mapName), _randomRace1, _randomRace2, _typeOfSetup, null, vsAI);
        }
    }

    /// <summary>
    /// Ends setup as Cancel, drops the server connection when in an internet game, and closes the
    /// popup.
    /// </summary>
    private void _internetSetupCancelledPopupDismissal()
    {
        _formResults = FormResults.Cancel;
        _inLoop = false;
        if (InternetGameSettings.InInternetGame)
        {
            InternetGameSettings.LoseConnectionToGameServer();
        }
        _uiPopup = null;
        _showingPopup = false;
    }

    /// <summary>
    /// Closing the popup stops input and drawing from being routed to it.
    /// </summary>
    private void _popupDismissal()
    {
        _uiPopup = null;
        _showingPopup = false;
    }

    /// <summary>
    /// Opens the save picker over the skirmish saves folder. Choosing a file loads it, and
    /// cancelling just closes the popup.
    /// </summary>
    private void _loadGameClick()
    {
        _uiPopup = new UILoadGamePopup("PopupTemplate", new Size(40, 40), Global.PathToSkirmishSaves);
        ((UILoadGamePopup)_uiPopup).OnDismiss += new UILoadGamePopup.DismissEventHandler(_loadGameDismiss);
        ((UILoadGamePopup)_uiPopup).OnCancel += new UILoadGamePopup.CancelEventHandler(_popupDismissal);
        _showingPopup = true;
    }

    /// <summary>
    /// Loads a save whose path is the skirmish saves folder plus the name plus ".sav". The saved
    /// state supplies the GameSetupInfo and the random race IDs for city terrain, and the main menu
    /// keeps the state for the game to start from. Setup ends with PlayGame.
    /// </summary>
    private void _loadGameDismiss(string fileName)
    {
        string fullFileName = Global.PathToSkirmishSaves + fileName + ".sav";

        // Enter or Space with no file picked gives an empty name: the popup stays open.
        if (fileName == "")
            return;
        ((UILoadGamePopup)_uiPopup).OnDismiss -= new UILoadGamePopup.DismissEventHandler(_loadGameDismiss);

        GameSetupInfo gameSetup = null;
        string gameState = "";

        SavedGameState savedGame = null;
        savedGame = SavedGameState.LoadGameFromFile(fullFileName);
        gameState = savedGame.GetGameState();
        gameSetup = GameInProgress.GetGameSetupInfo(LOLMainMenu.ThisMenu.SelectedModInfo, gameState);

        // Terrain types come from the saved players and the saved random race IDs, using the same
        // keys as the other start paths.
        MapInfo.Player1CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[gameSetup.Player1.RaceID + "Capitol"];
        MapInfo.Player1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[gameSetup.Player1.RaceID + "City"];
        MapInfo.Player2CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[gameSetup.Player2.RaceID + "Capitol"];
        MapInfo.Player2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[gameSetup.Player2.RaceID + "City"];
        MapInfo.Random1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[savedGame.Random1Race + "City"];
        MapInfo.Random2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[savedGame.Random2Race + "City"];

        LOLMainMenu.ThisMenu.GameStateToUse = new SavedGameState(gameState);
        _inLoop = false;
        _formResults = FormResults.PlayGame;
        _gameSetupInfo = gameSetup;

    }

    #region Delegate Methods
    /// <summary>
    /// Runs on the DirectPlay receive callback, not on the setup loop, so it only reads the packet
    /// and queues events under the queue lock; the loop applies them. Fields are read in the order
    /// the sender wrote them. SendStateString queues its own key, while BeginGame, PlayerLoggedOff
    /// and GameOver are queued under those fixed names. Every packet, of any type, is then passed
    /// to LoginHander and disposed.
    /// </summary>
    public void DataRecieve(object sender, Microsoft.DirectX.DirectPlay.ReceiveEventArgs e)
    {
        NetworkPacket packet = e.Message.ReceiveData;

        string keyToAdd = "";
        string stateToAdd = "";

        GameMessageType messageType;
        messageType = (GameMessageType)e.Message.ReceiveData.Read(typeof(GameMessageType));

        switch (messageType)
        {
            case GameMessageType.SendStateString:
                keyToAdd = packet.ReadString();
                stateToAdd = packet.ReadString();
                // Each enqueue takes the same lock that _processDirectPlayEvents holds while it
                // drains.
                lock (GameStateQueueEvent.EventQueue)
                {
                    GameStateQueueEvent.EventQueue.Enqueue(new GameStateQueueEvent(keyToAdd, stateToAdd));
                }
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: RECIEVED STATE STRING: " + stateToAdd);
                break;
            case GameMessageType.BeginGame:
                string gameSetupString = packet.ReadString();
                lock (GameStateQueueEvent.EventQueue)
                {
                    GameStateQueueEvent.EventQueue.Enqueue(new GameStateQueueEvent("BeginGame", gameSetupString));
                }
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: BEGINGAME");
                break;
            case GameMessageType.PlayerLoggedOff:
                string loggedOffUser = packet.ReadString();
                lock (GameStateQueueEvent.EventQueue)
                {
                    GameStateQueueEvent.EventQueue.Enqueue(new GameStateQueueEvent("PlayerLoggedOff", loggedOffUser));
                }
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: USERLOGOFF: " + loggedOffUser);
                break;
            // GameOver reads every field in order, through to the end of the message, but only the
            // text is queued.
            case GameMessageType.GameOver:
                GameOverType gameOverType;
                gameOverType = (GameOverType)e.Message.ReceiveData.Read(typeof(GameOverType));
                string tempStateToAdd = e.Message.ReceiveData.ReadString();
                string winnerUsername = e.Message.ReceiveData.ReadString();
                string loserUsername = e.Message.ReceiveData.ReadString();

                int winnerUserID = (int)packet.Read(typeof(int));
                int loserUserID = (int)packet.Read(typeof(int));

                string winnerRatingChangeString = e.Message.ReceiveData.ReadString();
                string loserRatingChangeString = e.Message.ReceiveData.ReadString();
                lock (GameStateQueueEvent.EventQueue)
                {
                    GameStateQueueEvent.EventQueue.Enqueue(new GameStateQueueEvent("GameOver", tempStateToAdd));
                }
                break;
        }
        _raiseLoginHandler(messageType, packet);
        packet.Dispose();
    }

    /// <summary>
    /// Raises the event only if something has subscribed.
    /// </summary>
    protected void _raiseLoginHandler(GameMessageType messageType, NetworkPacket recievedPacket)
    {
        if (LoginHander != null)
        {
            LoginHander(messageType, recievedPacket);
        }
    }


    public void ServerDisconnect(object sender, Microsoft.DirectX.DirectPlay.SessionTerminatedEventArgs e)
    {
    }

    #endregion;
}
