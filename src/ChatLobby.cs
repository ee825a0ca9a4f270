/*
 * Runs the chat lobby screen between login and the start of an online game. Network messages
 * arrive through DataReceive, which reads each packet and either turns it into a
 * LobbyActionQueueEvent on ActionQueue or acts on it at once. StartClient runs a blocking frame
 * loop that drains that queue, feeds input to the UI controls and draws them, until _running is
 * cleared by logout, popup dismissal or an accepted challenge. A challenge moves through
 * ChallengeState: the challenge button sends a request, the server's replies are handled from the
 * queue, and an accepted challenge makes StartClient return the game ID and client role.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectPlay;
using TorrobexHoldings;

public class ChatLobby
{
    /// <summary>
    /// Receives every lobby message type that DataReceive has no case for, together with the
    /// still-open packet; raised through _raiseLoginHandler.
    /// </summary>
    public event LoginHandlerFunction LoginHander;
    /// <summary>
    /// Reads the color from the first '|' section, taken as "name:hex". For example
    /// "Color:FF8000|x" splits to "Color:FF8000", then to ["Color","FF8000"], and the hex parses to
    /// 0xFF8000. A null string, a section with no colon or hex that won't parse gives white.
    /// </summary>
    public static Color GetColorFromPreferencesString(string preferencesString)
    {
        if (preferencesString == null)
        {
            return Color.White;
        }
        string[] preferenceSections = preferencesString.Split('|');
        string[] colorInfo = preferenceSections[0].Split(':');

        int colorArgb;
        if (colorInfo.Length < 2 || !int.TryParse(colorInfo[1], NumberStyles.HexNumber, Global.NumFormatInfo, out colorArgb))
        {
            return Color.White;
        }

        // Color.FromArgb(int) takes alpha from the top byte, which is 0 for a six-digit value, so
        // the outer call forces alpha to 255 to give an opaque color.
        Color colorToReturn = Color.FromArgb(255, Color.FromArgb(colorArgb));
        return colorToReturn;
    }
    /// <summary>
    /// Builds the "Color:RRGGBB" form that GetColorFromPreferencesString parses. Only the last six
    /// hex characters are kept, so an eight-character ARGB string such as FFFF8000 becomes FF8000
    /// and the alpha is dropped; a string shorter than six characters makes Substring throw.
    /// </summary>
    public static string PackagePreferencesString(Color __colorToPack)
    {
        string colorValue = Global.TurnColorIntoHexString(__colorToPack);
        colorValue = colorValue.Substring(colorValue.Length - 6, 6);

        return "Color:" + colorValue;
    }

    #region LobbyActionQueueEvent
    /// <summary>
    /// One server message waiting to be handled on the lobby loop's thread. DataReceive fills Key
    /// and Args, and _processEventsQueue branches on Key and unboxes Args in the order they were
    /// passed in.
    /// </summary>
    public class LobbyActionQueueEvent
    {
        /// <summary>
        /// Static, so it is shared by every event. While true, _processEventsQueue stops draining
        /// the queue and the waiting events stay queued for a later frame.
        /// </summary>
        private static bool _waitingOnCurrentEventToProcess = false;
        public static bool WaitingOnCurrentEventToProcess
        {
            get { return _waitingOnCurrentEventToProcess; }
            set { _waitingOnCurrentEventToProcess = value; }
        }

        public string Key
        {
            get { return _key; }
        }
        public string State
        {
            get { return _state; }
        }

        public object[] Args
        {
            get { return _args; }
        }

        private string _key = "";
        private string _state = "";
        private object[] _args = new object[0];

        public LobbyActionQueueEvent(string key, string state)
        {
            _key = key;
            _state = state;
        }

        /// <summary>
        /// A null params array is replaced by an empty one, so Args is never null; the two-argument
        /// constructor also leaves Args empty.
        /// </summary>
        public LobbyActionQueueEvent(string key, string state, params object[] args)
        {
            _key = key;
            _state = state;
            _args = args ?? new object[0];
        }
    }
    #endregion

    #region ChallengeState enum
    /// <summary>
    /// None lets the player list drive the challenge panel. The other two values lock it while a
    /// challenge is in progress and tell CHALLENGEACCEPTED and CHALLENGECANCELLED which stored name
    /// belongs to the opponent.
    /// </summary>
    private enum ChallengeState
    {
        None,
        ChallengingPlayer,
        ChallengedByPlayer
    }
    #endregion

    #region delegate LoginHandlerFunction
    /// <summary>
    /// Signature of LoginHander: the message type DataReceive has already read, and the packet
    /// positioned just after it.
    /// </summary>
    public delegate void LoginHandlerFunction(LobbyClientTest1.LobbyMessageType messageType, NetworkPacket recievedPacket);
    #endregion

    #region Fields
    public const double ServerConnectTimeout = 15;

    /// <summary>
    /// Set by ClientConnectComplete and cleared by ExitInternet. While false, SendMessageToServer
    /// sends nothing, and _processEventsQueue ends the loop.
    /// </summary>
    private bool _connected = false;
    private bool _loggedIn = false;
    /// <summary>
    /// Loop condition for StartClient. Clearing it from any handler ends the loop after the current
    /// frame finishes.
    /// </summary>
    private bool _running = false;
    /// <summary>
    /// Passed to every input and draw step each frame, so _uiPopup gets drawn and fed input while
    /// it is true; it must be true only while _uiPopup is set.
    /// </summary>
    private bool _showingPopup = false;

    private DIMouse _mouse = null;
    private DIKeyboard _keyboard = null;
    private Client _lobbyClient;
    public const string LobbyServerAddress = "203.0.113.10";
    public const int LobbyServerPort = 1337;
    public const string LobbyServerGuid = "{CF102364-2677-4a22-9009-BC86CF368A06}";

    #region Lobby Data Fields
    private LobbyClientTest1.PlayerList _playerList = new LobbyClientTest1.PlayerList();
    /// <summary>
    /// Rebuilt by each CurrentInGamePlayerList message and locked while it is filled, then handed
    /// to the player listbox.
    /// </summary>
    private ArrayList _inGamePlayerList = new ArrayList();

    /// <summary>
    /// Returned by StartClient. It is reset to 0 at start and set only by CHALLENGEACCEPTED, so 0
    /// means the lobby was left without a game.
    /// </summary>
    private int _destinationGameID = 0;
    private ClientRole _clientRoleInGame = ClientRole.None;
    #endregion

    private UIControlContainer _UIControls = null;
    private BufferedDataCollection _keysPressedNow;

    /// <summary>
    /// Name of whoever challenged this player; filled by CHALLENGEPLAYERTOGAME and read when
    /// ChallengedByPlayer.
    /// </summary>
    private string _challengingPlayer = "";
    /// <summary>
    /// Name of the player this client challenged; filled by _sendChallengeButtonClick and read when
    /// ChallengingPlayer. _endChallengeRequest clears both names.
    /// </summary>
    private string _challengedPlayer = "";

    private UIPopup _uiPopup = null;
    private ChallengeState _challengeState = ChallengeState.None;
    private Color _chatColor = Color.White;

    private LOLMainMenu _gameShell = null;
    /// <summary>
    /// Non-generic queue of LobbyActionQueueEvent. DataReceive fills it under a lock and
    /// _processEventsQueue empties it.
    /// </summary>
    private Queue ActionQueue = null;
    #endregion

    #region Constructor
    /// <summary>
    /// Builds all controls up front; ActionQueue is created here too, so DataReceive must not be
    /// wired before construction finishes.
    /// </summary>
    public ChatLobby(DIMouse mouse, DIKeyboard keyboard, LOLMainMenu gameShell)
    {
        _mouse = mouse;
        _keyboard = keyboard;
        _gameShell = gameShell;

        _setupChatLobbyControls();

        ActionQueue = new Queue();
    }
    #endregion

    /// <summary>
    /// Tears down the network session and resets the connection flags and the player list.
    /// StartClient calls it on the way out of its loop.
    /// </summary>
    public void ExitInternet()
    {
        if (!_lobbyClient.Disposed)
        {
            try
            {
                // Pending sends are cancelled before Dispose; any exception from either call is
                // swallowed, and the flags below are reset either way.
                _lobbyClient.CancelAsyncOperation(CancelFlags.AllOperations);
                _lobbyClient.Dispose();
            }
            catch { }
        }

        _loggedIn = false;
        _connected = false;
        _clearOutPlayerList();
    }

    /// <summary>
    /// Adds a player to both the keyed player list and the listbox. A username already present
    /// leaves both unchanged, so repeated user lists don't duplicate entries.
    /// </summary>
    public void AddUser(int playerID, string username, int wins, int losses, int xp, int level, bool isRegisteredUser, bool ShowLoggedInMessage, string playerPreferences)
    {
        LobbyClientTest1.PlayerObject player = new LobbyClientTest1.PlayerObject(playerID, username, 0, wins, losses, xp, level, isRegisteredUser, playerPreferences);

        if (!_playerList.Players.ContainsKey(username))
        {
            _playerList.Players.Add(username, player);

            if (ShowLoggedInMessage)
            {
                // The name check is case-insensitive, so this client's own login doesn't announce
                // itself.
                if (username.ToLower() != InternetGameSettings.Username.ToLower())
                {
                    _writeSystemMessageToChatArea(_playerList.GetPlayerByID(playerID).Username + " has logged in");
                }
            }

            ((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).AddPlayer(username, playerID, wins, losses, xp, level, isRegisteredUser);
        }
    }

    /// <summary>
    /// Turns the ID into a username because the player list is keyed by username; an unknown ID
    /// does nothing.
    /// </summary>
    public void RemoveUser(int playerID)
    {
        if (_playerList.PlayerIDExists(playerID))
        {
            string username = _playerList.GetPlayerByID(playerID).Username;
            this.RemoveUser(username);
        }
    }

    /// <summary>
    /// Any exception from an unknown username is swallowed, and the list and listbox are left as
    /// they were.
    /// </summary>
    public void RemoveUser(string username)
    {
        try
        {
            LobbyClientTest1.PlayerObject lobbyPlayer = (LobbyClientTest1.PlayerObject)_playerList.Players[username];
        
            _playerList.Players.Remove(lobbyPlayer.Username);
            ((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).RemovePlayer(username, false);
        }
        catch { }
    }

    /// <summary>
    /// Must run before StartClient: it supplies the client that every send uses, sets _connected so
    /// SendMessageToServer works, and hooks incoming messages and disconnect handling.
    /// </summary>
    public void ClientConnectComplete(Client lobbyClient)
    {
        _lobbyClient = lobbyClient;

        _connected = true;
        _loggedIn = true;

        _lobbyClient.Receive += new ReceiveEventHandler(this.DataReceive);
        _lobbyClient.SessionTerminated += new SessionTerminatedEventHandler(this.ServerDisconnect);
    }

    /// <summary>
    /// Blocks until _running is cleared, running one frame per pass: queued network events first,
    /// so their UI changes show in the same frame, then keyboard, mouse and drawing, then
    /// Application.DoEvents to keep the window responsive. Returns the game ID and role set by
    /// CHALLENGEACCEPTED, or 0 and the last role if the lobby was left without a game.
    /// </summary>
    public int StartClient(out ClientRole clientRole)
    {
        _running = true;

        _destinationGameID = 0;

        IPAddress lobbyAddress = IPAddress.Parse(GameProfile.CurrentGameProfile.LobbyServerAddress);

        // Sends the picker's current color to the server as this player's preferences, which needs
        // _connected to be set already.
        _updateChatColor(false);

        _writeSystemMessageToChatArea("You have successfully logged in");

        while (_running)
        {
            _processEventsQueue();
            _processKeyboard(_showingPopup);
            _processMouse(_showingPopup);
            _drawGraphics(_showingPopup);            

            Application.DoEvents();
        }

        // The session is disposed whether the loop ended by logout, disconnect or an accepted
        // challenge.
        this.ExitInternet();

        clientRole = _clientRoleInGame;
        return _destinationGameID;
    }

    /// <summary>
    /// Packet layout: the message type as an int, then one string. Nothing is sent while _connected
    /// is false.
    /// </summary>
    public void SendMessageToServer(LobbyClientTest1.LobbyMessageType messageType, string messageToSend)
    {
        if (_connected)
        {
            NetworkPacket p = new NetworkPacket();

            // enumerators must be written as an int
            p.Write((int)messageType);
            // The error entry is written before the SENT entry, which is why its text refers to
            // the following message; the SENT entry is logged even when the send failed.
            p.Write(messageToSend);

            // guaranteed messages to ensure delivery.
            try
            {
                _lobbyClient.Send(p, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
            }
            catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
            p.Dispose();
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- LOBBY: " + messageType + ": " + messageToSend);
        }
    }

    /// <summary>
    /// Same as the single-string overload, but writes each array element in order after the type;
    /// the history entry doesn't record the strings.
    /// </summary>
    public void SendMessageToServer(LobbyClientTest1.LobbyMessageType messageType, string[] messagesToSend)
    {
        if (_connected)
        {
            NetworkPacket p = new NetworkPacket();

            // enumerators must be written as an int
            p.Write((int)messageType);
            for (int i = 0; i <= messagesToSend.GetUpperBound(0); i++)
            {
                p.Write((string)messagesToSend[i]);
            }

            // guaranteed messages to ensure delivery.
            try
            {
                _lobbyClient.Send(p, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
            }
            catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
            p.Dispose();
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- LOBBY: " + messageType + ": [multiple messages]");
        }
    }

    /// <summary>
    /// Replaces the player list with an empty one and empties the listbox so the two stay in step.
    /// </summary>
    private void _clearOutPlayerList()
    {
        _playerList = new LobbyClientTest1.PlayerList();
        ((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).RemoveAllPlayers();
    }

    /// <summary>
    /// Draws one frame in order: background, controls, then the popup on top. If SceneBegin returns
    /// false the frame is skipped without calling SceneEnd.
    /// </summary>
    private void _drawGraphics(bool underPopup)
    {

        if (!Global.DrawingWrapper.SceneBegin(Color.Olive))
            return;

        LoadScreen.DrawLoadScreenBackground();

        _UIControls.Draw();

        if (underPopup)
        {
            _uiPopup.Draw(true);
        }

        Global.DrawingWrapper.SceneEnd();
    }
    /// <summary>
    /// The mouse is updated once per frame; the controls get the popup flag, and the popup then
    /// receives the same mouse state.
    /// </summary>
    private void _processMouse(bool underPopup)
    {
        _mouse.Update();

        _UIControls.ProcessMouse(_mouse, underPopup);

        if (underPopup)
        {
            _uiPopup.ProcessMouse(_mouse);
        }
    }

    /// <summary>
    /// Buffered data is read before the state update, and the current key presses are kept in
    /// _keysPressedNow.
    /// </summary>
    private void _processKeyboard(bool underPopup)
    {
        _keyboard.UpdateBufferedData();
        _keyboard.Update();
        _keysPressedNow = _keyboard.KeysPressed;

        _UIControls.ProcessKeyboard(_keyboard, underPopup);

        if (underPopup)
        {
            _uiPopup.ProcessKeyboard(_keyboard);
        }
    }

    /// <summary>
    /// Creates every lobby control under a string key; the rest of the class looks controls up by
    /// these keys and casts them, so a renamed key or a different control type breaks those
    /// lookups. The challenge panel is a stack of overlapping labels and buttons that start hidden
    /// and are shown by _playerListItemChange, _showChallengedBox and _sendChallengeButtonClick.
    /// </summary>
    private void _setupChatLobbyControls()
    {
        // setup base UI controls
        _UIControls = new UIControlContainer();

        // add chat history
        _UIControls.Add("ChatHistoryBox",
                        new UITextarea(_UIControls, 205, 10, 200, 585, 500, 15, "GeneralFont",
                                       Color.FromArgb(192, Color.Black), Color.White));

        // add chat line to chat history
        _UIControls.Add("Chatbox",
                        new UITextbox(_UIControls, 205, 565, 480, 20, "GeneralFont", 255,
                                      Color.FromArgb(160, Color.Black), Color.White, false, 1, ""));
        ((UITextbox)_UIControls["Chatbox"]).OnSubmit += new UITextbox.OnSubmitEventHandler(this._sendChatMessage);

        // add send button
        _UIControls.Add("ChatLobbyMessageSendButton",
                        new UIButton(_UIControls, 64, 20, 692, 565, "SendButtonSmall"));
        ((UIButton)_UIControls["ChatLobbyMessageSendButton"]).OnClick +=
            new UIButton.ClickEventHandler(this._submitChatbox);

        // add close button
        _UIControls.Add("ChatLobbyMessageCancelButton",
                        new UIButton(_UIControls, 153, 26, 27, 564, "CancelButton"));
        ((UIButton)_UIControls["ChatLobbyMessageCancelButton"]).OnClick +=
            new UIButton.ClickEventHandler(this._logoutFromChatLobby);

        // add player list
        _UIControls.Add("ChatLobbyPlayerList",
                        new UIPlayerListbox(_UIControls, 10, 10, 185, 402, Color.FromArgb(160, Color.Black),
                                            Color.White));
        ((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).OnChange +=
            new UIPlayerListbox.ChangeEventHandler(this._playerListItemChange);

        // add player select box and challenge button
        _UIControls.Add("LobbyChallengeBackgroundBox",
                        new UIBox(_UIControls, 10, 422, 185, 135,
                                  Color.FromArgb(160, Color.Black), Color.White));

        // The only challenge-panel control visible at start, shown while no player is selected.
        _UIControls.Add("LobbyLabelNoneSelected",
                        new UILabel(_UIControls, "To challenge someone to a game, first select a player above.",
                                    "GeneralBoldFont", 20, 463, Color.Gold, Color.Gold, FontHandler.TextAlign.Center,
                                    160));

        // Label texts here are placeholders; _playerListItemChange overwrites them with the
        // selected player's values before they are shown.
        _UIControls.Add("LobbyLabelPlayerSelectedName",
                        new UILabel(_UIControls, "Sample_Player", "12ptBoldFont", 20, 430, Color.Gold, Color.Gold,
                                    FontHandler.TextAlign.Left, 160));
        _UIControls["LobbyLabelPlayerSelectedName"].IsVisible = false;
        _UIControls.Add("LobbyLabelPlayerSelectedLevel",
                        new UILabel(_UIControls, "Level:", "GeneralBoldFont", 20, 465, Color.White, Color.White,
                                    FontHandler.TextAlign.Left, 160));
        _UIControls["LobbyLabelPlayerSelectedLevel"].IsVisible = false;
        _UIControls.Add("LobbyLabelPlayerSelectedLevel2",
                        new UILabel(_UIControls, "5 (1034 xp)", "GeneralBoldFont", 90, 465, Color.Gold, Color.Gold,
                                    FontHandler.TextAlign.Right, 95));
        _UIControls["LobbyLabelPlayerSelectedLevel2"].IsVisible = false;
        _UIControls.Add("LobbyLabelPlayerSelectedRecord",
                        new UILabel(_UIControls, "Win-Loss:", "GeneralBoldFont", 20, 485, Color.White, Color.White,
                                    FontHandler.TextAlign.Left, 160));
        _UIControls["LobbyLabelPlayerSelectedRecord"].IsVisible = false;
        _UIControls.Add("LobbyLabelPlayerSelectedRecord2",
                        new UILabel(_UIControls, "234-132", "GeneralBoldFont", 90, 485, Color.Gold, Color.Gold,
                                    FontHandler.TextAlign.Right, 95));
        _UIControls["LobbyLabelPlayerSelectedRecord2"].IsVisible = false;

        // Challenge, Cancel and Decline share one position; the visibility rules make sure only
        // one of them shows at a time.
        _UIControls.Add("LobbyButtonChallenge",
                        new UIButton(_UIControls, 115, 27, 46, 520, "LobbyButtonChallenge"));
        ((UIButton)_UIControls["LobbyButtonChallenge"]).OnClick +=
            new UIButton.ClickEventHandler(this._sendChallengeButtonClick);
        _UIControls["LobbyButtonChallenge"].IsVisible = false;

        _UIControls.Add("LobbyLabelPlayerIsDemoPlayer",
                        new UILabel(_UIControls, "Demo Player", "GeneralBoldFont", 20, 465, Color.LightGray,
                                    Color.LightGray, FontHandler.TextAlign.Left, 95));
        _UIControls["LobbyLabelPlayerIsDemoPlayer"].IsVisible = false;

        _UIControls.Add("LobbyButtonCancelLabel",
                        new UILabel(_UIControls, "Waiting on [Player] to respond to your challenge...",
                                    "GeneralBoldFont", 20, 430, Color.Gold, Color.Gold, FontHandler.TextAlign.Center,
                                    160));
        _UIControls["LobbyButtonCancelLabel"].IsVisible = false;
        _UIControls.Add("LobbyButtonCancel",
                        new UIButton(_UIControls, 115, 27, 46, 520, "LobbyButtonCancel"));
        ((UIButton)_UIControls["LobbyButtonCancel"]).OnClick +=
            new UIButton.ClickEventHandler(this._cancelChallengeButtonClick);
        _UIControls["LobbyButtonCancel"].IsVisible = false;

        _UIControls.Add("LobbyLabelYouAreChallenged",
                        new UILabel(_UIControls, "[Player] has challenged you to a game.", "GeneralBoldFont", 20, 430,
                                    Color.Gold, Color.Gold, FontHandler.TextAlign.Center, 160));
        _UIControls["LobbyLabelYouAreChallenged"].IsVisible = false;

        _UIControls.Add("LobbyButtonAccept",
                        new UIButton(_UIControls, 115, 27, 46, 485, "LobbyButtonAccept"));
        ((UIButton)_UIControls["LobbyButtonAccept"]).OnClick +=
            new UIButton.ClickEventHandler(this._acceptChallengeButtonClick);
        _UIControls["LobbyButtonAccept"].IsVisible = false;

        _UIControls.Add("LobbyButtonDecline",
                        new UIButton(_UIControls, 115, 27, 46, 520, "LobbyButtonDecline"));
        ((UIButton)_UIControls["LobbyButtonDecline"]).OnClick +=
            new UIButton.ClickEventHandler(this._declineChallengeButtonClick);
        _UIControls["LobbyButtonDecline"].IsVisible = false;

        _UIControls.Add("LobbyLabelAcceptedChallenge",
                        new UILabel(_UIControls, "You have accepted the challenge -- waiting on opponent to begin.",
                                    "GeneralBoldFont", 20, 463, Color.Gold, Color.Gold, FontHandler.TextAlign.Center,
                                    160));
        _UIControls["LobbyLabelAcceptedChallenge"].IsVisible = false;

        _UIControls.Add("LobbyLabelPlayerInGame",
                        new UILabel(_UIControls, "(Player is in a Game)", "GeneralBoldFont", 20, 520, Color.White,
                                    Color.White, FontHandler.TextAlign.Center, 160));
        _UIControls["LobbyLabelPlayerInGame"].IsVisible = false;

        // add whisper checkbox, and color choice controls
        _UIControls.Add("LobbyColorBackgroundBox",
                        new UIBox(_UIControls, 205, 520, 585, 35,
                                  Color.FromArgb(160, Color.Black), Color.White));

        _UIControls.Add("LobbyLabelColor",
                        new UILabel(_UIControls, "Chat Color:", "GeneralBoldFont", 215, 530, Color.Gold, Color.Gold));
        // The picker's colors come from the selected mod, and its starting selection comes from
        // the user profile.
        Color[] colorsArray = _gameShell.SelectedModInfo.GetShadeOfAllPlayerColors(3);
        // OnChange is hooked after ChooseItem, so the initial choice cannot reach _updateChatColor
        // through this handler; StartClient sends the color once it is connected.
        _UIControls.Add("LobbyColorChooser",
                        new UIColorPicker(_UIControls, 300, 528, 30, colorsArray,
                                          0));
        ((UIColorPicker)_UIControls["LobbyColorChooser"]).ChooseItem(
            UserProfile.CurrentUserProfile.FavoriteColors[3], false);
        ((UIColorPicker)_UIControls["LobbyColorChooser"]).OnChange +=
            new UIColorPicker.ChangeEventHandler(this._updateChatColor);
        _UIControls.Add("LobbyWhisperCheckbox", new UICheckbox(_UIControls, 750, 528, false));
        _UIControls.Add("LobbyLabelWhisper",
                        new UILabel(_UIControls, "Whisper to selected player:", "GeneralBoldFont", 540, 530, Color.Gold,
                                    Color.Gold, FontHandler.TextAlign.Right, 200));

        // Stays disabled until _playerListItemChange sees another player who isn't in a game
        // selected.
        _UIControls["LobbyWhisperCheckbox"].IsEnabled = false;

        _UIControls.Add("LobbyOptionsButton", new UIButton(_UIControls, 27, 28, 762, 559, "LobbyOptionsButton"));
        // Opens the preferences popup over the lobby.
        _UIControls["LobbyOptionsButton"].OnClick += new UIControl.ClickEventHandler(_optionsButtonClick);
    }
    /// <summary>
    /// All chat writers funnel into the three-argument _writeStringToRTFBox, which adds the text
    /// and color to the chat history textarea.
    /// </summary>
    private void _writeTextToChatArea(string textToWrite)
    {
        _writeStringToRTFBox(textToWrite + "\n", FontStyle.Regular, Color.Black);
    }
    /// <summary>
    /// System lines are wrapped in asterisks and shown in cyan.
    /// </summary>
    private void _writeSystemMessageToChatArea(string textToWrite)
    {
        _writeStringToRTFBox("*** " + textToWrite + " ***\n", FontStyle.Bold, Color.Cyan);
    }
    /// <summary>
    /// The color comes from the sender's preferences string, as GetColorFromPreferencesString
    /// parses it.
    /// </summary>
    private void _writeRecievedChatToAllText(string username, string textToWrite, Color chatColor)
    {
        _writeStringToRTFBox(username + ":  " + textToWrite, FontStyle.Bold, chatColor);
    }
    private void _writeRecievedWhisperText(string username, string textToWrite)
    {
        _writeStringToRTFBox(username + " whispered:  " + textToWrite, FontStyle.Bold, Color.Gold);
    }
    private void _writeSentWhisperText(string username, string textToWrite)
    {
        _writeStringToRTFBox("You whispered to " + username + ":  " + textToWrite, FontStyle.Bold, Color.Gold);
    }
    private void _writeStringToRTFBox(string textToWrite)
    {
        _writeStringToRTFBox(textToWrite, FontStyle.Regular, Color.Black);
    }
    private void _writeStringToRTFBox(string textToWrite, FontStyle fontStyle)
    {
        _writeStringToRTFBox(textToWrite, fontStyle, Color.Black);
    }
    private void _writeStringToRTFBox(string textToWrite, FontStyle fontStyle, Color textColor)
    {
        ((UITextarea)_UIControls["ChatHistoryBox"]).AddMessage(textToWrite, textColor);
    }
    /// <summary>
    /// Returns the panel to the idle state. The state must be None before _playerListItemChange is
    /// called, or that method would return early and leave every challenge control hidden.
    /// </summary>
    private void _endChallengeRequest()
    {
        this._hideAllChallengeControls();
        _challengeState = ChallengeState.None;
        _challengingPlayer = "";
        _challengedPlayer = "";
        this._playerListItemChange(((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).SelectedListItem);
    }
    /// <summary>
    /// Hides every control that _playerListItemChange, _showChallengedBox or the challenge button
    /// can show, so each state starts from a blank panel.
    /// </summary>
    private void _hideAllChallengeControls()
    {
        _UIControls["LobbyLabelNoneSelected"].IsVisible = false;
        _UIControls["LobbyLabelPlayerSelectedName"].IsVisible = false;
        _UIControls["LobbyLabelPlayerSelectedLevel"].IsVisible = false;
        _UIControls["LobbyLabelPlayerSelectedLevel2"].IsVisible = false;
        _UIControls["LobbyLabelPlayerSelectedRecord"].IsVisible = false;
        _UIControls["LobbyLabelPlayerSelectedRecord2"].IsVisible = false;
        _UIControls["LobbyButtonChallenge"].IsVisible = false;

        _UIControls["LobbyLabelPlayerIsDemoPlayer"].IsVisible = false;

        _UIControls["LobbyButtonCancelLabel"].IsVisible = false;
        _UIControls["LobbyButtonCancel"].IsVisible = false;

        _UIControls["LobbyLabelYouAreChallenged"].IsVisible = false;
        _UIControls["LobbyButtonAccept"].IsVisible = false;
        _UIControls["LobbyButtonDecline"].IsVisible = false;

        _UIControls["LobbyLabelPlayerInGame"].IsVisible = false;
    }
    /// <summary>
    /// Needs _challengingPlayer to be set first, since the label text is built from it.
    /// </summary>
    private void _showChallengedBox()
    {
        this._hideAllChallengeControls();

        _challengeState = ChallengeState.ChallengedByPlayer;
        _UIControls["LobbyLabelYouAreChallenged"].Value = _challengingPlayer + " has challenged you to a game.";
        _UIControls["LobbyLabelYouAreChallenged"].IsVisible = true;

        _UIControls["LobbyButtonAccept"].IsVisible = true;
        _UIControls["LobbyButtonDecline"].IsVisible = true;
    }
    /// <summary>
    /// Sends this player's chat color to the server in the "Color:RRGGBB" form.
    /// </summary>
    private void _notifyServerOfChangedPlayerPreferences()
    {
        this.SendMessageToServer(LobbyClientTest1.LobbyMessageType.PlayerPreferences, ChatLobby.PackagePreferencesString(_chatColor));
    }
    /// <summary>
    /// Handles queued server messages on the loop's thread so UI and player-list changes happen
    /// between frames. Each key has its own if, and at most one matches per event.
    /// </summary>
    private void _processEventsQueue()
    {
        string key;
        string state;

        // handle all recieved user inputs
        while (ActionQueue.Count > 0 && !LobbyActionQueueEvent.WaitingOnCurrentEventToProcess)
        {
            LobbyActionQueueEvent ev;
            // The lock pairs with the one in DataReceive, which enqueues from the network receive
            // handler while this loop dequeues.
            lock (ActionQueue)
            {
                ev = (LobbyActionQueueEvent)ActionQueue.Dequeue();
            }
            key = ev.Key;
            state = ev.State;

            // Chat from a player ID not in the list is dropped without a message.
            if (key == "MESSAGETOALL" && _playerList.PlayerIDExists((int)ev.Args[0]))
            {
                int playerID = (int)ev.Args[0];
                string messageToAdd = (string)ev.Args[1];

                LobbyClientTest1.PlayerObject player = _playerList.GetPlayerByID(playerID);

                _writeRecievedChatToAllText(player.Username, messageToAdd, ChatLobby.GetColorFromPreferencesString(player.PreferencesString));
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: MessageToAll:  " + playerID.ToString() + ": " + messageToAdd);
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            if (key == "SYSTEMMESSAGE")
            {
                string messageToAdd = (string)ev.Args[0];
                _writeSystemMessageToChatArea(messageToAdd);
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: SystemMessage:  " + messageToAdd);
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            if (key == "MESSAGETOUSER" && _playerList.PlayerIDExists((int)ev.Args[0]))
            {
                int playerID = (int)ev.Args[0];
                string messageToAdd = (string)ev.Args[1];

                _writeRecievedWhisperText(_playerList.GetPlayerByID(playerID).Username, messageToAdd);
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: MessageToUser:  " + playerID.ToString() + ": " + messageToAdd);
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            // Args order matches DataReceive: ID, name, wins, losses, level, XP, registered flag,
            // preferences. AddUser takes XP before level, so the two are swapped in the call.
            if (key == "USERLOGON")
            {
                int playerID = (int)ev.Args[0];
                string messageToAdd = (string)ev.Args[1];
                int winAmount = (int)ev.Args[2];
                int lossAmount = (int)ev.Args[3];
                int levelAmount = (int)ev.Args[4];
                int xpAmount = (int)ev.Args[5];
                bool isRegisteredUser = (bool)ev.Args[6];
                string playerPrefString = (string)ev.Args[7];

                this.AddUser(playerID, messageToAdd, winAmount, lossAmount, xpAmount, levelAmount, isRegisteredUser, true, playerPrefString);
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: UserLogon:  " + messageToAdd);
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            // The message is written before RemoveUser; the username from the packet is what gets
            // removed.
            if (key == "USERLOGOFF")
            {
                int playerID = (int)ev.Args[0];
                string messageToAdd = (string)ev.Args[1];

                _writeSystemMessageToChatArea(messageToAdd + " has logged off");
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: UserLogoff:  " + messageToAdd);
                this.RemoveUser(messageToAdd);
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            // Ends the challenge first, since this message doesn't use the opponent's name.
            if (key == "CHALLENGETARGETNOTLOGGEDIN")
            {
                this._endChallengeRequest();
                _writeSystemMessageToChatArea("The player you attempted to challenge isn't logged in (according to the server).");
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: ChallengeTargetNotLoggedIn");
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            if (key == "CHALLENGEDENIED")
            {
                // Written before _endChallengeRequest because that call clears _challengedPlayer.
                _writeSystemMessageToChatArea(_challengedPlayer + " denied your challenge.");
                this._endChallengeRequest();
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: ChallengeDenied");
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            if (key == "MISMATCHEDMODCHECKSUM")
            {
                // The name is empty when this client was not the challenger, so the line is
                // skipped and only the panel is reset.
                if (_challengedPlayer != "")
                {
                    _writeSystemMessageToChatArea(_challengedPlayer + "'s data checksum didn't match yours.  Your challenge has been cancelled.");
                }
                this._endChallengeRequest();
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: MismatchedModChecksum");
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            if (key == "CHALLENGEALREADYISSUEDTOPLAYER")
            {
                this._endChallengeRequest();
                _writeSystemMessageToChatArea("The player you attempted to challenge is already being challenged (according to the server).");
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: ChallengeAlreadyIssuedToPlayer");
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            // Game size and the flag are read but not stored; only the challenger's name drives
            // the panel.
            if (key == "CHALLENGEPLAYERTOGAME")
            {
                string challengingUsername = (string)ev.Args[0];
                int gameSize = (int)ev.Args[1];
                bool hasUberFigureEXEorHasSkinningExtensions = (bool)ev.Args[2];

                _challengingPlayer = challengingUsername;

                _writeSystemMessageToChatArea("You are being challenged by " + _challengingPlayer + ".");

                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: ChallengePlayerToGame: " + challengingUsername);

                this._showChallengedBox();
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            if (key == "SERVERKICK")
            {
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: ServerKick");
                Global.MakeWindowFlashAndBeepIfNotActive();
            }

            // Switches to the game. Lobby events are ignored from here on, so ServerDisconnect
            // won't show a popup when the lobby session closes. The game level is the lower of the
            // two players' levels: for example, 7 against 4 gives 4. The role was queued as an int
            // and is cast back.
            if (key == "CHALLENGEACCEPTED")
            {
                int destinationGameID = (int)ev.Args[0];
                ClientRole clientRoleInGame = (ClientRole)(int)ev.Args[1];

                InternetGameSettings.IgnoreLobbyEvents = true;

                _destinationGameID = destinationGameID;

                int myLevel = ((LobbyClientTest1.PlayerObject)(_playerList.Players[InternetGameSettings.Username])).Level;
                int theirLevel = 0;
                // The opponent's name depends on which side issued the challenge; both lookups
                // assume that player is still in the list.
                if (_challengeState == ChallengeState.ChallengedByPlayer)
                {
                    theirLevel = ((LobbyClientTest1.PlayerObject)(_playerList.Players[_challengingPlayer])).Level;
                }
                else
                {
                    theirLevel = ((LobbyClientTest1.PlayerObject)(_playerList.Players[_challengedPlayer])).Level;
                }
                if (theirLevel < myLevel)
                {
                    myLevel = theirLevel;
                }
                InternetGameSettings.DestinationGameLevel = myLevel;

                _clientRoleInGame = clientRoleInGame;

                // Ends the StartClient loop after this pass, which then returns _destinationGameID
                // and _clientRoleInGame.
                _running = false;

                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: ChallengeAccepted");
                Global.MakeWindowFlashAndBeepIfNotActive();
            }
            else
            {
                // Yields the rest of the time slice after every event other than
                // CHALLENGEACCEPTED.
                Thread.Sleep(0);
            }

            if (key == "CHALLENGECANCELLED")
            {
                // The state tells whether the other player withdrew a challenge or this client's
                // own cancel came back.
                if (_challengeState == ChallengeState.ChallengedByPlayer)
                {
                    _writeSystemMessageToChatArea(_challengingPlayer + " has cancelled his or her challenge request.");
                }
                else
                {
                    _writeSystemMessageToChatArea("You have cancelled your challenege against " + _challengedPlayer + ".");
                }
                this._endChallengeRequest();
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: ChallengeCancelled");
                Global.MakeWindowFlashAndBeepIfNotActive();
                // Leaves the drain loop, so any events still queued are handled on the next frame.
                break;
            }

            // Stores the player's new preferences string, which later chat lines from that player
            // read for their color; an unknown ID is ignored by the empty catch.
            if (key == "PLAYERPREFERENCES")
            {
                int playerID = (int)ev.Args[0];
                string playerPrefString = (string)ev.Args[1];

                try
                {
                    LobbyClientTest1.PlayerObject player = _playerList.GetPlayerByID(playerID);
                    player.PreferencesString = playerPrefString;
                }
                catch { }
            }
        }

        // A cleared connection flag ends the StartClient loop.
        if (!_connected)
        {
            _running = false;
        }
    }
    /// <summary>
    /// Signature matches the color picker's change event; it reads the picked color and sends it to
    /// the server straight away.
    /// </summary>
    private void _updateChatColor(bool selectedNextItem)
    {
        _chatColor = ((UIColorPicker)_UIControls["LobbyColorChooser"]).ChosenColor;
        _notifyServerOfChangedPlayerPreferences();
    }
    /// <summary>
    /// Runs when the listbox selection changes and when a challenge ends. Whisper is enabled only
    /// for another player who isn't in a game, and is unchecked otherwise. The challenge panel is
    /// redrawn only while no challenge is in progress.
    /// </summary>
    private void _playerListItemChange(UIPlayerListbox.UIPlayerListboxItem selectedListItem)
    {
        if (selectedListItem == null || selectedListItem.IsInGame || selectedListItem.Value.ToLower() == InternetGameSettings.Username.ToLower())
        {
            _UIControls["LobbyWhisperCheckbox"].IsEnabled = false;
            ((UICheckbox)_UIControls["LobbyWhisperCheckbox"]).Uncheck();
        }
        else
        {
            _UIControls["LobbyWhisperCheckbox"].IsEnabled = true;
        }

        if (_challengeState == ChallengeState.ChallengedByPlayer || _challengeState == ChallengeState.ChallengingPlayer)
        {
            return;
        }

        _hideAllChallengeControls();

        if (selectedListItem == null)
        {
            _UIControls["LobbyLabelNoneSelected"].IsVisible = true;
        }
        else
        {
            // Players in the lobby show name, level and record, and the Challenge button unless
            // the selection is this client. In-game players show name and level plus the in-game
            // label, with no record and no button. Unregistered players show the demo label
            // instead of stats.
            if (!selectedListItem.IsInGame)
            {
                _UIControls["LobbyLabelPlayerSelectedName"].IsVisible = true;
                if (selectedListItem.IsRegisteredUser)
                {
                    _UIControls["LobbyLabelPlayerSelectedLevel"].IsVisible = true;
                    _UIControls["LobbyLabelPlayerSelectedLevel2"].IsVisible = true;
                    _UIControls["LobbyLabelPlayerSelectedRecord"].IsVisible = true;
                    _UIControls["LobbyLabelPlayerSelectedRecord2"].IsVisible = true;
                }
                else
                {
                    _UIControls["LobbyLabelPlayerIsDemoPlayer"].IsVisible = true;
                }
                _UIControls["LobbyLabelPlayerSelectedName"].Value = selectedListItem.Value;
                _UIControls["LobbyLabelPlayerSelectedLevel2"].Value = selectedListItem.Level.ToString() + " (" +
                                                                      selectedListItem.XP.ToString() + " XP)";
                _UIControls["LobbyLabelPlayerSelectedRecord2"].Value = selectedListItem.Wins.ToString() + "-" +
                                                                       selectedListItem.Losses.ToString();
                if (selectedListItem.Value.ToLower() != InternetGameSettings.Username.ToLower())
                {
                    _UIControls["LobbyButtonChallenge"].IsVisible = true;
                }
            }
            else
            {
                _UIControls["LobbyLabelPlayerSelectedName"].IsVisible = true;
                if (selectedListItem.IsRegisteredUser)
                {
                    _UIControls["LobbyLabelPlayerSelectedLevel"].IsVisible = true;
                    _UIControls["LobbyLabelPlayerSelectedLevel2"].IsVisible = true;
                }
                else
                {
                    _UIControls["LobbyLabelPlayerIsDemoPlayer"].IsVisible = true;
                }
                _UIControls["LobbyLabelPlayerSelectedName"].Value = selectedListItem.Value;
                _UIControls["LobbyLabelPlayerSelectedLevel2"].Value = selectedListItem.Level.ToString() + " (" +
                                                                      selectedListItem.XP.ToString() + " XP)";
                _UIControls["LobbyLabelPlayerInGame"].IsVisible = true;
            }
        }
    }
    /// <summary>
    /// Only clears the loop flag; StartClient then disconnects and returns with game ID 0.
    /// </summary>
    private void _logoutFromChatLobby()
    {
        _running = false;
    }
    /// <summary>
    /// The textbox is cleared before sending, and empty submissions are ignored. A message goes as
    /// a whisper when the whisper box is ticked, or when Ctrl is held with another player selected;
    /// otherwise it goes to everyone.
    /// </summary>
    private void _sendChatMessage(string submittedText)
    {
        string newChatString = submittedText;

        ((UITextbox)_UIControls["Chatbox"]).Value = "";

        if (newChatString != "")
        {
            LobbyClientTest1.PlayerObject player =
                (LobbyClientTest1.PlayerObject)(_playerList.Players[((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).Value]);
            if (((UICheckbox)_UIControls["LobbyWhisperCheckbox"]).IsChecked || (player != null && player.Username.ToLower() != InternetGameSettings.Username.ToLower() && (_keyboard[Key.LeftControl] || _keyboard[Key.RightControl])))
            {
                // Whisper packet layout: message type as an int, target username, then text. The
                // sent whisper is echoed into the local chat history here.
                NetworkPacket p = new NetworkPacket();

                // enumerators must be written as an int
                p.Write((int)LobbyClientTest1.LobbyMessageType.MessageToUser);
                p.Write(player.Username);
                p.Write(submittedText);

                // guaranteed messages to ensure delivery.
                try
                {
                    _lobbyClient.Send(p, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
                }
                catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
                p.Dispose();
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- LOBBY: " +
                                                  LobbyClientTest1.LobbyMessageType.MessageToUser + ": " + submittedText);
                _writeSentWhisperText(player.Username, newChatString);
            }
            else
            {
                this.SendMessageToServer(LobbyClientTest1.LobbyMessageType.MessageToAll,
                     newChatString);
            }
        }
    }
    /// <summary>
    /// The send button goes through the textbox's own Submit, so it follows the same path as
    /// submitting from the textbox.
    /// </summary>
    private void _submitChatbox()
    {
        ((UITextbox)_UIControls["Chatbox"]).Submit();
    }

    /// <summary>
    /// Network receive handler. It reads the message type, then the fields in the order the server
    /// writes them, and queues an event for the lobby loop. While InternetGameSettings.UserID is 0,
    /// most message types return early without being queued. The State strings repeat the arguments
    /// as pipe-joined text, for example "MESSAGETOALL:12|hi"; _processEventsQueue reads only Key
    /// and Args.
    /// </summary>
    public void DataReceive(object sender, ReceiveEventArgs e)
    {
        NetworkPacket recievedPacket = e.Message.ReceiveData;

        LobbyClientTest1.LobbyMessageType messageType = (LobbyClientTest1.LobbyMessageType)recievedPacket.Read(typeof(LobbyClientTest1.LobbyMessageType));

        int playerID = 0;
        string messageToAdd = "";
        int winAmount = 0;
        string usernameToAdd = "";
        int lossAmount = 0;
        int levelAmount = 0;
        int xpAmount = 0;
        bool isRegisteredUser = false;
        string playerPreferences = "";

        // process events received from the server
        lock (ActionQueue)
        {
            // The whole switch runs under the queue lock, including the cases that change the
            // player list or send packets directly.
            switch (messageType)
            {
                case LobbyClientTest1.LobbyMessageType.MessageToAll:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    playerID = (int)recievedPacket.Read(typeof(int));
                    messageToAdd = recievedPacket.ReadString();
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("MESSAGETOALL", "MESSAGETOALL:" + playerID.ToString() + "|" + messageToAdd, playerID, messageToAdd));
                    break;
                case LobbyClientTest1.LobbyMessageType.SystemMessage:
                    messageToAdd = recievedPacket.ReadString();
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("SYSTEMMESSAGE", "SYSTEMMESSAGE:" + messageToAdd, messageToAdd));
                    break;
                case LobbyClientTest1.LobbyMessageType.MessageToUser:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    playerID = (int)recievedPacket.Read(typeof(int));
                    messageToAdd = recievedPacket.ReadString();
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("MESSAGETOUSER", "MESSAGETOUSER:" + playerID.ToString() + "|" + messageToAdd, playerID, messageToAdd));
                    break;
                // If a read fails partway, the fields already read are kept, the rest keep their
                // defaults, and the event is still queued.
                case LobbyClientTest1.LobbyMessageType.UserLogon:
                    try
                    {
                        playerID = (int)recievedPacket.Read(typeof(int));
                        usernameToAdd = recievedPacket.ReadString();
                        winAmount = (int)recievedPacket.Read(typeof(int));
                        lossAmount = (int)recievedPacket.Read(typeof(int));
                        levelAmount = (int)recievedPacket.Read(typeof(int));
                        xpAmount = (int)recievedPacket.Read(typeof(int));
                        isRegisteredUser = (bool)recievedPacket.Read(typeof(bool));
                        playerPreferences = recievedPacket.ReadString();
                    }
                    catch { }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("USERLOGON", "USERLOGON:" + playerID.ToString() + "|" + usernameToAdd + "|" + winAmount.ToString() + "|" + lossAmount.ToString() + "|" + levelAmount.ToString() + "|" + xpAmount.ToString() + "|" + isRegisteredUser.ToString() + "|" + playerPreferences,
                        playerID, usernameToAdd, winAmount, lossAmount, levelAmount, xpAmount, isRegisteredUser, playerPreferences));
                    break;
                case LobbyClientTest1.LobbyMessageType.UserLogoff:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    playerID = (int)recievedPacket.Read(typeof(int));
                    usernameToAdd = recievedPacket.ReadString();
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("USERLOGOFF", "USERLOGOFF:" + playerID.ToString() + "|" + usernameToAdd + "|", playerID, usernameToAdd));
                    break;
                case LobbyClientTest1.LobbyMessageType.ChallengeTargetNotLoggedIn:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("CHALLENGETARGETNOTLOGGEDIN", "CHALLENGETARGETNOTLOGGEDIN:"));
                    break;
                case LobbyClientTest1.LobbyMessageType.ChallengeDenied:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("CHALLENGEDENIED", "CHALLENGEDENIED:"));
                    break;
                case LobbyClientTest1.LobbyMessageType.MismatchedModChecksum:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("MISMATCHEDMODCHECKSUM", "MISMATCHEDMODCHECKSUM:"));
                    break;
                case LobbyClientTest1.LobbyMessageType.ChallengeAlreadyIssuedToPlayer:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("CHALLENGEALREADYISSUEDTOPLAYER", "CHALLENGEALREADYISSUEDTOPLAYER:"));
                    break;
                // Each record is: ID, name, wins, losses, level, XP, registered flag, preferences.
                // Records are read until the packet position reaches its length. The listbox is
                // updated directly from this handler rather than through the queue.
                case LobbyClientTest1.LobbyMessageType.CurrentInGamePlayerList:
                    lock(_inGamePlayerList)
                    {
                        _inGamePlayerList = new ArrayList();

                        while (recievedPacket.Position < recievedPacket.Length)
                        {
                            try
                            {
                                playerID = (int)recievedPacket.Read(typeof(int));
                                usernameToAdd = recievedPacket.ReadString();
                                winAmount = (int)recievedPacket.Read(typeof(int));
                                lossAmount = (int)recievedPacket.Read(typeof(int));
                                levelAmount = (int)recievedPacket.Read(typeof(int));
                                xpAmount = (int)recievedPacket.Read(typeof(int));
                                isRegisteredUser = (bool)recievedPacket.Read(typeof(bool));
                                playerPreferences = recievedPacket.ReadString();
                            }
                            catch { }
                            _inGamePlayerList.Add(new UIPlayerListbox.UIPlayerListboxItem((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"], usernameToAdd, playerID, winAmount, lossAmount, xpAmount, levelAmount, isRegisteredUser, true));
                        }
                    }
                    ((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).UpdateInGamePlayers(_inGamePlayerList);
                    InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: CurrentUserList");
                    break;
                // Same record layout, but each player is added straight away with
                // ShowLoggedInMessage false, so existing players don't produce "has logged in"
                // lines, and names already present are skipped by AddUser.
                case LobbyClientTest1.LobbyMessageType.CurrentUserList:
                    while (recievedPacket.Position < recievedPacket.Length)
                    {
                        try
                        {
                            playerID = (int)recievedPacket.Read(typeof(int));
                            usernameToAdd = recievedPacket.ReadString();
                            winAmount = (int)recievedPacket.Read(typeof(int));
                            lossAmount = (int)recievedPacket.Read(typeof(int));
                            levelAmount = (int)recievedPacket.Read(typeof(int));
                            xpAmount = (int)recievedPacket.Read(typeof(int));
                            isRegisteredUser = (bool)recievedPacket.Read(typeof(bool));
                            playerPreferences = recievedPacket.ReadString();
                        }
                        catch { }
                        this.AddUser(playerID, usernameToAdd, winAmount, lossAmount, xpAmount, levelAmount, isRegisteredUser, false, playerPreferences);
                    }
                    InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: CurrentUserList");
                    break;
                // Field order matches what _sendChallengeButtonClick writes: username, game size,
                // flag, mod checksum.
                case LobbyClientTest1.LobbyMessageType.ChallengePlayerToGame:
                    if (InternetGameSettings.UserID == 0)
                    {
                        // While UserID is 0, the challenge is refused automatically with
                        // ChallengeDenied.
                        NetworkPacket cancelP = new NetworkPacket();
                        cancelP.Write((int)LobbyClientTest1.LobbyMessageType.ChallengeDenied);
                        try
                        {
                            _lobbyClient.Send(cancelP, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
                        }
                        catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
                        cancelP.Dispose();
                        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SEMT -- LOBBY: ChallengeDenied: " + usernameToAdd);
                        return;
                    }
                    usernameToAdd = recievedPacket.ReadString();
                    int gameSize = (int)recievedPacket.Read(typeof(int));
                    bool hasUberFigureEXEorSkinningExtensions = (bool)recievedPacket.Read(typeof(bool));
                    uint modChecksum = (uint)recievedPacket.Read(typeof(uint));
                    // A checksum that differs from this client's own is answered with
                    // MismatchedModChecksum and reported in chat here, and the challenge is never
                    // queued, so the panel doesn't change.
                    if (modChecksum != Global.CurrentModChecksum)
                    {
                        NetworkPacket cancelP = new NetworkPacket();
                        cancelP.Write((int)LobbyClientTest1.LobbyMessageType.MismatchedModChecksum);
                        try
                        {
                            _lobbyClient.Send(cancelP, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
                        }
                        catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
                        cancelP.Dispose();
                        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SEMT -- LOBBY: MismatchedModChecksum: " + usernameToAdd);
                        this._writeSystemMessageToChatArea(usernameToAdd + " tried to challenge you, but his/her data checksum didn't match yours.  The challenge has been cancelled.");
                        return;
                    }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("CHALLENGEPLAYERTOGAME", "CHALLENGEPLAYERTOGAME:" + usernameToAdd + "|" + gameSize.ToString() + "|" + hasUberFigureEXEorSkinningExtensions.ToString() + "|" + modChecksum.ToString(),
                        usernameToAdd, gameSize, hasUberFigureEXEorSkinningExtensions, modChecksum));
                    break;
                case LobbyClientTest1.LobbyMessageType.ServerKick:
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("SERVERKICK", "SERVERKICK:"));
                    break;
                case LobbyClientTest1.LobbyMessageType.ChallengeAccepted:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    int destinationGameID = (int)recievedPacket.Read(typeof(int));
                    // The role is read as ClientRole and queued as an int, which CHALLENGEACCEPTED
                    // casts back.
                    ClientRole clientRoleInGame = (ClientRole)recievedPacket.Read(typeof(ClientRole));
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("CHALLENGEACCEPTED", "CHALLENGEACCEPTED:" + destinationGameID.ToString() + "|" + ((int)clientRoleInGame).ToString(), destinationGameID, (int)clientRoleInGame));
                    break;
                case LobbyClientTest1.LobbyMessageType.ChallengeCancelled:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("CHALLENGECANCELLED", "CHALLENGECANCELLED:"));
                    break;
                case LobbyClientTest1.LobbyMessageType.PlayerPreferences:
                    if (InternetGameSettings.UserID == 0)
                    {
                        return;
                    }
                    playerID = (int)recievedPacket.Read(typeof(int));
                    playerPreferences = "";
                    try
                    {
                        playerPreferences = recievedPacket.ReadString();
                    }
                    catch { }
                    ActionQueue.Enqueue(new LobbyActionQueueEvent("PLAYERPREFERENCES", "PLAYERPREFERENCES:" + playerID.ToString() + "|" + playerPreferences, playerID, playerPreferences));
                    break;
                default:
                    // Unhandled types go to LoginHander subscribers, which must finish reading the
                    // packet before returning, since it is disposed right after the switch.
                    this._raiseLoginHandler(messageType, recievedPacket);
                    break;
            }
        }
        recievedPacket.Dispose();
    }
    /// <summary>
    /// Replaces the Accept/Decline controls with the waiting label and sends ChallengeAccepted with
    /// no extra fields. The state stays ChallengedByPlayer, which CHALLENGEACCEPTED uses to find
    /// the opponent's level.
    /// </summary>
    private void _acceptChallengeButtonClick()
    {
        _writeSystemMessageToChatArea("You accepted a challenge from " + _challengingPlayer + ".");
        _UIControls["LobbyLabelYouAreChallenged"].IsVisible = false;
        _UIControls["LobbyButtonAccept"].IsVisible = false;
        _UIControls["LobbyButtonDecline"].IsVisible = false;
        _UIControls["LobbyLabelAcceptedChallenge"].IsVisible = true;

        NetworkPacket p = new NetworkPacket();
        // enumerators must be written as an int
        p.Write((int)LobbyClientTest1.LobbyMessageType.ChallengeAccepted);
        // guaranteed messages to ensure delivery.
        try
        {
            _lobbyClient.Send(p, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
        }
        catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
        p.Dispose();
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- LOBBY: ChallengeAccepted");
    }
    /// <summary>
    /// Sends ChallengeDenied and then resets the panel; the chat line is written first, while
    /// _challengingPlayer is still set.
    /// </summary>
    private void _declineChallengeButtonClick()
    {
        _writeSystemMessageToChatArea("You declined a challenge from " + _challengingPlayer + ".");
        NetworkPacket p = new NetworkPacket();

        // enumerators must be written as an int
        p.Write((int)LobbyClientTest1.LobbyMessageType.ChallengeDenied);

        // guaranteed messages to ensure delivery.
        try
        {
            _lobbyClient.Send(p, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
        }
        catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
        p.Dispose();
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- LOBBY: ChallengeDenied");
        this._endChallengeRequest();
    }
    /// <summary>
    /// Only sends ChallengeCancelled and changes no local state. The panel is reset by the
    /// CHALLENGECANCELLED branch of _processEventsQueue when that message arrives.
    /// </summary>
    private void _cancelChallengeButtonClick()
    {
        NetworkPacket p = new NetworkPacket();

        // enumerators must be written as an int
        p.Write((int)LobbyClientTest1.LobbyMessageType.ChallengeCancelled);
        // guaranteed messages to ensure delivery.
        try
        {
            _lobbyClient.Send(p, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
        }
        catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
        p.Dispose();
    }
    /// <summary>
    /// Uses the listbox selection, for which _playerListItemChange shows this button only when
    /// another player not in a game is selected. It shows the waiting controls, moves to
    /// ChallengingPlayer, and sends name, game size 1, the flag (always false here) and this
    /// client's mod checksum.
    /// </summary>
    private void _sendChallengeButtonClick()
    {
        LobbyClientTest1.PlayerObject player = (LobbyClientTest1.PlayerObject)(_playerList.Players[((UIPlayerListbox)_UIControls["ChatLobbyPlayerList"]).Value]);

        _hideAllChallengeControls();
        _UIControls["LobbyButtonCancelLabel"].Value = "Waiting on " + player.Username + " to respond to your challenge...";
        _UIControls["LobbyButtonCancelLabel"].IsVisible = true;
        _UIControls["LobbyButtonCancel"].IsVisible = true;

        _challengedPlayer = player.Username;
        bool hasUberFigureEXEorSkinningExtensions = false;
        _writeSystemMessageToChatArea("You are challenging " + player.Username + " to a game.");
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- LOBBY: ChallengePlayerToGame");

        _challengeState = ChallengeState.ChallengingPlayer;

        NetworkPacket p = new NetworkPacket();

        // enumerators must be written as an int
        p.Write((int)LobbyClientTest1.LobbyMessageType.ChallengePlayerToGame);
        p.Write(player.Username);
        p.Write(1);
        p.Write(hasUberFigureEXEorSkinningExtensions);
        p.Write(Global.CurrentModChecksum);

        // guaranteed messages to ensure delivery.
        try
        {
            _lobbyClient.Send(p, 0, SendFlags.NoLoopback | SendFlags.Guaranteed);
        }
        catch { InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.."); }
        p.Dispose();
    }
    /// <summary>
    /// Raises LoginHander only when it has subscribers.
    /// </summary>
    protected void _raiseLoginHandler(LobbyClientTest1.LobbyMessageType messageType, NetworkPacket recievedPacket)
    {
        if (LoginHander != null)
        {
            LoginHander(messageType, recievedPacket);
        }
    }

    /// <summary>
    /// Hooked in ClientConnectComplete. Unless lobby events are being ignored after an accepted
    /// challenge, it opens an info popup; the loop then draws the popup and feeds it input, and
    /// dismissing it ends the loop.
    /// </summary>
    private void ServerDisconnect(object sender, SessionTerminatedEventArgs e)
    {
        if (!InternetGameSettings.IgnoreLobbyEvents)
        {
            this._uiPopup = new UIInfoPopup(new Size(300, 200), "You were disconnected from the server.", "PopupTemplate", new Size(40, 40));
            ((UIInfoPopup)_uiPopup).OnDismiss += new UIInfoPopup.DismissEventHandler(this._popupDismissal);
            _showingPopup = true;
        }
    }
    /// <summary>
    /// Unhooks itself, clears the popup and its flag together, and stops the StartClient loop.
    /// </summary>
    private void _popupDismissal()
    {
        ((UIInfoPopup)_uiPopup).OnDismiss -= new UIInfoPopup.DismissEventHandler(this._popupDismissal);
        _showingPopup = false;
        _uiPopup = null;
        _running = false;
    }
    /// <summary>
    /// Sets the popup flag and the popup together so the next frame draws the preferences popup and
    /// sends it input.
    /// </summary>
    public void _optionsButtonClick()
    {
        this._showingPopup = true;
        this._uiPopup = new UIPreferencesPopup("PopupTemplate", new Size(40, 40), true);
        ((UIPreferencesPopup)_uiPopup).OnDismiss += new UIPreferencesPopup.DismissEventHandler(this._optionsPopupDismiss);
    }
    /// <summary>
    /// Clears the popup and its flag; unlike _popupDismissal it leaves the lobby loop running.
    /// </summary>
    public void _optionsPopupDismiss()
    {
        ((UIPreferencesPopup)_uiPopup).OnDismiss += new UIPreferencesPopup.DismissEventHandler(this._optionsPopupDismiss);
        _uiPopup = null;
        _showingPopup = false;
    }
}
