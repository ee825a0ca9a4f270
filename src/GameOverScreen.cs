/*
 * Runs the modal post-game screen. The constructor builds named controls for the outcome and game
 * type. RenderGameOverScreen then loops over queued network events, outgoing sends, input and
 * drawing until a handler clears _inLoop and sets the GameOverAction to return. The DirectPlay
 * handlers in the nested event class only parse packets into key and state strings and enqueue
 * them under a lock, and _processEventsQueue applies them on the loop thread. An Internet rematch
 * needs the local click and the opponent's REMATCH; then one client asks the server, and the
 * server's REMATCHINITIATION ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectPlay;
using LOL;

public class GameOverScreen
{
    /// <summary>
    /// Static handle to the latest instance, set first in the constructor. Only
    /// _dismissGameOverScreen clears it; leaving through a rematch keeps it set.
    /// </summary>
    public static GameOverScreen ThisGameOverScreen;

    /// <summary>
    /// Size of the summary stat box in the Victory layout. The error layouts reuse the width with
    /// their own height of 445.
    /// </summary>
    public const int StatBoxWidth = 780;
    public const int StatBoxHeight = 425;


    private GameOverInfo _gameOverInfo;
    private UIControlContainer _UIControls;

    /// <summary>
    /// Value RenderGameOverScreen returns. It is reset to None when rendering starts and set by the
    /// button and event handlers that end the loop.
    /// </summary>
    private GameOverAction _gameOverAction;

    private DIMouse _mouse = null;
    private DIKeyboard _keyboard = null;

    /// <summary>
    /// Any handler that sets this false ends RenderGameOverScreen after the current pass of the
    /// loop.
    /// </summary>
    private bool _inLoop = false;

    /// <summary>
    /// An Internet rematch needs both flags. _checkForRematch tests them whenever either one
    /// becomes true.
    /// </summary>
    private bool _localPlayerWantsRematch = false;
    private bool _remotePlayerWantsRematch = false;

    /// <summary>
    /// Makes only the opponent's first INGAMEOVERSCREEN count: it enables Rematch and sends one
    /// reply. Without it the two clients would keep answering each other's arrival messages.
    /// </summary>
    private bool _haveSeenOtherPlayerEnterGameOverScreen = false;
    /// <summary>
    /// Once set, outgoing chat is refused and the disconnect warning is not added to Historybox.
    /// </summary>
    private bool _otherPlayerHasLoggedOff = false;

    /// <summary>
    /// Carries one network event as a key and a state string from the DirectPlay handlers to the
    /// screen loop. The static queue is shared by both sides, and InitActionQueue must run before
    /// any handler fires because every user locks on ActionQueue.
    /// </summary>
    public class GameOverScreenActionQueueEvent
    {
        public static Queue ActionQueue;
        /// <summary>
        /// While true, _processEventsQueue stops draining; handlers keep enqueuing meanwhile.
        /// </summary>
        private static bool _waitingOnCurrentEventToProcess;

        public static void InitActionQueue()
        {
            ActionQueue = new Queue();
        }

        /// <summary>
        /// The message type is read first, and each branch then reads its fields in the order they
        /// were written. Confirmations go straight to PacketSender. A GameAction keeps its own key
        /// and state and is acknowledged with its ID after being queued. Logoff and rematch
        /// messages become states that start with their key and a colon, which _processEventsQueue
        /// strips off. Unknown types are ignored, and the packet is disposed once the switch has
        /// finished.
        /// </summary>
        public static void DataRecieve(object sender, ReceiveEventArgs e)
        {
            NetworkPacket packet = e.Message.ReceiveData;
            GameMessageType gameMessageType = (GameMessageType)packet.Read(typeof(GameMessageType));
            string key = "";
            string data = "";
            int confirmationID = 0;

            // Held for the whole switch, so a drain in _processEventsQueue and incoming packets
            // never touch the queue at the same time.
            lock (ActionQueue)
            {
                switch (gameMessageType)
                {
                    case GameMessageType.MessageConfirmation:
                        confirmationID = (int)packet.Read(typeof(int));
                        PacketSender.HandleMessageConfirmation(confirmationID);
                        break;
                    case GameMessageType.GameAction:
                        confirmationID = (int)packet.Read(typeof(int));
                        key = packet.ReadString();
                        data = packet.ReadString();
                        ActionQueue.Enqueue(new GameOverScreenActionQueueEvent(key, data));
                        PacketSender.SendMessageConfirmation(confirmationID);
                        break;
                    case GameMessageType.PlayerLoggedOff:
                        string playerNameWhoHasLoggedOff = packet.ReadString();
                        // Example: a player named Sam logging off queues key PLAYERLOGGEDOFF with
                        // state "PLAYERLOGGEDOFF:Sam".
                        ActionQueue.Enqueue(new GameOverScreenActionQueueEvent("PLAYERLOGGEDOFF", "PLAYERLOGGEDOFF:" + playerNameWhoHasLoggedOff));
                        break;
                    case GameMessageType.Rematch:
                        int gameIDForRematch = (int)packet.Read(typeof(int));
                        ClientRole roleOfIncomingClient = (ClientRole)packet.Read(typeof(ClientRole));
                        // Example: game ID 57 and role value 1 give "REMATCHINITIATION:57|1",
                        // which the REMATCHINITIATION branch splits back by REMATCHINITIATIONARGS.
                        ActionQueue.Enqueue(new GameOverScreenActionQueueEvent("REMATCHINITIATION", "REMATCHINITIATION:" + gameIDForRematch.ToString() + "|" + ((int)roleOfIncomingClient).ToString()));
                        break;

                    default:
                        break;
                }
            }
            packet.Dispose();
        }

        /// <summary>
        /// Marks PacketSender as disconnected at once, then queues a SERVERDISCONNECT event. Its
        /// state joins the result code and the terminate data with '|', and the screen loop turns
        /// it into a ConnectionTimeout outcome.
        /// </summary>
        public static void ServerDisconnect(object sender, SessionTerminatedEventArgs e)
        {
            string resultCode = e.Message.ResultCode.ToString();
            string message = e.Message.TerminateData.ToString();
            PacketSender.IsDisconnected = true;
            // Enqueued under the same ActionQueue lock that DataRecieve and the dequeue loop
            // both hold.
            lock (ActionQueue)
            {
                ActionQueue.Enqueue(new GameOverScreenActionQueueEvent("SERVERDISCONNECT", "SERVERDISCONNECT:" + resultCode + "|" + message));
            }
        }

        public static bool WaitingOnCurrentEventToProcess
        {
            get { return _waitingOnCurrentEventToProcess; }
            set { _waitingOnCurrentEventToProcess = value; }
        }

        /// <summary>
        /// Key selects the handler branch in _processEventsQueue; State is the full message text,
        /// prefix included.
        /// </summary>
        private string _key = "";
        private string _state = "";

        public string Key { get { return _key; } }
        public string State { get { return _state; } }

        public GameOverScreenActionQueueEvent(string key, string state)
        {
            _key = key;
            _state = state;
        }
    }

    /// <summary>
    /// Builds the controls for the outcome. A null gameOverInfo yields a None placeholder with no
    /// controls, so RenderGameOverScreen returns None at once, although the music still restarts.
    /// Victory shows the stat box plus buttons chosen by game type; an unhandled game type gets
    /// only the stat box. ConnectionTimeout and Error show an explanation, write a debug report,
    /// and add the chat controls and a disabled Rematch. SetupCancel shows the reason and an OK
    /// button, and any other type adds nothing.
    /// </summary>
    public GameOverScreen(GameOverInfo gameOverInfo, DIMouse mouse, DIKeyboard keyboard)
    {
        ThisGameOverScreen = this;

        _mouse = mouse;
        _keyboard = keyboard;

        _UIControls = new UIControlContainer();

        _localPlayerWantsRematch = false;
        _remotePlayerWantsRematch = false;

        if (gameOverInfo == null)
            _gameOverInfo = new GameOverInfo(GameOverType.None, "", "", null, GameInProgress.ThisGame, Player.Players);
        else
        {
            _gameOverInfo = gameOverInfo;

            // Add controls
            switch (gameOverInfo.GameOverType)
            {
                #region Victory/Draw
                case GameOverType.Victory:
                    _UIControls.Add("SummaryStatView", new UIStatBox(_UIControls, 10, 10, StatBoxWidth, StatBoxHeight, _gameOverInfo));

                    switch (gameOverInfo.Game.MyGameType)
                    {
                        #region Campaign
                        case GameInProgress.GameType.Campaign:
                            // Retry appears only when the winner is an AI player. It uses the same
                            // handler as Skirmish's Rematch, which outside Internet games simply
                            // ends the loop with Rematch.
                            if (_gameOverInfo.WinningPlayer.ThisPlayerType == Player.PlayerType.AI)
                            {
                                _UIControls.Add("RematchButton", new UIButton(_UIControls, 153, 26, 624, 465, "RetryButton"));
                                _UIControls["RematchButton"].OnClick += new UIControl.ClickEventHandler(_rematchClicked);
                                _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 624, 562, "ContinueButton"));
                                _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_dismissGameOverScreen);
                            }
                            else
                            {
                                _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 624, 562, "ContinueButton"));
                                _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_dismissGameOverScreen);
                            }
                            break;
                        #endregion
                        #region Skirmish
                        case GameInProgress.GameType.Skirmish:
                            _UIControls.Add("RematchButton", new UIButton(_UIControls, 153, 26, 624, 465, "RematchButton"));
                            _UIControls["RematchButton"].OnClick += new UIControl.ClickEventHandler(_rematchClicked);
                            _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 624, 562, "ContinueButton"));
                            _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_dismissGameOverScreen);
                            break;
                        #endregion
                        #region Internet
                        case GameInProgress.GameType.Internet:
                            // Marks the Internet session as over. Rematch starts disabled and is
                            // enabled only when the opponent's INGAMEOVERSCREEN arrives, so nobody
                            // can challenge a player who has not reached this screen.
                            InternetGameSettings.IsGameOver = true;
                            // Historybox and Chatbox are looked up by these exact names in
                            // RenderGameOverScreen and in the chat and event handlers.
                            _UIControls.Add("Historybox", new UITextarea(_UIControls, 10, 465, 50, 590, 85, 15, "GeneralFont", Color.Black, Color.White));
                            _UIControls.Add("Chatbox", new UITextbox(_UIControls, 10, 565, 514, 20, "GeneralFont", 255, Color.Black, Color.White, false, 3, ""));
                            ((UITextbox)_UIControls["Chatbox"]).OnSubmit += new UITextbox.OnSubmitEventHandler(_submitInternetChatMessage);
                            _UIControls.Add("ButtonSendChat", new UIButton(_UIControls, 64, 20, 534, 565, "SendButtonSmall"));

                            _UIControls.Add("RematchButton", new UIButton(_UIControls, 153, 26, 624, 465, "RematchButton"));
                            _UIControls["RematchButton"].OnClick += new UIControl.ClickEventHandler(_rematchClicked);
                            _UIControls["RematchButton"].IsEnabled = false;
                            _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 624, 562, "ContinueButton"));
                            _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_dismissGameOverScreen);

                            break;
                        #endregion

                        default: break;
                    }

                    break;
                #endregion
                #region ConnectionTimeout
                case GameOverType.ConnectionTimeout:
                    // The chat and Rematch controls are built in this layout as well, because in
                    // an Internet game RenderGameOverScreen and the event handlers look up
                    // Historybox and RematchButton by name for every type except SetupCancel.
                    _UIControls.Add("ErrorBox", new UIBox(_UIControls, 10, 10, StatBoxWidth, 445, Color.FromArgb(160, Color.Black), Color.White));
                    _UIControls.Add("ErrorReason", new UILabel(_UIControls, "Sorry, you have lost connection to the server and could not reconnect.", "GeneralBoldFont", 150, 130, Color.White, Color.Gray, FontHandler.TextAlign.Left, 500));
                    _UIControls.Add("ErrorLabel2", new UILabel(_UIControls, "This could be a temporary problem with our server, or it could be a problem with your internet connection.  Please try again later.", "GeneralBoldFont", 150, 185, Color.Gold, Color.Gray, FontHandler.TextAlign.Left, 500));

                    InternetGameSettings.IsGameOver = true;

                    _UIControls.Add("Historybox", new UITextarea(_UIControls, 10, 465, 50, 590, 85, 15, "GeneralFont", Color.Black, Color.White));
                    _UIControls.Add("Chatbox", new UITextbox(_UIControls, 10, 565, 514, 20, "GeneralFont", 255, Color.Black, Color.White, false, 3, ""));
                    ((UITextbox)_UIControls["Chatbox"]).OnSubmit += new UITextbox.OnSubmitEventHandler(_submitInternetChatMessage);
                    _UIControls.Add("ButtonSendChat", new UIButton(_UIControls, 64, 20, 534, 565, "SendButtonSmall"));

                    _UIControls.Add("RematchButton", new UIButton(_UIControls, 153, 26, 624, 465, "RematchButton"));
                    _UIControls["RematchButton"].OnClick += new UIControl.ClickEventHandler(_rematchClicked);
                    _UIControls["RematchButton"].IsEnabled = false;
                    _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 624, 562, "ContinueButton"));
                    _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_dismissGameOverScreen);

                    // Written before the loop starts. The report includes the ErrorReason label
                    // text, so the label must be added first, as it is above.
                    string errDebugInfoString = _generateDebugInfoString();
                    ExceptionHandler.RecordMessageToErrorFile(errDebugInfoString);

                    break;
                #endregion
                #region Error
                case GameOverType.Error:
                    _UIControls.Add("ErrorBox", new UIBox(_UIControls, 10, 10, StatBoxWidth, 445, Color.FromArgb(160, Color.Black), Color.White));
                    // The reason is embedded in the ErrorReason label, which
                    // _generateDebugInfoString copies into the error file.
                    _UIControls.Add("ErrorReason", new UILabel(_UIControls, "Sorry, there was an error.  (" + gameOverInfo.GameOverReason + ")", "GeneralBoldFont", 150, 130, Color.White, Color.Gray, FontHandler.TextAlign.Left, 500));
                    _UIControls.Add("ErrorLabel2", new UILabel(_UIControls, "We're very sorry, but we seem to have encountered an error during", "GeneralBoldFont", 150, 185, Color.Gold, Color.Gray));
                    _UIControls.Add("ErrorLabel3", new UILabel(_UIControls, "your game.  We are strongly committed to fixing problems with our games,", "GeneralBoldFont", 150, 205, Color.Gold, Color.Gray));
                    _UIControls.Add("ErrorLabel4", new UILabel(_UIControls, "so please help us track down this problem by emailing the ErrorLog.txt", "GeneralBoldFont", 150, 225, Color.Gold, Color.Gray));
                    // Backslashes in the install path are shown as forward slashes.
                    _UIControls.Add("ErrorLabel5", new UILabel(_UIControls, "file in your LOL installation folder (probably " + Global.MainPathToApplicationRoot.Replace(@"\", "/") + ")", "GeneralBoldFont", 150, 245, Color.Gold, Color.Gray));
                    _UIControls.Add("ErrorLabel6", new UILabel(_UIControls, "to Bugs@TortaTia.example along with information about the last thing that", "GeneralBoldFont", 150, 265, Color.Gold, Color.Gray));
                    _UIControls.Add("ErrorLabel7", new UILabel(_UIControls, "happened when the problem occured.  Thanks for your help and patience!", "GeneralBoldFont", 150, 285, Color.Gold, Color.Gray));
                    
                    InternetGameSettings.IsGameOver = true;

                    _UIControls.Add("Historybox", new UITextarea(_UIControls, 10, 465, 50, 590, 85, 15, "GeneralFont", Color.Black, Color.White));
                    _UIControls.Add("Chatbox", new UITextbox(_UIControls, 10, 565, 514, 20, "GeneralFont", 255, Color.Black, Color.White, false, 3, ""));
                    ((UITextbox)_UIControls["Chatbox"]).OnSubmit += new UITextbox.OnSubmitEventHandler(_submitInternetChatMessage);
                    _UIControls.Add("ButtonSendChat", new UIButton(_UIControls, 64, 20, 534, 565, "SendButtonSmall"));

                    _UIControls.Add("RematchButton", new UIButton(_UIControls, 153, 26, 624, 465, "RematchButton"));
                    _UIControls["RematchButton"].OnClick += new UIControl.ClickEventHandler(_rematchClicked);
                    _UIControls["RematchButton"].IsEnabled = false;
                    _UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 624, 562, "ContinueButton"));
                    _UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_dismissGameOverScreen);

                    string debugInfoString = _generateDebugInfoString();
                    ExceptionHandler.RecordMessageToErrorFile(debugInfoString);

                    break;
                #endregion
                #region SetupCancel
                case GameOverType.SetupCancel:
                    // No chat controls here; RenderGameOverScreen skips the Internet arrival
                    // handshake for SetupCancel, so it never asks for Historybox in this layout.
                    _UIControls.Add("SetupCancelLabel", new UILabel(_UIControls, gameOverInfo.GameOverReason, "12ptBoldFont", 50, 342, Color.Gold, Color.Gray));
                    _UIControls.Add("ButtonReady", new UIButton(_UIControls, 153, 26, 200, 380, "OKButton"));
                    _UIControls["ButtonReady"].OnClick += new UIControl.ClickEventHandler(_dismissGameOverScreen);
                    break;
                #endregion
            }
        }

        #region Campaign completion stuff
        // Checked for every outcome once the controls exist. When a campaign game was won by seat
        // 1, the mission with the matching ID is located by scanning each tab's missions. Its
        // completion key is the tab name plus the 1-based mission index; for example, a tab named
        // Act with the mission at index 2 gives "Act3". The key is stored under the campaign's
        // name and the profile is saved.
        if ((_gameOverInfo.Game != null) && 
                (_gameOverInfo.Game.MyGameType == GameInProgress.GameType.Campaign) &&
                (_gameOverInfo.WinningPlayer != null) &&
                (_gameOverInfo.WinningPlayer.PlayerNumber == 1))
        {
            #region It's a campaign game and the player has won -- mark this mission as complete!
            string campaignMissionString = "";
            for (int tn = 0; tn < LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs.Length; tn++)
                for (int mn = 0; mn < LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[tn].CampaignMissions.Length; mn++)
                    if (LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[tn].CampaignMissions[mn].ID == _gameOverInfo.Game.MyCampaignMission.ID)
                    {
                        campaignMissionString = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.CampaignTabs[tn].Name + (mn + 1).ToString();
                        UserProfile.CurrentUserProfile.ChangeMissionCompletedStatus(LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name, campaignMissionString, true);
                        UserProfile.SaveCurrentUserProfile();
                        break;
                    }

        }
            #endregion
        #endregion

    }

    public enum GameOverAction { None, Rematch }

    /// <summary>
    /// Returns None immediately for a None outcome without looping. In an Internet game other than
    /// SetupCancel, it announces arrival with INGAMEOVERSCREEN and restores the chat history
    /// carried over from the game. The shared copy is then cleared so it is not replayed. After the
    /// loop, the DirectPlay handlers are unsubscribed with any error ignored, and the controls are
    /// disposed, so an instance cannot be rendered a second time.
    /// </summary>
    public GameOverAction RenderGameOverScreen()
    {
        _gameOverAction = GameOverAction.None;

        if (_gameOverInfo.GameOverType == GameOverType.None)
            return _gameOverAction;
        else
        {
            // Stays false for the whole loop, so input always reaches the controls as if no popup
            // were open.
            bool underPopup = false;
            _inLoop = true;

            if ((InternetGameSettings.InInternetGame) && (_gameOverInfo.GameOverType != GameOverType.SetupCancel))
            {
                InternetGameSettings.SendGameMessageToServer("INGAMEOVERSCREEN", "INGAMEOVERSCREEN:" + InternetGameSettings.Username);
                ((UITextarea)_UIControls["Historybox"]).AddMessageQueue(InternetGameSettings.ChatHistory);
                ((UITextarea)_UIControls["Historybox"]).ScrollToBottom();
                InternetGameSettings.ChatHistory = null;
            }

            while (_inLoop)
            {
                // Queued network events are applied before sends are flushed, input is read and
                // the frame is drawn. A frame therefore reflects every event received before it
                // began.
                _processEventsQueue();
                PacketSender.ProcessSendQueue();
                _processMouse(underPopup);
                _processKeyboard(underPopup);
                _drawGraphics();

                // Lets Windows Forms process pending messages, keeping the window responsive while
                // this loop holds the thread.
                Application.DoEvents();
            }

            try
            {
                // Detaches the screen's packet handlers so later packets are no longer parsed into
                // this queue. A failure is ignored so disposal and the return still happen.
                InternetGameSettings.GameClient.Receive -= new ReceiveEventHandler(GameOverScreenActionQueueEvent.DataRecieve);
                InternetGameSettings.GameClient.SessionTerminated -= new SessionTerminatedEventHandler(GameOverScreenActionQueueEvent.ServerDisconnect);
            }
            catch
            {}

            _UIControls.Dispose();

            return _gameOverAction;
        }


    }

    //-----------
    //this will add text without echoing it back 
    public void SendDevSystemMessageToChat(string message)
    {
        if (GameProfile.CurrentGameProfile.IsDev)
        {
            ((UITextarea)_UIControls["Historybox"]).AddMessage("*** " + message + " ***", Color.Lime);
        }
    }

    //-----------
    private void _drawGraphics()
    {
        if (!Global.DrawingWrapper.SceneBegin(Color.Olive))
            return;

        switch (_gameOverInfo.GameOverType)
        {
            case GameOverType.Victory:
            case GameOverType.Error:
            case GameOverType.ConnectionTimeout:
                LoadScreen.DrawLoadScreenBackground();
                break;
            case GameOverType.SetupCancel:
                LoadScreen.DrawLoadScreenBackground();
                break;
        }

        _UIControls.Draw();

        Global.DrawingWrapper.SceneEnd();
    }

    //-----------
    private void _processMouse(bool underPopup)
    {
        // Refreshes mouse state before the controls read it.
        _mouse.Update();

        _UIControls.ProcessMouse(_mouse, underPopup);
    }
    //-----------
    private void _processKeyboard(bool underPopup)
    {
        // Buffered presses are collected along with the current state, so presses between frames
        // are not lost.
        _keyboard.UpdateBufferedData();
        _keyboard.Update();

        BufferedDataCollection bufferedKeys = _keyboard.KeysPressed;

        if (bufferedKeys != null)
        {
            //this is used when debugging game state to write it to the error log

            foreach (BufferedData bd in bufferedKeys)
            {
                // Data 128 is the DirectInput key-down bit, so each F4 press, not its release,
                // appends a full debug report to the error file.
                if ((bd.Offset == (int)Key.F4) && (bd.Data == 128))
                {
                    ExceptionHandler.RecordMessageToErrorFile(_generateDebugInfoString());
                }
            }
        }

        _UIControls.ProcessKeyboard(_keyboard, underPopup);
    }

    //-----------
    private string _generateDebugInfoString()
    {
        string versionString = "Land of Legends (" + Global.Version + ")";
        string debugInfoString;

        try
        {
            debugInfoString = GameInProgress.ThisGame.GenerateGameState();
        }
        catch
        {
            debugInfoString = "[Error calculating GameState (no game state too get?)]";
        }

        string historyLog = InternetGameSettings.NetworkMessageHistory.MessageHistory;

        string fullDebugString = "Version:\r\n  " + versionString + "\r\n\r\n";

        if (_UIControls.Controls.ContainsKey("ErrorReason"))
            fullDebugString += "Game Over Reason:\r\n  " + _UIControls["ErrorReason"].Value + "\r\n\r\n";

        fullDebugString += "Game State String:\r\n" + debugInfoString + "\r\n\r\nPacketLog:\r\n" + historyLog;
        return fullDebugString;
    }
    /// <summary>
    /// Starts a rematch only when both players want one. It then acts only on the client whose
    /// username equals the winner's name, or seat 1's name when there is no winner, so just one of
    /// the two clients sends the initiation. The other waits for the server's REMATCHINITIATION.
    /// </summary>
    private void _checkForRematch()
    {
        if ((_localPlayerWantsRematch) && (_remotePlayerWantsRematch) &&
            (InternetGameSettings.Username == (_gameOverInfo.WinningPlayer ?? _gameOverInfo.Players[1]).Name))
        {
            ((UITextarea)_UIControls["Historybox"]).AddMessage("*** Rematch initiated -- letting server know ***", Color.Gold);
            InternetGameSettings.SendRematchInitiationMessage();
        }
    }
    /// <summary>
    /// In an Internet game a click records the local wish and disables the button against repeats.
    /// It tells the server and checks whether the opponent already asked; the screen stays open.
    /// Offline the click ends the loop with Rematch at once.
    /// </summary>
    private void _rematchClicked()
    {
        if (InternetGameSettings.InInternetGame)
        {
            ((UITextarea)_UIControls["Historybox"]).AddMessage("*** You have challenged your opponent to a rematch ***", Color.Gold);
            _UIControls["RematchButton"].IsEnabled = false;
            _localPlayerWantsRematch = true;

            InternetGameSettings.SendGameMessageToServer("REMATCH", "REMATCH:" + InternetGameSettings.Username);

            _checkForRematch();
        }
        else
        {
            _gameOverAction = GameOverAction.Rematch;
            _inLoop = false;
        }
    }
    /// <summary>
    /// Sends the logoff message and drops the game-server connection, ignoring failures, since this
    /// also runs outside Internet games. It then clears the static handle and ends the loop with
    /// None.
    /// </summary>
    private void _dismissGameOverScreen()
    {
        try
        {
            InternetGameSettings.SendGameOverScreenLogoffMessage();
            InternetGameSettings.LoseConnectionToGameServer();
        }
        catch
        { }

        ThisGameOverScreen = null;

        _gameOverAction = GameOverAction.None;
        _inLoop = false;
    }
    /// <summary>
    /// Called by Chatbox on submit. Outside Internet games it does nothing. After the opponent logs
    /// off, it explains in Historybox and clears the input instead of sending. Otherwise it echoes
    /// the line locally in the sender's default colour, clears the input and sends the message.
    /// </summary>
    private void _submitInternetChatMessage(string message)
    {
        Player chattingPlayer = null;

        if (!InternetGameSettings.InInternetGame)
            return;

        if (_otherPlayerHasLoggedOff)
        {
            ((UITextarea)_UIControls["Historybox"]).AddMessage("This message was not sent because the other player has disconnected from the server.", Color.Gold);
            ((UITextbox)_UIControls["Chatbox"]).Value = "";
            return;
        }

        // Looks for the local player only in slots 1 and 2; an observer has neither seat, and the
        // chat message names a seat, so an observer's message is not sent.
        for (int num = 1; num <= 2; num++)
            if (Player.Players[num].ThisPlayerType == Player.PlayerType.Local)
                chattingPlayer = Player.Players[num];

        if (chattingPlayer == null)
            return;

        ((UITextarea)_UIControls["Historybox"]).AddMessage(chattingPlayer.Name + ": " + message, chattingPlayer.PlayerColor[(int)Player.PlayerColorDefs.DefaultColor]);
        ((UITextbox)_UIControls["Chatbox"]).Value = "";

        if (InternetGameSettings.InInternetGame)
        {
            InternetGameSettings.SendChatMessage(chattingPlayer, message);
        }
    }
    private void _submitChatbox()
    {
        ((UITextbox)_UIControls["Chatbox"]).Submit();
    }


    /// <summary>
    /// Parses a state such as "CHAT:2|hello|there". The prefix is removed, then the split is
    /// limited to two parts, giving "2" and "hello|there", so a '|' inside the message survives.
    /// The number indexes Players directly, so 2 means Players[2].
    /// </summary>
    private void _handleIncomingChatMessage(string actionString)
    {
        string chattingPlayerString = actionString.Replace("CHAT:", "");
        string[] arg = chattingPlayerString.Split("|".ToCharArray(), 2);

        Player chattingPlayer = _gameOverInfo.Players[Int32.Parse(arg[(int)CHATARGS.PlayerNumber], Global.NumFormatInfo)];

        ((UITextarea)_UIControls["Historybox"]).AddMessage(chattingPlayer.Name + ": " + arg[(int)CHATARGS.Message],
                                                            chattingPlayer.PlayerColor[(int)Player.PlayerColorDefs.DefaultColor]);
    }

    /// <summary>
    /// Drains events on the loop thread while holding the queue lock, so the DirectPlay handlers
    /// wait until the drain finishes. Each key's branch strips its own prefix and updates flags and
    /// controls; unknown keys are only logged. Every dequeued event is then written to
    /// NetworkMessageHistory with its current state, which is already stripped in the branches that
    /// reassign it.
    /// </summary>
    private void _processEventsQueue()
    {
        lock (GameOverScreenActionQueueEvent.ActionQueue)
        {
            while (GameOverScreenActionQueueEvent.ActionQueue.Count > 0 && !GameOverScreenActionQueueEvent.WaitingOnCurrentEventToProcess)
            {
                lock (this)
                {
                string[] eventArgs;
                GameOverScreenActionQueueEvent actionQueueData = (GameOverScreenActionQueueEvent)
                                                               GameOverScreenActionQueueEvent.ActionQueue.Dequeue();

                string key = actionQueueData.Key;
                string state = actionQueueData.State;

                switch (key)
                {
                    // Chat from the opponent; any window flash or beep happens only when the
                    // window is inactive.
                    case "CHAT":
                        _handleIncomingChatMessage(state);
                        Global.MakeWindowFlashAndBeepIfNotActive();
                        break;
                    case "REMATCH":
                        state = state.Replace("REMATCH:", "");
                        // A REMATCH naming this client's own user is ignored; only a different
                        // name sets the remote flag.
                        if (state != InternetGameSettings.Username)
                        {
                            _remotePlayerWantsRematch = true;
                            ((UITextarea)_UIControls["Historybox"]).AddMessage("*** You have been challenged to a rematch by your opponent ***", Color.Gold);
                            Global.MakeWindowFlashAndBeepIfNotActive();
                            _checkForRematch();
                        }
                        break;
                    case "INGAMEOVERSCREEN":
                        try
                        {
                            state = state.Replace("INGAMEOVERSCREEN:", "");
                            // On the opponent's first arrival, Rematch is enabled and an arrival
                            // message is sent back. This way the player who reached the screen
                            // first also hears about the second; later copies are ignored.
                            if (state != InternetGameSettings.Username)
                            {
                                if (!_haveSeenOtherPlayerEnterGameOverScreen)
                                {
                                    Global.MakeWindowFlashAndBeepIfNotActive();
                                    _UIControls["RematchButton"].IsEnabled = true;
                                    _haveSeenOtherPlayerEnterGameOverScreen = true;
                                    ((UITextarea)_UIControls["Historybox"]).AddMessage("*** " + state + " has arrived in the post-game lobby ***", Color.Gold);
                                    InternetGameSettings.SendGameMessageToServer("INGAMEOVERSCREEN", "INGAMEOVERSCREEN:" + InternetGameSettings.Username);
                                }
                            }
                        }
                        catch
                        { }
                        break;
                    case "PLAYERLOGGEDOFF":
                        try
                        {
                            // The player leaving blocks further chat and disables Rematch. The
                            // logoff is recorded in the packet history under that object's lock,
                            // and any failure is swallowed so the loop keeps running.
                            string playerNameWhoHasLoggedOff = state.Replace("PLAYERLOGGEDOFF:", "");

                            lock (_UIControls)
                            {
                                Global.MakeWindowFlashAndBeepIfNotActive();
                                _otherPlayerHasLoggedOff = true;
                                ((UITextarea)_UIControls["Historybox"]).AddMessage(playerNameWhoHasLoggedOff + " has left the game, and probably returned to the lobby.  (You can no longer chat with him or her.)", Color.Gold);
                                _UIControls["RematchButton"].IsEnabled = false;
                            }
                            lock (InternetGameSettings.NetworkMessageHistory)
                            {
                                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME: USERLOGOFF: " + playerNameWhoHasLoggedOff);
                            }
                        }
                        catch
                        {}
                        break;
                    case "REMATCHINITIATION":
                        try
                        {
                            // The new game ID is stored as both GameID and DestinationGameID. In
                            // an Internet game the chat history is copied into
                            // InternetGameSettings.ChatHistory, which RenderGameOverScreen reads
                            // when it next opens. The connection is then dropped and the loop ends
                            // with Rematch; a malformed state leaves the screen open.
                            state = state.Replace("REMATCHINITIATION:", "");
                            eventArgs = state.Split("|".ToCharArray());

                            int receivedGameID = Int32.Parse(eventArgs[(int)REMATCHINITIATIONARGS.GameID]);
                            ClientRole incomingClientRole = (ClientRole)Int32.Parse(eventArgs[(int)REMATCHINITIATIONARGS.IncomingClientRole]);

                            InternetGameSettings.PlayRematch = true;
                            InternetGameSettings.GameID = receivedGameID;
                            InternetGameSettings.DestinationGameID = receivedGameID;
                            if (InternetGameSettings.InInternetGame)
                                InternetGameSettings.ChatHistory = new UITextarea.UITextAreaLineHistory(((UITextarea)_UIControls["Historybox"]).MessageHistory);

                            InternetGameSettings.LoseConnectionToGameServer();

                            _gameOverAction = GameOverAction.Rematch;
                            _inLoop = false;
                        }
                        catch
                        { }

                        break;
                    case "SERVERDISCONNECT":
                        state = state.Replace("SERVERDISCONNECT:", "");
                        // Split into at most two parts, so a '|' in the server's message stays in
                        // the message. Example: "X|a|b" gives code "X" and message "a|b".
                        eventArgs = state.Split("|".ToCharArray(), 2);

                        string resultCode = eventArgs[(int)SERVERDISCONNECTARGS.ResultCode];
                        string message = eventArgs[(int)SERVERDISCONNECTARGS.ServerKickMessage];
                        bool wasPlayer = false;
                        Player ourPlayer = null;
                        int winningPlayer = 0;

                        // Finds this client by case-insensitive name, and the first match ends the
                        // search. Only seats 1 and 2 count as a player.
                        foreach (Player p in Player.Players)
                            if (p.Name.ToLower() == InternetGameSettings.Username.ToLower())
                            {
                                if ((p.PlayerNumber == 1) || (p.PlayerNumber == 2))
                                {
                                    wasPlayer = true;
                                    ourPlayer = p;
                                }
                                break;
                            }

                        // The other seat is named winner: seat 1 gives 2, and anything else gives
                        // 1, including an observer, whose info then gets no winner at all.
                        if ((ourPlayer != null) && (ourPlayer.PlayerNumber == 1))
                            winningPlayer = 2;
                        else
                            winningPlayer = 1;

                        if (wasPlayer)
                        {
                            // Only _gameOverInfo is replaced. The controls built in the
                            // constructor stay, while drawing follows the new ConnectionTimeout
                            // type and the new info restarts the music.
                            _gameOverInfo = new GameOverInfo(GameOverType.ConnectionTimeout, 
                                "Connection to the server has been lost:  ResultCode= " + resultCode + 
                                    " Message=" + message, 
                                "Connection to the server has been lost.  If this is a ranked/rated game, the other player is considered the winner.",
                                Player.Players[winningPlayer],
                                GameInProgress.ThisGame, Player.Players);
                        }
                        else
                            _gameOverInfo = new GameOverInfo(GameOverType.ConnectionTimeout,
                                "Connection to the server has been lost:  ResultCode= " + resultCode +
                                    " Message=" + message,
                                "Connection to the server has been lost.  You were an observer, so this shouldn't matter too much.",
                                null,
                                GameInProgress.ThisGame, Player.Players);

                        // The warning is added only while the opponent is still logged on;
                        // Historybox already says chat is over once they have left.
                        if ((!_otherPlayerHasLoggedOff) && (InternetGameSettings.InInternetGame))
                        {
                            try
                            {
                                ((UITextarea)_UIControls["Historybox"]).AddMessage("WARNING:  You have been disconnected from the server!  (You can no longer chat with the other player.)", Color.Gold);
                            }
                            catch
                            {}
                        }

                        Global.MakeWindowFlashAndBeepIfNotActive();

                        break;
                }

                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME: " + state);
                }
            }
        }
    }
}

// Indexes of the fields in the action-queue strings built above ("CHAT:n|text" and the others).
public enum CHATARGS
{
    /// <summary>
    /// Field positions after splitting a CHAT state: 0 is the seat number and 1 is the message
    /// text.
    /// </summary>
    PlayerNumber,
    Message
}

public enum REMATCHINITIATIONARGS
{
    /// <summary>
    /// Field positions in a REMATCHINITIATION state: 0 is the game ID and 1 is the role as an
    /// integer.
    /// </summary>
    GameID,
    IncomingClientRole
}

public enum SERVERDISCONNECTARGS
{
    /// <summary>
    /// Field positions in a SERVERDISCONNECT state: 0 is the result code and 1 is the server's
    /// message.
    /// </summary>
    ResultCode,
    ServerKickMessage
}
