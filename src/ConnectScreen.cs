/*
 * Runs a blocking connect-and-login screen for either a lobby server or a game server over
 * DirectPlay. Each public entry point builds a client and calls Connect. A render loop then polls
 * input, draws the status screen and pumps Windows messages until the ConnectComplete handler, a
 * cancel or a popup dismissal ends it. If _connected became true, a login packet is sent and a
 * second loop waits for a reply handler or the timeout to set _returnServerConnectResult, which is
 * then returned. All of this state sits in static fields shared by both paths and their callbacks,
 * so two attempts must not overlap.
 */
using System;
using System.Net;
using System.Drawing;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3DX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.DirectPlay;
using System.Windows.Forms;

/// <summary>
/// Summary description for ConnectScreen.
/// </summary>
public class ConnectScreen
{
	/// <summary>
	/// Shown after the yellow "Status:" label on every frame; the entry points rewrite it as each
	/// phase starts.
	/// </summary>
	private static string __statusText = "";

	/// <summary>
	/// Input devices from the caller, polled once per loop iteration; this class never disposes
	/// them.
	/// </summary>
	private static DIMouse _mouse = null;
	private static DIKeyboard _keyboard = null;
	/// <summary>
	/// Set only by _connectComplete from the connect result. The entry points send a login only
	/// when it is true, and the connect helpers turn false into CouldNotFindServer.
	/// </summary>
	private static bool _connected = false;
	/// <summary>
	/// While true, each frame also feeds input to _connectionPopup and draws it. The connect loops
	/// keep running while it is set, so a failure popup stays up until the user dismisses it.
	/// </summary>
	private static bool _showingPopup = false;
	/// <summary>
	/// Set true just before a Connect or a game login Send. It is cleared by _connectComplete,
	/// _cancelLogin and each login-reply case, and the connect loops spin while it is true.
	/// </summary>
	private static bool _waitingForResponse = false;
	/// <summary>
	/// The entry points pass these clients out, and dispose and null them unless the login result
	/// is LoginComplete.
	/// </summary>
	private static Microsoft.DirectX.DirectPlay.Client _lobbyClient = null;
	private static Microsoft.DirectX.DirectPlay.Client _gameClient = null;
	/// <summary>
	/// Rebuilt by each entry point; the lobby path adds a Cancel button, while the game path leaves
	/// it empty.
	/// </summary>
	private static UIControlContainer _UIControls = null;
	/// <summary>
	/// Valid only while _showingPopup is true; the dismissal handlers set it back to null.
	/// </summary>
	private static UIInfoPopup _connectionPopup = null;
	
	/// <summary>
	/// Loop-exit flag. Each connect and login helper sets it true; _cancelLogin, the popup
	/// dismissal handlers and lobby login success clear it.
	/// </summary>
	private static bool _inLoop = true;

	/// <summary>
	/// Value drawn by the FPS overlay, recomputed from the timer each frame.
	/// </summary>
	private static int _fps = 0;

	/// <summary>
	/// Receive the connected client from the login helpers and deliver server replies through their
	/// LoginHander event.
	/// </summary>
	private static ChatLobby _chatLobby;
	private static GameSetup _gameSetup;

    /// <summary>
    /// Outcome shared by the reply handlers, the cancel handler and the loops; None means no answer
    /// has arrived yet.
    /// </summary>
    private static ServerConnectResult _returnServerConnectResult;

