using Microsoft.DirectX.DirectPlay;
using LOL;

public class InternetGameSettings
{
    /*****************************************************
    *                 PRIVATE FIELDS
    ******************************************************/
    static private Client _gameClient = null;
    static private bool _inInternetGame = false;
    static private string _gameStateBeforeAction = "";

    static private bool _didCancelInternetGame = false;

    static private int _receivedGameMessageNumber = 0;

    /*****************************************************
     *                 PUBLIC PROPERTIES
     ******************************************************/

    public class NetMessageHistory
    {
        private string _messageHistory = "";
        public string MessageHistory
        {
            get { return _messageHistory; }

        }

        public NetMessageHistory()
        {
            _messageHistory = "";
        }

        public void AddMessageToHistory(string message)
        {
            // Lines are joined with CRLF, and no separator comes before the first line.
            if (_messageHistory != "")
            {
                _messageHistory += "\r\n";
            }
            _messageHistory += message;
        }

        public void PutHistoryContentsIntoClipboard()
        {
            if (_messageHistory != "")
            {
                System.Windows.Forms.Clipboard.SetDataObject(_messageHistory);
            }
            else
            {
                System.Windows.Forms.Clipboard.SetDataObject("(No History)");
            }
        }
    }
    public static NetMessageHistory NetworkMessageHistory = new NetMessageHistory();

    public static ClientRole ClientRoleInGame;

    public static string Username = "";
    public static string Password = "";
    public static int UserID = -1;
    public static int XP = 0;

    public static int DestinationGameID = 0;
    public static int DestinationGameLevel = 0;

    /// <summary>
    /// GameID of current game played.  
    /// </summary>
    public static int GameID = -1;
    public static bool isRated = false;
    public static bool IgnoreLobbyEvents = false;

    /// <summary>
    /// Gets or sets the whether or not this computer was connected to the game server
    /// for an internet game.  This is read at the time of the start of a game.
    /// </summary>
    static public bool InInternetGame
    {
        get { return _inInternetGame; }
        set { _inInternetGame = value; }
    }

    /// <summary>
    /// If we are in a Internet Multiplayer Game, this property will have
    /// the Microsoft.DirectX.DirectPlayer.Client that this computer is connected to the server with.
    /// </summary>
    static public Client GameClient
    {
        get { return _gameClient; }
        set { _gameClient = value; }
    }

    static public bool DidCancelInternetGame
    {
        get { return _didCancelInternetGame; }
        set { _didCancelInternetGame = value; }
    }

    static public bool IsGameOver = false;

    static public bool PlayRematch = false;
    static public int ReceivedGameMessageNumber
    {
        get { return _receivedGameMessageNumber; }
        set { _receivedGameMessageNumber = value; }
    }

    static public UITextarea.UITextAreaLineHistory ChatHistory = null;

    /*****************************************************
     *                 PUBLIC METHODS
     ******************************************************/
    public static bool CompareGameStateStrings(string gameStateStringFromActivePlayer)
    {
        // Exact string equality of the serialized states, so any difference in formatting counts
        // as out of sync.
        if (gameStateStringFromActivePlayer == GameInProgress.ThisGame.GenerateGameState())
            return true;
        else
            return false;
    }

    public static void UpdateGameStateForNextAction()
    {
        _gameStateBeforeAction = GameInProgress.ThisGame.GenerateGameState();
    }

    public static void SetConnectionToGameServer(Client gameClient)
    {
        _gameClient = gameClient;
        _inInternetGame = true;
        IsGameOver = false;
    }

    public static void LoseConnectionToGameServer()
    {
        try
        {
            _gameClient = null;
            _inInternetGame = false;
        }
        catch
        {
            ExceptionHandler.RecordMessageToErrorFile("Tried to log out of internet server, but an error occurred [InternetGameSettings.LoseConnectionToGameServer()]");
        }
    }

    public static void SendDisconnectThisUserMessageToServer()
    {
        NetworkPacket packet = new NetworkPacket();
        packet.Write(GameMessageType.DisconnectThisUser);
        try
        {
            // Guaranteed delivery, and NoLoopback keeps the message from being delivered back to
            // this client. A send failure is only recorded in the history, never rethrown.
            _gameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.");
        }
        packet.Dispose();
    }

    /// <summary>
    /// This method will queue a game action message for the server, together with
    /// the game state from before the action.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="message"></param>
    public static void SendGameMessageToServer(string key, string message)
    {
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }

        string gameStateBeforeAction = "";
        // After game over, or before any state has been captured, the literal "N//A" is sent in
        // place of the previous state.
        if (!IsGameOver && _gameStateBeforeAction != "")
        {
            gameStateBeforeAction = _gameStateBeforeAction;
        }
        else
        {
            gameStateBeforeAction = "N//A";
        }