	/// <summary>
	/// Blocks the caller through both phases against the lobby server, then returns the final
	/// result. The out client is assigned before the dispose check, so on any result but
	/// LoginComplete it refers to an object that is already disposed; use it only after
	/// LoginComplete.
	/// </summary>
	public static ServerConnectResult ConnectToLobbyServer(string serverIPAddress, int serverPort, string serverGuid, double serverConnectTimeout, out Microsoft.DirectX.DirectPlay.Client client, DIMouse mouse, DIKeyboard keyboard, ChatLobby chatLobby)
	{	
		// Clear flags that a previous attempt may have left set.
		_connected = false;
		_showingPopup = false;
		
		_mouse = mouse;
		_keyboard = keyboard;

		_chatLobby = chatLobby;

		__statusText = "Attempting to connect to lobby server...";

		_UIControls = new UIControlContainer();
		// Clicking Cancel runs _cancelLogin, which stops the connect loop or the lobby login loop
		// with ConnectionCanceled.
		_UIControls.Add("ButtonCancel", new UIButton(_UIControls, 153, 26, 200, 380, "CancelButton"));
		_UIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(_cancelLogin);

		// IPAddress.Parse throws FormatException for text that is not an IP address, before any
		// client exists.
		System.Net.IPAddress hostaddress = IPAddress.Parse(serverIPAddress);
		
		//connect to the lobby server and log in
		_connectToLobbyServer(hostaddress, serverPort, serverGuid, serverConnectTimeout);

		//if we got connected, log in
		if(_connected == true)
		{
			__statusText = "Connected to server.  Attempting to log in...";
			// Reset right before login so the login loop starts from "no answer yet", and only a
			// reply, the timeout or a cancel changes it.
			_returnServerConnectResult = ServerConnectResult.None;

			_logInPlayerToLobby(serverConnectTimeout);		
		}

		client = _lobbyClient;
		if(_returnServerConnectResult != ServerConnectResult.LoginComplete)
		{
			_lobbyClient.Dispose();
			_lobbyClient = null;
		}

		// Fallback: a result still None after both phases is reported as CouldNotFindServer.
		if(_returnServerConnectResult == ServerConnectResult.None)
			_returnServerConnectResult = ServerConnectResult.CouldNotFindServer;

		return _returnServerConnectResult;
	}



	/// <summary>
	/// Same two-phase flow as ConnectToLobbyServer, but against the game server through _gameSetup.
	/// No Cancel button is added, so the user can end the waits only by dismissing a popup.
	/// _showingPopup is reset inside the connect helper rather than here.
	/// </summary>
	public static ServerConnectResult ConnectToGameServer(string serverIPAddress, int serverPort, string serverGuid, double serverConnectTimeout,out Microsoft.DirectX.DirectPlay.Client client, DIMouse mouse, DIKeyboard keyboard, GameSetup gameSetup)
	{
		_gameSetup = gameSetup;

		_connected = false;
		
		_mouse = mouse;
		_keyboard = keyboard;

		__statusText = "Attempting to connect to game server...";


		_UIControls = new UIControlContainer();
		
		System.Net.IPAddress hostaddress = IPAddress.Parse(serverIPAddress);
		
		//connect to the game server and log in
		_connectToGameServer(hostaddress, serverPort, serverGuid, serverConnectTimeout);


		//if we got connected, log in
		if(_connected == true)
		{
			__statusText = "Connected to server.  Attempting to log in...";
			_returnServerConnectResult = ServerConnectResult.None;

			_logInPlayerToGameServer(serverConnectTimeout);
		}
		client = _gameClient;
		if(_returnServerConnectResult != ServerConnectResult.LoginComplete)
		{
			_gameClient.Dispose();
			_gameClient = null;
		}

		if(_returnServerConnectResult == ServerConnectResult.None)
			_returnServerConnectResult = ServerConnectResult.CouldNotFindServer;

		return _returnServerConnectResult;
	}







	/// <summary>
	/// Raised by the connecting DirectPlay client when Connect finishes. A ResultCode of 0 counts
	/// as success; any other value marks failure and opens a popup whose dismissal handler clears
	/// _inLoop and _showingPopup. Clearing _waitingForResponse last lets the connect loop's
	/// condition fail, but an open popup keeps the loop alive until it is dismissed.
	/// </summary>
	private static void _connectComplete(object sender, ConnectCompleteEventArgs e)
	{
		//we most likely got here because we tried to connect to an IP with nothing there.
		if((int)e.Message.ResultCode != 0)
		{
			_connected = false;
			_connectionPopup = new UIInfoPopup(new Size(300,200), 
				"Unable to connect to the server for some reason.  This most likely means the server is down, or your Internet connection isn't working properly.", 
				"PopupTemplate", 
				new Size(40, 40));
			_connectionPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
			_showingPopup = true;

		}
		else
		{
			_connected = true;
		}
		
		_waitingForResponse = false;

	}

	/// <summary>
	/// Cancel click handler. ConnectionCanceled survives the connect helpers' post-loop check. When
	/// no popup is showing, clearing both flags ends the connect loop or the lobby login loop at
	/// its next test.
	/// </summary>
	private static void _cancelLogin()
	{
		_returnServerConnectResult = ServerConnectResult.ConnectionCanceled;
		_inLoop = false;
		_waitingForResponse = false;
	}

    /// <summary>
    /// Login-reply handler subscribed to _gameSetup.LoginHander. Each listed message type sets a
    /// matching ServerConnectResult and clears _waitingForResponse, which the login loop then picks
    /// up. Unlisted types change nothing, and the packet contents are not read.
    /// </summary>
    public static void GameLoginDataReceive(GameMessageType __messageType, Microsoft.DirectX.DirectPlay.NetworkPacket recievedPacket)
    {
        switch(__messageType)
        {
            case GameMessageType.LoginSuccess:

                _returnServerConnectResult = ServerConnectResult.LoginComplete;

                _waitingForResponse = false;
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: LoginSuccess");

                break;
            case GameMessageType.OutdatedVersion:
                // MessageBox.Show blocks here until it is closed. When no form of the application
                // is active, ActiveForm is null and the box opens without an owner.
                System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Form.ActiveForm, 
                    "Your version (Land of Legends " + Global.Version + ") is out of date.\r\n\r\nPlease visit the beta forums for the newest build.");


                // ExitApplication together with _waitingForResponse false is the combination that
                // makes the game login loop's while condition false.
                _returnServerConnectResult = ServerConnectResult.ExitApplication;

                _waitingForResponse = false;
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: OutdatedVersion");

                break;
            case GameMessageType.InvalidPassword:

                _returnServerConnectResult = ServerConnectResult.InvalidPassword;

                _waitingForResponse = false;
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: InvalidPassword");

                break;
            case GameMessageType.InvalidUser:

                _returnServerConnectResult = ServerConnectResult.InvalidUser;

                _waitingForResponse = false;
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: InvalidUser");

                break;
            case GameMessageType.UserNotValidated:

                _returnServerConnectResult = ServerConnectResult.UserNotValidated;

                _waitingForResponse = false;
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: UserNotValidated");

                break;
             case GameMessageType.LoggedInAlready:
                 
                _returnServerConnectResult = ServerConnectResult.LoggedInAlready;

                _waitingForResponse = false;
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: LoggedInAlready");

               break;
            case GameMessageType.GameDoesNotExist:

                _returnServerConnectResult = ServerConnectResult.GameDoesNotExist;

                _waitingForResponse = false;
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: GameDoesNotExist");

                break;
            case GameMessageType.InvalidPlayerRole:

                _returnServerConnectResult = ServerConnectResult.InvalidPlayerRole;

                _waitingForResponse = false;
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- SETUP: InvalidPlayerRole");

                break;
        }
    }


	/// <summary>
	/// Login-reply handler subscribed to _chatLobby.LoginHander. Like GameLoginDataReceive, it maps
	/// the reply to a result and clears _waitingForResponse, but the lobby login loop reads only
	/// the result, not the flag.
	/// </summary>
	public static void LobbyLoginDataReceive(LobbyClientTest1.LobbyMessageType __messageType, Microsoft.DirectX.DirectPlay.NetworkPacket recievedPacket)
	{
		switch(__messageType)
		{
			case LobbyClientTest1.LobbyMessageType.LoginSuccess:

				_returnServerConnectResult = ServerConnectResult.LoginComplete;
				// Reads two ints from the reply in order: first the user ID, then XP.
				InternetGameSettings.UserID = (int)recievedPacket.Read(typeof(int));
                InternetGameSettings.XP = (int)recievedPacket.Read(typeof(int));

				_waitingForResponse = false;
			InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: LoginComplete");

				break;
			case LobbyClientTest1.LobbyMessageType.OutdatedVersion:
				// Mapped to IncompatableVersion, which the lobby loop turns into a popup that
				// opens the update page when dismissed.
				_returnServerConnectResult = ServerConnectResult.IncompatableVersion;
				_waitingForResponse = false;
			InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: OutdatedVersion");

				break;
			case LobbyClientTest1.LobbyMessageType.InvalidPassword:

				_returnServerConnectResult = ServerConnectResult.InvalidPassword;

				_waitingForResponse = false;
			InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: InvalidPassword");

				break;
			case LobbyClientTest1.LobbyMessageType.InvalidUser:

				_returnServerConnectResult = ServerConnectResult.InvalidUser;

				_waitingForResponse = false;
			InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: InvalidUser");

				break;
			case LobbyClientTest1.LobbyMessageType.UserNotValidated:

				_returnServerConnectResult = ServerConnectResult.UserNotValidated;

				_waitingForResponse = false;
			InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: UserNotValidated");

				break;
			 case LobbyClientTest1.LobbyMessageType.LoggedInAlready:
				 
				_returnServerConnectResult = ServerConnectResult.LoggedInAlready;

				_waitingForResponse = false;
			InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- LOBBY: LoggedInAlready");

				break;
		}
	}
	/// <summary>
	/// Sends the game-server login and spins until the reply handler, the deadline or a dismissed
	/// popup ends the loop. Reaching the deadline, or getting any non-None result other than
	/// LoginComplete, raises one popup, and its dismissal clears _inLoop.
	/// </summary>
	private static void _logInPlayerToGameServer(double ServerConnectTimeout)
	{
		_showingPopup = false;
		_inLoop = true;

		string	popupText = "";

		//
		//create a login system_message packet, and set passwords appropriately
		//transmit the message
		//

		
		//Make the first call to an internal method to receive & process the login
		//response asynchronously.
		_gameSetup.ClientConnectComplete(_gameClient);	

		_gameSetup.LoginHander += new GameSetup.LoginHandlerFunction(GameLoginDataReceive);


		// Set before Send so that a fast reply that clears it cannot be overwritten afterward.
		_waitingForResponse = true;

        // Field order: message type, WantsNewAccount, username, password, title, version string,
        // destination game ID, role, new-client flag.
        Microsoft.DirectX.DirectPlay.NetworkPacket player_login_packet = new NetworkPacket();
        player_login_packet.Write(GameMessageType.Login);
        player_login_packet.Write(false); //WantsNewAccount
        player_login_packet.Write(InternetGameSettings.Username);
        player_login_packet.Write(InternetGameSettings.Password);
        player_login_packet.Write("Land of Legends"); //application_title
        player_login_packet.Write("2.00"); //application_version
        player_login_packet.Write(InternetGameSettings.DestinationGameID); //whatever game is stored, we want to the server to find it
        player_login_packet.Write(InternetGameSettings.ClientRoleInGame); //use the role we set in the current game in-class..
        player_login_packet.Write(true); //new client = true

            // A failed Send is only logged; no reply then arrives, and the loop ends through the
            // deadline popup.
            try
            {
                _gameClient.Send(player_login_packet,0,SendFlags.Guaranteed | SendFlags.NoLoopback);
            }
            catch
            {
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
            }

            player_login_packet.Dispose();

        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- SETUP: Login to Game Server");


        // Deadline for a reply. With ServerConnectTimeout at 20 and the current time t, the
        // timeout branch fires on the first frame after t+20 s.
        DateTime start_time = System.DateTime.Now.AddSeconds(ServerConnectTimeout);
        QPTimer	FPS_timer = new QPTimer();

       	FPS_timer.Start(QPTimer.Counter);
        // Runs while _inLoop is set, unless no reply is pending and the result is ExitApplication.
        // LoginComplete leaves through the break below, and each popup leaves through its
        // dismissal clearing _inLoop.
        while((_waitingForResponse || _returnServerConnectResult != ServerConnectResult.ExitApplication) && _inLoop)
        {
            //frame-lock
            FPS_timer.Record();

            _processMouse(_showingPopup);
            _processKeyboard(_showingPopup);

            _fps = (int)(1.0f / FPS_timer.TicksPerSecond);

            //Now sit in a loop while waiting for a response.  If the server doesn't respond
            //within the timeout time, show an error popup
            if(_showingPopup == false && (System.DateTime.Now > start_time || _returnServerConnectResult != ServerConnectResult.None))
            {
                // Entered when no popup is showing and either the deadline has passed or a reply
                // has set a result. Setting _showingPopup blocks re-entry until dismissal.
                if(_returnServerConnectResult == ServerConnectResult.LoginComplete)
                {
                    //all good ... continue except now update the display status 
                    break;
                }
                else
                {
                    _showingPopup = true;
                    switch(_returnServerConnectResult)
                    {
                        // None here means the deadline passed with no reply; it is reported as
                        // ConnectionDenied.
                        case ServerConnectResult.None:
                            _returnServerConnectResult = ServerConnectResult.ConnectionDenied;

                            popupText = "The Connection was denied. (It'll probably work if you try again.  Not sure why.  We'll debug this soon.)  ";
                            break;
                        case ServerConnectResult.IncompatableVersion:
                            _returnServerConnectResult = ServerConnectResult.ConnectionDenied;

                            popupText = "Your version (Land of Legends " + Global.Version + ") is out of date.  Click the 'Ok' button to open a web page and download the newest version.";
                            break;
                        case ServerConnectResult.ConnectionDenied:
                            popupText = "The Connection was denied. (Not sure why.)";
                            break;
                        case ServerConnectResult.CouldNotFindServer:
                            popupText = "We couldn't find the server.  (Perhaps it's not running?)";
                            break;
                        case ServerConnectResult.InvalidPassword:
                            popupText = "That username/password combination is not valid.";
                            break;
                        case ServerConnectResult.InvalidUser:
                            popupText = "That username/password combination is not valid.";
                            break;
                        case ServerConnectResult.LoggedInAlready:
                            popupText = "That user is already logged in.";
                            break;
                        case ServerConnectResult.UserNotValidated:
                            popupText = "That user account has not been validated. Check your email to validate this account.";
                            break;
                        case ServerConnectResult.GameDoesNotExist:
                            popupText = "That GameID does not exist in our database.";
                            break;
                        case ServerConnectResult.InvalidPlayerRole:
                            popupText = "You are not allowed to join that game in the role you tried to join as.";
                            break;
                        case ServerConnectResult.GameAlreadyOver:
                            popupText = "That game is already over -- you cannot connect to it.";
                            break;
                    }

                    _connectionPopup = new UIInfoPopup(new Size(300,200), 
                        popupText, 
                        "PopupTemplate", 
                        new Size(40, 40));

                    if(_returnServerConnectResult == ServerConnectResult.IncompatableVersion)
                        _connectionPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissalAndOpenUpdateWebpage);
                    else
                        _connectionPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
                }
            }

            // Draw one frame. Application.DoEvents then processes pending window messages, so the
            // UI stays responsive and handlers delivered through the message queue can run.
            _renderStatusGraphicsLoop(_showingPopup);
            Application.DoEvents();
        }


   		Thread.Sleep(1);
	}



	/// <summary>
	/// Sends the lobby login and spins until _inLoop is cleared. That happens directly on
	/// LoginComplete, by Cancel, or after the user dismisses a timeout or error popup. The reply
	/// handler is unsubscribed on the success, timeout and error-reply paths.
	/// </summary>
	private static void _logInPlayerToLobby(double ServerConnectTimeout)
	{
		_showingPopup = false;
		_inLoop = true;

		string	popupText = "";

		//
		//create a login system_message packet, and set passwords appropriately
		//transmit the message
		//

		_chatLobby.ClientConnectComplete(_lobbyClient);	

		// The removals below use a new delegate and still work, because delegates compare equal by
		// target and method.
		_chatLobby.LoginHander += new ChatLobby.LoginHandlerFunction(LobbyLoginDataReceive);
		

		// Field order: message type, username, password, title, version string, a false flag, then
		// the preferences string built from Color.White.
		Microsoft.DirectX.DirectPlay.NetworkPacket player_login_packet = new NetworkPacket();

		player_login_packet.Write(LobbyClientTest1.LobbyMessageType.Login);
		player_login_packet.Write(InternetGameSettings.Username);
		player_login_packet.Write(InternetGameSettings.Password);
		player_login_packet.Write("Land of Legends");
		player_login_packet.Write("2.00");

		player_login_packet.Write(false);
		player_login_packet.Write(ChatLobby.PackagePreferencesString(Color.White));

            try
            {
                _lobbyClient.Send(player_login_packet,0,SendFlags.Guaranteed | SendFlags.NoLoopback);
            }
            catch
            {
                InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
            }

			player_login_packet.Dispose();
		InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- LOBBY: Login to Lobby Server");


		DateTime start_time = System.DateTime.Now.AddSeconds(ServerConnectTimeout);
		QPTimer	FPS_timer = new QPTimer();

		FPS_timer.Start(QPTimer.Counter);
        while(_inLoop)
        {
            //frame-lock
            FPS_timer.Record();

            _processMouse(_showingPopup);
            _processKeyboard(_showingPopup);

            _fps = (int)(1.0f / FPS_timer.TicksPerSecond);

            //Now sit in a loop while waiting for a response.  If the server doesn't respond
            //within the timeout time, show an error popup
            if(_showingPopup == false && (System.DateTime.Now > start_time || _returnServerConnectResult == ServerConnectResult.LoginComplete))
            {
                if(_returnServerConnectResult == ServerConnectResult.LoginComplete)
                {
                    //all good ... continue except now update the display status 
                    _inLoop = false;

					_chatLobby.LoginHander -= new ChatLobby.LoginHandlerFunction(LobbyLoginDataReceive);
                    
                }
                else
                {
					_chatLobby.LoginHander -= new ChatLobby.LoginHandlerFunction(LobbyLoginDataReceive);
                    // This branch is tested first, so a reply that only arrives at or after the
                    // deadline is also reported as ConnectionTimedOut.
                    _returnServerConnectResult = ServerConnectResult.ConnectionTimedOut;
                    _showingPopup = true;

                    popupText = "The connection timed out.  If your client just crashed, try again in a minute.";

                    _connectionPopup = new UIInfoPopup(new Size(300,200), 
                        popupText, 
                        "PopupTemplate", 
                        new Size(40, 40));

                    _connectionPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
                }

            }
            else if(_showingPopup == false && (_returnServerConnectResult != ServerConnectResult.None && _returnServerConnectResult != ServerConnectResult.LoginComplete))
            {
                // Reached when an error reply arrives before the deadline. The result keeps its
                // value, so IncompatableVersion selects the update-page dismissal below.
                switch(_returnServerConnectResult)
                {
                    case ServerConnectResult.None:
                        popupText = "The Connection was denied. (Sorry, we're not sure why.)";
                        break;
                    case ServerConnectResult.IncompatableVersion:
                        popupText = "Your version (Land of Legends " + Global.Version + ") is out of date.  Click the 'Ok' button to open a web page and download the newest version.";
                        break;
                    case ServerConnectResult.ConnectionDenied:
                        popupText = "The Connection was denied. (Not sure why.)";
                        break;
                    case ServerConnectResult.CouldNotFindServer:
                        popupText = "We couldn't find the server.  (Perhaps it's not running?)";
                        break;
                    case ServerConnectResult.InvalidPassword:
                        popupText = "That username/password combination is not valid.";
                        break;
                    case ServerConnectResult.InvalidUser:
                        popupText = "That username/password combination is not valid.";
                        break;
                    case ServerConnectResult.LoggedInAlready:
                        popupText = "That user is already logged in.";
                        break;
                    case ServerConnectResult.UserNotValidated:
                        popupText = "That user account has not been validated. Check your email to validate this account.";
                        break;
                }

				_chatLobby.LoginHander -= new ChatLobby.LoginHandlerFunction(LobbyLoginDataReceive);

                _showingPopup = true;
                _connectionPopup = new UIInfoPopup(new Size(300,200), 
                    popupText, 
                    "PopupTemplate", 
                    new Size(40, 40));

                if(_returnServerConnectResult == ServerConnectResult.IncompatableVersion)
                    _connectionPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissalAndOpenUpdateWebpage);
                else
                    _connectionPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
            }
            _renderStatusGraphicsLoop(_showingPopup);
            Application.DoEvents();
        }


		Thread.Sleep(1);
	}




	/// <summary>
	/// Creates the game client and starts Connect, whose outcome arrives through ConnectComplete.
	/// It spins frames until _connectComplete clears the wait flag or a cancel clears _inLoop, and
	/// any failure popup is dismissed. Afterwards a ConnectionCanceled or ExitApplication result is
	/// kept, and a client that did not connect is reported as CouldNotFindServer.
	/// </summary>
	private static void _connectToGameServer(System.Net.IPAddress gameHostAddress, int gameServerPort, string gameServerGuid, double ServerConnectTimeout)
	{
		_showingPopup = false;
		_inLoop = true;

		//initialize and create client and set handlers
		_gameClient = new Microsoft.DirectX.DirectPlay.Client(InitializeFlags.DisableParameterValidation);
		_gameClient.ConnectComplete += new ConnectCompleteEventHandler(_connectComplete);

		
		//set up addressing for connection
		Microsoft.DirectX.DirectPlay.Address deviceAddress = new Microsoft.DirectX.DirectPlay.Address();
		// The local device address names only the TCP/IP provider; the host address adds the
		// server IP and, through KeyPort, the port.
		deviceAddress.ServiceProvider = Microsoft.DirectX.DirectPlay.Address.ServiceProviderTcpIp;

		Microsoft.DirectX.DirectPlay.Address hostAddress = new Microsoft.DirectX.DirectPlay.Address(gameHostAddress);
		hostAddress.ServiceProvider = Microsoft.DirectX.DirectPlay.Address.ServiceProviderTcpIp;
		hostAddress.AddComponent(Microsoft.DirectX.DirectPlay.Address.KeyPort, gameServerPort);

		//set up the description of the session to connect to
		//note, this is just for aesthetics.  the server session information does not play a part here.
		//also note that a packet is not being passed, so there is no username in this context.
		Microsoft.DirectX.DirectPlay.ApplicationDescription sessionToJoin = new ApplicationDescription();
		// new Guid throws FormatException if gameServerGuid is not in a GUID format.
		sessionToJoin.GuidApplication = new Guid(gameServerGuid);
		sessionToJoin.Flags = SessionFlags.ClientServer|Microsoft.DirectX.DirectPlay.SessionFlags.NoDpnServer;

		DateTime startTime = System.DateTime.Now.AddSeconds(ServerConnectTimeout);

		_waitingForResponse = true;
			

		QPTimer	FPS_timer = new QPTimer();
		FPS_timer.Start(QPTimer.Counter);

		//connect to the server
		_gameClient.Connect(sessionToJoin, hostAddress, deviceAddress, null, Microsoft.DirectX.DirectPlay.ConnectFlags.None);
		// && binds tighter than ||, so this reads (waiting && _inLoop) || popup showing. A failure
		// popup therefore keeps the loop running after the wait flag clears, until it is
		// dismissed.
		while(_waitingForResponse == true && _inLoop == true || _showingPopup == true)
		{
			//frame-lock
			FPS_timer.Record();

			_processMouse(_showingPopup);
			_processKeyboard(_showingPopup);

			_fps = (int)(1.0f / FPS_timer.TicksPerSecond);


			FPS_timer.Start(FPS_timer.RecordTime);
			_renderStatusGraphicsLoop(_showingPopup);
			Application.DoEvents();
		}


		//remove the connect complete handler
		_gameClient.ConnectComplete -= new ConnectCompleteEventHandler(_connectComplete);


		// Keep cancel-type results so the caller sees why the attempt stopped, instead of
		// CouldNotFindServer.
		if(_returnServerConnectResult == ServerConnectResult.ConnectionCanceled || _returnServerConnectResult == ServerConnectResult.ExitApplication)
		{
			//yeah, dude wanted to cancel, or we ended up cancelling it for some other reason.  whatever..
		}
		else if(_connected == false)
		{
			_returnServerConnectResult = ServerConnectResult.CouldNotFindServer;
			return;
		}
		else
			_gameClient.ConnectComplete -= new ConnectCompleteEventHandler(_connectComplete);
	}







	/// <summary>
	/// Lobby counterpart of _connectToGameServer, with the same loop and post-loop mapping; here
	/// _cancelLogin is reachable through the Cancel button.
	/// </summary>
	private static void _connectToLobbyServer(System.Net.IPAddress hostaddress, int LobbyServerPort, string LobbyServerGuid, double ServerConnectTimeout)
	{
		_showingPopup = false;
		_inLoop = true;

		//initialize and create client and set handlers
		_lobbyClient = new Microsoft.DirectX.DirectPlay.Client(InitializeFlags.DisableParameterValidation);
		_lobbyClient.ConnectComplete += new ConnectCompleteEventHandler(_connectComplete);

		
		//set up addressing for connection
		Microsoft.DirectX.DirectPlay.Address deviceAddress = new Microsoft.DirectX.DirectPlay.Address();
		deviceAddress.ServiceProvider = Microsoft.DirectX.DirectPlay.Address.ServiceProviderTcpIp;

		Microsoft.DirectX.DirectPlay.Address hostServerAddress = new Microsoft.DirectX.DirectPlay.Address(hostaddress);
		hostServerAddress.ServiceProvider = Microsoft.DirectX.DirectPlay.Address.ServiceProviderTcpIp;
		hostServerAddress.AddComponent(Microsoft.DirectX.DirectPlay.Address.KeyPort, LobbyServerPort);

		//set up the description of the session to connect to
		//note, this is just for aesthetics.  the server session information does not play a part here.
		//also note that a packet is not being passed, so there is no username in this context.
		Microsoft.DirectX.DirectPlay.ApplicationDescription sessionToJoin = new ApplicationDescription();
		sessionToJoin.GuidApplication = new Guid(LobbyServerGuid);
		sessionToJoin.Flags = SessionFlags.ClientServer|Microsoft.DirectX.DirectPlay.SessionFlags.NoDpnServer;

		DateTime startTime = System.DateTime.Now.AddSeconds(ServerConnectTimeout);

		_waitingForResponse = true;
			

		QPTimer	FPS_timer = new QPTimer();
		FPS_timer.Start(QPTimer.Counter);

		//connect to the server
		_lobbyClient.Connect(sessionToJoin, hostServerAddress, deviceAddress, null, Microsoft.DirectX.DirectPlay.ConnectFlags.None);
		while(_waitingForResponse == true && _inLoop == true || _showingPopup == true)
		{
			//frame-lock
			FPS_timer.Record();

			_processMouse(_showingPopup);
			_processKeyboard(_showingPopup);

			_fps = (int)(1.0f / FPS_timer.TicksPerSecond);


			FPS_timer.Start(FPS_timer.RecordTime);
			_renderStatusGraphicsLoop(_showingPopup);
			Application.DoEvents();
		}


		//remove the connect complete handler
		_lobbyClient.ConnectComplete -= new ConnectCompleteEventHandler(_connectComplete);


		if(_returnServerConnectResult == ServerConnectResult.ConnectionCanceled || _returnServerConnectResult == ServerConnectResult.ExitApplication)
		{
			//yeah, dude wanted to cancel, or we ended up cancelling it for some other reason.  whatever..
		}
		else if(_connected == false)
		{
			_returnServerConnectResult = ServerConnectResult.CouldNotFindServer;
			return;
		}
		else
			_lobbyClient.ConnectComplete -= new ConnectCompleteEventHandler(_connectComplete);
	}




	/// <summary>
	/// Dismissal handler for each popup that does not open the update page. Clearing _inLoop ends
	/// whichever loop showed the popup.
	/// </summary>
	private static void _popupDismissal()
	{
		_connectionPopup.OnDismiss -= new UIInfoPopup.DismissEventHandler(_popupDismissal);
		
		_showingPopup = false;
		_connectionPopup = null;
		_inLoop = false;
	}



	private static void _popupDismissalAndOpenUpdateWebpage()
	{
		// Process.Start with a web address opens it through the shell, normally in the default
		// browser, before the popup is closed.
		System.Diagnostics.Process.Start("http://www.landoflegends.com");
		
		_connectionPopup.OnDismiss -= new UIInfoPopup.DismissEventHandler(_popupDismissalAndOpenUpdateWebpage);
		
		_showingPopup = false;
		_connectionPopup = null;
		_inLoop = false;
	}








	/// <summary>
	/// Per-frame input step; the device is polled before the controls read it. _connectionPopup
	/// must be set whenever underPopup is true, since it is used directly.
	/// </summary>
	private static void _processMouse(bool underPopup)
	{
		_mouse.Update();

		//update controls...
		_UIControls.ProcessMouse(_mouse, underPopup);

		if(underPopup)
		{
			_connectionPopup.ProcessMouse(_mouse);
		}
	}

	/// <summary>
	/// Refreshes buffered and immediate keyboard state, then hands it to the controls and, when
	/// under a popup, to _connectionPopup.
	/// </summary>
	private static void _processKeyboard(bool underPopup)
	{
		//check keyboard stuff...
		_keyboard.UpdateBufferedData();
		
		_keyboard.Update();
		BufferedDataCollection bufferedKeys = _keyboard.KeysPressed;
		
		if(bufferedKeys != null)
		{
			foreach(BufferedData data in bufferedKeys)
			{
			
			}
		}

		_UIControls.ProcessKeyboard(_keyboard, underPopup);

		if(underPopup)
		{
			_connectionPopup.ProcessKeyboard(_keyboard);
		}
	}
	
	/// <summary>
	/// Draws one frame: background, controls, status text, the popup on top, then the optional FPS
	/// counter. When SceneBegin returns false the whole frame is skipped, SceneEnd included.
	/// </summary>
	private static void _renderStatusGraphicsLoop(bool showingPopup)
	{
		if(!Global.DrawingWrapper.SceneBegin(Color.Olive))
            return;

        LoadScreen.DrawLoadScreenBackground();
		
		_UIControls.Draw();
		
		//draw the status text
		Global.DrawingWrapper.FontBegin("12ptBoldFont");
        // The label sits at x 50 and the status text at x 120, on the same row at y 342.
        Global.DrawingWrapper.DrawText("Status: ", 50, 342, Color.Yellow);
        Global.DrawingWrapper.DrawText(__statusText, 120, 342, Color.Gold);
		
        Global.DrawingWrapper.FontEnd();

		if(showingPopup == true)
		{
			_connectionPopup.Draw(true);
		} 

		//draw FPS
		if(Global.ShowFPS == true)
		{
			Global.DrawingWrapper.FontBegin("GeneralFont");
	        Global.DrawingWrapper.DrawText("FPS:  " + _fps.ToString(), 730, 1, Color.Black);
	        Global.DrawingWrapper.FontEnd();
		}
		Global.DrawingWrapper.SceneEnd();
	}
}