        PacketSender.QueueGameActionMessage(key, message, gameStateBeforeAction);
        // Captures the state after this action as the baseline for the next one. The capture stops
        // once the game is over.
        if (!IsGameOver)
            UpdateGameStateForNextAction();
    }

    public static void SendGameOverMessageToServer(GameOverInfo gameOverInfo)
    {
        // make sure we aren't trying to sendGameMessage when we shouldn't
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }

        NetworkPacket packet = new NetworkPacket();
        packet.Write(GameMessageType.GameOver);
        // The order of fields written here is the wire layout the server reads, so fields must not
        // be reordered or dropped. Empty strings are sent as "[None]".
        packet.Write(gameOverInfo.GameOverType);
        if (gameOverInfo.GameOverReason != "")
        {
            packet.Write(gameOverInfo.GameOverReason);
        }
        else
        {
            packet.Write("[None]");
        }
        if (gameOverInfo.GameOverDebugInfo != "")
        {
            packet.Write(gameOverInfo.GameOverDebugInfo);
        }
        else
        {
            packet.Write("[None]");
        }
        if (gameOverInfo.WinningPlayer != null && gameOverInfo.WinningPlayer.Name != "")
        {
            packet.Write(gameOverInfo.WinningPlayer.Name);
        }
        else
        {
            packet.Write("[None]");
        }

        // Player names are read from slots 1 and 2 of Player.Players, so both must be filled
        // whenever a game object is present.
        if (gameOverInfo.Game != null)
        {
            packet.Write(gameOverInfo.Player1XP);
            packet.Write(gameOverInfo.Player2XP);
            packet.Write(Player.Players[1].Name);
            packet.Write(Player.Players[2].Name);
        }
        else
        {
            packet.Write(0);
            packet.Write(0);
            packet.Write("[None]");
            packet.Write("[None]");
        }

        try
        {
            _gameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
        }
        packet.Dispose();

        NetworkMessageHistory.AddMessageToHistory("***SENT -- INGAME: GameOver: " + gameOverInfo.GameOverReason);
    }

    public static void SendStartingGameSynchMessage()
    {
        // make sure we aren't trying to sendGameMessage when we shouldn't
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }

        PacketSender.QueueGameStartedMessage();
    }

    public static void SendEndOfTurnConfirmMessage()
    {
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }

        PacketSender.QueueEndTurnConfirmMessage();
    }

    public static void SendRematchInitiationMessage()
    {
        // make sure we aren't trying to sendGameMessage when we shouldn't
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }

        NetworkPacket newPacket = new NetworkPacket();
        newPacket.Write(GameMessageType.Rematch);

        try
        {
            _gameClient.Send(newPacket, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
        }

        newPacket.Dispose();

        NetworkMessageHistory.AddMessageToHistory("***SENT -- GAMEOVERSCREEN: Rematch");
    }

    public static void SendSetupLogoffMessage()
    {
        // Set before the game-over message is sent. SendGameOverMessageToServer does nothing
        // outside an internet game, but this history line is still written.
        DidCancelInternetGame = true;
        GameOverInfo __gameOverInfo = new GameOverInfo(GameOverType.SetupCancel, InternetGameSettings.Username + " has cancelled the game.", "You have cancelled the game.", null, GameInProgress.ThisGame, Player.Players);
        InternetGameSettings.SendGameOverMessageToServer(__gameOverInfo);
        NetworkMessageHistory.AddMessageToHistory("***SENT -- GAMESETUP(?): Cancel/Game Over");
    }

    public static void SendGameOverScreenLogoffMessage()
    {
        // Has no in-game check, unlike the other senders. A null client makes Send throw, and that
        // is caught and only recorded in the history.
        NetworkPacket newPacket = new NetworkPacket();
        newPacket.Write(GameMessageType.PlayerLoggedOff);

        try
        {
            _gameClient.Send(newPacket, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
        }
        NetworkMessageHistory.AddMessageToHistory("***SENT -- SendGameOverScreenLogoffMessage: Cancel/Game Over(?)");
        newPacket.Dispose();
    }

    /// <summary>
    /// This method should be called if the other user buys a unit that
    /// is of a certain type and will be placed in a certain area
    /// </summary>
    /// <param name="boughtUnitType"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public static void SendBuyUnitMessage(UnitType boughtUnitType, int x, int y)
    {
        // make sure we aren't trying to sendGameMessage when we shouldn't
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }
        // key:x location,y location|unit type
        string actualMessage = "BUY:" + x.ToString() + "," + y.ToString() + "|" + boughtUnitType.Name;
        SendGameMessageToServer("BUY", actualMessage);
    }

    public static void SendChatMessage(Player chattingPlayer, string chatMessage)
    {
        // Chat text is sent unescaped after the "|", so any "|" it contains is passed through as
        // is.
        string actualMessage = "CHAT:" + chattingPlayer.PlayerNumber.ToString() + "|" + chatMessage;
        SendGameMessageToServer("CHAT", actualMessage);
    }

    public static void SendUndoMessage()
    {
        SendGameMessageToServer("UNDO", "UNDO:");
    }

    /// <summary>
    /// This method will send a message to a peer stating that one of his units moved, and
    /// where it will end up at the end of the turn.
    /// </summary>
    /// <param name="xLocation"></param>
    /// <param name="yLocation"></param>
    /// <param name="xMoveDest"></param>
    /// <param name="yMoveDest"></param>
    /// <param name="xTargetLoc"></param>
    /// <param name="yTargetLoc"></param>
    public static void SendUnitActionMessage(int xLocation, int yLocation, int xMoveDest, int yMoveDest, int xTargetLoc, int yTargetLoc)
    {
        // make sure we aren't trying to sendGameMessage when we shouldn't
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }

        // pos_x,pos_y|new_pos_x,new_pos_y|targ_pos_x,targ_pos_y
        string actualMessage = "UNITACTION:" + xLocation.ToString() + "," + yLocation.ToString() + "|" +
                                                xMoveDest.ToString() + "," + yMoveDest.ToString() + "|" +
                                                xTargetLoc.ToString() + "," + yTargetLoc.ToString();
        SendGameMessageToServer("UNITACTION", actualMessage);
    }

    public static void SendEndOfTurnMessage()
    {
        // make sure we aren't trying to sendGameMessage when we shouldn't
        if (!_inInternetGame)
        { // Do not broadcast in Skirmish games
            return;
        }

        // Sends the state stored before the last action, then captures the current state as the
        // baseline for the next turn's first action.
        PacketSender.QueueEndTurnMessage(_gameStateBeforeAction);
        UpdateGameStateForNextAction();
    }
}
