/*
 * Runs one match from setup to game over. The constructor wires UI controls, network handlers and
 * music; StartGame then runs a frame loop that drains the shared action queue, polls mouse and
 * keyboard, animates, draws, and returns a GameOverInfo once _running is cleared. Buys, unit
 * actions, end turns, scripted campaign steps and AI output all arrive as keyed
 * GameActionQueueEvent items in the static ActionQueue, and the static
 * WaitingOnCurrentEventToProcess flag pauses draining while an animation or popup runs. Static
 * list builders compute the start-of-turn unspend, income, healing and influence steps; both the
 * animated _beginTurnDisplay state machine and ApplyNewTurnToGameState use them. ThisGame is a
 * static pointer to the live instance, read by the nested classes and the static helpers.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Net;

using Microsoft.DirectX.DirectPlay;
using Microsoft.DirectX.DirectInput;
using IWClient;
using LOL.RenderEngine;
using TorrobexHoldings;

namespace LOL
{
	public class GameInProgress
	{
		#region AIWrapper Class

		/// <summary>
		/// Static bridge between the live game and the AI. Both methods build a GameStateStorage
		/// from the live map, mission, seats 1 and 2, turn and stats, so the AI receives objects
		/// produced by Clone() rather than the ones the frame loop is drawing and mutating.
		/// </summary>
		public class AIWrapper
		{
			/// <summary>
			/// Entry point of the background thread that the PROCESSAI event starts. It computes
			/// the AI's turn, appends every resulting event plus ENDTURN and AIDONE to the shared
			/// queue, and clears the thinking flag. The frame thread then replays those events one
			/// at a time through _processEventsQueue.
			/// </summary>
			public static void CallAIAndHandleTurnActions()
			{
				Queue aiResponseEvents;
				// Only Player.Players[1] and [2] go into the snapshot, so any other entry of the
				// Players array is invisible to the AI.
				GameStateStorage gameState = new GameStateStorage(GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares, GameInProgress.ThisGame.MyGameMap.gameMapUnits, GameInProgress.ThisGame.MyCampaignMission, Player.Players[1], Player.Players[2], GameInProgress.ThisGame.PlayersTurn, GameInProgress.ThisGame.TurnNumber, GameInProgress.ThisGame.GameStats);

				// Skirmish games always ask the AI. Any other game type asks it only when the
				// mission has no "NoAI" rule for the current player; with the rule, the queue
				// stays empty and the turn ends with just ENDTURN and AIDONE.
				if (ThisGame._gameType == GameType.Skirmish || !ThisGame.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoAI", ThisGame.CurrentPlayer.PlayerNumber))
				{
					aiResponseEvents = AI.ComputeTurn(gameState);
				}
				else
				{
					aiResponseEvents = new Queue();
				}

				// _processEventsQueue and DataRecieve take the same lock, so the frame thread
				// never dequeues from a half-appended AI batch.
				lock (GameActionQueueEvent.ActionQueue)
				{
					while (aiResponseEvents.Count > 0)
					{
						GameActionQueueEvent.ActionQueue.Enqueue(aiResponseEvents.Dequeue());

						// A delay marker goes between consecutive actions but never after the last
						// one, and only when battle animations are off. For three actions A, B, C
						// the queue gets A, AIACTIONDELAY, B, AIACTIONDELAY, C, ENDTURN, AIDONE.
						if (aiResponseEvents.Count > 0 && !UserProfile.CurrentUserProfile.ShowBattleAnimations)
						{
							GameActionQueueEvent.ActionQueue.Enqueue(new GameActionQueueEvent("AIACTIONDELAY", "AIACTIONDELAY", ""));
						}
					}

					// ENDTURN comes after every AI action. When _processEventsQueue reaches it
					// with an AI current player, it calls _beginNewTurn directly, without a
					// checksum comparison.
					GameActionQueueEvent.ActionQueue.Enqueue(new GameActionQueueEvent("ENDTURN", "ENDTURN", ""));

					// AIDONE is the last item, so the thread is aborted and forgotten only after
					// all of its actions have been dequeued.
					GameActionQueueEvent.ActionQueue.Enqueue(new GameActionQueueEvent("AIDONE", "AIDONE", ""));
				}

				// The flag is also cleared when AIDONE is processed. Clearing it here stops the
				// "AI IS THINKING" banner as soon as the queue is filled.
				ThisGame._isAIThinking = false;
			}

			/// <summary>
			/// Synchronous variant that returns the AI's plan as strings and does not queue
			/// anything. The debug key in _processKeyboard uses it to dump the plan to a file and
			/// to the chat box.
			/// </summary>
			public static string[] CallAIAndGetTurnActions()
			{
				string[] aiResponse = null;
				GameStateStorage gameState = new GameStateStorage(GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares, GameInProgress.ThisGame.MyGameMap.gameMapUnits, GameInProgress.ThisGame.MyCampaignMission, Player.Players[1], Player.Players[2], GameInProgress.ThisGame.PlayersTurn, GameInProgress.ThisGame.TurnNumber, GameInProgress.ThisGame.GameStats);

				aiResponse = AI.GetTurnActions(gameState);

				return aiResponse;
			}
		}

		#endregion

		#region PhaseEffectPhases Enum

		/// <summary>
		/// States of the start-of-turn animation that _beginTurnDisplay steps through in this
		/// order: DarkenBoardFadeIn, ChangePlayerLight, UnspendPhase, IncomePhase, HealingPhase,
		/// InfluencePhase, DarkenBoardFadeOut, then back to None.
		/// </summary>
		public enum PhaseEffectPhases
		{
			None,
			DarkenBoardFadeIn,
			ExpirationPhase,
			ChangePlayerLight,
			UnspendPhase,
			IncomePhase,
			HealingPhase,
			InfluencePhase,
			DarkenBoardFadeOut,
		}

		#endregion

		#region UnitAction Class

		/// <summary>
		/// The three cells of one unit action: where the unit starts, where it moves to, and what
		/// it targets. _processEventsQueue fills it from the three "x,y" groups of a UNITACTION
		/// event before starting the move.
		/// </summary>
		public class UnitAction
		{
			private int _startLocationX = 0;
			private int _startLocationY = 0;
			private int _moveLocationX = 0;
			private int _moveLocationY = 0;
			private int _targetLocationX = 0;
			private int _targetLocationY = 0;

			public int StartLocationX
			{
				get { return _startLocationX; }
				set { _startLocationX = value; }
			}

			public int StartLocationY
			{
				get { return _startLocationY; }
				set { _startLocationY = value; }
			}

			public int MoveLocationX
			{
				get { return _moveLocationX; }
				set { _moveLocationX = value; }
			}

			public int MoveLocationY
			{
				get { return _moveLocationY; }
				set { _moveLocationY = value; }
			}

			public int TargetLocationX
			{
				get { return _targetLocationX; }
				set { _targetLocationX = value; }
			}

			public int TargetLocationY
			{
				get { return _targetLocationY; }
				set { _targetLocationY = value; }
			}

			public UnitAction(int startLocationX, int startLocationY, int moveLocationX, int moveLocationY, int targetLocationX, int targetLocationY)
			{
				_startLocationX = startLocationX;
				_startLocationY = startLocationY;
				_moveLocationX = moveLocationX;
				_moveLocationY = moveLocationY;
				_targetLocationX = targetLocationX;
				_targetLocationY = targetLocationY;
			}
		}

		#endregion

		#region GameType Enum

		/// <summary>
		/// Set once in the constructor from the setup type. It decides which top buttons exist
		/// (Save for Skirmish, Objectives otherwise), whether the chat or objectives widgets are
		/// drawn and get input, and whether player 2 gets starting money.
		/// </summary>
		public enum GameType
		{
			None,
			Campaign,
			Skirmish,
			Internet,
		}

		#endregion

		#region GameStateStorage Class

		/// <summary>
		/// Snapshot of everything an undo or an AI pass needs: terrain grid, unit grid, mission,
		/// both seats, turn owner, turn number and stats. The constructor calls Clone() on each
		/// element. The getters return the stored arrays themselves, which is why
		/// ApplyNewTurnToGameState clones again before changing anything.
		/// </summary>
		public class GameStateStorage
		{
			private TerrainSquare[,] _gameMapTerrainSquares;
			private Unit[,] _gameMapUnits;
			private CampaignMission _campaignMission;
			private Player _player1;
			private Player _player2;
			private int _playersTurn;
			private int _turnNumber;
			private GameStats _gameStats;

			public TerrainSquare[,] GameMapTerrainSquares
			{
				get { return _gameMapTerrainSquares; }
			}

			public Unit[,] GameMapUnits
			{
				get { return _gameMapUnits; }
			}

			public CampaignMission CampaignMission
			{
				get { return _campaignMission; }
			}

			public Player Player1
			{
				get { return _player1; }
			}

			public Player Player2
			{
				get { return _player2; }
			}

			public int PlayersTurn
			{
				get { return _playersTurn; }
			}

			public int TurnNumber
			{
				get { return _turnNumber; }
			}

			public GameStats GameStats
			{
				get { return _gameStats; }
			}

			public GameStateStorage(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits, CampaignMission campaignMission, Player player1, Player player2, int playersTurn, int turnNumber, GameStats gameStats)
			{
				// Make the deep copies
				_gameMapTerrainSquares = new TerrainSquare[gameMapTerrainSquares.GetUpperBound(0) + 1, gameMapTerrainSquares.GetUpperBound(1) + 1];
				// Sizes come from GetUpperBound of the source, so the snapshot has the source
				// grid's dimensions whatever the map size.
				for (int i = 0; i <= gameMapTerrainSquares.GetUpperBound(0); i++)
				{
					for (int j = 0; j <= gameMapTerrainSquares.GetUpperBound(1); j++)
					{
						// Clone is called on every terrain cell without a null check, so the
						// source grid must be fully populated.
						_gameMapTerrainSquares[i, j] = gameMapTerrainSquares[i, j].Clone();
					}
				}

				_gameMapUnits = new Unit[gameMapUnits.GetUpperBound(0) + 1, gameMapUnits.GetUpperBound(1) + 1];
				for (int i = 0; i <= gameMapUnits.GetUpperBound(0); i++)
				{
					for (int j = 0; j <= gameMapUnits.GetUpperBound(1); j++)
					{
						// Empty cells stay null in the snapshot, and the win checks and phase
						// builders count on that to mean "no unit here".
						if (gameMapUnits[i, j] == null)
						{
							_gameMapUnits[i, j] = null;
						}
						else
						{
							_gameMapUnits[i, j] = gameMapUnits[i, j].Clone();
						}
					}
				}
				// Non-campaign games pass a null mission, and the snapshot keeps it null.
				if (campaignMission != null)
				{
					_campaignMission = campaignMission.Clone();
				}
				else
				{
					_campaignMission = null;
				}
				// Both players and the stats are cloned unconditionally, so none of them may be
				// null when a snapshot is taken.
				_player1 = player1.Clone();
				_player2 = player2.Clone();
				_playersTurn = playersTurn;
				_turnNumber = turnNumber;
				_gameStats = gameStats.Clone();
			}
		}

		#endregion

		#region MouseClick class

		/// <summary>
		/// One recorded press: where, when and with which button. The static LastClick holds the
		/// previous press so a second press can be judged a double click; CancelDoubleClick sets it
		/// to null so the next press starts a fresh pair.
		/// </summary>
		public class MouseClick
		{
			public enum MouseButton
			{
				LeftButton,
				RightButton,
				MiddleButton,
			}

			public static float DoubleClickTimeWindow = 0.5f;    // Time window (secs) in which a second click registers as a double click

			private Point _mouseLocation;
			private DateTime _beginClick;
			private MouseButton _clickedMouseButton;

			public Point MouseLocation
			{
				get { return _mouseLocation; }
			}

			public DateTime BeginClick
			{
				get { return _beginClick; }
			}

			public MouseButton ClickedMouseButton
			{
				get { return _clickedMouseButton; }
			}

			public MouseClick(Point mouseLocation, DateTime beginClick, MouseButton clickedMouseButton)
			{
				_mouseLocation = mouseLocation;
				_beginClick = beginClick;
				_clickedMouseButton = clickedMouseButton;
			}
		}

		#endregion

		#region GameActionQueueEvent Class

		/// <summary>
		/// One keyed game event plus the shared static queue that carries them. The Key picks the
		/// handler in _processEventsQueue, State carries the payload, and
		/// GameStateConfirmationString carries the sender's checksum for the keys that are
		/// verified.
		/// </summary>
		public class GameActionQueueEvent
		{
			/// <summary>
			/// Filled from several places: AI batches from the AI thread, network messages in
			/// DataRecieve, campaign scripts, and the conversation skip key. The frame loop is the
			/// only consumer.
			/// </summary>
			public static Queue ActionQueue;
			/// <summary>
			/// While true, _processEventsQueue stops dequeuing. It is set by the event or popup
			/// that starts an animation or dialog, and cleared when that animation or dialog
			/// finishes, so queued events apply strictly one after another.
			/// </summary>
			private static bool _waitingOnCurrentEventToProcess = false;

			public static bool WaitingOnCurrentEventToProcess
			{
				get { return _waitingOnCurrentEventToProcess; }
				set { _waitingOnCurrentEventToProcess = value; }
			}

			/// <summary>
			/// Called by the constructor, so each new game starts from an empty queue and leftover
			/// events from a previous game are dropped.
			/// </summary>
			public static void SetUpQueue()
			{
				ActionQueue = new Queue();
			}

			private string _key = "";
			/// <summary>
			/// Most payloads repeat the key as a prefix, such as "BUY:x,y|Type"; each handler
			/// removes the prefix with Replace before splitting.
			/// </summary>
			private string _state = "";	// This is the specific action information, not the global game state
			/// <summary>
			/// Holds the sender's CRC32 of GenerateGameState as a decimal string. Events created
			/// locally pass "", and are only compared when the key's handler checks them.
			/// </summary>
			private string _gameStateConfirmationString = "";

			public string Key
			{
				get { return _key; }
			}

			public string State
			{
				get { return _state; }
			}

			public string GameStateConfirmationString
			{
				get { return _gameStateConfirmationString; }
			}


			public GameActionQueueEvent(string key, string state, string gameStateConfirmationString)
			{
				_key = key;
				_state = state;
				_gameStateConfirmationString = gameStateConfirmationString;
			}
		}

		#endregion

		// Control Panel positions
		public const int PlayerInfoTop = 0;
		/// <summary>
		/// Screen layout in pixels for an 800x600 frame. The map fills the left 600x600 and the
		/// control panel the right 200 columns, matching the full-screen DrawBox overlays used for
		/// darkening and undo flashes.
		/// </summary>
		public const int PlayerInfoHeight = 140;

		public const int UnitInfoCardSeperationGap = 20;
		public const int UnitInfoHeight = 233;
		public const int UnitInfoWidth = 200;
		public const int UnitInfoTop = 152;

		public const int TerrainInfoHeight = 172;
		public const int TerrainInfoTop = 387;

		public const int OtherInfoHeight = 80;
		public const int OtherInfoTop = 520;

		// Control panel
		public const int StatusAreaTop = 0;
		/// <summary>
		/// The status panel begins where the map ends: MainMapLeft 0 plus MainMapWidth 600 gives
		/// the left edge 600.
		/// </summary>
		public const int StatusAreaLeft = 600;
		public const int StatusAreaWidth = 200;
		public const int StatusAreaHeight = 600;

		// Team Color Animation dims
		public const int TeamColorLightLeft = 683;
		public const int TeamColorLightTop = 5;

		// Map panel
		public const int MainMapTop = 0;
		public const int MainMapLeft = 0;
		public const int MainMapWidth = 600;
		public const int MainMapHeight = 600;

		// Internet Chat Widget dims
		public const int InternetChatWidgetTop = MainMapTop + 450;

		/// <summary>
		/// These offsets are relative to InternetChatWidgetTop. _drawInternetChatControls reapplies
		/// the same offsets to its sliding Y every frame (+20, +120, +120, +5), so changing one
		/// here without the other moves the control only until the first frame.
		/// </summary>
		public const int InternetChatTextareaTop = 20;
		public const int InternetChatTextToSendTop = 120;
		public const int InternetChatSendButtonTop = 120;
		public const int InternetChatXButtonTop = 5;

		// Objectives Widget dims
		public const int ObjectivesWidgetTop = MainMapTop + 500;

		/// <summary>
		/// Offsets inside the objectives widget. _drawObjectiveControls adds them to the sliding Y
		/// each frame, just as the constructor adds them to ObjectivesWidgetTop.
		/// </summary>
		public const int ObjectivesWinLossLabelTop = 10;
		public const int ObjectivesWinLossConditionsTop = 40;
		
		// Game in progress reference
		public static GameInProgress ThisGame;

		// Click action for controlling double clicks
		public static GameInProgress.MouseClick LastClick;	// needs to be in a place where it is not destroyed when the GameInProgress obj is recreated entirely (each level)

		#region Constructor

		/// <summary>
		/// Construct a GameInProgress object when the game begins
		/// </summary>
		public GameInProgress(GameSetup.GameSetupInfo gameSetupInfo, DIMouse mouse, DIKeyboard keyboard, Form GameForm, LOLMainMenu myMainMenu,
							  ModInfo myModInfo, Client gameClient, GameSetup gameSetupScreen, CampaignMission campaignMission)
		{
			// Assigned first, so static helpers and nested classes that go through ThisGame refer
			// to this instance for the rest of construction and for the whole game.
			ThisGame = this;

			// The container must exist before any Add call below, including the internet-only chat
			// button.
			_UIControls = new UIControlContainer();
			_mouse = mouse;
			_keyboard = keyboard;
			_gameForm = GameForm;
			_myMainMenu = myMainMenu;
			_myModInfo = myModInfo;
			_myCampaignMission = campaignMission;

			// Determine the game type to later allow some UI controls to be hidden and others to be shown
			switch (gameSetupInfo.TypeOfSetup)
			{
				// Loaded games share the GameType of fresh setups: LoadSkirmishGame counts as
				// Skirmish and LoadNetworkGame as Internet. A setup type outside these cases
				// leaves None, which gets the disabled Objectives button and no objectives widget.
				case GameSetup.TypeOfSetup.Campaign:
					{
						_gameType = GameType.Campaign;
						break;
					}
				case GameSetup.TypeOfSetup.Skirmish:
				case GameSetup.TypeOfSetup.LoadSkirmishGame:
					{
						_gameType = GameType.Skirmish;
						break;
					}
				case GameSetup.TypeOfSetup.NetworkRated:
				case GameSetup.TypeOfSetup.NetworkUnrated:
				case GameSetup.TypeOfSetup.LoadNetworkGame:
					{
						_gameType = GameType.Internet;
						break;
					}
			}
			// Created before the network Receive handler is attached below, so DataRecieve can
			// never enqueue into a queue from an earlier game.
			GameActionQueueEvent.SetUpQueue();

			#region Internet Setup

			// Everything in this block exists only in internet games; code that touches the chat
			// containers is guarded by InInternetGame or GameType.Internet.
			if (InternetGameSettings.InInternetGame)
			{
				_gameClient = gameClient;

				// While true, _runGame stays in _waitOnSynchLoop. A GameStarted message in
				// DataRecieve or the Cancel button clears it.
				_isWaitingOnSynch = true;

				// Internet Chat Button
				_UIControls.Add("TopButtons2Chat", new UIButton(_UIControls, 27, 28, 640, 2, "TopButtons2Chat"));
				// Placed at 640,2, the same spot the TopButtons2Objectives button uses further
				// down for non-skirmish games; both controls exist in an internet game.
				_UIControls["TopButtons2Chat"].OnClick += new UIControl.ClickEventHandler(this._toggleChatClick);
				_UIControls["TopButtons2Chat"].IsEnabled = true;

				// Internet Chat controls
				_internetChatControls = new UIControlContainer();
				// These positions are only starting values; _drawInternetChatControls moves every
				// chat control to its sliding Y each frame.
				_internetChatControls.Add("InternetChatHistory", new UITextarea(_internetChatControls, ObjectivesWinLossLabelTop, InternetChatTextareaTop + InternetChatWidgetTop, 50, 580, 90, 15, "GeneralFont", Color.Black, Color.White));
				_internetChatControls.Add("InternetChatMessageToSend", new UITextbox(_internetChatControls, ObjectivesWinLossLabelTop, InternetChatTextToSendTop + InternetChatWidgetTop, 504, 20, "GeneralFont", 127, Color.Black, Color.White, false, 3, ""));
				((UITextbox)_internetChatControls["InternetChatMessageToSend"]).OnSubmit += new UITextbox.OnSubmitEventHandler(this._submitInternetChatMessage);
				_internetChatControls.Add("InternetChatMessageSendButton", new UIButton(_internetChatControls, 64, 20, 524, InternetChatSendButtonTop + InternetChatWidgetTop, "SendButtonSmall"));
				_internetChatControls["InternetChatMessageSendButton"].OnClick += new UIControl.ClickEventHandler(this._submitChatbox);
				_internetChatControls.Add("InternetChatMessageXButton", new UIButton(_internetChatControls, 12, 12, 578, InternetChatXButtonTop + InternetChatWidgetTop, "SlideupX"));
				_internetChatControls["InternetChatMessageXButton"].OnClick += new UIControl.ClickEventHandler(this._closeInternetChatWidget);
				// Hidden until opened by the chat button, the chat key or the AI debug key.
				// _drawInternetChatControls hides it again once the slide-out reaches zero.
				_internetChatControls.IsVisible = false;

				// Ghosted (not interactive) Chat Window for main map viewing
				_ghostedChatUIContainer = new UIControlContainer();
				// Non-interactive overlay that shows recent chat over the map while the full
				// widget is closed. _drawGraphics clears it while the full chat box is open.
				_ghostedChatUIContainer.Add("GhostedTextArea", new UIGhostedTextarea(_ghostedChatUIContainer,
															   ObjectivesWinLossLabelTop, InternetChatTextareaTop + InternetChatWidgetTop,
															   ObjectivesWinLossLabelTop,
															   580, 120, 18, "12ptBoldFont", Color.FromArgb(127, Color.Black), Color.FromArgb(63, Color.Black)));


				// Reattach the data recieve event to the game client
				lock (gameClient)
				{
					// Handlers move from the setup screen to this instance. The setup screen's
					// handlers are removed first, so in-game messages are not handled twice.
					// Removal works with a fresh delegate because .NET delegates compare equal
					// when target and method match.
					gameClient.Receive -= new ReceiveEventHandler(gameSetupScreen.DataRecieve);
					gameClient.SessionTerminated -= new SessionTerminatedEventHandler(gameSetupScreen.ServerDisconnect);

					gameClient.Receive += new ReceiveEventHandler(this.DataRecieve);
					gameClient.SessionTerminated += new SessionTerminatedEventHandler(this.ServerDisconnect);
				}
			}

			#endregion

			// Loads the map and per-game resources. _flagAnyPlayersWithUnits reads _myGameMap
			// right afterwards, so the map must be assigned (through InitializeGameMap) by the
			// time this returns.
			LoadScreen.LoadGameInstanceResources(gameSetupInfo, myMainMenu, myModInfo, gameSetupScreen, campaignMission);

			_gameSetupInfo = gameSetupInfo;

			// Marks every player who owns a unit at the start. CheckForNoMoreUnitsWin needs
			// HasHadAUnit, so a side that never had units is not counted as wiped out.
			this._flagAnyPlayersWithUnits();

			_gameStats = new GameStats();

			ClickHandler.InitializeClickHandlers();

			#region Control initialization

			// EndTurn
			_UIControls.Add("ButtonEndTurn", new UIButton(_UIControls, 153, 26, 623, 567, "ButtonEndTurn"));
			// The End Turn button goes through _endTurnClick, which refuses while events are still
			// queued or the objectives box is open.
			_UIControls["ButtonEndTurn"].OnClick += new UIControl.ClickEventHandler(this._endTurnClick);

			// End game
			_UIControls.Add("TopButtons3Concede", new UIButton(_UIControls, 27, 28, 731, 2, "TopButtons3Concede"));
			_UIControls["TopButtons3Concede"].OnClick += new UIControl.ClickEventHandler(this._exitGameClick);

			// Undo last action (not multiplayer)
			_UIControls.Add("TopButtons1Undo", new UIButton(_UIControls, 27, 28, 606, 8, "TopButtons1Undo"));
			_UIControls["TopButtons1Undo"].OnClick += new UIControl.ClickEventHandler(this._undoClick);
			// Undo starts disabled; PopulateUndoBuffer enables it once there is a previous
			// snapshot and the current player is local.
			_UIControls["TopButtons1Undo"].IsEnabled = false;

			// Skirmish games get a Save button at 640,2. Every other type gets a disabled
			// Objectives button at the same spot, which only campaigns wire up below.
			if (_gameType == GameType.Skirmish)
			{
				_UIControls.Add("TopButtons2Save", new UIButton(_UIControls, 27, 28, 640, 2, "TopButtons2Save"));
				// Save is enabled at the start of each local turn in
				// _handleBeginingOfTurnPhaseEffects, or right away when a saved game is resumed.
				_UIControls["TopButtons2Save"].IsEnabled = false;	//start as disabled
				_UIControls["TopButtons2Save"].OnClick += new UIControl.ClickEventHandler(this._showSaveSkirmishPopup);
			}
			else
			{
				_UIControls.Add("TopButtons2Objectives", new UIButton(_UIControls, 27, 28, 640, 2, "TopButtons2Objectives"));
				_UIControls["TopButtons2Objectives"].IsEnabled = false;
			}

			// The options popup holds the queue gate while it is open and releases it in
			// _cancelPopup.
			_UIControls.Add("TopButtons4Options", new UIButton(_UIControls, 27, 28, 765, 8, "TopButtons4Options"));
			_UIControls["TopButtons4Options"].OnClick += new UIControl.ClickEventHandler(this._optionsPopupClick);

			// Objectives view
			if (_gameType == GameType.Campaign)
			{
				// Campaign is not Skirmish, so the else branch above has already created
				// TopButtons2Objectives; this only attaches the toggle and enables it.
				_UIControls["TopButtons2Objectives"].OnClick += new UIControl.ClickEventHandler(this._toggleObjectivesClick);
				_UIControls["TopButtons2Objectives"].IsEnabled = true;

				_objectivesControls = new UIControlContainer();
				_objectivesControls.Add("ObjectivesMessageXButton", new UIButton(_objectivesControls, 12, 12, 578, 455, "SlideupX"));
				_objectivesControls["ObjectivesMessageXButton"].OnClick += new UIControl.ClickEventHandler(this._closeObjectivesWidget);
				_objectivesControls.Add("ObjectivesWinLabel", new UILabel(_objectivesControls, "You win if...", "CardNameFont", ObjectivesWinLossLabelTop, ObjectivesWidgetTop + ObjectivesWinLossLabelTop, Color.FromArgb(0, 160, 0), Color.FromArgb(0, 160, 0)));
				_objectivesControls.Add("ObjectivesLossLabel", new UILabel(_objectivesControls, "You lose if...", "CardNameFont", 310, ObjectivesWidgetTop + ObjectivesWinLossLabelTop, Color.FromArgb(160, 0, 0), Color.FromArgb(160, 0, 0)));
				// The win and loss bullet lists come straight from the mission's objectives, so a
				// campaign game needs a non-null mission here.
				_objectivesControls.Add("ObjectivesWinConditions", new UIBulletList(_objectivesControls, _myCampaignMission.MissionObjectives.WinObjectives, "GeneralBoldFont", 20, ObjectivesWidgetTop + ObjectivesWinLossConditionsTop, Color.Black, Color.Black, 250));
				_objectivesControls.Add("ObjectivesLossConditions", new UIBulletList(_objectivesControls, _myCampaignMission.MissionObjectives.LoseObjectives, "GeneralBoldFont", 320, ObjectivesWidgetTop + ObjectivesWinLossConditionsTop, Color.Black, Color.Black, 250));

				// The widget starts hidden. It is shown by the toggle button, the Enter-style key
				// handled in _processKeyboard, or a SHOWOBJECTIVES script event.
				_objectivesControls.IsVisible = false;
			}

			// Status Area
			this._myStatusArea = new StatusArea(this);

			#endregion

			// Called for every game type; whatever it does outside internet games is up to
			// InternetGameSettings.
			InternetGameSettings.SendStartingGameSynchMessage();

			// Fades out the menu playlist over 2000 and builds the in-game playlist, which starts
			// with the same 2000 fade. Track order is the order of the Add calls, and one track
			// appears twice.
			Global.SoundWrapper.StopPlaylist(2000);
			Global.SoundWrapper.ClearPlaylist();
			Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_3");
			Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_3");
			Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_main");
			Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_2");
			Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_1");
			Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_2");
			Global.SoundWrapper.StartPlaylist(2000);
		}

		#endregion

		#region Public Properties

		public Player CurrentPlayer
		{
			// Indexes Players by turn number. Before the first turn _playersTurn is 0, so this
			// returns Players[0]; _beginTurnDisplay handles that case by treating player number 0
			// as 2.
			get { return Player.Players[this.PlayersTurn]; }
		}

		public GameMap MyGameMap
		{
			get { return _myGameMap; }
		}

		public StatusArea MyStatusArea
		{
			get { return _myStatusArea; }
		}

		public ModInfo MyModInfo
		{
			get { return _myModInfo; }
		}

		public UnitAction MyUnitAction
		{
			get { return _unitAction; }
		}

		public CampaignMission MyCampaignMission
		{
			get { return _myCampaignMission; }
		}
		
		public DIMouse Mouse
		{
			get { return _mouse; }
		}

		public DIKeyboard Keyboard
		{
			get { return _keyboard; }
		}

		public bool Running
		{
			get { return _running; }
			set { _running = value; }
		}

		public int PlayersTurn
		{
			get { return _playersTurn; }
		}

		public int TurnNumber
		{
			get { return _turnNumber; }
		}

		public int IdleFrame
		{
			// Truncates the fractional frame counter that _updateMovementFrame advances, for use
			// as a sprite frame offset.
			get { return (int)_movementFrame; }
		}

		public float PulsePercent
		{
			get
			{
				if (_pulseTimer > _pulseLength / 2.0f)
				{
					return (_pulseLength - _pulseTimer) / _pulseTimer / (_pulseLength / 2.0f);
				}
				else
				{
					// During the first half of the period the value rises linearly. With
					// _pulseLength 3 and _pulseTimer 0.75 it is 0.75 / 1.5 = 0.5.
					return (_pulseTimer) / (_pulseLength / 2.0f);
				}
			}
		}

		public bool StillInLastClick
		{
			get { return _stillInLastClick; }
			// Set when a press starts a unit move or a speech, so the same held button does not
			// also trigger the next step. Mouse-up handlers for MoveUnit, BuyUnitEvent,
			// CharacterSpeech, SelectActionTarget and FinishedBuyingUnit reset it.
			set { _stillInLastClick = value; }
		}

		public bool SurpressDoubleClick
		{
			get { return _surpressDoubleClick; }
			set { _surpressDoubleClick = value; }
		}

		public string ForcedNextAction
		{
			get { return _forcedNextAction; }
			// Set from the raw NEXTMOVE event state and cleared by CLEARNEXTMOVE. Other code reads
			// it through this property.
			set { _forcedNextAction = value; }
		}

		public GameStats GameStats
		{
			get { return _gameStats; }
		}

		public GameType MyGameType
		{
			get { return _gameType; }
		}

		public bool IsDisconnected
		{
			// True between a disconnect and either a reconnect or the timeout; _drawGraphics shows
			// a countdown while it is set.
			get { return _isDisconnected; }
		}

		public DateTime GameStartTime
		{
			get { return _gameStartTime; }
		}

		public DateTime GameEndTime
		{
			get { return _gameEndTime; }
		}

		#endregion

		#region Private Instance Fields

		private LOLMainMenu _myMainMenu;
		private ModInfo _myModInfo;
		/// <summary>
		/// Static, so it survives from construction into GenerateGameState and save code, which
		/// read the rated flag, map file and seat roles from it.
		/// </summary>
		private static GameSetup.GameSetupInfo _gameSetupInfo;
		/// <summary>
		/// Static parse cache. GetGameSetupInfo fills it when reading a save, and _resumeSavedGame
		/// reuses it instead of parsing again, then clears it. GenerateGameState also overwrites
		/// it.
		/// </summary>
		private static SavedGameState _gameState;
		
		private Form _gameForm = null;

		private string _fps = "";

		/// <summary>
		/// Frame timer. Each loop iteration records it and restarts it; TicksPerSecond then drives
		/// animation speed and the FPS figure.
		/// </summary>
		private QPTimer _timer = null;
		private int _turnNumber = 0;
		private int _playersTurn = 0;
		private GameMap _myGameMap = null;
		private StatusArea _myStatusArea = null;
		private CampaignMission _myCampaignMission = null;
		private DIMouse _mouse = null;
		private DIKeyboard _keyboard = null;
		/// <summary>
		/// Fractional idle-animation frame, advanced by elapsed time and wrapped at
		/// UnitType.NumberOfFramesPerUnit.
		/// </summary>
		private float _movementFrame = 0;
		private float _pulseTimer = 0;
		private float _pulseLength = 3;	// The units pulse when selected is a sin wave with this time period in secs
		/// <summary>
		/// Wall-clock time of the last pulse update, so the pulse advances by real seconds instead
		/// of frame counts.
		/// </summary>
		private DateTime _lastPulseTimerUpdate = DateTime.Now;
		/// <summary>
		/// The frame loop runs while this is true. _handleCommonEndOfGameTasks clears it, so every
		/// game-over path ends the loop after the current iteration.
		/// </summary>
		private bool _running = false;
        /// <summary>
        /// True while the current click handler owns the press. While set, _processMouse routes
        /// input to the mouse-down and mouse-up cases instead of starting a new click.
        /// </summary>
        private bool _mouseIsClicked = false;
		/// <summary>
		/// ActionName of the click handler that owns input, or "" when idle. Most keyboard
		/// shortcuts work only while it is "".
		/// </summary>
		private string _mouseActionOwner = "";
		/// <summary>
		/// True until the internet peer confirms the game has started.
		/// </summary>
		private bool _isWaitingOnSynch = false;

		private Unit[] _unitsToUnspend = new Unit[0];   // yes yes these two are redundant, but it was easier than making a struct to hold
		private bool[] _unitsUnspent = new bool[0];     // two values.  Same goes for several other null-redundant fields further down

		/// <summary>
		/// Parallel arrays for the income phase: each entry is "x|y|amount", and the bool at the
		/// same index records whether that income has been paid. Both are rebuilt when the phase
		/// starts and set to null when it ends.
		/// </summary>
		private object[] _incomeInstances = new object[0];
		private bool[] _incomeIsPaid = new bool[0];
		/// <summary>
		/// Guards the single seat change per turn sequence. ChangePlayerLight can reach the toggle
		/// from two branches (at 1200 ms and at 1400 ms), and only the first one counts.
		/// </summary>
		private bool _hasToggledTurn = false;
		/// <summary>
		/// Healing entries "x|y|amount", where amount may be negative. The bool array at the same
		/// index records which heals have been applied.
		/// </summary>
		private object[] _healingInstances = new object[0];
		private bool[] _healingInstanceUnitHasBeenHealed = new bool[0];
		/// <summary>
		/// Index of the healing entry currently being animated. It runs one past the last entry to
		/// play the final fade.
		/// </summary>
		private int _healingPhaseUnitToHeal = 0;
		/// <summary>
		/// Influence entries "x|y|amount|isNewOwnership|isFlipOwnership|incomeDuringInfluence",
		/// with a processed flag per index and a cursor that also runs one past the end.
		/// </summary>
		private object[] _influenceInstances = new object[0];
		private int _influencePhaseCityToInfluence = 0;
		private bool[] _influenceInstanceHasBeenProcessed = new bool[0];

		/// <summary>
		/// Last UNITACTION received, kept so the move animation code can read its move and target
		/// cells.
		/// </summary>
		private UnitAction _unitAction = null;

		/// <summary>
		/// Once non-null, _processEventsQueue stops taking events, and _runGame returns this object
		/// after the loop ends.
		/// </summary>
		private GameOverInfo _gameOverInfo = null;

		private bool _surpressDoubleClick = false;
		private bool _stillInLastClick = false;
		/// <summary>
		/// Raw state of the latest NEXTMOVE event; empty means no forced action.
		/// </summary>
		private string _forcedNextAction = "";

		//---------------
		// Internet stuff
		//---------------
		private Client _gameClient = null;
		/// <summary>
		/// Thread running AIWrapper.CallAIAndHandleTurnActions. It is created by PROCESSAI and
		/// aborted and nulled by AIDONE or AIERROR.
		/// </summary>
		private Thread _aiThread = null;
		/// <summary>
		/// Save string taken when a local end turn is confirmed; SaveAIGameStateDebugFile writes it
		/// out and does nothing while it is "".
		/// </summary>
		private string _gameStateBeforeLastAITurn = "";

		//-----
		// UI
		//-----
		private UIPopup _uiPopup = null;							// can be null, depending which popup is needed (concede confirm, etc)
		private GameStateStorage _undoBufferNow = null;	// The gamestate as it currently is
		private GameStateStorage _undoBufferLastAction = null;	// The gamestate as it was before the last action
		/// <summary>
		/// Current state of the start-of-turn animation; None outside that sequence.
		/// </summary>
		private PhaseEffectPhases _currentPhaseEffectPhase = PhaseEffectPhases.None;

		// INTERNET CHAT
		private UIControlContainer _internetChatControls = null;	// is only used for internet games, but I put it here because I need it to stick around thru level reloads
		/// <summary>
		/// Target state of the chat widget. The widget slides toward it, so after this turns false
		/// the controls stay visible until the slide reaches 0.
		/// </summary>
		private bool _showInternetChatBox = false;
		/// <summary>
		/// Time of the previous chat slide update, so the slide speed depends on elapsed time
		/// rather than frame rate.
		/// </summary>
		private DateTime _internetChatLastUpdatedTime = DateTime.Now;

		/// <summary>
		/// Overlay container for the ghosted chat text; it exists only in internet games.
		/// </summary>
		private UIControlContainer _ghostedChatUIContainer = null;

		// OBJECTIVES (for campaigns)
		private UIControlContainer _objectivesControls = null;
		/// <summary>
		/// Target state of the objectives widget, with the same sliding behavior as the chat
		/// widget.
		/// </summary>
		private bool _showObjectivesBox = false;
		private DateTime _objectivesLastUpdatedTime = DateTime.Now;
		
		// Used for drawing either widget
		private float _percentageOnScreen = 0;

		// Used for canceling doubleclicks when a click pops up a dialog box
		private bool _isUnderPopup = false;

		//--------------------
		// Tutorial Conditions
		//--------------------
		private bool _skipConversation = false;
		private string _tutorialAbilityHover = "";

		private GameStats _gameStats = null;

		private GameType _gameType = GameType.None;
				
		/// <summary>
		/// -1 means the darkening ramp has not started. _updateScreenDarkening turns it into 0 and
		/// then raises it toward 1; DarkenBoardFadeOut puts it back to -1 for the next turn.
		/// </summary>
		private float _percentageOfScreenDarkening = -1;
		private DateTime _lastScreenDarkeningUpdate = DateTime.Now;

		/// <summary>
		/// Read by _drawGraphics to show the AI banner; written both on the frame thread and on the
		/// AI thread.
		/// </summary>
		private bool _isAIThinking = false;

		// Internet Disconnect Vars
		private bool _isDisconnected = false;
		/// <summary>
		/// True when this client lost the server, false when the other client dropped. It decides
		/// the message shown, the winner chosen at timeout, and the reconnect behavior.
		/// </summary>
		private bool _isClientThatLostConnection = false;
		/// <summary>
		/// Handle from the async Connect call; a non-zero value lets the timeout path cancel an
		/// outstanding reconnect.
		/// </summary>
		private int _reconnectAsynchHandle = 0;
		/// <summary>
		/// Counts reconnect attempts only for the numbered chat messages.
		/// </summary>
		private int _connectionAttemptNum = 0;
		/// <summary>
		/// Start of the reconnect window, checked against Global.ReconnectTimeoutLength and shown
		/// as a countdown.
		/// </summary>
		private DateTime _timeOfDisconnection;

		// Synch waiting screen buttons
		private bool _clickedCancelConnect = false;
		/// <summary>
		/// Start of the wait for the peer; the Cancel button appears after 60 seconds.
		/// </summary>
		private DateTime _timeOfStartWaiting;
		private UIControlContainer _connectScreenUIControls;

		//time
		private DateTime _actionStartTime;
		/// <summary>
		/// Scratch current time shared by the animation methods, which measure _timespan from
		/// _actionStartTime.
		/// </summary>
		private DateTime _nowTime;

		private DateTime _gameStartTime = DateTime.Now;
		/// <summary>
		/// Set when the frame loop exits.
		/// </summary>
		private DateTime _gameEndTime;

		/// <summary>
		/// Start of the current seat's turn, used to add time played when the turn changes or a
		/// state string is generated.
		/// </summary>
		private DateTime _turnStartTime;

		/// <summary>
		/// Scratch elapsed time that _beginTurnDisplay and the undo flashes rewrite several times
		/// per frame as they subtract finished sub-steps.
		/// </summary>
		private TimeSpan _timespan;

		private UIControlContainer _UIControls;

		/// <summary>
		/// Start of an AI pause. _processMouse lets the queue continue once 750 ms have passed.
		/// </summary>
		private DateTime _aiActionDelayStart;

		#endregion

		#region Static Helper Methods

		/// <summary>
		/// Converts a saved game state into a GameSetupInfo object to be used in loading a game from a save point
		/// </summary>
		/// <param name="modInfo"></param>
		/// <param name="gameState"></param>
		/// <returns></returns>
		public static GameSetup.GameSetupInfo GetGameSetupInfo(ModInfo modInfo, string gameState)
		{
			// Skirmish form of the converter: a null mission selects the skirmish branch below.
			return GetGameSetupInfo(modInfo, gameState, null);
		}

		/// <summary>
		/// Parses a save string into the static _gameState and builds the setup object needed to
		/// recreate that game. On any failure it returns null and leaves _gameState null. On
		/// success _gameState stays filled, so _resumeSavedGame can reuse the parsed data instead
		/// of reading the string again.
		/// </summary>
		public static GameSetup.GameSetupInfo GetGameSetupInfo(ModInfo modInfo, string gameState, CampaignMission campaignMission)
        {
			GameSetup.GameSetupInfo gameSetupInfo = null;

			try
			{
				_gameState = new SavedGameState(gameState);

				// A string that parses but does not mark itself loaded gives a null setup without
				// throwing.
				if (!_gameState.IsLoaded)
				{
					_gameState = null;
					return gameSetupInfo;
				}

				// Start as empty structs, so a save missing a seat still yields setup info built
				// from default values.
				SavedGameState.PlayerInfo p1, p2;
				p1 = new SavedGameState.PlayerInfo();
				p2 = new SavedGameState.PlayerInfo();

				// Only numbers 1 and 2 are used; if a number appears twice, the later entry wins.
				foreach (SavedGameState.PlayerInfo pInfo in _gameState.Players)
				{
					if (pInfo.Number == 1)
					{
						p1 = pInfo;
					}
					if (pInfo.Number == 2)
					{
						p2 = pInfo;
					}
				}

				string random1Race = _gameState.Random1Race;
				string random2Race = _gameState.Random2Race;

				// Seat 1 is always TurnOrderPreference.First and seat 2 Second. The saved
				// TeamColorIndex picks the color set from the mod's PlayerColors.
				GameSetup.GameSetupPlayerInfo gameSetupPlayer1 = new GameSetup.GameSetupPlayerInfo(p1.Name, (GameSetup.PlayerRole)p1.Role, false, p1.Race,
																	   GameSetup.TurnOrderPreference.First, modInfo.PlayerColors[p1.TeamColorIndex], -1, -1);
				GameSetup.GameSetupPlayerInfo gameSetupPlayer2 = new GameSetup.GameSetupPlayerInfo(p2.Name, (GameSetup.PlayerRole)p2.Role, false, p2.Race,
																	   GameSetup.TurnOrderPreference.Second, modInfo.PlayerColors[p2.TeamColorIndex], -1, -1);

				// Success
				if (campaignMission == null)
				{
					// Skirmish loads keep the saved rated flag and look up the map by file name.
					// The campaign branch below forces unrated, takes the mission's own map, and
					// passes the mission through.
					gameSetupInfo = new GameSetup.GameSetupInfo(modInfo.Name, gameSetupPlayer1, gameSetupPlayer2, _gameState.Game.IsRated,
																SavedGameState.GetMapName(modInfo.Maps, _gameState.Game.MapFileName),
																(Race)Race.Races[random1Race], (Race)Race.Races[random2Race], GameSetup.TypeOfSetup.Skirmish, null, false);
				}
				else
				{
					gameSetupInfo = new GameSetup.GameSetupInfo(modInfo.Name, gameSetupPlayer1, gameSetupPlayer2, false,
																campaignMission.MapInfo, (Race)Race.Races[random1Race], (Race)Race.Races[random2Race],
																GameSetup.TypeOfSetup.Campaign, campaignMission, true);
				}
			}
			catch
			{
				// Any exception while parsing or looking up races, colors or maps turns into a
				// null result, with the cache cleared.
				_gameState = null;
			}

			return gameSetupInfo;
        }

		/// <summary>
		/// Counts ownable squares in the fixed 15x15 region and compares the player's share with
		/// the fraction. With 9 cities and 0.66, 9 × 0.66 = 5.94, so 6 owned cities win. A map with
		/// one ownable square or none never produces a city win.
		/// </summary>
		public static bool CheckForCityWin(int playerNum, TerrainSquare[,] gameMapTerrainSquares, float conquerPercentage)
		{
			// check for cities (conquering a percentage of cities == victory)
			int numCities = 0;
			int numPlayerCities = 0;
			for (int i = 0; i < 15; i++)
			{
				for (int j = 0; j < 15; j++)
				{
					if (gameMapTerrainSquares[i, j].TerrainType.CanBeOwned)
					{
						numCities++;
						if (gameMapTerrainSquares[i, j].OwningPlayer == playerNum)
						{
							numPlayerCities++;
						}
					}
				}
			}

			if (numCities > 1 && numPlayerCities >= (numCities * conquerPercentage))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the player owns a square whose source terrain ID names the opponent's capitol,
		/// for example "Player2Capitol" when playerNum is 1. Any playerNum other than 1 is treated
		/// as seat 2, so its opponent is 1. It returns at the first match.
		/// </summary>
		public static bool CheckForCapitolWin(int playerNum, TerrainSquare[,] gameMapTerrainSquares)
		{
			int numPlayerOpposingPlayer = 0;
			if (playerNum == 1)
			{
				numPlayerOpposingPlayer = 2;
			}
			else
			{
				numPlayerOpposingPlayer = 1;
			}

			for (int i = 0; i <= gameMapTerrainSquares.GetUpperBound(0); i++)
			{
				for (int j = 0; j <= gameMapTerrainSquares.GetUpperBound(1); j++)
				{
					if (gameMapTerrainSquares[i, j].TerrainType.CanBeOwned)
					{
						if (gameMapTerrainSquares[i, j].TerrainTypeSource.ID == ("Player" + numPlayerOpposingPlayer.ToString() + "Capitol") &&
							gameMapTerrainSquares[i, j].OwningPlayer == playerNum)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when the opponent has no unit on the board and has had one at some point.
		/// HasHadAUnit keeps a side that started with no units, and has not bought any yet, from
		/// losing immediately.
		/// </summary>
		public static bool CheckForNoMoreUnitsWin(int playerNum, Unit[,] gameMapUnits)
		{
            int numPlayerOpposingPlayer = 0;
            if (playerNum == 1)
            {
                numPlayerOpposingPlayer = 2;
            }
            else
            {
                numPlayerOpposingPlayer = 1;
            }

			int numUnitsOpposingPlayer = 0;

			// Count the opposing player's units
			for (int x = 0; x <= gameMapUnits.GetUpperBound(0); x++)
			{
				for (int y = 0; y <= gameMapUnits.GetUpperBound(1); y++)
				{
					if (gameMapUnits[x, y] != null && gameMapUnits[x, y].PlayerNum == numPlayerOpposingPlayer)
					{
						numUnitsOpposingPlayer++;
					}
				}
			}

			if (numUnitsOpposingPlayer == 0 && Player.Players[numPlayerOpposingPlayer].HasHadAUnit)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collects the given player's spent units that lack the "DoesNotUnspend" component. The
		/// first pass counts matches to size the array and the second fills it with the same test,
		/// so the array is exact, in x-major order.
		/// </summary>
		public static Unit[] GenerateListOfUnitsToUnspend(Unit[,] gameMapUnits, int playersTurn)
		{
			int numUnspent = 0;        // Convert to a normal array of units for convenience
			for (int i = 0; i < GameMap.NumCellsX; i++)
			{
				for (int j = 0; j < GameMap.NumCellsY; j++)
				{
					if (gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn &&
						gameMapUnits[i, j].IsSpent && !gameMapUnits[i, j].HasAbilityComponent("DoesNotUnspend"))
					{
						numUnspent++;
					}
				}
			}
			Unit[] unitsToUnspend = new Unit[numUnspent];
			int counter = 0;
			for (int i = 0; i < GameMap.NumCellsX; i++)
			{
				for (int j = 0; j < GameMap.NumCellsY; j++)
				{
					if (gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn &&
						gameMapUnits[i, j].IsSpent && !gameMapUnits[i, j].HasAbilityComponent("DoesNotUnspend"))
					{
						unitsToUnspend[counter] = gameMapUnits[i, j];
						counter++;
					}
				}
			}

			return unitsToUnspend;
		}

		/// <summary>
		/// Lists one "x|y|amount" string per income source for the player: the income of each owned
		/// ownable square, a unit's OwnedTerrainFlatIncome on such a square, and
		/// OccupyIncomeInfluence terrain scaled by the occupying unit's influence. One cell can
		/// give several entries. A "NoIncome" rule on the live game's mission yields an empty list.
		/// </summary>
		public static object[] GenerateListOfIncomeInstances(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits, int playersTurn)
		{
			Queue incomes = new Queue();
			int incomeAmount = 0;

			// The rule is read from ThisGame's mission even when the caller works on a snapshot,
			// as ApplyNewTurnToGameState does.
			if (ThisGame.MyCampaignMission == null || (ThisGame.MyCampaignMission != null && !ThisGame.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoIncome", playersTurn)))
			{
				for (int i = 0; i < GameMap.NumCellsX; i++)
				{
					for (int j = 0; j < GameMap.NumCellsY; j++)
					{
						// Only squares this player already owns pay ownership income; squares
						// being taken over pay nothing here.
						if (gameMapTerrainSquares[i, j].TerrainType.CanBeOwned && gameMapTerrainSquares[i, j].OwningPlayer == playersTurn)
						{
							if (gameMapTerrainSquares[i, j].TerrainType.Income > 0)
							{
								incomes.Enqueue(i.ToString() + "|" + j.ToString() + "|" + gameMapTerrainSquares[i, j].TerrainType.Income.ToString());
							}
							// The flat unit income applies on any square the player owns, even one
							// whose own income is 0.
							if (gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn && gameMapUnits[i, j].HasAbilityComponent("OwnedTerrainFlatIncome"))
							{
								incomes.Enqueue(i.ToString() + "|" + j.ToString() + "|" + int.Parse(gameMapUnits[i, j].GetParameterForAbilityComponent("OwnedTerrainFlatIncome", 1), Global.NumFormatInfo).ToString());
							}
						}
						// Occupation income does not depend on ownership. With a terrain parameter
						// of 2 and a unit influence of 3 the entry is 6; a product of 0 or less is
						// dropped.
						if (gameMapTerrainSquares[i, j].TerrainType.TerrainHasAbilityComponent("OccupyIncomeInfluence") && 
							gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn)
						{
							incomeAmount = int.Parse(gameMapTerrainSquares[i, j].TerrainType.GetParameterForTerrainAbility("OccupyIncomeInfluence", 1), Global.NumFormatInfo) * gameMapUnits[i, j].Influence;
							if (incomeAmount > 0)
							{
								incomes.Enqueue(i.ToString() + "|" + j.ToString() + "|" + incomeAmount.ToString());
							}
						}
					}
				}
			}

			return incomes.ToArray();
		}

		/// <summary>
		/// Lists one "x|y|amount" entry per cell where the player's unit gains or loses HP. Each
		/// ability with Regeneration adds its first parameter, and Heal terrain adds its parameter
		/// when the square cannot be owned or belongs to the unit's player. The total is clamped so
		/// HP stays between 0 and MaxHP; net zero gives no entry.
		/// </summary>
		public static object[] GenerateListofHealingInstances(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits, int playersTurn)
		{
			Queue healInstances = new Queue();

			for (int i = 0; i < GameMap.NumCellsX; i++)
			{
				for (int j = 0; j < GameMap.NumCellsY; j++)
				{
					int heal = 0;

					// Add the regeneration heals, per unit
					if (gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn && gameMapUnits[i, j].HasAbilityComponent("Regeneration"))
					{
						// A unit can carry several regenerating abilities; each one adds its own
						// parameter, so two abilities with 2 and 1 give 3.
						for (int k = 0; k < gameMapUnits[i, j].Abilities.Length; k++)
						{
							if (gameMapUnits[i, j].Abilities[k].HasAbilityComponent("Regeneration"))
							{
								heal += int.Parse(gameMapUnits[i, j].Abilities[k].GetParameterForAbilityComponent("Regeneration", 1), Global.NumFormatInfo);
							}
						}
					}

					// Handle the terrain heals
					if (gameMapTerrainSquares[i, j].TerrainType.TerrainHasAbilityComponent("Heal") && gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn &&
						(!gameMapTerrainSquares[i, j].TerrainType.CanBeOwned ||
						(gameMapTerrainSquares[i, j].TerrainType.CanBeOwned && gameMapUnits[i, j].PlayerNum == gameMapTerrainSquares[i, j].OwningPlayer)))
					{
						heal += int.Parse(gameMapTerrainSquares[i, j].TerrainType.GetParameterForTerrainAbility("Heal", 1), Global.NumFormatInfo);
					}

					if (gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn)
					{
						// Clamp at the top: a unit at 8 of 10 with a total of 5 gets an entry of
						// 2.
						if (gameMapUnits[i, j].CurrentHP + heal > gameMapUnits[i, j].MaxHP)
						{
							heal = gameMapUnits[i, j].MaxHP - gameMapUnits[i, j].CurrentHP;
						}
						// Clamp at the bottom: a unit at 2 HP with a total of -5 gets -2, leaving
						// it at exactly 0. The callers then kill units whose HP is not above 0.
						if (gameMapUnits[i, j].CurrentHP + heal < 0)
						{
							heal = 0 - gameMapUnits[i, j].CurrentHP;
						}
					}
					
					if (heal != 0)
					{
						healInstances.Enqueue(i.ToString() + "|" + j.ToString() + "|" + heal.ToString());
					}
				}
			}

			return healInstances.ToArray();
		}

		/// <summary>
		/// Lists the influence each of the player's units exerts on the ownable square it stands
		/// on, as "x|y|amount|isNewOwnership|isFlipOwnership|incomeDuringInfluence". A square
		/// qualifies when it belongs to someone else or is below full resistance. The amount is
		/// clamped to the resistance that can still change, and the two flags mark whether the
		/// player is restoring their own square or taking one over this turn.
		/// </summary>
		public static object[] GenerateListOfInfluenceInstances(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits, int playersTurn)
		{
			Queue influenceInstances = new Queue();
			int influenceAmount = 0;
			bool isNewOwnership = false;
			bool isFlipOwnership = false;
			bool hostileToHostileTransfer = false;
			int incomeAmountDuringInfluence = 0;
			TerrainSquare terrainSquare = null;
			Unit unit = null;

			// A "NoInfluence" rule for the player switches the whole phase off.
			if (ThisGame.MyCampaignMission != null && ThisGame.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoInfluence", playersTurn))
			{
				return new object[0];
			}
			else
			{
				for (int i = 0; i < GameMap.NumCellsX; i++)
				{
					for (int j = 0; j < GameMap.NumCellsY; j++)
					{
						// Every flag and amount is reset per cell, so values from one square never
						// leak into the next.
						influenceAmount = 0;
						isNewOwnership = false;
						isFlipOwnership = false;
						incomeAmountDuringInfluence = 0;
						hostileToHostileTransfer = false;

						terrainSquare = gameMapTerrainSquares[i, j];

						// Marks a unit standing on a square owned by the other seat; owner 0
						// (neutral) does not count.
						if (terrainSquare.TerrainType.CanBeOwned &&
							gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn &&
							terrainSquare.OwningPlayer != gameMapUnits[i, j].PlayerNum &&
							terrainSquare.OwningPlayer > 0)
						{
							hostileToHostileTransfer = true;
						}

						// Qualifies when the unit stands on an ownable square that is either owned
						// by someone else or below its type's full resistance. Under a
						// "NoInfluenceToEnemy" rule, squares owned by the other seat are skipped.
						if (terrainSquare.TerrainType.CanBeOwned && gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn &&	// if there is a unit on the cell
							((terrainSquare.OwningPlayer != gameMapUnits[i, j].PlayerNum) 	// Check for if the cell is owned by a different player than the unit
							|| (
									terrainSquare.CurrentResistance != terrainSquare.TerrainType.Resistance
									)) && 
									!(ThisGame.MyCampaignMission != null && ThisGame.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoInfluenceToEnemy", playersTurn) &&
									  hostileToHostileTransfer)
									 )
						{
							unit = gameMapUnits[i, j];

							// New ownership here means the square already belongs to the player
							// while PlayerTakingOver names someone else, so the influence restores
							// resistance rather than attacking it.
							if (terrainSquare.OwningPlayer != terrainSquare.PlayerTakingOver && terrainSquare != null && terrainSquare.OwningPlayer == playersTurn)
							{
								isNewOwnership = true;
							}
							
							// Raw influence before clamping; the unit's full Influence still
							// decides the flip tests below.
							influenceAmount = unit.Influence;

							// If it doesn't change the ownership, clamp the influence purely to its value for the difference between its current resistance and its max
							if (    !isNewOwnership
								&& (!(terrainSquare.OwningPlayer == 0 && terrainSquare.PlayerTakingOver > 0) || terrainSquare.PlayerTakingOver == playersTurn))
							{
								// Ordinary case: influence cannot exceed the remaining resistance.
								// Influence 5 against resistance 3 is recorded as 3.
								if (influenceAmount > terrainSquare.CurrentResistance)
								{
									influenceAmount = terrainSquare.CurrentResistance;
								}
							}
							else if (terrainSquare.OwningPlayer == 0 && terrainSquare.PlayerTakingOver > 0 && !(terrainSquare.PlayerTakingOver == playersTurn))
							{
								// Neutral square already being taken over by the other seat: the
								// clamp is the type's full resistance, since the takeover starts
								// over.
								if (influenceAmount > terrainSquare.TerrainType.Resistance)
								{
									influenceAmount = terrainSquare.TerrainType.Resistance;
								}
							}

							// Units with UnownedTerrainIncome earn their first parameter times
							// their influence while standing on a square the player does not own,
							// unless the player has a "NoIncome" rule. A parameter of 2 with
							// influence 3 records 6.
							if (terrainSquare.OwningPlayer != playersTurn && unit.PlayerNum == playersTurn && unit.HasAbilityComponent("UnownedTerrainIncome") 
								&& (ThisGame.MyCampaignMission == null || (ThisGame.MyCampaignMission != null && !ThisGame.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoIncome", unit.PlayerNum))
							))
							{
								incomeAmountDuringInfluence = int.Parse(unit.GetParameterForAbilityComponent("UnownedTerrainIncome", 1), Global.NumFormatInfo) * unit.Influence;
							}

							// Check for ownership transfer -- note that if the final condition is true then there can only be one unit here.
							if (terrainSquare.OwningPlayer != playersTurn && terrainSquare.PlayerTakingOver == playersTurn && unit.PlayerNum == playersTurn &&
								!(unit.Influence < terrainSquare.CurrentResistance))
							{
								// Flip when the player is already taking the square over and the
								// unit's influence is at least the remaining resistance:
								// resistance 4 with influence 4 flips.
								isFlipOwnership = true;
							}

							// Check for ownership transfer from an enemy to enemy
							if (terrainSquare.OwningPlayer != playersTurn && terrainSquare.PlayerTakingOver != playersTurn && unit.PlayerNum == playersTurn &&	// if there is a unit on the cell
								!(unit.Influence < terrainSquare.TerrainType.Resistance))
							{
								// Flip on a square someone else holds and the player is not yet
								// taking over, only when influence reaches the type's full
								// resistance.
								isFlipOwnership = true;
							}

							// Booleans are written with ToString as "True" or "False", the form
							// bool.Parse reads back in _beginTurnDisplay and
							// ApplyNewTurnToGameState.
							influenceInstances.Enqueue(i.ToString() + "|" + j.ToString() + "|" + influenceAmount.ToString() + "|" + isNewOwnership.ToString() + "|" + isFlipOwnership.ToString() + "|" + incomeAmountDuringInfluence.ToString());
						}
					}
				}
			}
			return influenceInstances.ToArray();
		}

		/// <summary>
		/// Calls ReduceDurationAndExpireAbilities on each of the player's units. Both callers pass
		/// the seat whose turn is ending, before the toggle.
		/// </summary>
		public static void ReduceDurationAndExpireAbilitiesForUnitsForPlayer(Unit[,] gameMapUnits, int playersTurn)
		{
			#region Turn Ability Duration and expire into flag
			for (int i = 0; i < GameMap.NumCellsX; i++)
			{
				for (int j = 0; j < GameMap.NumCellsY; j++)
				{
					if (gameMapUnits[i, j] != null && gameMapUnits[i, j].PlayerNum == playersTurn)
					{
						// Reduce the duration of each of the units abilities by one
						gameMapUnits[i, j].ReduceDurationAndExpireAbilities();
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Applies a full turn change to cloned state without animation, in the same order as the
		/// animated sequence: expire the outgoing seat's abilities, toggle the seat, unspend, pay
		/// income, heal and kill, apply influence, and create generated units. The result is
		/// wrapped in a new GameStateStorage, which clones once more.
		/// </summary>
		public static GameStateStorage ApplyNewTurnToGameState(GameStateStorage oldGameState)
		{
			TerrainSquare[,] gameMapTerrainSquares = new TerrainSquare[oldGameState.GameMapTerrainSquares.GetUpperBound(0) + 1, oldGameState.GameMapTerrainSquares.GetUpperBound(1) + 1];
			// The grids are cloned first, so the steps below never change the arrays of
			// oldGameState.
			for (int i = 0; i <= oldGameState.GameMapTerrainSquares.GetUpperBound(0); i++)
			{
				for (int j = 0; j <= oldGameState.GameMapTerrainSquares.GetUpperBound(1); j++)
				{
					gameMapTerrainSquares[i, j] = oldGameState.GameMapTerrainSquares[i, j].Clone();
				}
			}

			Unit[,] gameMapUnits = new Unit[oldGameState.GameMapUnits.GetUpperBound(0) + 1, oldGameState.GameMapUnits.GetUpperBound(1) + 1];
			for (int i = 0; i <= oldGameState.GameMapUnits.GetUpperBound(0); i++)
			{
				for (int j = 0; j <= oldGameState.GameMapUnits.GetUpperBound(1); j++)
				{
					if (oldGameState.GameMapUnits[i, j] == null)
					{
						gameMapUnits[i, j] = null;
					}
					else
					{
						gameMapUnits[i, j] = oldGameState.GameMapUnits[i, j].Clone();
					}
				}
			}

			CampaignMission campaignMission;
			if (oldGameState.CampaignMission != null)
			{
				campaignMission = oldGameState.CampaignMission.Clone();
			}
			else
			{
				campaignMission = null;
			}

			Player player1 = oldGameState.Player1.Clone();
			Player player2 = oldGameState.Player2.Clone();
			int playersTurn = oldGameState.PlayersTurn;
			int turnNumber = oldGameState.TurnNumber;
			GameStats gameStats = oldGameState.GameStats.Clone();

			// Expiry uses playersTurn before the toggle below, so it affects the seat whose turn
			// just ended.
			ReduceDurationAndExpireAbilitiesForUnitsForPlayer(gameMapUnits, playersTurn);

			// Toggle Turn
			if (oldGameState.PlayersTurn == 0 || oldGameState.PlayersTurn == 2)
			{
				playersTurn = 1;
				turnNumber++;
			}
			else
			{
				playersTurn = 2;
			}
			
			// Unspending phase
			Unit[] unitsToUnspend = GenerateListOfUnitsToUnspend(gameMapUnits, playersTurn);
			for (int i = 0; i < unitsToUnspend.Length; i++)
			{
				// The builder already selected only spent units; checking IsSpent again keeps
				// Unspend from running on a unit that changed state.
				if (unitsToUnspend[i].IsSpent)
				{
					unitsToUnspend[i].Unspend();
				}
			}

			// Income Phase
			object[] incomes = GenerateListOfIncomeInstances(gameMapTerrainSquares, gameMapUnits, playersTurn);
			for (int i = 0; i < incomes.Length; i++)
			{
				string income = (string)incomes[i];
				string[] incomeInfo = income.Split('|');
				// Money goes to the cloned players, never to Player.Players, so the live game is
				// untouched.
				if (playersTurn == 1)
				{
					player1.GivePlayerMoney(int.Parse(incomeInfo[2], Global.NumFormatInfo), false);
				}
				else
				{
					player2.GivePlayerMoney(int.Parse(incomeInfo[2], Global.NumFormatInfo), false);
				}
			}

			// Healing
			object[] healInfo = GenerateListofHealingInstances(gameMapTerrainSquares, gameMapUnits, playersTurn);

			for (int i = 0; i < healInfo.Length; i++)
			{
				string healing = (string)healInfo[i];
				string[] healingInfo = healing.Split('|');

				// The entry's x and y pick the unit in the cloned grid; the builder only lists
				// cells holding the seat's units.
				gameMapUnits[int.Parse(healingInfo[0], Global.NumFormatInfo), int.Parse(healingInfo[1], Global.NumFormatInfo)].HealDamage(int.Parse(healingInfo[2], Global.NumFormatInfo));
				// A negative heal can leave HP at exactly 0, and such a unit is removed from the
				// cloned grid with Kill.
				if (!(gameMapUnits[int.Parse(healingInfo[0], Global.NumFormatInfo), int.Parse(healingInfo[1], Global.NumFormatInfo)].CurrentHP > 0))
				{
					gameMapUnits[int.Parse(healingInfo[0], Global.NumFormatInfo), int.Parse(healingInfo[1], Global.NumFormatInfo)].Kill(gameMapUnits);
				}
			}

			// Influence Phase
			object[] ownershipTransferInstances = GenerateListOfInfluenceInstances(gameMapTerrainSquares, gameMapUnits, playersTurn);

			for (int i = 0; i < ownershipTransferInstances.Length; i++)
			{
				string disputedCity = (string)ownershipTransferInstances[i];
				string[] disputedCityInfo = disputedCity.Split('|');

				TerrainSquare city = gameMapTerrainSquares[int.Parse(disputedCityInfo[0], Global.NumFormatInfo), int.Parse(disputedCityInfo[1], Global.NumFormatInfo)];
				// The unit is read from the square's own cell location, which is the cell the
				// builder recorded.
				Unit unit = gameMapUnits[city.XCellLocation, city.YCellLocation];

				city.HandleInfluence(unit, playersTurn);

				// A positive income field triggers payment, but the amount is recomputed from the
				// unit's parameter times its influence, which matches the builder's formula.
				if (int.Parse(disputedCityInfo[5], Global.NumFormatInfo) > 0)
				{
					if (playersTurn == 1)
					{
						player1.GivePlayerMoney(int.Parse(unit.GetParameterForAbilityComponent("UnownedTerrainIncome", 1), Global.NumFormatInfo) * unit.Influence, false);
					}
					else
					{
						player2.GivePlayerMoney(int.Parse(unit.GetParameterForAbilityComponent("UnownedTerrainIncome", 1), Global.NumFormatInfo) * unit.Influence, false);
					}
				}	
				
				// Called inside the loop, once after each influence entry is applied.
				CheckForUnitGeneratorTerrainAbility(gameMapTerrainSquares, ref gameMapUnits, playersTurn);
			}

			// Packs the results into a new storage with the toggled seat and turn.
			GameStateStorage gameState = new GameStateStorage(gameMapTerrainSquares, gameMapUnits, campaignMission, player1, player2, playersTurn, turnNumber, gameStats);

			return gameState;
		}
		
		/// <summary>
		/// Fills empty cells of UnitGenerator terrain with a new unit for the current seat. The
		/// parameters are the seat that may generate, the unit type name, and a cap on units of
		/// that type on the whole map, where -1 means no cap. It returns true when any unit was
		/// added, so callers know the unit grid changed.
		/// </summary>
		public static bool CheckForUnitGeneratorTerrainAbility(TerrainSquare[,] gameMapTerrainSquares, ref Unit[,] gameMapUnits, int playersTurn)
		{
			bool unitDataChanged = false;

			for (int i = 0; i <= gameMapTerrainSquares.GetUpperBound(0); i++)
			{
				for (int j = 0; j <= gameMapTerrainSquares.GetUpperBound(1); j++)
				{
					// Add unit generators that should be added
					if (gameMapTerrainSquares[i, j].TerrainType.TerrainHasAbilityComponent("UnitGenerator"))
					{
						int playerToGenerateUnitFrom = int.Parse(gameMapTerrainSquares[i, j].TerrainType.GetParameterForTerrainAbility("UnitGenerator", 1));
						string unitTypeToCreate = gameMapTerrainSquares[i, j].TerrainType.GetParameterForTerrainAbility("UnitGenerator", 2);
						// -1 max of the unit at a time
						int maxToCreate = int.Parse(gameMapTerrainSquares[i, j].TerrainType.GetParameterForTerrainAbility("UnitGenerator", 3));

						// Generation happens only on the named seat's turn and only on an empty
						// cell.
						if (playerToGenerateUnitFrom == playersTurn && gameMapUnits[i, j] == null)
						{
							// The cap counts units of that type belonging to any player. With a
							// cap of 2 and two such units anywhere on the map, nothing is created.
							if (maxToCreate > -1)
							{
								int numberOfUnitsOfTypeOnMap = 0;

								for (int k = 0; k <= gameMapUnits.GetUpperBound(0); k++)
								{
									for (int l = 0; l <= gameMapUnits.GetUpperBound(1); l++)
									{
										if (gameMapUnits[k, l] != null && gameMapUnits[k, l].UnitType.Name == unitTypeToCreate)
										{
											numberOfUnitsOfTypeOnMap++;
										}
									}
								}

								if (numberOfUnitsOfTypeOnMap >= maxToCreate)
								{
									continue;
								}
							}

							// The type name from the terrain parameter must be a key of
							// UnitType.UnitTypes.
							UnitType ut = (UnitType)UnitType.UnitTypes[unitTypeToCreate];
							Unit u = new Unit(ut, i, j);

							gameMapUnits[i, j] = u;	// Constructor will mark as spent
							// The owner is set to the seat whose turn it is, which the parameter
							// check above makes equal to the terrain's generating seat.
							gameMapUnits[i, j].PlayerNum = playersTurn;	// may be a different player other than the cities natural owner
							
							unitDataChanged = true;
						}
					}
				}
			}

			return unitDataChanged;	// if so, then the undo buffer should be populated
		}

		/// <summary>
		/// Returns the action abilities of unitToUse that could hit unitToTarget after moving to
		/// any cell marked true in unitMovementMap, in the order the abilities appear on the unit.
		/// Each ability is added at most once.
		/// </summary>
		public static Ability[] CanUnitMoveAndTargetUnit(Unit unitToUse, Unit unitToTarget, UnitMovementMap unitMovementMap)
		{
			int xTarget = unitToTarget.XLocation;
			int yTarget = unitToTarget.YLocation;
			bool isFound = false;

			Queue abilities = new Queue();

			for (int i = 0; i < unitToUse.Abilities.Length; i++)
			{
				isFound = false;
				Ability currentAbility = unitToUse.Abilities[i];

				// Skips abilities that are not actions, and every ability when the unit has
				// CannotUseActionAbility, or has CannotTargetEnemy while the target belongs to
				// another player.
				if (currentAbility.IsActionAbility && !unitToUse.HasAbilityComponent("CannotUseActionAbility") &&
					!(unitToUse.HasAbilityComponent("CannotTargetEnemy") && (unitToUse.PlayerNum != unitToTarget.PlayerNum)))
				{
					// NoAttackIfMove abilities only consider the unit's current cell: Manhattan
					// distance within [MinRange, MaxRange] qualifies. The ally/enemy test below is
					// not applied to them.
					if (currentAbility.HasAbilityComponent("NoAttackIfMove"))
					{
						int distance = Math.Abs(unitToUse.XLocation - xTarget) + Math.Abs(unitToUse.YLocation - yTarget);
						if (distance >= currentAbility.MinRange && distance <= currentAbility.MaxRange)
						{
							abilities.Enqueue(currentAbility);
						}
						continue;
					}

					// Other abilities must allow the target's side: TargetsAllies for the same
					// player, TargetsEnemies for a different one.
					if ((unitToUse.PlayerNum == unitToTarget.PlayerNum && currentAbility.TargetsAllies) ||
						(unitToUse.PlayerNum != unitToTarget.PlayerNum && currentAbility.TargetsEnemies))
					{
						// For each distance j in range, the inner loop visits every cell exactly j
						// steps from the target, one quadrant at a time. For target (5,5) and j =
						// 1 it checks (5,4), (6,5), (5,6), (4,5); for j = 2 it adds (5,3), (7,5),
						// (5,7), (3,5), then (6,4), (6,6), (4,6), (4,4).
						for (int j = currentAbility.MinRange; j <= currentAbility.MaxRange; j++)
						{
							for (int jPlus = 0; jPlus < j; jPlus++)
							{
								// + +
								if ((xTarget + jPlus < GameMap.NumCellsX) && ((yTarget - (j - jPlus)) >= 0))
								{									
									// Each quadrant test checks the cell against the map edges
									// before indexing the movement map.
									if (unitMovementMap[xTarget + jPlus, yTarget - (j - jPlus)])
									{
										abilities.Enqueue(currentAbility);
										isFound = true;
										break;
									}
								}
								// + -
								if ((xTarget + (j - jPlus) < GameMap.NumCellsX) && ((yTarget + jPlus) < GameMap.NumCellsY))
								{								
									if (unitMovementMap[xTarget + (j - jPlus), yTarget + jPlus])
									{
										abilities.Enqueue(currentAbility);
										isFound = true;
										break;
									}
								}
								// - +
								if ((xTarget - jPlus >= 0) && ((yTarget + (j - jPlus)) < GameMap.NumCellsY))
								{								
									if (unitMovementMap[xTarget - jPlus, yTarget + (j - jPlus)])
									{
										abilities.Enqueue(currentAbility);
										isFound = true;
										break;
									}
								}
								// - -
								if ((xTarget - (j - jPlus) >= 0) && ((yTarget - jPlus) >= 0))
								{								
									if (unitMovementMap[xTarget - (j - jPlus), yTarget - jPlus])
									{
										abilities.Enqueue(currentAbility);
										isFound = true;
										break;
									}
								}
							}
							// isFound stops the distance loop once a reachable firing cell is
							// found, so the ability is not queued again at a larger range.
							if (isFound)
							{
								break;
							}
						}
					}
				}
			}

			// The queue is copied out in enqueue order, which follows unitToUse.Abilities.
			int numAbilities = abilities.Count;
			Ability[] abilitiesRet = new Ability[numAbilities];

			for (int i = 0; i < numAbilities; i++)
			{
				abilitiesRet[i] = (Ability)abilities.Dequeue();
			}

			return abilitiesRet;
		}

		/// <summary>
		/// Linear lookups over the race table; both return "" when nothing matches.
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
			return "";
		}

		private static string _getRaceNameFromRaceID(string raceID)
		{
			foreach (Race race in Race.Races.Values)
			{
				if (race.ID == raceID)
				{
					return race.Name;
				}
			}
			return "";
		}

		/// <summary>
		/// Returns the index of the first color set whose every entry matches playerColors by ARGB
		/// value, or 0 when none does, so an unknown color is saved as set 0. playerColors must be
		/// at least as long as each set.
		/// </summary>
		private static int _getTeamColorIndex(Color[][] colors, Color[] playerColors)
		{
			int index = 0;
			foreach (Color[] colorSet in colors)
			{
				bool isMatch = true;
				for (int k = 0; k < colorSet.Length; k++)
				{
					if (playerColors[k].ToArgb() != colorSet[k].ToArgb())
					{
						isMatch = false;
						break;
					}
				}
				if (isMatch)
				{
					return index;
				}
				index++;
			}
			return 0;
		}
		#endregion

		#region Public Instance Methods

		public void InitializeGameMap(GameMap gameMap)
		{
			// Stores the map the game draws and changes; the constructor's
			// _flagAnyPlayersWithUnits call expects it to be set already.
			_myGameMap = gameMap;
		}

		public GameOverInfo StartGame()
		{
			return this.StartGame("");
		}

		/// <summary>
		/// Blocks in the frame loop until the game ends; a non-empty state string resumes that
		/// save.
		/// </summary>
		public GameOverInfo StartGame(string gameState)
		{
			return this._runGame(gameState);
		}

		public void ClearClickAction()
		{
			// Releases mouse ownership and tells ClickHandler there is no active click, so the
			// next press starts a fresh click.
			this._mouseActionOwner = "";
            this._mouseIsClicked = false;
			ClickHandler.HandleNoClick();
		}

		/// <summary>
		/// Good for state changes in action while mouse button is still down, just make
		/// the next state action click handler owner to deal with that still down mouse
		/// action (rather than erase it in a ClearClickAction())
		/// </summary>
		/// <param name="clickActionName"></param>
		public void SetClickAction(string clickActionName)
		{
			// The name must be a key of ClickHandler.Handlers. The new handler's OwnsClick decides
			// whether the press stays owned.
			ClickHandler.CurrentClick = (ClickHandler)ClickHandler.Handlers[clickActionName];
			this._mouseActionOwner = ClickHandler.CurrentClick.ActionName;
            this._mouseIsClicked = ClickHandler.CurrentClick.OwnsClick;
		}

		public void CancelDoubleClick()
		{
			// With no previous click recorded, the next press cannot count as the second half of a
			// double click.
			LastClick = null;
		}

		public void EndGame(GameOverType gameOverType, string reason, string fullDetails, Player winningPlayer)
		{
			// Clears _running first, so the loop ends even if notifying the server fails below.
			this._handleCommonEndOfGameTasks();

			this._gameOverInfo = new GameOverInfo(gameOverType, reason, fullDetails, winningPlayer, ThisGame, Player.Players);

			if (InternetGameSettings.InInternetGame)
			{
				// Server notification errors are swallowed, so the local game still ends.
				try
				{
					InternetGameSettings.SendGameOverMessageToServer(this._gameOverInfo);
				}
				catch
				{

				}
			}
		}

		/// <summary>
		/// Checks seat 1 and then seat 2. If both are true, the second EndGame replaces
		/// _gameOverInfo, so seat 2 is recorded as the winner.
		/// </summary>
		public void CheckForNoMoreUnitsWin()
		{
			// Last player with an army?
			if (CheckForNoMoreUnitsWin(1, this.MyGameMap.gameMapUnits))
			{
				EndGame(GameOverType.Victory, Player.Players[1].Name + " has killed all of " + Player.Players[2].Name + "'s units.", "", Player.Players[1]);
			}
			if (CheckForNoMoreUnitsWin(2, this.MyGameMap.gameMapUnits))
			{
				EndGame(GameOverType.Victory, Player.Players[2].Name + " has killed all of " + Player.Players[1].Name + "'s units.", "", Player.Players[2]);
			}
		}

		/// <summary>
		/// Capitol wins are checked before city wins, and the else-if chain ends the game with at
		/// most one reason. Seat 1 is checked before seat 2, and 0.66 is the city fraction.
		/// </summary>
		public void CheckForCapitolOrCityWin()
		{
			// Capitol Win
			if (CheckForCapitolWin(1, this.MyGameMap.gameMapTerrainSquares))
			{
				EndGame(GameOverType.Victory, Player.Players[1].Name + " conquered " + Player.Players[2].Name + "'s Capitol!", "", Player.Players[1]);
			}
			else if (CheckForCapitolWin(2, this.MyGameMap.gameMapTerrainSquares))
			{
				EndGame(GameOverType.Victory, Player.Players[2].Name + " conquered " + Player.Players[1].Name + "'s Capitol!", "", Player.Players[2]);
			}
			// City win
			else if (CheckForCityWin(1, this.MyGameMap.gameMapTerrainSquares, 0.66f))
            {
                EndGame(GameOverType.Victory, Player.Players[1].Name + " conquered at least 2/3 of cities!", "", Player.Players[1]);
            }
            else if (CheckForCityWin(2, this.MyGameMap.gameMapTerrainSquares, 0.66f))
            {
                EndGame(GameOverType.Victory, Player.Players[2].Name + " conquered at least 2/3 of cities!", "", Player.Players[2]);
            }
		}

		/// <summary>
		/// Serializes the live game into a save string: header, city races, seats, units with
		/// status effects, ownable squares, per-turn stats and script counters. It is used for
		/// saving, debug logs, and the CRC32 checksum compared on each networked event, so both
		/// clients must produce the same string. It replaces the static _gameState and refreshes
		/// the current turn's stats as a side effect.
		/// </summary>
		public string GenerateGameState()
		{
			_gameState = new SavedGameState();

			SavedGameState.GameInfo gameInfo;
			gameInfo = new SavedGameState.GameInfo();
			gameInfo.IsRated = _gameSetupInfo.IsRated;
			gameInfo.MapFileName = SavedGameState.NameOfFile(_gameSetupInfo.Map.Filename);
			gameInfo.ModName = _myModInfo.Name;
			gameInfo.PlayerTurn = PlayersTurn;
			gameInfo.TurnNumber = TurnNumber;
			gameInfo.Version = "2.00";
			_gameState.AddGameInfo(gameInfo);

			// Four city race entries are always written in a fixed order: seat 1's capitol (or
			// city) type, seat 2's, then two random types, written as "" when the map defines
			// none.
			if (MapInfo.Player1CapitolType == null)
			{
				_gameState.AddCityRace(MapInfo.Player1CityType.ID);
			}
			else
			{
				_gameState.AddCityRace(MapInfo.Player1CapitolType.ID);
			}

			if (MapInfo.Player2CapitolType == null)
			{
				_gameState.AddCityRace(MapInfo.Player2CityType.ID);
			}
			else
			{
				_gameState.AddCityRace(MapInfo.Player2CapitolType.ID);
			}

			if (MapInfo.Random1CityType != null)
			{
				// If we have the random races specified in the map
				_gameState.AddCityRace(MapInfo.Random1CityType.ID);
				_gameState.AddCityRace(MapInfo.Random2CityType.ID);
			}
			else
			{
				// Otherwise/default
				_gameState.AddCityRace("");
				_gameState.AddCityRace("");
			}

			bool isRemotePlayerGame = false;
			#region AddPlayer
			// Any remote seat makes this a networked save, which changes how time played is
			// written below.
			for (int i = 0; i < Player.Players.Length; i++)
			{
				Player player = Player.Players[i];
				if (player.ThisPlayerType == Player.PlayerType.Remote)
				{
					isRemotePlayerGame = true;
					break;
				}
			}

			for (int i = 0; i < Player.Players.Length; i++)
			{
				Player player = Player.Players[i];
				if (player.PlayerNumber == 1 || player.PlayerNumber == 2)
				{
					SavedGameState.PlayerInfo playerInfo;
					playerInfo = new SavedGameState.PlayerInfo();
					playerInfo.Money = player.Money;
					playerInfo.Name = player.Name;
					playerInfo.Number = player.PlayerNumber;
					// AI seats are stored as type 2; local and remote humans are both stored as 0.
					if (player.ThisPlayerType == Player.PlayerType.AI)
					{
						playerInfo.PlayerType = 2;
					}
					else
					{
						playerInfo.PlayerType = 0;
					}
					if (player.PlayerNumber == 1)
					{
						playerInfo.Race = player.CapitolRace.ID;
						playerInfo.Role = (int)_gameSetupInfo.Player1.PlayerRole;
						playerInfo.Username = _gameSetupInfo.Player1.PlayerUsername;
					}
					else if (player.PlayerNumber == 2)
					{
						playerInfo.Race = player.CapitolRace.ID;
						playerInfo.Role = (int)_gameSetupInfo.Player2.PlayerRole;
						playerInfo.Username = _gameSetupInfo.Player2.PlayerUsername;
					}
					playerInfo.TeamColorIndex = _getTeamColorIndex(_myModInfo.PlayerColors, player.PlayerColor);
					// In games with a remote seat, time played is written as 0, which keeps each
					// machine's own clock out of the compared string.
					if (isRemotePlayerGame)
					{
						playerInfo.TimePlayedMilliseconds = 0;
					}
					else
					{
						// The array index i is compared with PlayersTurn, and that seat gets the
						// running time of the turn in progress added.
						if (i == PlayersTurn)
						{
							playerInfo.TimePlayedMilliseconds = player.TimePlayedMilliseconds + (DateTime.Now - _turnStartTime).TotalMilliseconds;
						}
						else
						{
							playerInfo.TimePlayedMilliseconds = player.TimePlayedMilliseconds;
						}
					}
					_gameState.AddPlayer(playerInfo);
				}
			}
			#endregion AddPlayer

			#region AddMapUnits
			for (int x = 0; x < GameMap.NumCellsX; x++)
			{
				for (int y = 0; y < GameMap.NumCellsY; y++)
				{
					Unit unit = _myGameMap.gameMapUnits[x, y];
					if (unit != null)
					{
						SavedGameState.UnitInfo unitInfo = new SavedGameState.UnitInfo();
						unitInfo.CurrentHP = unit.CurrentHP;
						unitInfo.IsSpent = unit.IsSpent;
						unitInfo.Location.X = x;
						unitInfo.Location.Y = y;
						unitInfo.Owner = unit.PlayerNum;
						unitInfo.Race = unit.UnitType.Race.ID;
						unitInfo.UnitIndex = unit.UnitType.UnitImageNum;
						int unitInd = _gameState.AddUnit(unitInfo);

						for (int j = 0; j < unit.Abilities.Length; j++)
						{
							Ability currentAbility = unit.Abilities[j];
							// Only non-action abilities are checked. One whose ID and Duration
							// match no ability of the unit's type is saved as a status effect, so
							// _resumeSavedGame can add it back with AddStatusEffectToUnit.
							if (!currentAbility.IsActionAbility)
							{
								Ability unitTypeAbilityForCurrent = null;
								foreach (Ability unitTypeAbility in unit.UnitType.Abilities)
								{
									if (currentAbility.ID == unitTypeAbility.ID && currentAbility.Duration == unitTypeAbility.Duration)
									{
										unitTypeAbilityForCurrent = unitTypeAbility;
										break;
									}
								}
								// If this is a status effect, mark it
								if (unitTypeAbilityForCurrent == null)
								{
									SavedGameState.StatusEffect statusEffect;
									statusEffect = new SavedGameState.StatusEffect();
									statusEffect.Ability = currentAbility.ID;
									statusEffect.Duration = currentAbility.Duration;
									_gameState.AddUnitStatusEffect(unitInd, statusEffect);
								}
							}
						}		
					}
					
					TerrainSquare terrainSquare = _myGameMap.gameMapTerrainSquares[x, y];
                    // Ownable squares are saved with owner, current resistance, the player taking
                    // them over, and the source terrain ID.
                    if (terrainSquare.TerrainType.CanBeOwned)
					{
                        SavedGameState.OwnableInfo citystate;
						citystate = new SavedGameState.OwnableInfo();
						citystate.CurrentResistance = terrainSquare.CurrentResistance;
						citystate.Location.X = x;
						citystate.Location.Y = y;
						citystate.Owner = terrainSquare.OwningPlayer;
						citystate.PlayerInfluencing = terrainSquare.PlayerTakingOver;
						citystate.TerrainType = terrainSquare.TerrainTypeSource.ID;
						_gameState.AddOwnable(citystate);
					}
					
				}
			}
			#endregion AddMapUnits


			//----
			this._computeEndOfTurnStats(_turnNumber);

			// For each seat, stats are copied for turns 0 through _turnNumber. With _turnNumber 3
			// and five entries, indexes 0 to 3 are filled and index 4 keeps default values.
			for (int p = 1; p <= 2; p++)
			{
				PlayerStatsForTurn[] pstFT = ThisGame.GameStats.PlayerStats[p].TurnStats;
				SavedGameState.PlayerStatsForTurn[] baseGameStateStats = new SavedGameState.PlayerStatsForTurn[pstFT.Length];

				for (int i = 0; i < pstFT.Length; i++)		// if there are less computed game states, just puke in 0 values (for things like turn 0)
				{
					if (i > _turnNumber)
					{
						break;
					}
					else
					{
						baseGameStateStats[i].DamageDealt = pstFT[i].DamageDealt;
						baseGameStateStats[i].DamageHealed = pstFT[i].DamageHealed;
						baseGameStateStats[i].CitiesOwned = pstFT[i].CitiesOwned;
						baseGameStateStats[i].MoneyEarned = pstFT[i].MoneyEarned;
						baseGameStateStats[i].MoneySpent = pstFT[i].MoneySpent;
						baseGameStateStats[i].NumberOfUnits = pstFT[i].NumberOfUnits;
						baseGameStateStats[i].PlayerNumber = p;
						baseGameStateStats[i].TurnNumber = i;
						baseGameStateStats[i].UnitsBuilt = pstFT[i].UnitsBuilt;
						baseGameStateStats[i].UnitsLost = pstFT[i].UnitsLost;
						baseGameStateStats[i].ValueOfUnits = pstFT[i].ValueOfUnits;
					}
				}
				_gameState.AddPlayerStats(baseGameStateStats);
			}
			//----

			// Save script count
			if (this.MyCampaignMission != null && this.MyCampaignMission.Scripts.Length > 0)
			{
				// Campaign scripts save how often each one has fired, in script order;
				// _resumeSavedGame restores them only when the counts match.
				_gameState.ScriptCounters = new int[this.MyCampaignMission.Scripts.Length];
				for (int i = 0; i < this.MyCampaignMission.Scripts.Length; i++)
				{
					_gameState.ScriptCounters[i] = this.MyCampaignMission.Scripts[i].OccuranceCount;
				}
			}

			return _gameState.GetGameState();
		}

		/// <summary>
		/// Moves the current snapshot into the "last action" slot and takes a new current snapshot,
		/// so undo always restores the state from before the most recent action. After a turn start
		/// clears _undoBufferNow, the first call leaves the last-action slot null and undo
		/// disabled; the next call makes the turn-start state undoable.
		/// </summary>
		public void PopulateUndoBuffer()
		{
			this._undoBufferLastAction = _undoBufferNow;
			this._undoBufferNow = new GameStateStorage(ThisGame.MyGameMap.gameMapTerrainSquares, ThisGame.MyGameMap.gameMapUnits, ThisGame.MyCampaignMission,
													   Player.Players[1], Player.Players[2], ThisGame.PlayersTurn, ThisGame.TurnNumber, ThisGame.GameStats);

			// Only a local player may undo, and only when there is a previous snapshot to return
			// to.
			if (this.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local && this._undoBufferLastAction != null)
			{
				this._enableLocalUndoButton();
			}
			else
			{
				this._disableLocalUndoButton();
			}
		}

		public void ProcessEventsQueue()
		{
			this._processEventsQueue();
		}

		/// <summary>
		/// Adds the message to both the full chat history and the ghosted overlay, so it relies on
		/// the internet-only chat containers.
		/// </summary>
		public void SendSystemMessageToInternetChatConsole(string message)
		{
			((UITextarea)(this._internetChatControls)["InternetChatHistory"]).AddMessage("*** " + message + " ***", Color.Gold);
			((UIGhostedTextarea)(this._ghostedChatUIContainer)["GhostedTextArea"]).AddMessage("*** " + message + " ***", Color.Gold);
		}

		public void SendDevSystemMessageToInternetChatConsole(string message)
		{
			// Shown only when the game profile is marked dev.
			if (GameProfile.CurrentGameProfile.IsDev)
			{
				((UITextarea)(this._internetChatControls)["InternetChatHistory"]).AddMessage("*** " + message + " ***", Color.Lime);
				((UIGhostedTextarea)(this._ghostedChatUIContainer)["GhostedTextArea"]).AddMessage("*** " + message + " ***", Color.Lime);
			}
		}

		/// <summary>
		/// Writes the state saved at the last confirmed end turn next to the application, named
		/// after the map. For a map file "maps\\river.map", the first Substring keeps
		/// "\\river.map", the second cuts it to "\\river", and ".sav" is appended.
		/// </summary>
		public void SaveAIGameStateDebugFile()
		{
			if (this._gameStateBeforeLastAITurn == "")
			{
				return;
			}

			string pathToSaveFile = this._myGameMap.MapInfo.Filename;
			pathToSaveFile = pathToSaveFile.Substring(pathToSaveFile.LastIndexOf('\\'));
			pathToSaveFile = pathToSaveFile.Substring(0, pathToSaveFile.IndexOf('.'));
			pathToSaveFile = Global.MainPathToApplicationRoot + pathToSaveFile + ".sav";

			System.IO.StreamWriter sw = System.IO.File.CreateText(pathToSaveFile);
			sw.Write(this._gameStateBeforeLastAITurn);
			sw.Close();
		}

		#endregion

		#region Private Methods

		#region Event Handlers

		/// <summary>
		/// Entered with true from ServerDisconnect when this client loses the server, and with
		/// false when the server reports the peer logged off. It sets the shared disconnected
		/// flags, starts the reconnect clock, and either begins reconnect attempts or announces
		/// that the peer dropped.
		/// </summary>
		private void _handleInternetDisconnect(bool isDisconnectedPlayer)
		{
			if (isDisconnectedPlayer)
			{
				// If the peer had dropped first and then this client loses the server too, this
				// client becomes the disconnected side and the timeout is checked at once, keeping
				// the original clock.
				if (this._isDisconnected && !this._isClientThatLostConnection)
				{
					this._isClientThatLostConnection = true;
					this._checkForAndHandleReconnectionTimeout();
					return;
				}
			}

			this._isDisconnected = true;
			PacketSender.IsDisconnected = true;
			this._isClientThatLostConnection = isDisconnectedPlayer;
			// Any catch-up exchange in progress is abandoned; _handleInternetReconnect sets up a
			// fresh one.
			PacketSender.IsInCatchUpModeReciever = false;
			PacketSender.IsInCatchUpModeSender = false;

			this._timeOfDisconnection = DateTime.Now;

			if (isDisconnectedPlayer)
			{
				this.SendSystemMessageToInternetChatConsole("You have been disconnected.  Retrying for 2 minutes...");
				this._startReconnectAttempt();
			}
			else
			{
				// While still waiting for the game to start, a peer drop is not announced in chat.
				if (!this._isWaitingOnSynch)
				{
					string notDisconnecteduser;
					if (InternetGameSettings.Username == Player.Players[1].Name)
					{
						notDisconnecteduser = Player.Players[2].Name;
					}
					else
					{
						notDisconnecteduser = Player.Players[1].Name;
					}

					this.SendSystemMessageToInternetChatConsole(notDisconnecteduser + " has been disconnected.  Waiting 2 minutes for reconnect...");
				}
			}
		}

		/// <summary>
		/// Called every frame. Once the disconnect has lasted longer than
		/// Global.ReconnectTimeoutLength milliseconds it ends the game. If this client lost the
		/// connection, the other seat wins, or there is no winner when this user had no seat. If
		/// the peer dropped, any reconnect attempt is cancelled and this side wins.
		/// </summary>
		private void _checkForAndHandleReconnectionTimeout()
		{
			if (InternetGameSettings.InInternetGame && this._isDisconnected)
			{
				if ((DateTime.Now - this._timeOfDisconnection).TotalMilliseconds > Global.ReconnectTimeoutLength)
				{
					if (this._isClientThatLostConnection)
					{
						this._handleCommonEndOfGameTasks();

						// Gotta find the other player...
						bool foundOtherPlayer = false;
						Player winningPlayer = null;
						int winnerNum = 0;
						foreach (Player p in Player.Players)
						{
							// winningPlayer here holds the local user's own Player; the seat
							// recorded as winner is the opposite one.
							if (p.Name.ToLower() == InternetGameSettings.Username.ToLower())
							{
								if (p.PlayerNumber == 1 || p.PlayerNumber == 2)
								{
									foundOtherPlayer = true;
									winningPlayer = p;
								}

								break;
							}
						}

						// Local user in seat 1 makes seat 2 the winner. Otherwise seat 1 is
						// recorded, including the observer case where winningPlayer stays null.
						if (winningPlayer != null && winningPlayer.PlayerNumber == 1)
						{
							winnerNum = 2;
						}
						else
						{
							winnerNum = 1;
						}

						if (foundOtherPlayer)
						{
							this._gameOverInfo = new GameOverInfo(GameOverType.ConnectionTimeout,
																  "Connection to the server has been lost, and timeout period has expired.",
																  "Connection to the server has been lost.  If this is a ranked/rated game, the other player is considered the winner.",
																  Player.Players[winnerNum], ThisGame, Player.Players);
						}
						else
						{
							this._gameOverInfo = new GameOverInfo(GameOverType.ConnectionTimeout,
																  "Connection to the server has been lost, and timeout period has expired.",
																  "Connection to the server has been lost.  You were an observer, so this shouldn't matter too much.",
																  null, ThisGame, Player.Players);
						}
						InternetGameSettings.SendGameOverMessageToServer(this._gameOverInfo);
					}
					else
					{
						string notDisconnecteduser;
						if (InternetGameSettings.Username == Player.Players[1].Name)
						{
							notDisconnecteduser = Player.Players[2].Name;
						}
						else
						{
							notDisconnecteduser = Player.Players[1].Name;
						}

						// A non-zero handle means a Connect call was issued, so all pending async
						// operations on the client are cancelled before ending.
						if (this._reconnectAsynchHandle != 0)
						{
							// This handle is for the reconnect attempt...
							this._gameClient.CancelAsyncOperation(CancelFlags.AllOperations);
						}

						// Find the username from notDisconnectedUser (because this may not be player 1)
						bool foundOtherPlayer = false;
						Player winningPlayer = null;
						int winnerNum = 0;
						foreach (Player p in Player.Players)
						{
							// Names are compared without case to find the dropped peer's Player.
							if (p.Name.ToLower() == notDisconnecteduser.ToLower())
							{
								if (p.PlayerNumber == 1 || p.PlayerNumber == 2)
								{
									foundOtherPlayer = true;
									winningPlayer = p;
								}

								break;
							}
						}

						if (foundOtherPlayer)
						{
							// endgame
							this._handleCommonEndOfGameTasks();
							// winningPlayer is the dropped peer, named in the message as having
							// left; the recorded winner is the other seat.
							if (winningPlayer.PlayerNumber == 1)
							{
								winnerNum = 2;
							}
							else
							{
								winnerNum = 1;
							}
							this._gameOverInfo = new GameOverInfo(GameOverType.Victory, winningPlayer.Name + " left or was disconnected!", winningPlayer.Name + " has left the game or was disconnected.", Player.Players[winnerNum], ThisGame, Player.Players);
							InternetGameSettings.SendGameOverMessageToServer(this._gameOverInfo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the disconnect state on the peer's reconnection message, posts a chat notice, and
		/// starts resynchronisation. Sending the last received message counter makes the other side
		/// compare it with its sent counter and either confirm or resend what was missed.
		/// </summary>
		private void _handleInternetReconnect()
		{
			string notDisconnecteduser;
			if (InternetGameSettings.Username == Player.Players[1].Name)
			{
				notDisconnecteduser = Player.Players[2].Name;
			}
			else
			{
				notDisconnecteduser = Player.Players[1].Name;
			}

			if (this._isClientThatLostConnection)
			{
				this.SendSystemMessageToInternetChatConsole("Reconnected to Server");
			}
			else
			{
				this.SendSystemMessageToInternetChatConsole(notDisconnecteduser + " has reconnected to Server");
			}

			this._isDisconnected = false;
			PacketSender.IsDisconnected = false;
			this._isClientThatLostConnection = false;

			PacketSender.IsWaitingOnConfirmation = true;

			PacketSender.SendLastReceivedMessage();
		}

		#endregion

		#region Public Method Helpers
		
		/// <summary>
		/// Writes the version, the current save string, and the packet history to the error log. If
		/// no state can be built, a placeholder takes its place.
		/// </summary>
		private void _writeDebugInfoStringToErrorLog()
		{
			string versionString = "Land of Legends (" + Global.Version + ")";
			string gameStateString;

			try
			{
				gameStateString = ThisGame.GenerateGameState();
			}
			catch
			{
				gameStateString = "[Error calculating GameState (no game state too get?)]";
			}

			string packetLogString = InternetGameSettings.NetworkMessageHistory.MessageHistory;

			string allDataString = "***DEBUG INFO*** (not an error)\r\n\r\nVersion:\r\n  " + versionString + "\r\n\r\nGame State String:\r\n" + gameStateString + "\r\n\r\nPacketLog:\r\n" + packetLogString;
			ExceptionHandler.RecordMessageToErrorFile(allDataString);
		}

		#endregion

		/// <summary>
		/// True as soon as one of the player's units is found unspent. _endTurnClick uses it to ask
		/// for confirmation.
		/// </summary>
		private bool _playerHasUnspentUnits(int playerNum)
		{
			for (int x = 0; x <= this._myGameMap.gameMapUnits.GetUpperBound(0); x++)
			{
				for (int y = 0; y <= this._myGameMap.gameMapUnits.GetUpperBound(1); y++)
				{
					if (this._myGameMap.gameMapUnits[x, y] != null && this._myGameMap.gameMapUnits[x, y].PlayerNum == playerNum && !this._myGameMap.gameMapUnits[x, y].IsSpent)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only sets HasHadAUnit to true, never back to false. Each unit's PlayerNum must be a
		/// valid index into Player.Players.
		/// </summary>
		private void _flagAnyPlayersWithUnits()
		{
			for (int x = 0; x <= this._myGameMap.gameMapUnits.GetUpperBound(0); x++)
			{
				for (int y = 0; y <= this._myGameMap.gameMapUnits.GetUpperBound(1); y++)
				{
					if (this._myGameMap.gameMapUnits[x, y] != null)
					{
						Player.Players[this._myGameMap.gameMapUnits[x, y].PlayerNum].HasHadAUnit = true;
					}
				}
			}
		}

		/// <summary>
		/// _fps is computed as 1 / TicksPerSecond, so this value is treated as the frame's duration
		/// in seconds: _movementFrame gains one frame per elapsed second and wraps to 0 at
		/// NumberOfFramesPerUnit. The pulse timer adds real elapsed seconds and wraps by whole
		/// periods, so 3.4 with a period of 3 becomes 0.4.
		/// </summary>
		private void _updateMovementFrame(float ticksPerSecond)
		{
			_movementFrame += ticksPerSecond * 1.0f;
			if (_movementFrame >= UnitType.NumberOfFramesPerUnit)
			{
				_movementFrame = 0;
			}

			DateTime now = DateTime.Now;
			this._pulseTimer += (float)(new TimeSpan(now.Ticks - this._lastPulseTimerUpdate.Ticks).TotalMilliseconds / 1000);
			this._lastPulseTimerUpdate = now;
			while (this._pulseTimer > this._pulseLength)
			{
				this._pulseTimer -= this._pulseLength;
			}
		}

		/// <summary>
		/// Rebuilds the map's derived unit and owner-flag data each frame, so state changed by
		/// events this frame shows up in the draw that follows.
		/// </summary>
		private void _updateGameLogic()
		{
			this._myGameMap.RefreshUnitGameMap();
			this._myGameMap.RefreshOwnerFlagsMap();
			Unit.UpdateUnitFrame(false);

			this._fps = ((int)(1 / _timer.TicksPerSecond)).ToString();
		}

		/// <summary>
		/// Draws one frame in layers: map, status panel, info popups, UI controls, chat and
		/// objectives widgets, then overlays such as speech, the buy menu, popups, the turn
		/// sequence, undo flashes, the disconnect countdown and FPS. The start-of-turn and undo
		/// state machines advance only from here, so when SceneBegin fails the frame is skipped and
		/// they pause.
		/// </summary>
		private void _drawGraphics()
		{
			if (!Global.DrawingWrapper.SceneBegin(Color.Olive))
			{
				return;
			}

			this._myGameMap.Draw();
			this._myStatusArea.DrawStatusArea();

			#region Stat Popups

			if (ClickHandler.CurrentClick.ActionName == "ViewUnitStatInfo")
			{
				if (this.MyGameMap.gameMapUnits[this.MyGameMap.SelectedSquareX, this.MyGameMap.SelectedSquareY] != null)
				{
					Unit.DrawStatInfo(280, 120, this.MyGameMap.gameMapUnits[this.MyGameMap.SelectedSquareX, this.MyGameMap.SelectedSquareY]);
				}
			}

			if (ClickHandler.CurrentClick.ActionName == "ViewAbilityInfo")
			{
				Ability.DrawAbilityInfo((int)(280), (int)(120));
			}

			// The tutorial hover state is "x|y|abilityId|duration", split into at most four parts.
			// The duration is written onto the Ability object held in Ability.Abilities before it
			// is drawn for the unit at x,y.
			if (this._tutorialAbilityHover != "")
			{
				string[] args = this._tutorialAbilityHover.Split(new char[] { '|' }, 4);
				Ability ability = (Ability)Ability.Abilities[args[2]];
				ability.Duration = int.Parse(args[3], Global.NumFormatInfo);
				Ability.DrawAbilityInfo(ability, this._myGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)], (int)(280), (int)(120));
			}

			if (ClickHandler.CurrentClick.ActionName == "ViewTerrainStatInfo")
			{
				TerrainSquare.DrawStatInfo(280, 120, this.MyGameMap.gameMapTerrainSquares[this.MyGameMap.SelectedSquareX, this.MyGameMap.SelectedSquareY]);
			}

			if (ClickHandler.CurrentClick.ActionName == "ViewTerrainAbilityInfo")
			{
				TerrainAbility.DrawTerrainAbilityInfo(280, 380);
			}
			#endregion

			this._UIControls.Draw();
			if (InternetGameSettings.InInternetGame)
			{
				// While the full chat box is open, the ghosted overlay is emptied, so old lines do
				// not reappear when it closes.
				if (this._showInternetChatBox)
				{
					((UIGhostedTextarea)(this._ghostedChatUIContainer)["GhostedTextArea"]).PurgeAllMessages();
				}
				this._ghostedChatUIContainer.Draw();
				this._drawInternetChatControls();
			}
			if (this._gameType == GameType.Campaign)
			{
				this._drawObjectiveControls();
			}

			Scripting.DrawTutorialHover();

			// Target info is drawn for both the move and target-selection states whenever the map
			// says the cursor is over a cell that should show it.
			if (ClickHandler.CurrentClick.ActionName == "SelectActionTarget" && this._myGameMap.ShouldShowActionAbilityTargetInfo(this._mouse.Location))
			{
				this._myGameMap.CheckForActionAbilityTargetInfo(this._mouse.Location);
			}

			if (ClickHandler.CurrentClick.ActionName == "MoveUnit" && this._myGameMap.ShouldShowActionAbilityTargetInfo(this._mouse.Location))
			{
				this._myGameMap.CheckForActionAbilityTargetInfo(this._mouse.Location);
			}

			if (ClickHandler.CurrentClick.ActionName == "CharacterSpeech")
			{
				CampaignMission.DrawCharacterSpeech();
			}

			if (this._isAIThinking)
			{
				Global.DrawingWrapper.FontBegin("CardNameFont");
				Global.DrawingWrapper.DrawText("AI IS THINKING", 0, 0, Global.AverageTwoColorsWithPercent(Color.Red, Color.White, Player.PlayerNameFade));
				Global.DrawingWrapper.FontEnd();
			}

			if (ClickHandler.CurrentClick.ActionName == "FullUnitInfo")
			{
				Unit.DrawFullUnitInfo(GameMap.UnitToDisplayFullInfoFor);
			}

			if (ClickHandler.CurrentClick.ActionName == "ShowBattleAnimation")
			{
				Ability.DrawBattleAnimation();
			}

			// The preview and the real buy menu share drawing and hover logic; the bool only tells
			// DrawBuyUnitMenu which mode it is in.
			if (ClickHandler.CurrentClick.ActionName == "BuyUnitEvent" || ClickHandler.CurrentClick.ActionName == "BuyMenuPreview")
			{
				if (ClickHandler.CurrentClick.ActionName == "BuyUnitEvent")
				{
					Unit.DrawBuyUnitMenu(false);
				}
				else
				{
					Unit.DrawBuyUnitMenu(true);
				}

				// Check for buy units stat or ability info hover
				Point loc;
				Ability abilityHover = Unit.CheckForBuyUnitAbilityHover(this._mouse.Location);
				if (abilityHover != null)
				{
					loc = Global.GetLocationForHoverBoxAtCursor(this._mouse.Location, new Size(320, 145), abilityHover);
					Ability.DrawAbilityInfo(abilityHover, new Unit(Unit.CheckForClickOverUnitBuyingCell(this._mouse.Location.X, this._mouse.Location.Y), ThisGame.PlayersTurn), loc.X, loc.Y);
				}
				int statHover = Unit.CheckForBuyUnitStatHover(this._mouse.Location);
				if (statHover > -1)
				{
					loc = Global.GetLocationForHoverBoxAtCursor(this._mouse.Location, new Size(320, 145), null);
					Unit.DrawStatInfo(loc.X, loc.Y, statHover, Unit.CheckBuyMenuHoverForUnit());
				}
			}

			// All four popup states draw the one _uiPopup object that the click handler that
			// opened it created.
			if (ClickHandler.CurrentClick.ActionName == "ShowConcedeConfirm" || ClickHandler.CurrentClick.ActionName == "ShowEndTurnConfirm" ||
				ClickHandler.CurrentClick.ActionName == "ShowOptionsPopup" || ClickHandler.CurrentClick.ActionName == "ShowSaveGamePopup")
			{
				this._showPopup();
			}

			// While this owner is active, _beginTurnDisplay runs every frame and steps the
			// turn-change sequence.
			if (ClickHandler.CurrentClick.ActionName == "EndTurnLeftClick")
			{
				this._beginTurnDisplay();
			}

			if (ClickHandler.CurrentClick.ActionName == "WaitForEndTurnConfirmation")
			{
				this._showWaitingOnEndTurnConfirmationDisplay();
			}

			if (ClickHandler.CurrentClick.ActionName == "UndoLastActionFlashUp")
			{
				this._showUndoFlashUp();
			}

			if (ClickHandler.CurrentClick.ActionName == "UndoLastActionFlashDown")
			{
				this._showUndoFlashDown();
			}

			if (this._isDisconnected)
			{
				Global.DrawingWrapper.FontBegin("GeneralBoldFont");

				if (this._isClientThatLostConnection)
				{
					Global.DrawingWrapper.DrawText("DISCONNECTED!", 0, 0, Color.Red);
				}
				else
				{
					Global.DrawingWrapper.DrawText("OTHER CLIENT DISCONNECTED!", 0, 0, Color.Red);
				}

				// The countdown always starts from a fixed 2 minutes: 45 seconds elapsed shows
				// "1:15", and 55 seconds shows "1:05" because a leading 0 is added below 10.
				TimeSpan timeElapsed = DateTime.Now - this._timeOfDisconnection;
				TimeSpan timeRemaining = new TimeSpan(0, 0, 2, 0, 0) - timeElapsed;
				string t = timeRemaining.Minutes.ToString() + ":";
				if (timeRemaining.Seconds < 10)
				{
					t += "0";
				}
				t += timeRemaining.Seconds.ToString();

				Global.DrawingWrapper.DrawText("Time Remaining: " + t, 0, 15, Color.Red);

				Global.DrawingWrapper.FontEnd();
			}

			#region Frame Rate
			// The box is drawn twice, a black one offset by one pixel under a white one, to give
			// the counter a border.
			if (Global.ShowFPS)
			{
				Global.DrawingWrapper.DrawBox(729, 0, 71, 21, Color.Black);
				Global.DrawingWrapper.DrawBox(730, 0, 70, 20, Color.White);
				Global.DrawingWrapper.FontBegin("GeneralBoldFont");
				Global.DrawingWrapper.DrawText("FPS:  " + this._fps.ToString(), (int)(735), (int)(1), Color.Black);
				Global.DrawingWrapper.FontEnd();
			}
			#endregion

			Global.DrawingWrapper.SceneEnd();
		}

		/// <summary>
		/// Runs once per frame. When no click is owned, a new press goes to ClickHandler, the new
		/// owner is recorded, and the press is dispatched by owner name; with no press, hover
		/// handling runs. When a click is owned, release and held-button cases go to the owner's
		/// branch. In both modes the UI containers then see the mouse.
		/// </summary>
		private void _processMouse()
		{
			this._mouse.Update();

			if (!this._mouseIsClicked)
			{
				string clickAction = "";
				// Left Clicking
				if (this._mouse.LeftClick)
				{
					// ClickHandler returns "" when nothing handled the press at that spot.
					clickAction = ClickHandler.HandleClick(this._mouse.Location.X, this._mouse.Location.Y, true);

				}
				// Right Clicking
				if (this._mouse.RightClick)
				{
					// A right press is handled after a left one, so when both buttons go down its
					// result replaces the left result.
					clickAction = ClickHandler.HandleClick(this._mouse.Location.X, this._mouse.Location.Y, false);
				}

				if (clickAction != "")
				{
					this._mouseActionOwner = ClickHandler.CurrentClick.ActionName;
                    // Owners with OwnsClick keep the press until release; the others give it up at
                    // once.
                    this._mouseIsClicked = ClickHandler.CurrentClick.OwnsClick;

					#region Find out what type of action to pass it to

					switch (this._mouseActionOwner)
					{
						case "MainMapCellLeftClick":	// Regular selection clicking
							// Map clicks select cells only while neither widget is open. A left
							// click on the map while the objectives box is open closes it instead.
							if (!this._showInternetChatBox && !this._showObjectivesBox)
							{
								this._myGameMap.HandleStartLeftClick(this._mouse.Location);
							}
							else if (this._showObjectivesBox)	// if we clicked on the game map while the objectives screen was down, deactivate it
							{
								this._closeObjectivesWidget();
							}
							break;
						case "MainMapCellRightClick":	// Regular info-panel clicking
							if (!this._showInternetChatBox && !this._showObjectivesBox)
							{
								this._myGameMap.HandleStartRightClick(this._mouse.Location);
							}
							break;
						case "MainMapUnitMoveLeftClick":
							break;
						case "MoveUnit":	// Right clicking while this is the state cancels the move
							break;
						case "UnitInMotion":
							break;
						case "ObserveUnitInMotion":
							break;
						case "SelectActionTarget":
							break;
						case "UndoLastActionFlashUp":
						case "UndoLastActionFlashDown":
						case "ShowConcedeConfirm":
						case "ShowEndTurnConfirm":
						case "ShowSaveGamePopup":
						case "ShowOptionsPopup":
						case "EndTurnLeftClick":
						case "AIActionDelay":
						case "WaitForEndTurnConfirmation":
						case "MakeUnitsTransparent":
							break;
						case "CharacterSpeech":
							break;
						case "BuyUnitEvent":
							// Lets the buy menu react to the press that opened it.
							Unit.BuyUnitEvent();
							break;
						case "ShowMovementMapForUnit":	// Revert right clicking from showing movement map
							// The right-click movement map needs a unit in the selected cell; with
							// none, the click is dropped.
							if (this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY] != null)
							{
								Unit.UpdateUnitToShowRightClickMoveMapFor(this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY]);
							}
							else
							{
								this.ClearClickAction();
							}
							break;
						case "FullUnitInfo":	// Show the full unit info for the unit
							if (this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY] != null)
							{
								Unit.UpdateFullUnitInfo(this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY]);
							}
							else
							{
								this.ClearClickAction();
							}
							break;
						case "BuyMenuPreview":
							// The buy preview opens only on terrain with the "Make" component and
							// when the mission has no "NoBuild" rule for the current seat.
							if (this._myGameMap.gameMapTerrainSquares[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY].TerrainType.TerrainHasAbilityComponent("Make") &&
								(this._myCampaignMission == null || !this._myCampaignMission.MissionHasPlayerRuleForPlayer("NoBuild", this._playersTurn)))
							{
								Unit.SetupBuyUnitMenu(this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY);
							}
							else
							{
								this.ClearClickAction();
							}
							break;
					}
					#endregion
					
					// Controls get the fresh press with false. Chat controls exist only in
					// internet games and objectives only in campaigns, which is why each call
					// checks the game type.
					this._UIControls.ProcessMouse(this._mouse, false);
					if (this._gameType == GameType.Internet)
					{
						this._internetChatControls.ProcessMouse(this._mouse, false);
					}
					if (this._gameType == GameType.Campaign)
					{
						this._objectivesControls.ProcessMouse(this._mouse, false);
					}
					this._isUnderPopup = false;
				}
				else
				{
					// With no press, ClickHandler is told so before hover checks run.
					ClickHandler.HandleNoClick();
					// Handle hover events first
					this._handleHoverEvents(this._mouse.Location);
					this._UIControls.ProcessMouse(this._mouse, false);
					if (this._gameType == GameType.Internet)
					{
						this._internetChatControls.ProcessMouse(this._mouse, false);
					}
					if (this._gameType == GameType.Campaign)
					{
						this._objectivesControls.ProcessMouse(this._mouse, false);
					}
					this._isUnderPopup = false;
				}
			}
			else // Click prev hit
			{
				// The owner can change while the press is held (for example MoveUnit to
				// UnitInMotion), so it is read again each frame.
				this._mouseActionOwner = ClickHandler.CurrentClick.ActionName;

				// --------
				//  This will only fire, as MouseUp events, on the first go round of ProcessMouse for each click if no mouse button is still down
				// --------
				if (!this._mouse.LeftClick && !this._mouse.RightClick)
				{
					#region Find out what type of action to pass it to -- mouse up action cases

					// Release cases: these run on the first frame with no button down. Most reset
					// StillInLastClick or clear the owner.
					switch (this._mouseActionOwner)
					{
						case "MainMapCellLeftClick":
							this._myGameMap.ClearMovementCache();
							this.ClearClickAction();
							break;
						case "MoveUnit":
							this.StillInLastClick = false;	// reset the mouse 'restriction' on taking another unit action
							break;
						case "MainMapUnitMoveLeftClick":
							break;
						case "BuyUnitEvent":
							this.StillInLastClick = false;
							Unit.CheckForBuyingClick(_mouse);
							break;
						case "UnitInMotion":
							break;
						case "ObserveUnitInMotion":
							break;
						case "ShowConcedeConfirm":
						case "ShowSaveGamePopup":
						case "ShowEndTurnConfirm":	// All which use UI popup...
						case "ShowOptionsPopup":
							// The popup sees the release so its buttons fire on mouse-up.
							this._uiPopup.ProcessMouse(this._mouse);
							break;
						case "UndoLastActionFlashUp":
						case "UndoLastActionFlashDown":
						case "EndTurnLeftClick":
						case "WaitForEndTurnConfirmation":
							break;
						case "AIActionDelay":
							// This branch runs every frame while no button is held. After 750 ms
							// the queue is released and the AI's next action can run; holding a
							// button stretches the pause.
							TimeSpan timeElapsed = DateTime.Now - this._aiActionDelayStart;
							if (timeElapsed.TotalMilliseconds >= 750)
							{
								GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
								this.ClearClickAction();
							}
							break;
						case "ShowBattleAnimation":
							break;
						case "CharacterSpeech":
							this.StillInLastClick = false;
							break;
						case "SelectActionTarget":
							this.StillInLastClick = false;
							break;
						case "FinishedBuyingUnit":
							this.ClearClickAction();
							this.StillInLastClick = false;
							break;
						case "ShowMovementMapForUnit":	// Revert right clicking from showing movement map
							this.ClearClickAction();
							this.MyGameMap.ClearMovementCache();
							break;
						case "MakeUnitsTransparent":
							this.ClearClickAction();
							break;
						default:
							// Owners without a release case give up the press here.
							this._mouseActionOwner = "";
                            this._mouseIsClicked = false;
							ClickHandler.HandleNoClick();
							break;
					}
					#endregion
				}
				else
				{
					#region Find out what type of action to pass it to -- Mouse still down cases

					// Held-button cases: these run every frame the owner keeps the press.
					switch (this._mouseActionOwner)
					{
						case "MainMapCellLeftClick":
							break;
						case "MoveUnit":	// Right clicking while this is the state cancels the move
							// Only a local player's right button cancels a move, or the pointer
							// steers the move square; remote and AI moves arrive as UNITACTION
							// events instead.
							if (ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local)
							{
								// To cancel clicking - Right mouse button
								if (this._mouse.RightClick)
								{
									this._myGameMap.ClearMovementCache();
									this.ClearClickAction();
								}
								else	// Otherwise, just move the movement square
								{
									this._myGameMap.HandleMoveUnit(this._mouse.Location);
								}
							}
							// A left press starts the move or an attack, but not if the same press
							// already started something.
							if (!this.StillInLastClick && this._mouse.LeftClick)
							{
								int theXCell = GameMap.GetXCellFromMouseLocation(this._mouse.Location);
								int theYCell = GameMap.GetYCellFromMouseLocation(this._mouse.Location);
								
								// To begin moving the unit
								if (this._myGameMap.IsValidMoveLocationForUnit(theXCell, theYCell, this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY]))
								{
									this.StillInLastClick = true;	// Restrict mouse input from immediate actions that may start when mouse is down
									if (theXCell != this._myGameMap.SelectedSquareX || theYCell != this._myGameMap.SelectedSquareY)
									{
										// cannot undo if the unit has not changed position
										// this needs to go here instead of IsValidMoveLocationForUnit because IsValidMoveLocationForUnit also used for valid support cell movements
										this._myGameMap.ActingUnitHasChangedLocation = true;
									}
									// The owner changes before the move starts, so later frames go
									// to the UnitInMotion case.
									this.SetClickAction("UnitInMotion");
									this._myGameMap.HandleStartUnitMoving(this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY], this._mouse.Location);
									// Cancel double click
									this.CancelDoubleClick();
								}
								else // To initiate an action ability from the current position
								{
									// Compute where we can possibly target from
									this._myGameMap.CalculateValidActionTargetsForUnit(this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY], this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY, false);

									// If we clicked on one of those squares then fire
									if (theXCell >= 0 && theXCell < GameMap.NumCellsX && theYCell >= 0 && theYCell < GameMap.NumCellsY && this._myGameMap.ValidActionAbilityLocations[theXCell, theYCell])
									{
										// Attacking without moving: the unit "moves" to its own
										// cell, and the destination is set to that cell before the
										// target click is checked.
										this._myGameMap.HandleStartUnitMoving(this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY], this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY);
										this._myGameMap.DestinationX = this._myGameMap.SelectedSquareX;
										this._myGameMap.DestinationY = this._myGameMap.SelectedSquareY;

										this._myGameMap.CheckClickForActionTarget(this._mouse.Location);
									}
									else
									{
										// multiple clicks are spawning more terrain info screens, so this has to die, too...
										this._myGameMap.ClearMovementCache();
										// A click outside both move and attack cells drops the
										// whole interaction, including the pending double click.
										this._mouseActionOwner = "";
                                        this._mouseIsClicked = false;
										ClickHandler.HandleNoClick();
										LastClick = null;
									}
								}
							}
							break;
						case "MainMapUnitMoveLeftClick":
							break;
						case "BuyMenuPreview":
							break;
						case "BuyUnitEvent":
							// The buy menu keeps checking while held, so a press inside it can
							// complete a purchase.
							Unit.CheckForBuyingClick(_mouse);
							break;
						case "UnitInMotion":
							break;
						case "ObserveUnitInMotion":
							break;
						case "ShowConcedeConfirm":
						case "ShowSaveGamePopup":
						case "ShowEndTurnConfirm":
						case "ShowOptionsPopup":  // All use the UI popup
							this._uiPopup.ProcessMouse(this._mouse);
							break;
						case "UndoLastActionFlashUp":
						case "UndoLastActionFlashDown":
						case "EndTurnLeftClick":
						case "WaitForEndTurnConfirmation":
							break;
						case "AIActionDelay":
							break;
						case "SelectActionTarget":
							// Target selection accepts a left press on a target cell.
							if (this._mouse.LeftClick)
							{
								this._myGameMap.CheckClickForActionTarget(this._mouse.Location);
							}
							break;
						case "ShowBattleAnimation":
							break;
						case "CharacterSpeech":
							// A speech advances or closes only on a new press, not on the one that
							// started it.
							if (this._mouse.LeftClick && !this.StillInLastClick)
							{
								CampaignMission.CheckForContinueOrDismissCharacterSpeech();
							}
							break; 
					}
					#endregion
				}

				// UI containers get the held or released press with true. The chat and objectives
				// widgets get false for a map click, so a map click while a widget is open is not
				// treated as theirs.
				this._UIControls.ProcessMouse(this._mouse, true);
				if (this._gameType == GameType.Internet)
				{
					if (this._mouseActionOwner == "MainMapCellLeftClick")
					{
						this._internetChatControls.ProcessMouse(this._mouse, false);
					}
					else
					{
						this._internetChatControls.ProcessMouse(this._mouse, true);
					}
				}
				if (this._gameType == GameType.Campaign)
				{
					if (this._mouseActionOwner == "MainMapCellLeftClick")
					{
						this._objectivesControls.ProcessMouse(this._mouse, false);
					}
					else
					{
						this._objectivesControls.ProcessMouse(this._mouse, true);
					}
				}
				// Marks the frame as one in which an owned click was active; the fresh-press and
				// idle paths set it back to false.
				this._isUnderPopup = true;
			}
		}

		/// <summary>
		/// Hover over the info cards on the right panel. The card origin is x 600 with UnitInfoTop
		/// or TerrainInfoTop, and a miss or an empty selected cell clears the hover owner. For
		/// terrain that cannot be owned, only stat indexes 0 and 1 exist, so index 2 becomes -1 and
		/// clears it.
		/// </summary>
		private void _handleHoverEvents(Point location)
		{
			int index = -1;
			string hoverResult = ClickHandler.HandleHover(location.X, location.Y);
			switch (hoverResult)
			{
				case "ViewUnitStatInfo":
					if (this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY] == null)
					{
						this.ClearClickAction();
						break;
					}

					index = Unit.CheckCardForStatHover(location, new Point(600, UnitInfoTop));
					if (index > -1)
					{
						Unit.UpdateStatInfo(index);
					}
					else
					{
						this.ClearClickAction();
					}
					break;
				case "ViewAbilityInfo":
					if (this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY] == null)
					{
						this.ClearClickAction();
						break;
					}
					
					Ability ability = Unit.CheckCardForAbilityHover(this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY], location, new Point(600, UnitInfoTop));
					if (ability != null)
					{
						Ability.UpdateAbilityInfo(ability, this._myGameMap.gameMapUnits[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY]);
					}
					else
					{
						this.ClearClickAction();
					}
					break;
				case "ViewTerrainStatInfo":
					index = TerrainSquare.CheckCardForStatHover(location, new Point(600, TerrainInfoTop));
					if (!this._myGameMap.gameMapTerrainSquares[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY].TerrainType.CanBeOwned)
					{
						if (index > 1)
						{
							index = -1;
						}
					}
					if (index == -1)
					{
						this.ClearClickAction();
					}
					else
					{
						TerrainSquare.UpdateHoveredStat(index);	
					}
					break;
				case "ViewTerrainAbilityInfo":
					TerrainAbility terrainAbility = TerrainSquareType.CheckCardForTerrainAbilityHover(this._myGameMap.gameMapTerrainSquares[this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY], location, new Point(600, TerrainInfoTop));
					if (terrainAbility != null)
					{
						TerrainAbility.UpdateTerrainAbilityInfo(terrainAbility);
					}
					else
					{
						this.ClearClickAction();
					}
					break;
			}
		}

		/// <summary>
		/// Runs once per frame. While a popup is open, all keys go to it. Otherwise the open
		/// widgets get the keyboard first, and each buffered key press (Data 128) is matched
		/// against fixed offsets. Most gameplay shortcuts also require no click owner, no open
		/// widget and a local current player.
		/// </summary>
		private void _processKeyboard()
		{
			this._keyboard.UpdateBufferedData();
			this._keyboard.Update();

			if (this._uiPopup == null)
			{
				if (this._showInternetChatBox)
				{
					this._internetChatControls.ProcessKeyboard(this._keyboard, false);
				}

				if (this._showObjectivesBox)
				{
					this._objectivesControls.ProcessKeyboard(this._keyboard, false);
				}

				if (this._keyboard.KeysPressed != null)
				{
					foreach (BufferedData bd in this._keyboard.KeysPressed)
					{
						#region Debug Keys

						// Console with debug info to error logs dir
						if (bd.Data == 128 && bd.Offset == 62)
						{
							// The debug dump to the error log is available to everyone, not only
							// dev profiles.
							this._writeDebugInfoStringToErrorLog();
						}

						if (bd.Data == 128 && bd.Offset == 88 && GameProfile.CurrentGameProfile.IsDev)	// f12 - disconnect the current user (not particularly graceful)
						{
							InternetGameSettings.SendDisconnectThisUserMessageToServer();
						}
						if (bd.Data == 128 && bd.Offset == 87 && GameProfile.CurrentGameProfile.IsDev)	// f11 - throw an exception
						{
							throw new Exception("F11 pressed -- exception simulated");
						}

						// Save AI game state debug file
						if (bd.Data == 128 && bd.Offset == 63)
						{
							// Saves the state from before the last AI turn; does nothing when none
							// has been recorded.
							this.SaveAIGameStateDebugFile();
						}

						// Loads AI game state debug file
						if (bd.Data == 128 && bd.Offset == 66 && GameProfile.CurrentGameProfile.IsDev)
						{
							// Dev-only reload of that saved state through
							// _loadAIGameStateDebugFile.
							this._loadAIGameStateDebugFile();
						}

						// Double click shortcut key
						if (bd.Data == 128 && bd.Offset == 57 && this._mouseActionOwner == "" && !this._showInternetChatBox && !this._showObjectivesBox)
						{
							// Keyboard form of a double click on the selected cell, allowed only
							// with no click owner and no widget open.
							this._myGameMap.HandleDoubleClickKeyboardShortcut();
						}

						#endregion

						// End turn
						if (bd.Data == 128 && bd.Offset == 18 && this._mouseActionOwner == "" && !this._showObjectivesBox && !this._showInternetChatBox && this._UIControls["ButtonEndTurn"].IsEnabled && this.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local)
						{
							// The same path as the End Turn button, allowed only while that button
							// is enabled for a local player.
							this._endTurnClick();
						}

						// Next active unit
						if (bd.Data == 128 && bd.Offset == 15 && this._mouseActionOwner == "" && !this._showInternetChatBox && !this._showObjectivesBox && this.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local)
						{
							// Moves the selection to the next unspent unit of the current player,
							// wrapping around the board.
							this._selectNextActiveUnit();
						}

						// Next active city
						if (bd.Data == 128 && bd.Offset == 16 && this._mouseActionOwner == "" && !this._showInternetChatBox && !this._showObjectivesBox && this.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local)
						{
							// Moves the selection to the next empty square the current player
							// owns.
							this._selectNextActiveCity();
						}

						if (bd.Data == 128 && bd.Offset == 32 && this._mouseActionOwner == "" && !this._showInternetChatBox && this.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local && this._UIControls["TopButtons1Undo"].IsEnabled)
						{
							// Undo by key follows the button's enabled state, so the rules of
							// _enableLocalUndoButton apply here too.
							this._undoClick();
						}

						if (bd.Data == 128 && bd.Offset == 34 && !this._showInternetChatBox)
						{
							// Toggles the grid and saves the profile at once, so the choice
							// persists.
							if (UserProfile.CurrentUserProfile.ShowGrid)
							{
								UserProfile.CurrentUserProfile.ShowGrid = false;
							}
							else
							{
								UserProfile.CurrentUserProfile.ShowGrid = true;
							}

							UserProfile.SaveCurrentUserProfile();
						}

						// AI debug
						if (bd.Data == 128 && bd.Offset == 59 && GameProfile.CurrentGameProfile.IsDev)
						{
							// Runs the AI synchronously on the frame thread. Its plan goes to the
							// AI debug file and, in internet games, into the chat box. Nothing is
							// queued, so the game state does not change.
							string[] aiActions = AIWrapper.CallAIAndGetTurnActions();
							string allActionsResult = "";
							foreach (string s in aiActions)
							{
								allActionsResult += s + Environment.NewLine;
							}
							Global.AppendMessageToAIDebugFile(allActionsResult);

							if (InternetGameSettings.InInternetGame)
							{
								this._showInternetChatBox = true;	
								this._internetChatControls.IsVisible = true;
								foreach (string s in aiActions)
								{
									((UITextarea)(this._internetChatControls)["InternetChatHistory"]).AddMessage(s, Color.Gold);
								}
								((UITextarea)(this._internetChatControls)["InternetChatHistory"]).AddMessage("ENDTURN", Color.Gold);
							}
						}

						// Object/Internet Chatbox
						if (bd.Data == 128 && bd.Offset == 28 && !this._showInternetChatBox && !this._showObjectivesBox && 
								(ClickHandler.CurrentClick == null || (ClickHandler.CurrentClick.ActionName == "")))
						{
							// Opens the chat box in internet games and the objectives box in
							// campaigns, but only when no click owner is active.
							if (InternetGameSettings.InInternetGame)
							{
								this._showInternetChatBox = true;
								this._internetChatControls.IsVisible = true;
							}

							if (this._gameType == GameType.Campaign)
							{
								this._showObjectivesBox = true;
								this._objectivesControls.IsVisible = true;
							}
						}

						// General escapes in case of errant state
						if (bd.Data == 128 && bd.Offset == 1)
						{
							// Campaign speech dismissals
							if (ClickHandler.CurrentClick.ActionName == "CharacterSpeech")
							{
								// Sets the skip flag so queued SPEECH events are dropped.
								// ENDSKIPCONVERSATION goes to the end of the queue, so the flag is
								// cleared only after every speech already queued has been passed
								// over.
								this._skipConversation = true;
								GameActionQueueEvent.ActionQueue.Enqueue(new GameActionQueueEvent("ENDSKIPCONVERSATION", "ENDSKIPCONVERSATION", ""));
								CampaignMission.DismissCharacterSpeechMessage();
							}
							// Buy unit escape
							else if (ClickHandler.CurrentClick.ActionName == "BuyUnitEvent")
							{
								// Escape closes the buy menu by dropping its click owner.
								this.ClearClickAction();
							}
							else
							{
								// Internet dismissals
								if (InternetGameSettings.InInternetGame && this._showInternetChatBox)
								{
									// Otherwise Escape closes the chat box first, and the
									// objectives box only when chat is not open.
									this._showInternetChatBox = false;
								}
								else if (this._showObjectivesBox)
								{
									this._showObjectivesBox = false;
								}
							}
						}
					}
				}
			}
			else
			{
				// The popup handles the keyboard itself.
				this._uiPopup.ProcessKeyboard(this._keyboard);
			}
		}

		private void _exitApplication()
		{
			// Stops the game loop before asking the main menu to exit the application.
			this._handleCommonEndOfGameTasks();
			this._myMainMenu.ExitApplication();
		}

		/// <summary>
		/// Concedes for the current seat: the other seat wins. The queue gate that _exitGameClick
		/// set is released, although _running is already false.
		/// </summary>
		private void _exitGameInstance()
		{
			this._handleCommonEndOfGameTasks();

			Player concedingPlayer = this.CurrentPlayer;
			Player winner = null;
			if (this.CurrentPlayer.PlayerNumber == 1)
			{
				winner = Player.Players[2];
			}
			else
			{
				winner = Player.Players[1];
			}

			this.EndGame(GameOverType.Victory, concedingPlayer.Name + " conceded.", "", winner);
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
		}

		/// <summary>
		/// Drives the whole game. It waits for the internet peer (with a Cancel button after 60 s),
		/// resets turn state, optionally resumes a save, and either seeds the undo buffer or starts
		/// the first turn sequence. It then runs the frame loop until _running is cleared, and
		/// finally stores chat history and the end time, frees resources and returns the game-over
		/// info.
		/// </summary>
		private GameOverInfo _runGame(string gameState)
		{
			this._clickedCancelConnect = false;
			if (this._isWaitingOnSynch)
			{
				this._timeOfStartWaiting = System.DateTime.Now;

				// Wait on synch cancel button
				this._connectScreenUIControls = new UIControlContainer();
				this._connectScreenUIControls.Add("ButtonCancel", new UIButton(this._UIControls, 153, 26, 200, 400, "CancelButton"));
				this._connectScreenUIControls["ButtonCancel"].OnClick += new UIControl.ClickEventHandler(this._cancelConnect);
				// The Cancel button stays hidden until _waitOnSynchLoop sees 60 seconds pass.
				this._connectScreenUIControls["ButtonCancel"].IsVisible = false;
			}
			// Each call draws one waiting frame; DataRecieve's GameStarted case or the Cancel
			// button ends the loop.
			while (this._isWaitingOnSynch)
			{
				this._waitOnSynchLoop();
			}

			if (this._clickedCancelConnect)
			{
				// A cancelled wait returns a SetupCancel result without running the game loop.
				this._flushGameInstanceResources();
				return new GameOverInfo(GameOverType.SetupCancel, "The other player did not connect in time.",
										"The other player did not connect in time.  If this is a ranked/rated game, the other player is considered the winner.",
										null, ThisGame, Player.Players);
			}

			this._running = true;
            this._mouseIsClicked = false;

			// Seat 0 and turn 0 mean "before the first turn"; the first toggle in
			// ChangePlayerLight moves to seat 1, turn 1.
			this._turnNumber = 0;
			this._playersTurn = 0;

			this._timer = new QPTimer();
			// The timer starts here, so the first TicksPerSecond reading covers only the first
			// loop iteration.
			this._timer.Start(QPTimer.Counter);

			this._myGameMap.UpdateMapViewArea(0, 0);

			bool resumingSavedGame = false;
			if (gameState != null && gameState.Length > 0)
			{
				// On success the saved turn, seat, units, squares and stats replace the fresh
				// ones; on failure the game continues from the fresh map.
				resumingSavedGame = this._resumeSavedGame(gameState);
			}

			if (InternetGameSettings.InInternetGame)
			{
				((UITextarea)(this._internetChatControls)["InternetChatHistory"]).AddMessageQueue(InternetGameSettings.ChatHistory);
				((UITextarea)(this._internetChatControls)["InternetChatHistory"]).ScrollToBottom();
				// The lobby chat history is shown once and then dropped from the shared settings.
				InternetGameSettings.ChatHistory = null;
			}
			
			// Only give AI extra money if we're doing a skirmish.
			if (this._gameType != GameType.Campaign && !resumingSavedGame)
			{
				// Applies to skirmish and internet games alike, but never to a resumed game, which
				// already carries the saved money.
				this._givePlayer2StartingMoney();
			}

			// Marks the current state as the baseline for the next networked action.
			InternetGameSettings.UpdateGameStateForNextAction();


			if (resumingSavedGame)
			{
				// Well there are no start-of-turn events for the first turn of a game
				this.PopulateUndoBuffer();
				if (this._gameType == GameType.Skirmish)
				{
					// A resumed skirmish can be saved again right away, because no turn-start
					// sequence will enable the button.
					this._UIControls["TopButtons2Save"].IsEnabled = true;
				}
			}
			else
			{
				// Begin game loop for the first time around
				this._beginNewTurn();
			}

			// Selects the current seat's capitol, so the view starts on it.
			this.MyGameMap.SelectPlayerCapitol(this._playersTurn);

			while (this._running)
			{
				// Events are processed first, so changes from the network and the AI thread land
				// before input and drawing. Queued packets are sent next.
				this._timer.Record();

				// [START] Process events -- this processes any network messages, for example, and performs any game updates that are neccicary
				this._processEventsQueue();
				PacketSender.ProcessSendQueue();
				// [/END] Process events

				this._processMouse();
				this._processKeyboard();
				this._updateMovementFrame(this._timer.TicksPerSecond);
				this._updateGameLogic();
				_drawGraphics();

				this._checkForAndHandleReconnectionTimeout();

				// Lets the form handle its window messages between frames.
				Application.DoEvents();
				// Restarts the timer from the recorded time, so the next TicksPerSecond measures
				// this frame.
				this._timer.Start(this._timer.RecordTime);
			}
			// The last seat's turn time is then added before the end-of-game data is gathered.
			_gameEndTime = DateTime.Now;

			// Compute the last players's turn duration
			this._calculateThisPlayersTurnDuration();

			// Set for every game type, so network code knows no more in-game messages are
			// expected.
			InternetGameSettings.IsGameOver = true;
			if (InternetGameSettings.InInternetGame)
			{
				// In internet games the full chat history is carried over to the next screen.
				InternetGameSettings.ChatHistory = new UITextarea.UITextAreaLineHistory(((UITextarea)(this._internetChatControls)["InternetChatHistory"]).MessageHistory);
			}
			else
			{
				InternetGameSettings.ChatHistory = null;
			}
			// Frees resources before returning the info the caller shows.
			this._flushGameInstanceResources();
			return this._gameOverInfo;
		}

		private void _flushGameInstanceResources()
		{
			// Removes any tutorial hovers, then frees the per-game resources LoadScreen loaded.
			Scripting.DismissTutorialHover(Scripting.TutorialHoverTypes.All, "");

			LoadScreen.FlushGameInstanceResources();
		}

		/// <summary>
		/// Draws one frame of the waiting screen. For the first 60 seconds it shows the seconds
		/// left (45 elapsed shows 15); after that it shows the Cancel button. Queued packets are
		/// sent each frame, so the start handshake continues while waiting.
		/// </summary>
		private void _waitOnSynchLoop()
		{
			int delaySecs = 60;
			// Packets go out before drawing, so a failed SceneBegin still lets the handshake
			// continue.
			PacketSender.ProcessSendQueue();
			
			TimeSpan elapsedTime = DateTime.Now - this._timeOfStartWaiting;
			TimeSpan timeRemaining = new TimeSpan(0);
			bool showRemaining = false;
			if (elapsedTime.TotalSeconds > delaySecs)
			{
				this._connectScreenUIControls["ButtonCancel"].IsVisible = true;
			}
			else
			{
				timeRemaining = new TimeSpan(0, 0, delaySecs) - elapsedTime;
				showRemaining = true;
			}

			this._mouse.Update();
			this._connectScreenUIControls.ProcessMouse(this._mouse, false);

			if (!Global.DrawingWrapper.SceneBegin(Color.Olive))
			{
				return;
			}

			LoadScreen.DrawLoadScreenBackground();
			
			this._connectScreenUIControls.Draw();

			Global.DrawingWrapper.FontBegin("12ptBoldFont");
			Global.DrawingWrapper.DrawText("Waiting on Other Player To Connect", 50, 342, Color.Gold);
			Global.DrawingWrapper.FontEnd();
			if (showRemaining)
			{
				Global.DrawingWrapper.FontBegin("GeneralBoldFont");
				Global.DrawingWrapper.DrawText("Time Remaining:  " + timeRemaining.Seconds.ToString() + " seconds", 50, 365, Color.Gold);
				Global.DrawingWrapper.FontEnd();
			}
			Global.DrawingWrapper.SceneEnd();


			Application.DoEvents();
		}

		/// <summary>
		/// Gives seat 2 half the income of the ownable squares it holds at the start, with integer
		/// division. Squares paying 5, 5 and 3 give 13 / 2 = 6.
		/// </summary>
		private void _givePlayer2StartingMoney()
		{
			int startingMoneyToGive = 0;
			// Add up all player 2 owned cities and give 1/2 of that sum to player 2
			for (int x = 0; x < GameMap.NumCellsX; x++)
			{
				for (int y = 0; y < GameMap.NumCellsY; y++)
				{
					if (this.MyGameMap.gameMapTerrainSquares[x, y].TerrainType.CanBeOwned && this.MyGameMap.gameMapTerrainSquares[x, y].OwningPlayer == 2)
					{
						startingMoneyToGive += this.MyGameMap.gameMapTerrainSquares[x, y].TerrainType.Income;
					}
				}
			}

			Player.Players[2].GivePlayerMoney(startingMoneyToGive / 2, false);
		}

		/// <summary>
		/// Runs once at the end of the influence phase, after ownership changes are applied. It
		/// sets the buttons for a local or non-local seat, checks win conditions (or campaign
		/// triggers), queues the BeginTurn script for the turn number, queues PROCESSAI for AI
		/// seats, and resets the undo buffer.
		/// </summary>
		private void _handleBeginingOfTurnPhaseEffects()
		{
			InternetGameSettings.UpdateGameStateForNextAction();

			// Buttons
			if (ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local)
			{
				// A local seat gets End Turn, Concede and, depending on game type, Save or
				// Objectives.
				this._UIControls["ButtonEndTurn"].IsEnabled = true;
				this._UIControls["TopButtons3Concede"].IsEnabled = true;
				if (this._gameType == GameType.Skirmish)
				{
					this._UIControls["TopButtons2Save"].IsEnabled = true;
				}

				// Campaign Objectives toggle
				if (this._gameType == GameType.Campaign)
				{
					this._UIControls["TopButtons2Objectives"].IsEnabled = true;
				}
			}
			else
			{
				// A non-local seat loses End Turn, Concede and, in campaigns, Objectives; Save was
				// already disabled by _confirmEndTurnClick when the local seat ended its turn.
				this._UIControls["ButtonEndTurn"].IsEnabled = false;
				this._UIControls["TopButtons3Concede"].IsEnabled = false;

				// Campaign Objectives toggle
				if (this._gameType == GameType.Campaign)
				{
					this._UIControls["TopButtons2Objectives"].IsEnabled = false;
				}
			}
			
			if (this._myCampaignMission == null)
			{
				// Non-campaign games check the standard capitol and two-thirds city wins for both
				// seats.
				this.CheckForCapitolOrCityWin();
			}
			else
			{
				// Campaigns turn the same checks into script triggers for the current seat, with a
				// city fraction of 1.0. CheckForCityWin still requires more than one ownable
				// square.
				if (CheckForCapitolWin(this.CurrentPlayer.PlayerNumber, this._myGameMap.gameMapTerrainSquares))
				{
					Scripting.AddAnyActionsForTriggerToGameActionQueue("TakeEnemyCapitol", this.CurrentPlayer.PlayerNumber);
				}
				if (CheckForCityWin(this.CurrentPlayer.PlayerNumber, this._myGameMap.gameMapTerrainSquares, 1.0f))
				{
					Scripting.AddAnyActionsForTriggerToGameActionQueue("TakeAllCities", this.CurrentPlayer.PlayerNumber);
				}

				// Percentage-based campaign triggers are checked on top of the fixed ones.
				if (this._myCampaignMission != null)
					this._checkForCampaignCityWin();
			}

			// **IMPORTANT** Scripting BEGIN_TURN messgaes MUST OCCUR BEFORE ENEMY MOVES, AND ONLY ONCE
			Scripting.AddAnyActionsForTriggerToGameActionQueue("BeginTurn:" + ThisGame._turnNumber.ToString(), this.CurrentPlayer.PlayerNumber);

			if (this.CurrentPlayer.ThisPlayerType == Player.PlayerType.AI)
			{
					// Queued after the BeginTurn script actions, so scripted events of the turn
					// run before the AI thread starts.
					Scripting.AddActionsToGameActionQueue(new string[] { "PROCESSAI" });
			}

			// With the current snapshot cleared, the first snapshot of the turn has no
			// predecessor, so undo cannot return into the previous turn.
			_undoBufferNow = null;
			this.PopulateUndoBuffer();
		}

		/// <summary>
		/// Starts the animated turn change. It disables undo, holds the event queue, flashes the
		/// window when inactive, hands the mouse to EndTurnLeftClick (which makes _drawGraphics
		/// call _beginTurnDisplay each frame), and enters DarkenBoardFadeIn. Abilities expire for
		/// the seat whose turn is ending, since the toggle happens later in ChangePlayerLight.
		/// </summary>
		private void _beginNewTurn()
		{
			this._disableLocalUndoButton();

			Scripting.DismissTutorialHover(Scripting.TutorialHoverTypes.EndTurn, "");
			
			GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
			Global.MakeWindowFlashAndBeepIfNotActive();
			this.SetClickAction("EndTurnLeftClick");
			_currentPhaseEffectPhase = PhaseEffectPhases.DarkenBoardFadeIn;

			GameInProgress.ReduceDurationAndExpireAbilitiesForUnitsForPlayer(this.MyGameMap.gameMapUnits, _playersTurn);
			this._hasToggledTurn = false;
			this._actionStartTime = DateTime.Now;
		}

		/// <summary>
		/// Rebuilds the game from a save string. It reuses the parsed _gameState from
		/// GetGameSetupInfo when present, rejects other versions, replaces seats 1 and 2, clears
		/// and reloads units, replaces ownable squares, restores stats and script counters. It
		/// returns true only when it reaches the end. An exception midway is swallowed and returns
		/// false, and whatever was already replaced stays.
		/// </summary>
		private bool _resumeSavedGame(string gameState)
		{
			bool resumedGame = false;
			try
			{
				if (_gameState == null)
				{
					_gameState = new SavedGameState();

					// An empty string returns false without reading anything.
					if (gameState == "")
					{
						return resumedGame;
					}
					else
					{
						// ---- New Saved Game State 2.00 ------
						if (!_gameState.ReadGameState(gameState))
						{
							return resumedGame;
						}
					}
				}
				// Only the version string that GenerateGameState writes is accepted.
				if (_gameState.Game.Version != "2.00")
				{
					return resumedGame;
				}

				this._turnNumber = _gameState.Game.TurnNumber;
				this._playersTurn = _gameState.Game.PlayerTurn;
				// The stats' turn count follows the loaded turn number.
				ThisGame.GameStats.NumTurns = this._turnNumber;

				foreach (SavedGameState.PlayerInfo player in _gameState.Players)
				{
					int playerNum = player.Number;
					if (playerNum == 1 || playerNum == 2)
					{
						// Each saved seat becomes a new Player object with its color set, type,
						// money and race. Other code holding the old Player objects keeps those.
						Player.Players[playerNum] = new Player(player.Name, playerNum, this.MyModInfo.PlayerColors[player.TeamColorIndex], (Player.PlayerType)player.PlayerType, player.Money, (Race)Race.Races[player.Race]);
						Player.Players[playerNum].TimePlayedMilliseconds = player.TimePlayedMilliseconds;
						Player.Players[playerNum].TimePlayed = TimeSpan.FromMilliseconds(player.TimePlayedMilliseconds);
					}
				}

				// Restarts the turn clock, so time spent loading is not counted.
				_turnStartTime = DateTime.Now;

				// Clear out all units
				for (int y = 0; y < 15; y++)
				{
					// Clears a fixed 15x15 region before saved units are placed.
					for (int x = 0; x < 15; x++)
					{
						this.MyGameMap.gameMapUnits[x, y] = null;
					}
				}

				// Load in the units
				foreach (SavedGameState.UnitInfo unitState in _gameState.Units)
				{
					SavedGameState.UnitInfo unitInfo = unitState;
					// Get the unit type
					UnitType myUnitType = null;
					// A unit type is found by race ID and image index, first match wins; a save
					// naming an unknown pair stops the load with false.
					foreach (UnitType unitType in UnitType.UnitTypes.Values)
					{
						if (unitType.Race.ID == unitInfo.Race && unitType.UnitImageNum == unitInfo.UnitIndex)
						{
							myUnitType = unitType;
							break;
						}
					}
					if (myUnitType == null)
					{
						return resumedGame;
					}

					// Set up the unit
					int x2 = unitInfo.Location.X;
					int y2 = unitInfo.Location.Y;
					// Units are recreated by type and owner, then get their saved HP and spent
					// flag.
					this.MyGameMap.gameMapUnits[x2, y2] = new Unit(myUnitType, x2, y2, unitInfo.Owner);
					this.MyGameMap.gameMapUnits[x2, y2].CurrentHP = unitInfo.CurrentHP;
					this.MyGameMap.gameMapUnits[x2, y2].IsSpent = unitInfo.IsSpent;
					// Add any status effects
					if (unitInfo.StatusEffects.Length > 0)
					{
						foreach (SavedGameState.StatusEffect unitAbility in unitInfo.StatusEffects)
						{
							// Empty ability names are skipped; each remaining one is added back
							// with its saved duration.
							if (unitAbility.Ability != null && unitAbility.Ability != "")
							{
								this.MyGameMap.gameMapUnits[x2, y2].AddStatusEffectToUnit(unitAbility.Ability, unitAbility.Duration);
							}
						}
					}
				}

				// Load in the ownables
				foreach (SavedGameState.OwnableInfo ownableInfo in _gameState.Ownables)
				{
                    SavedGameState.OwnableInfo tmpOwnableInfo = ownableInfo;
					// Each saved ownable replaces the square object at its cell with a new one of
					// the saved terrain type, carrying owner, resistance and the player taking it
					// over.
					if (tmpOwnableInfo.TerrainType != null && tmpOwnableInfo.TerrainType != "")
					{
                        int x = tmpOwnableInfo.Location.X;
                        int y = tmpOwnableInfo.Location.Y;
                        TerrainSquare terrainSquare = new TerrainSquare((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[tmpOwnableInfo.TerrainType], x, y);
                        terrainSquare.OwningPlayer = tmpOwnableInfo.Owner;
                        terrainSquare.CurrentResistance = tmpOwnableInfo.CurrentResistance;
                        terrainSquare.PlayerTakingOver = tmpOwnableInfo.PlayerInfluencing;
                        this.MyGameMap.gameMapTerrainSquares[x, y] = terrainSquare;
					}
				}

				// Load in the game stats
				for (int p = 1; p <= 2; p++)
				{
					SavedGameState.PlayerStatsForTurn[] tsI = null;
					if (p == 1)
					{
						tsI = _gameState.Player1TurnStats;
					}
					else if (p == 2)
					{
						tsI = _gameState.Player2TurnStats;
					}

					if (tsI != null && tsI.Length > 0)
					{
						// Make a new turn stat structure of the correct length
						PlayerStatsForTurn[] tsF = new PlayerStatsForTurn[tsI.Length + 1];

						// The new stats array is one slot longer than the saved list: with 4 saved
						// entries there are 5, the first 4 copied and the last a fresh entry.
						for (int i = 0; i < tsF.Length; i++)
						{
							tsF[i] = new PlayerStatsForTurn(i, p);

							if (i < tsF.Length - 1)
							{
								tsF[i].DamageDealt = tsI[i].DamageDealt;
								tsF[i].DamageHealed = tsI[i].DamageHealed;
								tsF[i].CitiesOwned = tsI[i].CitiesOwned;
								tsF[i].MoneyEarned = tsI[i].MoneyEarned;
								tsF[i].MoneySpent = tsI[i].MoneySpent;
								tsF[i].NumberOfUnits = tsI[i].NumberOfUnits;
								tsF[i].UnitsBuilt = tsI[i].UnitsBuilt;
								tsF[i].UnitsLost = tsI[i].UnitsLost;
								tsF[i].ValueOfUnits = tsI[i].ValueOfUnits;
							}
						}

						ThisGame.GameStats.PlayerStats[p].TurnStats = tsF;
					}
				}

				// Load in the scripts occurance counts
				if (this.MyCampaignMission != null && _gameState.ScriptCounters.Length == this.MyCampaignMission.Scripts.Length)
				{
					// Script counters are restored only when the save has exactly as many as the
					// mission has scripts, and then by position.
					for (int i = 0; i < this.MyCampaignMission.Scripts.Length; i++)
					{
						this.MyCampaignMission.Scripts[i].OccuranceCount = _gameState.ScriptCounters[i];
					}
				}

				resumedGame = true;
			}
			catch
			{

			}

			// Runs whether or not the load succeeded, so HasHadAUnit reflects whatever units are
			// now on the board.
			this._flagAnyPlayersWithUnits();

			// Clears the static cache, so the next load parses its own string.
			_gameState = null;

			return resumedGame;
		}

		/// <summary>
		/// Shown while waiting for the peer's end-of-turn confirmation. The overlay's alpha is 128
		/// times the darkening ramp, so at 0.5 it is 64.
		/// </summary>
		private void _showWaitingOnEndTurnConfirmationDisplay()
		{
			this._updateScreenDarkening();

			Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.Black.ToArgb(), (int)(128 * this._percentageOfScreenDarkening));
			Global.DrawingWrapper.FontBegin("GeneralBoldFont");
			Global.DrawingWrapper.DrawText("Waiting on other player to confirm End of Turn", 320, 275, Color.White);
			Global.DrawingWrapper.FontEnd();
		}

		/// <summary>
		/// These wrappers feed the live map and current seat to the static builders that
		/// ApplyNewTurnToGameState also uses.
		/// </summary>
		private Unit[] _generateListOfUnitsToUnspend()
		{
			return GenerateListOfUnitsToUnspend(this.MyGameMap.gameMapUnits, this._playersTurn);
		}

		private object[] _generateListOfIncomeInstances()
		{
			return GenerateListOfIncomeInstances(this.MyGameMap.gameMapTerrainSquares, this.MyGameMap.gameMapUnits, this._playersTurn);
		}

		private object[] _generateListofHealingInstances()
		{
			return GenerateListofHealingInstances(this.MyGameMap.gameMapTerrainSquares, this.MyGameMap.gameMapUnits, this._playersTurn);
		}
		
		private object[] _generateListOfInfluenceInstances()
		{
			return GenerateListOfInfluenceInstances(this._myGameMap.gameMapTerrainSquares, this.MyGameMap.gameMapUnits, this._playersTurn);
		}
		
		/// <summary>
		/// Steady half-dark overlay (alpha 128) with the seat light on top, drawn at the start of
		/// each middle phase frame.
		/// </summary>
		private void _darkenForBeginningOfTurn()
		{
			Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.Black.ToArgb(), 128);
			Player.DrawPlayerLight();
		}
		
		/// <summary>
		/// Adds the time since the last turn change to the current seat, except before the first
		/// turn, and always restarts the clock. When called before the toggle it charges the seat
		/// whose turn is ending.
		/// </summary>
		private void _calculateThisPlayersTurnDuration()
		{
			if (this._playersTurn != 0)
			{
				TimeSpan duration = DateTime.Now - this._turnStartTime;
				this.CurrentPlayer.TimePlayedMilliseconds += duration.TotalMilliseconds;
				this.CurrentPlayer.TimePlayed = this.CurrentPlayer.TimePlayed.Add(duration);
			}
			this._turnStartTime = DateTime.Now;
		}
		
		/// <summary>
		/// Steps the turn-change animation one frame. Each case measures time since
		/// _actionStartTime; when its part finishes it applies its game effect, builds the next
		/// phase's list, resets the clock, and calls itself again so the next phase draws in the
		/// same frame. The final fade-out releases the mouse and the event queue.
		/// </summary>
		private void _beginTurnDisplay()
		{
			const float animTime = 1000.0f;
			string text = "";	// temp for turn end splash
			string[] args = new string[0];	// temp for turn end splash
			float percentIntoAnimation = 0;		// temp for turn end splash
			TimeSpan ts;
			int numFramesIntoAnim = 0;	// temp for unit unspending
			float percentIntoState;	// temp for everything

			this._nowTime = DateTime.Now;
			// Elapsed time in the current phase; the cases below reduce it by the sub-steps that
			// have finished.
			this._timespan = new TimeSpan(this._nowTime.Ticks - this._actionStartTime.Ticks);

			switch (this._currentPhaseEffectPhase)
			{
				#region Darken Board
				case PhaseEffectPhases.DarkenBoardFadeIn:
					{
						// Darkening rises from 0 to 1 over 0.2 s; a full ramp moves on to the seat
						// change.
						this._updateScreenDarkening();
						if (this._percentageOfScreenDarkening >= 1)
						{
							this._currentPhaseEffectPhase = PhaseEffectPhases.ChangePlayerLight;
							this._actionStartTime = DateTime.Now;
							this._beginTurnDisplay();
						}
						else
						{
							Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.Black.ToArgb(), (int)(128 * this._percentageOfScreenDarkening));
							Player.DrawPlayerLight();
						}

						break;
					}
				#endregion

				#region Change Player Light
				case PhaseEffectPhases.ChangePlayerLight:
					{
						// Add a small hack to ensure there is a second where only the dark background is displayed (the constructor apparently takes slightly less time to compute on some systems)
						if (this._timespan.TotalSeconds >= 1.4f)
						{
							// The seat may already have been toggled by the 1200 ms branch below;
							// _hasToggledTurn keeps it to once.
							if (!this._hasToggledTurn)
							{
								if (this._playersTurn == 0)
								{
									this._gameStartTime = DateTime.Now;
								}

								// This will be the previous player's turn since it needs to be toggled
								this._calculateThisPlayersTurnDuration();

								// Seat 0 or 2 starts a new round: the ending turn's stats are
								// filled, seat 1 takes over, the turn number rises and a stats
								// slot is added. Seat 1 simply passes to seat 2.
								if (this._playersTurn == 0 || this._playersTurn == 2)
								{
									this._computeEndOfTurnStats(this._turnNumber);
									this._playersTurn = 1;
									this._turnNumber++;
									this._gameStats.AddTurnToPlayerStats();
								}
								else
								{
									this._playersTurn = 2;
								}
								this.MyGameMap.SelectPlayerCapitol(this.CurrentPlayer.PlayerNumber);

								this._hasToggledTurn = true;
							}

							// The unspend list is built after the toggle, so it holds the incoming
							// seat's units.
							this._unitsToUnspend = this._generateListOfUnitsToUnspend();
							this._unitsUnspent = new bool[this._unitsToUnspend.Length];
							for (int i = 0; i < this._unitsUnspent.Length; i++)
							{
								this._unitsUnspent[i] = false;
							}
							this._currentPhaseEffectPhase = PhaseEffectPhases.UnspendPhase;
							this._actionStartTime = DateTime.Now;
							this._beginTurnDisplay();
						}
						else
                        {
							Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.Black.ToArgb(), 128);
							// playerWithLight is the seat whose turn is ending and playerNum the
							// incoming one. Before the first turn CurrentPlayer has number 0,
							// which is treated as seat 2 handing over to seat 1.
							int playerWithLight = this.CurrentPlayer.PlayerNumber;
							int playerNum = 2;
							if (playerWithLight == 2)
							{
								playerNum = 1;
							}
							if (playerWithLight == 0)
							{
								playerWithLight = 2;
								playerNum = 1;
							}

							this._timespan = new TimeSpan(this._nowTime.Ticks - this._actionStartTime.Ticks);

							// The turn number has not risen yet, so a round starting with seat 1
							// shows one more: seat 2 ending turn 3 announces "Round 4".
							int roundNum = this._turnNumber;
							if (playerNum == 1)
							{
								roundNum++;
							}
							string endTurnMessage = "Round " + roundNum.ToString();
							string startTurnMessage = Player.Players[playerNum].Name + "'s Turn";
							Color textColor = Player.Players[playerNum].PlayerColor[3];
							int textWidth = 300;

							// For about the first second both lines drop from y -80 and -40 toward
							// 260 and 300: at 500 ms the factor is about 0.5, giving y 90 and 130.
							// The next 200 ms fade them out in place.
							percentIntoAnimation = (float)this._timespan.TotalMilliseconds / (animTime + 0.2f);
							if (percentIntoAnimation <= 1.0f)
							{
								Global.DrawingWrapper.FontBegin("StatIconValueFont");
								Global.DrawingWrapper.DrawText(endTurnMessage, (800 - textWidth) / 2, -80 + (int)(340 * percentIntoAnimation), textWidth, Color.White, FontHandler.TextAlign.Center);
								Global.DrawingWrapper.DrawText(startTurnMessage, (800 - textWidth) / 2, -40 + (int)(340 * percentIntoAnimation), textWidth, textColor, FontHandler.TextAlign.Center);
								Global.DrawingWrapper.FontEnd();
							}
							else
							{
                                percentIntoAnimation = ((float)this._timespan.TotalMilliseconds - (animTime + 0.2f)) / 200f;
								if (percentIntoAnimation <= 1.0f)
								{
									Global.DrawingWrapper.FontBegin("StatIconValueFont");
									Global.DrawingWrapper.DrawText(endTurnMessage, (800 - textWidth) / 2, 260, textWidth, Color.FromArgb(255 - (int)(percentIntoAnimation * 255), Color.White), FontHandler.TextAlign.Center);
									Global.DrawingWrapper.DrawText(startTurnMessage, (800 - textWidth) / 2, 300, textWidth, Color.FromArgb(255 - (int)(percentIntoAnimation * 255), textColor), FontHandler.TextAlign.Center);
									Global.DrawingWrapper.FontEnd();
								}
							}

							// The light shows the outgoing seat for the first 200 ms, changes over
							// the next second, and from 1200 ms the turn toggles and the new light
							// is drawn.
							if (this._timespan.TotalMilliseconds < 200)
							{
								percentIntoAnimation = (float)this._timespan.TotalMilliseconds / 200f;
								Player.DrawPlayerLight();
							}
							else
							{
								if (percentIntoAnimation > 1.0f)
								{
									percentIntoAnimation = 1.0f;
								}

								if (this._timespan.TotalMilliseconds >= 1200)
								{
									if (!this._hasToggledTurn)
									{
										if (this._playersTurn == 0)
										{
											this._gameStartTime = DateTime.Now;
										}

										// This will be the previous player's turn since it needs to be toggled
										this._calculateThisPlayersTurnDuration();

										if (this._playersTurn == 0 || this._playersTurn == 2)
										{
											this._computeEndOfTurnStats(this._turnNumber);
											this._playersTurn = 1;
											this._turnNumber++;
											this._gameStats.AddTurnToPlayerStats();
										}
										else
										{
											this._playersTurn = 2;
										}
										this.MyGameMap.SelectPlayerCapitol(this.CurrentPlayer.PlayerNumber);

										this._hasToggledTurn = true;
									}

									// After the toggle, the remaining time past 1200 ms becomes
									// the animation factor, capped at 1.
									this._timespan = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - 1200));
									percentIntoAnimation = (float)this._timespan.TotalMilliseconds / 1000;
									if (percentIntoAnimation > 1.0f)
									{
										percentIntoAnimation = 1.0f;
									}
									Player.DrawPlayerLight();
								}
								else
								{
									this._timespan = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - 200));
									percentIntoAnimation = (float)this._timespan.TotalMilliseconds / 1000;
									if (percentIntoAnimation > 1.0f)
									{
										percentIntoAnimation = 1.0f;
									}

									float pixelsToMoveToLeft = 6;
									// The outgoing light zooms from 1x to 6x. At factor 0.5 the
									// scale is 3.5, and the box is shifted by ((3.5 - 1) / 2) × 35
									// = 43 pixels to keep it centered on the light.
									float overshootMoveOutPercent = (pixelsToMoveToLeft - 1) * percentIntoAnimation + 1;
									int radiusOfLightSquare = 35;
									int halfOfAdjustmentValue = (int)(((overshootMoveOutPercent - 1) / 2) * radiusOfLightSquare);	// To account for zooming the box around the cell number

									// The outgoing light's blend runs 0.2 ahead of the factor and
									// its fade 0.075 behind, both clamped to [0, 1], so the color
									// change starts before the zoomed box fades.
									float currentCellFade = percentIntoAnimation + 0.2f;
									if (currentCellFade > 1)
									{
										currentCellFade = 1.0f;
									}
									float nextCellFade = percentIntoAnimation - 0.075f;
									if (nextCellFade < 0)
									{
										nextCellFade = 0;
									}
									// Change out the cell behind it (underneath)
									Global.DrawingWrapper.SpriteBegin("CurrentPlayerLight");
									Global.DrawingWrapper.DrawSprite(overshootMoveOutPercent, 0.0f, TeamColorLightLeft - halfOfAdjustmentValue, TeamColorLightTop - halfOfAdjustmentValue, Color.FromArgb((int)(255 * (1f - nextCellFade)), Global.AverageTwoColorsWithPercent(Player.Players[playerWithLight].PlayerColor[2], Player.Players[playerNum].PlayerColor[2], 1f - currentCellFade)));
									Global.DrawingWrapper.SpriteEnd();

									// Current cell
									Global.DrawingWrapper.SpriteBegin("CurrentPlayerLight");
									Global.DrawingWrapper.DrawSprite(1f, 0.0f, TeamColorLightLeft, TeamColorLightTop, Global.AverageTwoColorsWithPercent(Player.Players[playerWithLight].PlayerColor[2], Player.Players[playerNum].PlayerColor[2], 1f - percentIntoAnimation));
									Global.DrawingWrapper.SpriteEnd();

									// Number in it
									int turnNum = this.TurnNumber;
									// Turn 0 is shown as 1, so the light never shows a zero before
									// the first toggle.
									if (turnNum == 0)
									{
										turnNum = 1;
									}
									Global.DrawingWrapper.FontBegin("CardNameFont");
									Global.DrawingWrapper.DrawText(turnNum.ToString(), TeamColorLightLeft, TeamColorLightTop + 5, radiusOfLightSquare, Global.AverageTwoColorsWithPercent(Global.AverageTwoColorsWithPercent(Player.Players[playerWithLight].PlayerColor[2], Player.Players[playerNum].PlayerColor[2], 1f - percentIntoAnimation), Color.White, Player.PlayerNameFade), FontHandler.TextAlign.Center);
									Global.DrawingWrapper.FontEnd();
								}
							}
						}
						break;
					}
				#endregion

				#region Unspend Phase
				// Lasts 0.6 s, or ends at once with no units to unspend. For the first 200 ms the
				// units' sprites fade in over the board, from 200 ms the units are unspent and
				// drawn fully, and from 400 ms the sprites fade out.
				case PhaseEffectPhases.UnspendPhase:
					{
						int numUnitsToUnspend = this._unitsToUnspend.Length;
						if (numUnitsToUnspend == 0 || this._timespan.TotalSeconds >= 0.6f)
						{
							// Any unit not yet unspent when the phase ends is unspent now, so a
							// skipped frame cannot miss one.
							for (int i = this._unitsToUnspend.Length - 1; i >= 0; i--)
							{
								if (!this._unitsUnspent[i])
								{
									this._unitsToUnspend[i].Unspend();
									this._unitsUnspent[i] = true;
								}
							}
							this._currentPhaseEffectPhase = PhaseEffectPhases.IncomePhase;
							this._actionStartTime = DateTime.Now;
							// The income list is built after unspending, for the incoming seat.
							this._incomeInstances = this._generateListOfIncomeInstances();
							this._incomeIsPaid = new bool[this._incomeInstances.Length];
							for (int i = 0; i < this._incomeIsPaid.Length; i++)
							{
								this._incomeIsPaid[i] = false;
							}
							this._unitsToUnspend = null;

							this._beginTurnDisplay();
						}
						else
						{
							this._darkenForBeginningOfTurn();

							if (this._timespan.TotalSeconds >= 0.4f)
							{
								// unspent
								ts = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - 400));
								percentIntoAnimation = (float)ts.TotalMilliseconds / 200f;

								for (int i = 0; i < this._unitsToUnspend.Length; i++)
								{
									if (!this._unitsUnspent[i])
									{
										this._unitsToUnspend[i].Unspend();
										this._unitsUnspent[i] = true;
									}
								}

								for (int i = 0; i < this._unitsToUnspend.Length; i++)
								{
									// Tile index = UnitImageNum × 2 + IdleFrame: image 3 with idle
									// frame 1 draws tile 7. Units of even-numbered seats are drawn
									// mirrored.
									numFramesIntoAnim = this._unitsToUnspend[i].UnitType.UnitImageNum * 2;
									numFramesIntoAnim += this.IdleFrame;
									float flipX = 1;
									if (this._unitsToUnspend[i].PlayerNum % 2 == 0)
									{
										flipX = -1;
									}
									Global.DrawingWrapper.SpriteBegin("UnitTiles_" + this._unitsToUnspend[i].UnitType.Race.ID + "_Player" + this._unitsToUnspend[i].PlayerNum.ToString());
									Global.DrawingWrapper.DrawSpriteTile(numFramesIntoAnim, flipX, GameMap.GetXMapLocationForMapCell(this._unitsToUnspend[i].XLocation),
																		 GameMap.GetYMapLocationForMapCell(this._unitsToUnspend[i].YLocation), Color.White.ToArgb(), (int)(255 * (1 - percentIntoAnimation)));
									Global.DrawingWrapper.SpriteEnd();
								}
							}
							else if (this._timespan.TotalMilliseconds < 200)
							{
								percentIntoAnimation = (float)this._timespan.TotalMilliseconds / 200;

								for (int i = 0; i < this._unitsToUnspend.Length; i++)
								{
									numFramesIntoAnim = this._unitsToUnspend[i].UnitType.UnitImageNum * 2;
									numFramesIntoAnim += this.IdleFrame;
									float flipX = 1;
									if (this._unitsToUnspend[i].PlayerNum % 2 == 0)
									{
										flipX = -1;
									}
									Global.DrawingWrapper.SpriteBegin("UnitTiles_" + this._unitsToUnspend[i].UnitType.Race.ID + "_Player" + this._unitsToUnspend[i].PlayerNum.ToString());
									Global.DrawingWrapper.DrawSpriteTile(numFramesIntoAnim, flipX, GameMap.GetXMapLocationForMapCell(this._unitsToUnspend[i].XLocation),
																		 GameMap.GetYMapLocationForMapCell(this._unitsToUnspend[i].YLocation), Color.White.ToArgb(), (int)(255 * percentIntoAnimation));
									Global.DrawingWrapper.SpriteEnd();
								}
							}
							else
							{
								for (int i = 0; i < this._unitsToUnspend.Length; i++)
								{
									if (!this._unitsUnspent[i])
									{
										this._unitsToUnspend[i].Unspend();
										this._unitsUnspent[i] = true;
									}
								}

								for (int i = 0; i < this._unitsToUnspend.Length; i++)
								{
									numFramesIntoAnim = this._unitsToUnspend[i].UnitType.UnitImageNum * 2;
									numFramesIntoAnim += this.IdleFrame;
									float flipX = 1;
									if (this._unitsToUnspend[i].PlayerNum % 2 == 0)
									{
										flipX = -1;
									}
									Global.DrawingWrapper.SpriteBegin("UnitTiles_" + this._unitsToUnspend[i].UnitType.Race.ID + "_Player" + this._unitsToUnspend[i].PlayerNum.ToString());
									Global.DrawingWrapper.DrawSpriteTile(numFramesIntoAnim, flipX, GameMap.GetXMapLocationForMapCell(this._unitsToUnspend[i].XLocation),
																		 GameMap.GetYMapLocationForMapCell(this._unitsToUnspend[i].YLocation), Color.White.ToArgb(), 255);
									Global.DrawingWrapper.SpriteEnd();
								}
							}
						}
						break;
					}
				#endregion

				#region Income Phase
				// Shows each income for 0.7 s, paying it as soon as its slot starts; three incomes
				// take 2.1 s. When time runs out, or the list is empty, any unpaid income is paid
				// and healing begins.
				case PhaseEffectPhases.IncomePhase:
					{
						int numIncomes = this._incomeInstances.Length;
						if (numIncomes == 0 || this._timespan.TotalSeconds >= (numIncomes / 1.0f * 0.7f))
						{
							for (int i = 0; i < this._incomeIsPaid.Length; i++)
							{
								if (!this._incomeIsPaid[i])
								{
									text = (string)this._incomeInstances[i];
									args = text.Split('|');
									Player.Players[this._playersTurn].GivePlayerMoney(int.Parse(args[2], Global.NumFormatInfo), true);
									this._incomeIsPaid[i] = true;
								}
							}
							this._currentPhaseEffectPhase = PhaseEffectPhases.HealingPhase;
							this._actionStartTime = DateTime.Now;
							this._incomeInstances = null;
							this._incomeIsPaid = null;
							this._healingInstances = this._generateListofHealingInstances();
							this._healingInstanceUnitHasBeenHealed = new bool[this._healingInstances.Length];
							for (int i = 0; i < this._healingInstances.Length; i++)
							{
								this._healingInstanceUnitHasBeenHealed[i] = false;
							}
							this._healingPhaseUnitToHeal = 0;
							this._beginTurnDisplay();
						}
						else
						{
							this._darkenForBeginningOfTurn();

							int currentIndex = (int)(this._timespan.TotalSeconds / 0.7f);	// since income happens at the beginning of each income, we can just do this cast before using it
							text = (string)this._incomeInstances[currentIndex];
							args = text.Split('|');

							if (!this._incomeIsPaid[currentIndex])
							{
								Player.Players[this._playersTurn].GivePlayerMoney(int.Parse(args[2], Global.NumFormatInfo), true);
								this._incomeIsPaid[currentIndex] = true;
							}

							// Time inside the current slot: at 1.5 s the index is 2 and 1500 -
							// 1400 = 100 ms, so the text is about 14% through its rise.
							this._timespan = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - 700 * currentIndex));
							percentIntoState = (float)this._timespan.TotalMilliseconds / 700;

							this._drawIncomeAtLocation(int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo), int.Parse(args[2], Global.NumFormatInfo), percentIntoState, Player.Players[this._playersTurn].PlayerColor[3]);
						}
						break;
					}
				#endregion

				#region Remove Healing Phase
				// Plays each heal for (0.2 + 0.2 × |amount|) s, so 3 HP takes 800 ms. The first
				// 200 ms swap the highlight from the previous unit to this one, then the HP bar
				// counts one point per 200 ms. After the last entry a 200 ms fade plays, then
				// every heal is applied, units left at 0 HP die, and influence begins.
				case PhaseEffectPhases.HealingPhase:
					{
						int numHealings = this._healingInstances.Length;
						// Clamped copy of the cursor for reading the entry once the cursor has
						// passed the last one.
						int _adjustedHealingPhaseUnitToHeal = this._healingPhaseUnitToHeal;
						if (this._healingPhaseUnitToHeal >= numHealings)
						{
							_adjustedHealingPhaseUnitToHeal = numHealings - 1;
						}
						if (numHealings > 0)
						{
							text = (string)this._healingInstances[_adjustedHealingPhaseUnitToHeal];
							args = text.Split('|');
							int healAmount = int.Parse(args[2], Global.NumFormatInfo);
							int movementTime = (int)((0.2f + 0.2f * Math.Abs(healAmount)) * 1000);

							// When an entry's time is used up the cursor moves on and the clock
							// restarts; the heal itself is applied at the start of the next entry.
							if (this._timespan.TotalMilliseconds > movementTime && this._healingPhaseUnitToHeal < numHealings)
							{
								this._healingPhaseUnitToHeal++;
								this._actionStartTime = DateTime.Now;
                                this._timespan = new TimeSpan(0);
								percentIntoState = 0;
							}
						}

						if (numHealings == 0 || (this._healingPhaseUnitToHeal >= numHealings && this._timespan.TotalMilliseconds > 200))
						{
							if (numHealings > 0)
							{
								for (int i = 0; i < this._healingInstances.Length; i++)
								{
									text = (string)this._healingInstances[i];
									args = text.Split('|');
									if (!this._healingInstanceUnitHasBeenHealed[i])
									{
										if (!this._healingInstanceUnitHasBeenHealed[i])
										{
											this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].HealDamage(int.Parse(args[2], Global.NumFormatInfo));
											this._healingInstanceUnitHasBeenHealed[i] = true;
										}
									}
									// Deaths are checked for every entry, and the null check skips
									// cells whose unit has already been removed.
									if (this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)] != null && !(this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].CurrentHP > 0))
									{
										Unit dyingUnit = this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)];
										dyingUnit.Kill(this.MyGameMap.gameMapUnits);
										Unit.HandleUnitDeathForGameInProgress(dyingUnit, this);
									}
								}
							}
							this._currentPhaseEffectPhase = PhaseEffectPhases.InfluencePhase;
							this._actionStartTime = DateTime.Now;
							this._healingInstances = null;
							this._healingInstanceUnitHasBeenHealed = null;
							this._influenceInstances = this._generateListOfInfluenceInstances();
							this._influencePhaseCityToInfluence = 0;
							this._influenceInstanceHasBeenProcessed = new bool[this._influenceInstances.Length];
							for (int i = 0; i < this._influenceInstances.Length; i++)
							{
								this._influenceInstanceHasBeenProcessed[i] = false;
							}
							this._beginTurnDisplay();
						}
						else
						{
							this._darkenForBeginningOfTurn();

							// After the last entry its heal is applied once and its highlight
							// fades back to half dark over 200 ms.
							if (this._healingPhaseUnitToHeal >= numHealings)
							{
								text = (string)this._healingInstances[this._healingInstances.Length - 1];
								args = text.Split('|');
								if (!this._healingInstanceUnitHasBeenHealed[numHealings - 1])
								{
									this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].HealDamage(int.Parse(args[2], Global.NumFormatInfo));
									this._healingInstanceUnitHasBeenHealed[numHealings - 1] = true;
								}

								percentIntoState = (float)this._timespan.TotalMilliseconds / 200;

								this.MyGameMap.DrawUnitTileWithHPBar(int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo), Color.Black, 0.5f * percentIntoState);
							}
							else
							{
								text = (string)this._healingInstances[this._healingPhaseUnitToHeal];
								args = text.Split('|');

								// First 200 ms of an entry: the current unit's overlay lightens
								// from 0.5 to 0 while the previous unit gets its heal and darkens
								// back.
								if (this._timespan.TotalMilliseconds < 200)
								{
									percentIntoState = (float)this._timespan.TotalMilliseconds / 200;

									this.MyGameMap.DrawUnitTileWithHPBar(int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo), Color.Black, 0.5f - 0.5f * percentIntoState);

									if (this._healingPhaseUnitToHeal != 0)
									{
										text = (string)this._healingInstances[this._healingPhaseUnitToHeal - 1];
										args = text.Split('|');
										if (!this._healingInstanceUnitHasBeenHealed[this._healingPhaseUnitToHeal - 1])
										{
											this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].HealDamage(int.Parse(args[2], Global.NumFormatInfo));
											this._healingInstanceUnitHasBeenHealed[this._healingPhaseUnitToHeal - 1] = true;
										}

										percentIntoState = (float)this._timespan.TotalMilliseconds / 200;

										this.MyGameMap.DrawUnitTileWithHPBar(int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo), Color.Black, 0.5f * percentIntoState);
									}
								}
								else if (this._timespan.TotalMilliseconds < (0.2f + 0.2f * Math.Abs(int.Parse(args[2], Global.NumFormatInfo))) * 1000)
								{
									// The displayed HP counts toward the target one point per 200
									// ms after the first 200: heal +3 at 700 ms shows CurrentHP +
									// 2. CurrentHP is still the value before this heal.
									percentIntoState = (float)this._timespan.TotalMilliseconds / 200;

									int hitPoints = this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].CurrentHP;
									int affectedHitPoints = (int)((this._timespan.TotalMilliseconds - 200.0f) / 200f);
									if (int.Parse(args[2], Global.NumFormatInfo) < 0)
									{
										affectedHitPoints = 0 - affectedHitPoints;
									}
									hitPoints += affectedHitPoints;

									this.MyGameMap.DrawUnitTileWithHPBar(int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo), Color.White, 0.0f, hitPoints);

									// While the current unit counts, the previous unit is removed
									// if its heal left it at 0 HP.
									if (this._healingPhaseUnitToHeal != 0)
									{
										text = (string)this._healingInstances[this._healingPhaseUnitToHeal - 1];
										args = text.Split('|');

										if (this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)] != null && !(this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].CurrentHP > 0))
										{
											Unit dyingUnit = this.MyGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)];
											dyingUnit.Kill(this.MyGameMap.gameMapUnits);
											Unit.HandleUnitDeathForGameInProgress(dyingUnit, this);
										}
									}
								}
							}
						}
						break;
					}
				#endregion


				#region Influence Control
				// Plays each influence entry for 0.2 s plus 0.05 s per point. Entries that are not
				// restorations add a drain, where the display refills to full, when someone else
				// is taking the square and it is below full; a replenish for flips; and 700 ms for
				// income. Amount 4 on a square at 6 of 10 taken by the other seat, without flip or
				// income, lasts 400 + 200 = 600 ms.
				case PhaseEffectPhases.InfluencePhase:
					{
						int numInfluences = this._influenceInstances.Length;
						int _adjustedInfluencePhaseCityToInfluence = this._influencePhaseCityToInfluence;
						TerrainSquare influenceControl = null;
						Unit unit = null;
						int ownedCityTransferAdjustment = 0;

						if (numInfluences > 0)
						{
							if (this._influencePhaseCityToInfluence >= numInfluences)
							{
								_adjustedInfluencePhaseCityToInfluence = numInfluences - 1;
							}

							text = (string)this._influenceInstances[_adjustedInfluencePhaseCityToInfluence];
							args = text.Split('|');
							int influenceAmount = int.Parse(args[2], Global.NumFormatInfo);
							int movementTime = 0;

							movementTime = (int)((0.2f + 0.05f * influenceAmount) * 1000);

							// A restoration (isNewOwnership true) uses only the base time.
							if (!bool.Parse(args[3]))
							{
								if (this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].PlayerTakingOver != this.PlayersTurn &&
									!(this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].TerrainType.Resistance == this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].CurrentResistance))
								{
									movementTime += (int)(0.05f * (this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].TerrainType.Resistance - this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].CurrentResistance) * 1000);
								}
								if (bool.Parse(args[4]))
								{
									movementTime += (int)(0.05f * this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].TerrainType.Resistance * 1000);
								}

								// In the case of OwnedCityTransfer, we need a little extra time added in to the timing so I make an adjustment here
								if (int.Parse(args[5], Global.NumFormatInfo) > 0)
								{
									movementTime += 700;
								}
							}

							// A finished entry moves the cursor and restarts the clock;
							// HandleInfluence for it runs at the start of the next entry.
							if (this._timespan.TotalMilliseconds > movementTime)
							{
								this._influencePhaseCityToInfluence++;
								this._actionStartTime = DateTime.Now;
                                this._timespan = new TimeSpan(0);
								percentIntoState = 0;
							}
						}

						// The phase ends once the cursor reaches the count and 200 more ms pass,
						// or at once with no entries. Entries still unprocessed are applied in
						// reverse index order, unit generators run, and the turn-start checks in
						// _handleBeginingOfTurnPhaseEffects run before the fade-out.
						if (numInfluences == 0 || (this._influencePhaseCityToInfluence == numInfluences && this._timespan.TotalMilliseconds > 200) || this._influencePhaseCityToInfluence > numInfluences)
						{
							for (int i = this._influenceInstances.Length - 1; i >= 0; i--)
							{
								if (!this._influenceInstanceHasBeenProcessed[i])
								{
									text = (string)this._influenceInstances[i];
									args = text.Split('|');
									influenceControl = this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)];
									unit = this.MyGameMap.gameMapUnits[influenceControl.XCellLocation, influenceControl.YCellLocation];

									influenceControl.HandleInfluence(unit, this._playersTurn);

									if (int.Parse(args[5], Global.NumFormatInfo) > 0)
									{
										Player.Players[this._playersTurn].GivePlayerMoney(int.Parse(unit.GetParameterForAbilityComponent("UnownedTerrainIncome", 1), Global.NumFormatInfo) * unit.Influence, true);
									}

									this._influenceInstanceHasBeenProcessed[i] = true;
								}
							}
							
							// Generators run after all ownership changes, so squares won this turn
							// can already generate for their new owner.
							GameInProgress.CheckForUnitGeneratorTerrainAbility(this.MyGameMap.gameMapTerrainSquares, ref this._myGameMap.gameMapUnits, this._playersTurn);

							this._handleBeginingOfTurnPhaseEffects();	// Must be done at a specific spot after CheckForUnitGeneratorTerrainAbility so as not to get cities vs income linked yet
							this._currentPhaseEffectPhase = PhaseEffectPhases.DarkenBoardFadeOut;
							this._actionStartTime = DateTime.Now;
							this._influenceInstances = null;
							this._influenceInstanceHasBeenProcessed = null;
							this._influencePhaseCityToInfluence = 0;
							this._beginTurnDisplay();
						}
						else
						{
							this._darkenForBeginningOfTurn();
							text = (string)this._influenceInstances[_adjustedInfluencePhaseCityToInfluence];
							args = text.Split('|');

							// After the last entry it is applied once, with its income, and its
							// flag fades back to half dark.
							if (this._influencePhaseCityToInfluence == numInfluences)
							{
								if (!this._influenceInstanceHasBeenProcessed[this._influencePhaseCityToInfluence - 1])
								{
									text = (string)this._influenceInstances[this._influencePhaseCityToInfluence - 1];
									args = text.Split('|');
									influenceControl = this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)];
									unit = this.MyGameMap.gameMapUnits[influenceControl.XCellLocation, influenceControl.YCellLocation];

									influenceControl.HandleInfluence(unit, this._playersTurn);

									if (int.Parse(args[5], Global.NumFormatInfo) > 0)
									{
										Player.Players[this._playersTurn].GivePlayerMoney(int.Parse(unit.GetParameterForAbilityComponent("UnownedTerrainIncome", 1), Global.NumFormatInfo) * unit.Influence, true);
									}

									this._influenceInstanceHasBeenProcessed[this._influencePhaseCityToInfluence - 1] = true;
								}

								percentIntoState = (float)this._timespan.TotalMilliseconds / 200;

								this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].DrawOwnerFlag(-1, Color.Black, 0.5f * percentIntoState);
							}
							else
							{
								influenceControl = this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)];
								unit = this.MyGameMap.gameMapUnits[influenceControl.XCellLocation, influenceControl.YCellLocation];

								// First 200 ms of an entry: the current flag lightens while the
								// previous entry is applied and its flag darkens back.
								if (this._timespan.TotalMilliseconds < 200)
								{
									percentIntoState = (float)this._timespan.TotalMilliseconds / 200f;

									influenceControl.DrawOwnerFlag(-1, Color.Black, 0.5f - 0.5f * percentIntoState);

									if (this._influencePhaseCityToInfluence > 0)
									{
										text = (string)this._influenceInstances[this._influencePhaseCityToInfluence - 1];
										args = text.Split('|');
										influenceControl = this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)];
										if (!this._influenceInstanceHasBeenProcessed[this._influencePhaseCityToInfluence - 1])
										{
											unit = this.MyGameMap.gameMapUnits[influenceControl.XCellLocation, influenceControl.YCellLocation];

											influenceControl.HandleInfluence(unit, this._playersTurn);

											if (int.Parse(args[5], Global.NumFormatInfo) > 0)
											{
												Player.Players[this._playersTurn].GivePlayerMoney(int.Parse(unit.GetParameterForAbilityComponent("UnownedTerrainIncome", 1), Global.NumFormatInfo) * unit.Influence, true);
											}

											this._influenceInstanceHasBeenProcessed[this._influencePhaseCityToInfluence - 1] = true;
										}

										percentIntoState = (float)this._timespan.TotalMilliseconds / 200;

										influenceControl.DrawOwnerFlag(-1, Color.Black, 0.5f * percentIntoState);
									}
								}
								else
								{
									// After 200 ms the entry's sub-steps play one after another,
									// each subtracting its length from the clock: drain, countdown
									// by the amount, replenish on a flip, then the income text.
									influenceControl = this.MyGameMap.gameMapTerrainSquares[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)];
									unit = this.MyGameMap.gameMapUnits[influenceControl.XCellLocation, influenceControl.YCellLocation];
									
									this._timespan = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - 200));

									// Auto-slowdown resistance to magic defense for city resistance
									if (influenceControl.PlayerTakingOver != this.PlayersTurn && !(influenceControl.TerrainType.Resistance == influenceControl.CurrentResistance))
									{
										// Drain time is 0.05 s per missing point, with the shown
										// resistance rising from current to full: 6 of 10 takes
										// 200 ms and shows 8 at 100 ms. The break ends the switch,
										// so this is all the frame draws.
										int resistanceDrainTime = (int)(0.05f * (influenceControl.TerrainType.Resistance - influenceControl.CurrentResistance) * 1000);
										if (this._timespan.TotalMilliseconds < resistanceDrainTime)
										{
											percentIntoState = (float)this._timespan.TotalMilliseconds / resistanceDrainTime;
											influenceControl.ResistanceToShow = influenceControl.CurrentResistance + (int)((influenceControl.TerrainType.Resistance - influenceControl.CurrentResistance) * percentIntoState);
											influenceControl.DrawOwnerFlag(-1, Color.White, 0.0f);
											break;
										}
										else
										{
											this._timespan = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - resistanceDrainTime));
										}
									}

									// Countdown from the starting value (full after a drain,
									// otherwise current) by the amount over 0.05 s per point;
									// amount 4 from 10 shows 8 at 100 ms.
									if (this._timespan.TotalMilliseconds < 0.05f * int.Parse(args[2], Global.NumFormatInfo) * 1000)
									{
										percentIntoState = (float)this._timespan.TotalMilliseconds / (0.05f * int.Parse(args[2], Global.NumFormatInfo) * 1000);

										ownedCityTransferAdjustment = influenceControl.CurrentResistance;
										// Account for autodrained (changed) resistance so that animation is smooth
										if (influenceControl.PlayerTakingOver != this.PlayersTurn && !(influenceControl.TerrainType.Resistance == influenceControl.CurrentResistance))
										{
											ownedCityTransferAdjustment = influenceControl.TerrainType.Resistance;
										}
										ownedCityTransferAdjustment -= (int)(percentIntoState * int.Parse(args[2], Global.NumFormatInfo));

										influenceControl.ResistanceToShow = ownedCityTransferAdjustment;
										influenceControl.DrawOwnerFlag(-1, Color.White, 0.0f);
									}
									else
									{
										this._timespan = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - ((0.05f) * int.Parse(args[2], Global.NumFormatInfo)) * 1000));

										// If this is a flip ownership, show the resistance replenishing to the owner
										if (bool.Parse(args[4]) && this._timespan.TotalMilliseconds < (int)((0.05f) * influenceControl.TerrainType.Resistance * 1000))
										{
											// On a flip the shown resistance refills from 0 to the
											// type's full value under the unit's player's flag,
											// over 0.05 s per point.
											percentIntoState = (float)(this._timespan.TotalMilliseconds / ((0.05f) * influenceControl.TerrainType.Resistance * 1000));

											ownedCityTransferAdjustment = (int)(influenceControl.TerrainType.Resistance * percentIntoState);

											influenceControl.ResistanceToShow = ownedCityTransferAdjustment;
											influenceControl.DrawOwnerFlag(unit.PlayerNum, Color.White, 0.0f);
										}
										else
										{
											if (bool.Parse(args[4]))
											{
												// Remove the replenish from the timespan so any income events correctly come after the replenish
												this._timespan = new TimeSpan(0, 0, 0, 0, (int)(this._timespan.TotalMilliseconds - (int)((0.05f) * influenceControl.TerrainType.Resistance * 1000)));
											}

											// Final display: a restoration shows current plus the
											// amount, otherwise current minus the amount, and a
											// flip shows full resistance under the unit's player.
											// With income, that value and a "+$" text over 700 ms
											// are drawn; without income, the switch ends.
											int newOwner = influenceControl.OwningPlayer;
											ownedCityTransferAdjustment = influenceControl.CurrentResistance;
											if (bool.Parse(args[3]))
											{
												ownedCityTransferAdjustment = influenceControl.CurrentResistance + int.Parse(args[2], Global.NumFormatInfo);
											}
											else
											{
												ownedCityTransferAdjustment = influenceControl.CurrentResistance - int.Parse(args[2], Global.NumFormatInfo);
											}

											if (bool.Parse(args[4]))
											{
												ownedCityTransferAdjustment = influenceControl.TerrainType.Resistance;
												newOwner = unit.PlayerNum;
											}

											if (int.Parse(args[5], Global.NumFormatInfo) > 0)
											{
												influenceControl.ResistanceToShow = ownedCityTransferAdjustment;
												influenceControl.DrawOwnerFlag(newOwner, Color.White, 0.0f);

												percentIntoState = (float)(this._timespan.TotalMilliseconds / 700.0f);
												this._drawIncomeAtLocation(influenceControl.XCellLocation, influenceControl.YCellLocation, int.Parse(args[5], Global.NumFormatInfo), percentIntoState, Player.Players[this._playersTurn].PlayerColor[3]);
											}
											else
											{
												break;
											}
										}
									}
								}
							}
						}
						break;
					}
				#endregion

				#region Ownership Flip Dissolve
				case PhaseEffectPhases.DarkenBoardFadeOut:
					{
						// A 200 ms fade from alpha 128 to 0. Then the phase returns to None, the
						// darkening sentinel is reset, the mouse is released and the queue
						// resumes, which lets BeginTurn scripts and PROCESSAI events run.
						if (this._timespan.TotalSeconds >= 0.2f)
						{
							this._currentPhaseEffectPhase = PhaseEffectPhases.None;
							this._percentageOfScreenDarkening = -1;
							
							this.ClearClickAction();
							GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
						}
						else
						{
							percentIntoAnimation = (float)this._timespan.TotalMilliseconds / 200f;
							Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.Black.ToArgb(), (int)(128 * (1 - percentIntoAnimation)));
							Player.DrawPlayerLight();
						}
						break;
					}
				#endregion
			}
		}

		/// <summary>
		/// Executes for debug to force AI to perform an action just as it would in real-time.
		/// </summary>
		private void _loadAIGameStateDebugFile()
		{
			// The generated string is replaced by the file's contents below. The call still fills
			// the static _gameState, which is cleared before _resumeSavedGame so that the file
			// text is the one parsed.
			string gameState = this.GenerateGameState();		// create a valid gamestate object to save into (not overwrite) later

			// Same path scheme as SaveAIGameStateDebugFile: the map file's base name plus ".sav"
			// under the application root.
			string saveFilePath = this._myGameMap.MapInfo.Filename;
			saveFilePath = saveFilePath.Substring(saveFilePath.LastIndexOf('\\'));
			saveFilePath = saveFilePath.Substring(0, saveFilePath.IndexOf('.'));
			saveFilePath = Global.MainPathToApplicationRoot + saveFilePath + ".sav";

			StreamReader sr;
			try
			{
				// A missing or unreadable file leaves the game unchanged.
				sr = File.OpenText(saveFilePath);
			}
			catch
			{
				return;
			}
			
			gameState = sr.ReadToEnd();
			sr.Close();

			// A blank unit grid of the largest supported size replaces the live one before the
			// reload refills it.
			this.MyGameMap.gameMapUnits = new Unit[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
			_gameState = null;

			if (this._resumeSavedGame(gameState))
			{
				// A successful reload leaves undo disabled, since the buffers still describe the
				// previous state.
				this._disableLocalUndoButton();
			}

			// One stats slot is added for each turn from 1 to the loaded turn number.
			for (int i = 1; i <= _turnNumber; i++)
			{
				this._gameStats.AddTurnToPlayerStats();
			}
		}

		/// <summary>
		/// Draws "+$amount" and a coin icon at a cell, rising 20 pixels over the animation. Opacity
		/// ramps up over the first 20% and down over the last: 0.1 and 0.9 give 127, values between
		/// give 255. At 0.5 the text is 10 pixels above its end point.
		/// </summary>
		private void _drawIncomeAtLocation(int x, int y, int incomeAmount, float percentageIntoAnimation, Color textColor)
		{
			int opacity = 255;
			float animationIntervalForBeginningAndEnd = 0.2f;
			if (percentageIntoAnimation < animationIntervalForBeginningAndEnd)
			{
				opacity = (int)(255 * (percentageIntoAnimation / animationIntervalForBeginningAndEnd));
			}
			if (percentageIntoAnimation > 1 - animationIntervalForBeginningAndEnd)
			{
				opacity = (int)(255 * ((1 - percentageIntoAnimation) / animationIntervalForBeginningAndEnd));
			}

			Global.DrawingWrapper.FontBegin("GeneralBoldFont");
			Global.DrawingWrapper.DrawText("+$" + incomeAmount.ToString(), GameMap.GetXMapLocationForMapCell(x), GameMap.GetYMapLocationForMapCell(y) + 5 + (int)(20 * (1 - percentageIntoAnimation)), 60, Color.FromArgb(opacity, textColor), FontHandler.TextAlign.Center);
			Global.DrawingWrapper.FontEnd();

			Global.DrawingWrapper.SpriteBegin("StatIconsSmall");
			Global.DrawingWrapper.DrawSpriteTile(0, 1, GameMap.GetXMapLocationForMapCell(x) - 8, GameMap.GetYMapLocationForMapCell(y) + 6 + (int)(20 * (1 - percentageIntoAnimation)), Color.White.ToArgb(), opacity);
			Global.DrawingWrapper.SpriteEnd();
		}

		/// <summary>
		/// Refreshes the counts for both seats at the given turn index: owned ownable squares,
		/// number of units, and total unit cost, over the fixed 15x15 region. The turn index must
		/// exist in each seat's TurnStats.
		/// </summary>
		private void _computeEndOfTurnStats(int turnNumber)
		{
			PlayerStatsForTurn psft;

			for (int i = 1; i <= 2; i++)
			{
				psft = this._gameStats.PlayerStats[i].TurnStats[turnNumber];

				// Number of cities
				psft.CitiesOwned = 0;
				for (int x = 0; x < 15; x++)
				{
					for (int y = 0; y < 15; y++)
					{
						if (this._myGameMap.gameMapTerrainSquares[x, y].TerrainType.CanBeOwned && this._myGameMap.gameMapTerrainSquares[x, y].OwningPlayer == i)
						{
							psft.CitiesOwned++;
						}
					}
				}

				// Units
				psft.NumberOfUnits = 0;
				psft.ValueOfUnits = 0;
				for (int x = 0; x < 15; x++)
				{
					for (int y = 0; y < 15; y++)
					{
						if (this._myGameMap.gameMapUnits[x, y] != null && this._myGameMap.gameMapUnits[x, y].PlayerNum == i)
						{
							psft.NumberOfUnits++;
							psft.ValueOfUnits = psft.ValueOfUnits + this._myGameMap.gameMapUnits[x, y].UnitType.Cost;
						}
					}
				}
			}
		}

		/// <summary>
		/// First half of undo: a 600 ms fade to white. When it completes, animations stop and
		/// stats, both seats, terrain, units and mission are rebuilt from clones of the last-action
		/// snapshot. Undo is disabled and the fade back begins.
		/// </summary>
		private void _showUndoFlashUp()
		{
			this._nowTime = System.DateTime.Now;
			this._timespan = new TimeSpan(this._nowTime.Ticks - this._actionStartTime.Ticks);

			float percentDone = (float)this._timespan.TotalMilliseconds / 600f;

			if (percentDone > 1)
			{
				UnitAnimation.EndAllAnimations();
				
				// Initialize the _gameStats
				this._gameStats = this._undoBufferLastAction.GameStats.Clone();

				// Initialize resources
				Player.Players[1] = this._undoBufferLastAction.Player1.Clone();
				Player.Players[2] = this._undoBufferLastAction.Player2.Clone();

				TerrainSquare[,] gameMapTerrainSquares = new TerrainSquare[this._undoBufferLastAction.GameMapTerrainSquares.GetUpperBound(0) + 1, this._undoBufferLastAction.GameMapTerrainSquares.GetUpperBound(1) + 1];
				for (int i = 0; i <= this._undoBufferLastAction.GameMapTerrainSquares.GetUpperBound(0); i++)
				{
					for (int j = 0; j <= this._undoBufferLastAction.GameMapTerrainSquares.GetUpperBound(1); j++)
					{
						gameMapTerrainSquares[i, j] = this._undoBufferLastAction.GameMapTerrainSquares[i, j].Clone();
					}
				}
				this.MyGameMap.gameMapTerrainSquares = gameMapTerrainSquares;
                
				Unit[,] gameMapUnits = new Unit[this._undoBufferLastAction.GameMapUnits.GetUpperBound(0) + 1, this._undoBufferLastAction.GameMapUnits.GetUpperBound(1) + 1];
				for (int i = 0; i <= this._undoBufferLastAction.GameMapUnits.GetUpperBound(0); i++)
				{
					for (int j = 0; j <= this._undoBufferLastAction.GameMapUnits.GetUpperBound(1); j++)
					{
						if (this._undoBufferLastAction.GameMapUnits[i, j] == null)
						{
							gameMapUnits[i, j] = null;	
						}
						else
						{
							gameMapUnits[i, j] = this._undoBufferLastAction.GameMapUnits[i, j].Clone();
						}
					}
				}
				this.MyGameMap.gameMapUnits = gameMapUnits;
				if (this._undoBufferLastAction.CampaignMission != null)
				{
					this._myCampaignMission = this._undoBufferLastAction.CampaignMission.Clone();
				}
				else
				{
					this._myCampaignMission = null;
				}

				this._disableLocalUndoButton();

				this._actionStartTime = DateTime.Now;
				this.SetClickAction("UndoLastActionFlashDown");
				// Full white covers the frame in which the state is swapped.
				Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.White.ToArgb(), 255);
			}
			else
			{
				Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.White.ToArgb(), (int)(percentDone * 255));
			}
		}

		/// <summary>
		/// Second half of undo: a 600 ms fade back from white. At the end the restored snapshot
		/// becomes the current one and the last-action slot is cleared, so a second undo needs a
		/// new action first. The mouse is released and the queue resumes.
		/// </summary>
		private void _showUndoFlashDown()
		{
			this._nowTime = System.DateTime.Now;
			this._timespan = new TimeSpan(this._nowTime.Ticks - this._actionStartTime.Ticks);

			float percentDone = (float)this._timespan.TotalMilliseconds / 600;

			if (percentDone > 1)
			{
				// Must happen prior to ThisGame.PopulateUndoBuffer because that function references the _undoBufferLastAction
				this._undoBufferNow = this._undoBufferLastAction;
				this._undoBufferLastAction = null;

				this.ClearClickAction();

				InternetGameSettings.UpdateGameStateForNextAction();

				GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
			}
			else
			{
				Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.White.ToArgb(), 255 - (int)(percentDone * 255));
			}
		}

		private void _showPopup()
		{
			// Draws the single popup that the opening click handler created; true is passed on
			// every call.
			this._uiPopup.Draw(true);
		}
		
		/// <summary>
		/// Campaigns block undo through a "NoUndo" rule for the seat and always on seat 2's turns;
		/// otherwise the button is enabled.
		/// </summary>
		private void _enableLocalUndoButton()
		{
			if (this._myCampaignMission != null && this._myCampaignMission.MissionHasPlayerRuleForPlayer("NoUndo", this.PlayersTurn))
			{
				return;
			}
			else
			{
				if (this._myCampaignMission != null && this.PlayersTurn == 2)
				{
					return;
				}

				this._UIControls["TopButtons1Undo"].IsEnabled = true;
			}
		}

		private void _disableLocalUndoButton()
		{
			this._UIControls["TopButtons1Undo"].IsEnabled = false;
		}

		/// <summary>
		/// Starts the undo flash and holds the queue until it finishes. An internet undo by the
		/// local seat is sent to the peer, whose copy arrives as an UNDO event; there the current
		/// seat is remote, so it is not sent back.
		/// </summary>
		private void _invokeUndo()
		{
			if (this._undoBufferLastAction == null)
			{
				throw new ApplicationException("Undo was attempted but there was no buffered action.  This is definitely a bug.");
			}

			if (InternetGameSettings.InInternetGame)
			{
				if (ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local)
				{
					InternetGameSettings.SendUndoMessage();
				}
			}

			this.SetClickAction("UndoLastActionFlashUp");
			this._actionStartTime = DateTime.Now;
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
		}

		/// <summary>
		/// Drains queued events one at a time until the queue is empty, an event sets the wait
		/// flag, or the game is over. Before each event a CRC32 of the current save string is
		/// computed; BUY and UNITACTION compare it for non-AI seats, and ENDTURN compares it for
		/// remote seats. A mismatch logs both states, ends the game and tells the server.
		/// </summary>
		private void _processEventsQueue()
		{
			string key = "";
			string state = "";
			string gameStateConfirmationString = "";
			uint gameStateCrc32;
			string gameStateCrc32String = "";
			string[] args;
			int xCell = 0;
			int yCell = 0;
			int xCell2 = 0;
			int yCell2 = 0;
			int xCell3 = 0;
			int yCell3 = 0;

			// Queue lock first, then the instance lock, the same queue lock the AI thread and
			// network handler take when appending.
			lock (GameInProgress.GameActionQueueEvent.ActionQueue)
			{
				while (GameInProgress.GameActionQueueEvent.ActionQueue.Count > 0 && !GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess && this._gameOverInfo == null)
				{
					lock (this)
					{
						GameInProgress.GameActionQueueEvent gae = (GameInProgress.GameActionQueueEvent)GameInProgress.GameActionQueueEvent.ActionQueue.Dequeue();
						key = gae.Key;
						state = gae.State;
						gameStateConfirmationString = gae.GameStateConfirmationString;

						// The checksum is taken before the event is applied, so both clients
						// compare the state from just before the action.
						gameStateCrc32 = Global.ChecksumGenerator.GetCrc32(this.GenerateGameState());
						gameStateCrc32String = gameStateCrc32.ToString();

						// BUY state is "BUY:x,y|UnitTypeName": the unit is bought at that cell,
						// the seat is marked as having had a unit, and the undo snapshot is taken.
						if (key == "BUY")
						{
							if (this.CurrentPlayer.ThisPlayerType != Player.PlayerType.AI && gameStateCrc32String != gameStateConfirmationString)
							{
								this._handleOutOfSynchOccurance(gameStateConfirmationString, this.GenerateGameState());
								this._handleCommonEndOfGameTasks();
								this._gameOverInfo = new GameOverInfo(GameOverType.Error, "OUT OF SYNCH! -- BUY", "Remote:  " + gameStateConfirmationString + "        Local: " + gameStateCrc32String, null, ThisGame, Player.Players);
								InternetGameSettings.SendGameOverMessageToServer(this._gameOverInfo);
							}
							else
							{
								state = state.Replace("BUY:", "");
								args = state.Split('|');
								string[] location = args[0].Split(',');
								xCell = int.Parse(location[0], Global.NumFormatInfo);
								yCell = int.Parse(location[1], Global.NumFormatInfo);
								UnitType newUnit = (UnitType)UnitType.UnitTypes[args[1]];

								Unit.BuyNewUnit(newUnit, xCell, yCell);
								ThisGame.CurrentPlayer.HasHadAUnit = true;

								this.PopulateUndoBuffer();
							}
						}

						// Pauses the queue. _processMouse's AIActionDelay case resumes it after
						// 750 ms.
						if (key == "AIACTIONDELAY")
						{
							this._aiActionDelayStart = DateTime.Now;
							this.SetClickAction("AIActionDelay");
							GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
						}

						// UNITACTION state is "UNITACTION:sx,sy|mx,my|tx,ty", giving start, move
						// and target cells. The queue holds until the move and any action have
						// played.
						if (key == "UNITACTION")
						{
							if (this.CurrentPlayer.ThisPlayerType != Player.PlayerType.AI && gameStateCrc32String != gameStateConfirmationString)
							{
								this._handleCommonEndOfGameTasks();
								this._handleOutOfSynchOccurance(gameStateConfirmationString, this.GenerateGameState());

								this._gameOverInfo = new GameOverInfo(GameOverType.Error, "OUT OF SYNCH! -- UNITACTION", "Remote:  " + gameStateConfirmationString + "        Local: " + gameStateCrc32String, null, ThisGame, Player.Players);
								InternetGameSettings.SendGameOverMessageToServer(this._gameOverInfo);
							}
							else
							{
								GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;

								state = state.Replace("UNITACTION:", "");

								// new format = startLocation "|"
								//              moveLocationAsOutput "|"
								//              targetLocation
								args = state.Split('|');

								string[] loc = args[0].Split(',');
								xCell = int.Parse(loc[0], Global.NumFormatInfo);
								yCell = int.Parse(loc[1], Global.NumFormatInfo);

								loc = args[1].Split(',');
								xCell2 = int.Parse(loc[0], Global.NumFormatInfo);
								yCell2 = int.Parse(loc[1], Global.NumFormatInfo);

								loc = args[2].Split(',');
								xCell3 = int.Parse(loc[0], Global.NumFormatInfo);
								yCell3 = int.Parse(loc[1], Global.NumFormatInfo);

								// Make sure these are locked
								ClickHandler.CurrentClick = (ClickHandler)ClickHandler.Handlers["ObserveUnitInMotion"];
								this._mouseActionOwner = "ObserveUnitInMotion";
                                this._mouseIsClicked = true;

								this._unitAction = new UnitAction(xCell, yCell, xCell2, yCell2, xCell3, yCell3);

								// A changed start and end cell tells the map the unit moved, as
								// the local move path does.
								if (xCell != xCell2 || yCell != yCell2)
								{
									this._myGameMap.ActingUnitHasChangedLocation = true;
								}

								this._myGameMap.SelectedSquareX = xCell;
								this._myGameMap.SelectedSquareY = yCell;
								// Computes the move map from the start cell before starting the
								// move, as a local selection would.
								this._myGameMap.ComputeValidMoveMap(this._myGameMap.SelectedSquareX, this._myGameMap.SelectedSquareY);
								this._myGameMap.HandleStartUnitMoving(this._myGameMap.gameMapUnits[xCell, yCell], xCell2, yCell2);
							}
						}

						// Only a remote or AI seat's ENDTURN is acted on. A remote one is checked
						// against the checksum, confirmed to the peer, and starts the turn change;
						// an AI one starts it directly.
						if (key == "ENDTURN")
						{
							// Redirect this message if we're playing the AI (don't want to have to send message to self)
                            if (ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Remote)
                            {
								if (gameStateCrc32String != gameStateConfirmationString)
								{
									this._handleCommonEndOfGameTasks();
									this._handleOutOfSynchOccurance(gameStateConfirmationString, this.GenerateGameState());
									this._gameOverInfo = new GameOverInfo(GameOverType.Error, "OUT OF SYNCH! -- ENDTURN", "Remote:  " + gameStateConfirmationString + "        Local: " + gameStateCrc32String, null, ThisGame, Player.Players);
									InternetGameSettings.SendGameOverMessageToServer(this._gameOverInfo);
								}
								else
								{

									InternetGameSettings.SendEndOfTurnConfirmMessage();
									GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
									this._beginNewTurn();
								}
							}
							else if (ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.AI)
							{
								this._beginNewTurn();
							}
						}

						// Received by the seat that ended its turn; the turn change starts only
						// once the peer has confirmed.
						if (key == "ENDTURNCONFIRM")
						{
							GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
							this._beginNewTurn();
						}

						if (key == "ENDSKIPCONVERSATION")
						{
							this._skipConversation = false;
						}

						if (key == "UNDO")
						{
							this._invokeUndo();
						}

						// SPEECH state splits into at most five parts, so the last (args[4]) may
						// contain '|'. args[0] must be a unit type key and args[2] and args[3]
						// integers. The queue holds until the speech is dismissed.
						if (key == "SPEECH")
						{
							if (!this._skipConversation)
							{
								state = state.Replace("SPEECH:", "");
								args = state.Split(new char[] { '|' }, 5);
								CampaignMission.ResetCharacterSpeechMessage((UnitType)UnitType.UnitTypes[args[0]], args[1], int.Parse(args[2], Global.NumFormatInfo), int.Parse(args[3], Global.NumFormatInfo), args[4]);

								this.SetClickAction("CharacterSpeech");
								this._stillInLastClick = true;
								GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
							}
						}

						// State "x|y|player": the unit at that cell gets the new owner and an undo
						// snapshot is taken. The cell must hold a unit.
						if (key == "CHANGEOWNERSHIP")
						{
							state = state.Replace("CHANGEOWNERSHIP:", "");
							args = state.Split(new char[] { '|' }, 3);
							this._myGameMap.gameMapUnits[int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo)].PlayerNum = int.Parse(args[2], Global.NumFormatInfo);

							this.PopulateUndoBuffer();
						}

						// State "seat|amount", parsed without the NumFormatInfo the other handlers
						// use.
						if (key == "GIVEMONEY")
						{
							state = state.Replace("GIVEMONEY:", "");
							args = state.Split(new char[] { '|' }, 3);
							Player.Players[int.Parse(args[0])].GivePlayerMoney(int.Parse(args[1]), true);
						}

						if (key == "LOCKENDTURN")
						{
							this._UIControls["ButtonEndTurn"].IsEnabled = false;
						}

						if (key == "UNLOCKENDTURN")
						{
							this._UIControls["ButtonEndTurn"].IsEnabled = true;
						}

						// "VICTORY:1" ends with seat 1 winning; any other value ends with seat 2
						// winning and a message that seat 1 lost.
						if (key == "VICTORY")
						{
							_UIControls["ButtonEndTurn"].IsEnabled = false;
							state = state.Replace("VICTORY:", "");

							if (state == "1")
							{
								this.EndGame(GameOverType.Victory, Player.Players[1].Name + " is victorious!", "", Player.Players[1]);
							}
							else
							{
								this.EndGame(GameOverType.Victory, Player.Players[1].Name + " has lost!", "", Player.Players[2]);
							}
						}

						// The script's resulting actions, if any, are queued behind the events
						// already waiting.
						if (key == "IF")
						{
							state = state.Replace("IF:", "");
							string resultingActions = Scripting.ProcessIfScript(state, this.CurrentPlayer.PlayerNumber);
							if (resultingActions != "")
							{
								Scripting.AddActionsToGameActionQueue(new string[] { resultingActions });
							}
						}

						// Fires the script triggers registered as "ID:" plus the given name for
						// the current seat.
						if (key == "CALLID")
						{
							state = state.Replace("CALLID:", "");
							Scripting.AddAnyActionsForTriggerToGameActionQueue("ID:" + state, this.CurrentPlayer.PlayerNumber);
						}

						if (key == "NEXTMOVE")
						{
							// The state is stored as received, prefix included.
							_forcedNextAction = state;
						}

						if (key == "CLEARNEXTMOVE")
						{
							this._forcedNextAction = "";
						}

						if (key == "SELECTSQUARE")
						{
							state = state.Replace("SELECTSQUARE:", "");
							args = state.Split(new char[] { '|' }, 2);
                            MyGameMap.SelectedSquareX = int.Parse(args[0], Global.NumFormatInfo);
							MyGameMap.SelectedSquareY = int.Parse(args[1], Global.NumFormatInfo);
						}

						// State "x|y|abilityId|duration", which _drawGraphics reads every frame
						// until ABILITYHOVERDISMISS.
						if (key == "ABILITYHOVER")
						{
							state = state.Replace("ABILITYHOVER:", "");
							this._tutorialAbilityHover = state;
						}

						if (key == "ABILITYHOVERDISMISS")
						{
							this._tutorialAbilityHover = "";
						}

						if (key == "SHOWOBJECTIVES")
						{
							if (this._gameType == GameType.Campaign)
							{
								this._showObjectivesBox = true;
								this._objectivesControls.IsVisible = true;
							}
						}

						if (key == "TUTORIALHOVERDISMISS")
						{
							Scripting.DismissTutorialHover(Scripting.TutorialHoverTypes.All, "");
						}

						// State splits into six parts: x, y, a bool, a hover type name matched
						// without case, a string passed through, and a text that may contain '|'.
						// An unknown type name becomes None. TUTORIALHOVERUP is the same with
						// shouldBeUp true.
						if (key == "TUTORIALHOVER" || key == "TUTORIALHOVERUP")
						{
							bool shouldBeUp = false;
							if (key == "TUTORIALHOVER")
							{
								state = state.Replace("TUTORIALHOVER:", "");
							}
							else
							{
								shouldBeUp = true;
								state = state.Replace("TUTORIALHOVERUP:", "");
							}
							args = state.Split(new char[] { '|' }, 6);

							Scripting.TutorialHoverTypes hoverType = Scripting.TutorialHoverTypes.None;
							switch (args[3].ToLower())
							{
								case "buymenu":
									hoverType = Scripting.TutorialHoverTypes.BuyMenu;
									break;
								case "buyunit":
									hoverType = Scripting.TutorialHoverTypes.BuyUnit;
									break;
								case "beginmove":
									hoverType = Scripting.TutorialHoverTypes.BeginMove;
									break;
								case "movetodestination":
									hoverType = Scripting.TutorialHoverTypes.MoveToDestination;
									break;
								case "selectcell":
									hoverType = Scripting.TutorialHoverTypes.SelectCell;
									break;
								case "attackunit":
									hoverType = Scripting.TutorialHoverTypes.AttackUnit;
									break;
								case "endturn":
									hoverType = Scripting.TutorialHoverTypes.EndTurn;
									break;
							}

							Scripting.AddTutorialHover(int.Parse(args[0], Global.NumFormatInfo), int.Parse(args[1], Global.NumFormatInfo),
													   args[5], bool.Parse(args[2]), shouldBeUp, hoverType, args[4]);
						}

						// Starts the AI on a background thread unless the game is already over;
						// the thread's queued events come back through this loop.
						if (key == "PROCESSAI")
						{
							if (this._gameOverInfo == null)
							{
								this._aiThread = new Thread(new ThreadStart(AIWrapper.CallAIAndHandleTurnActions));
								this._isAIThinking = true;
								this._aiThread.Start();
							}
						}

						if (key == "AIDONE")
						{
							// AIDONE is the thread's last queued item, so the thread has finished
							// its work by the time it is aborted here.
							this._aiThread.Abort();
							this._isAIThinking = false;
							this._aiThread = null;
						}

						// An AI failure also ends the game with an error result.
						if (key == "AIERROR")
						{
							this._aiThread.Abort();
							this._isAIThinking = false;
							this._aiThread = null;
							this.EndGame(GameOverType.Error, "An error was encountered in the AI", "", null);
						}
						
						// State "ruleName|seat" removes that rule from the mission for that seat.
						if (key == "REMOVERULE")
						{
							state = state.Replace("REMOVERULE:", "");
							args = state.Split(new char[] { '|' }, 2);
							this.MyCampaignMission.RemoveRule(args[0], int.Parse(args[1], Global.NumFormatInfo));
						}
					}
				}
			}
		}

		/// <summary>
		/// Slides the chat widget toward its target at 20/7 of the height per second, so a full
		/// slide takes 0.35 s and a 100 ms frame moves 0.29. The top edge is 600 - 150 × fraction,
		/// reaching 450 (InternetChatWidgetTop) when fully out. The map dims to alpha 95 ×
		/// fraction, and the container is hidden once fully closed. _drawObjectiveControls uses the
		/// same fraction field.
		/// </summary>
		private void _drawInternetChatControls()
		{
			DateTime currentTime = DateTime.Now;
			TimeSpan ts = currentTime - this._internetChatLastUpdatedTime;
			int adjustedY = 0;

			// shift on
			if (this._showInternetChatBox)
			{
				this._percentageOnScreen += (float)(ts.TotalMilliseconds * 20f / 7f) / 1000.0f;
			}
			else
			{
				this._percentageOnScreen -= (float)(ts.TotalMilliseconds * 20f / 7f) / 1000.0f;
			}

			if (this._percentageOnScreen > 1.0f)
			{
				this._percentageOnScreen = 1.0f;
			}
			if (this._percentageOnScreen < 0.0f)
			{
				this._percentageOnScreen = 0.0f;
				this._internetChatControls.IsVisible = false;
			}

			adjustedY = MainMapHeight - (int)(150f * this._percentageOnScreen);

			Global.DrawingWrapper.DrawBox(0, 0, 600, 600, Color.Black.ToArgb(), (int)(this._percentageOnScreen * 95));
			Global.DrawingWrapper.DrawBox(0, adjustedY, 600, 1, Color.Black.ToArgb(), 208);
			Global.DrawingWrapper.DrawBox(0, adjustedY + 1, 600, 600 - adjustedY, Color.Beige.ToArgb(), 208);
			this._internetChatControls["InternetChatHistory"].YLocation = adjustedY + 20;
			this._internetChatControls["InternetChatMessageToSend"].YLocation = adjustedY + 120;
			this._internetChatControls["InternetChatMessageSendButton"].YLocation = adjustedY + 120;
			this._internetChatControls["InternetChatMessageXButton"].YLocation = adjustedY + 5;


			this._internetChatControls.Draw();

			this._internetChatLastUpdatedTime = currentTime;
		}

		/// <summary>
		/// Same slide as the chat widget, but 100 pixels tall, so fully out places it at 500,
		/// ObjectivesWidgetTop.
		/// </summary>
		private void _drawObjectiveControls()
		{
			DateTime currentTime = DateTime.Now;
			TimeSpan ts = currentTime - this._objectivesLastUpdatedTime;
			int adjustedY = 0;

			// shift on
			if (this._showObjectivesBox)
			{
				this._percentageOnScreen += (float)(ts.TotalMilliseconds * 20f / 7f) / 1000.0f;
			}
			else
			{
				this._percentageOnScreen -= (float)(ts.TotalMilliseconds * 20f / 7f) / 1000.0f;
			}

			if (this._percentageOnScreen > 1.0f)
			{
				this._percentageOnScreen = 1.0f;
			}
			if (this._percentageOnScreen < 0.0f)
			{
				this._percentageOnScreen = 0.0f;
				this._objectivesControls.IsVisible = false;
			}

			adjustedY = MainMapHeight - (int)(100f * this._percentageOnScreen);

			Global.DrawingWrapper.DrawBox(0, 0, 600, 600, Color.Black.ToArgb(), (int)(this._percentageOnScreen * 95));
			Global.DrawingWrapper.DrawBox(0, adjustedY, 600, 1, Color.Black.ToArgb(), 208);
			Global.DrawingWrapper.DrawBox(0, adjustedY + 1, 600, 600 - adjustedY, Color.Beige.ToArgb(), 208);
			this._objectivesControls["ObjectivesMessageXButton"].YLocation = adjustedY + 5;
			this._objectivesControls["ObjectivesWinLabel"].YLocation = adjustedY + ObjectivesWinLossLabelTop;
			this._objectivesControls["ObjectivesLossLabel"].YLocation = adjustedY + ObjectivesWinLossLabelTop;
			this._objectivesControls["ObjectivesWinConditions"].YLocation = adjustedY + ObjectivesWinLossConditionsTop;
			this._objectivesControls["ObjectivesLossConditions"].YLocation = adjustedY + ObjectivesWinLossConditionsTop;
			

			this._objectivesControls.Draw();

			this._objectivesLastUpdatedTime = currentTime;
		}
		
		/// <summary>
		/// State "CHAT:seat|text", split into two parts so the text may contain '|'. The line goes
		/// to both chat views in the seat's color, with a sound and a window flash.
		/// </summary>
		private void _handleIncomingChatMessage(string actionString)
		{
			string remote1 = actionString.Replace("CHAT:", "");
			string[] actionSplitRemote1 = remote1.Split(new char[] { '|' }, 2);
			Player player = Player.Players[int.Parse(actionSplitRemote1[0], Global.NumFormatInfo)];
			((UITextarea)(this._internetChatControls)["InternetChatHistory"]).AddMessage(player.Name + ": " + actionSplitRemote1[1], player.PlayerColor[3]);
			((UIGhostedTextarea)(this._ghostedChatUIContainer)["GhostedTextArea"]).AddMessage(player.Name + ": " + actionSplitRemote1[1], player.PlayerColor[3]);
			Global.SoundWrapper.SoundBegin("InGameChat");
			Global.MakeWindowFlashAndBeepIfNotActive();
		}

		/// <summary>
		/// Computes the current seat's share of ownable squares in the fixed 15x15 region and fires
		/// every "OwnCityPercent:NN" script of that seat whose threshold is met and whose
		/// occurrence count is positive or -1. With 7 of 10 squares owned, a trigger of 60 fires.
		/// Each fired trigger is then noted as an occurrence.
		/// </summary>
		private void _checkForCampaignCityWin()
		{
			float percentCitiesOwned = 0.0f;
			int cityCount = 0;
			int playersCityCount = 0;

			for (int i = 0; i < 15; i++)
			{
				for (int j = 0; j < 15; j++)
				{
					if (this._myGameMap.gameMapTerrainSquares[i, j].TerrainType.CanBeOwned)
					{
						cityCount++;
						if (this._myGameMap.gameMapTerrainSquares[i, j].OwningPlayer == this._playersTurn)
						{
							playersCityCount++;
						}
					}
				}
			}
			if (cityCount > 0)
			{
				percentCitiesOwned = (float)playersCityCount / (float)cityCount;
			}
			else
			{
				percentCitiesOwned = 0.0f;
			}
			string trigger = "";
			string checkType = "";
			string checkAmount = "";
			for (int i = 0; i < this._myCampaignMission.Scripts.Length; i++)
			{
				trigger = this._myCampaignMission.Scripts[i].Trigger;
				if (trigger.IndexOf(":", 0) > -1)
				{
					checkType = trigger.Substring(0, trigger.IndexOf(":", 0));
					// The number after the colon is a whole percent, divided by 100 before
					// comparing.
					checkAmount = trigger.Substring(trigger.IndexOf(":", 0) + 1, trigger.Length - (trigger.IndexOf(":", 0) + 1));
					if (checkType == "OwnCityPercent" && percentCitiesOwned >= (int.Parse(checkAmount, Global.NumFormatInfo) / 100f) &&
						this._myCampaignMission.Scripts[i].PlayerNum == this._playersTurn && (this._myCampaignMission.Scripts[i].OccuranceCount > 0 ||
						this._myCampaignMission.Scripts[i].OccuranceCount == -1))
					{
						Scripting.AddActionsToGameActionQueue(Scripting.ReturnActionListForTrigger(trigger, this._myCampaignMission, this._playersTurn));
						Scripting.NoteOccurace(trigger, this._playersTurn);
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the current turn's stats, ignoring any failure, and clears _running so the
		/// loop exits after the current iteration.
		/// </summary>
		private void _handleCommonEndOfGameTasks()
		{
			try
			{
				this._computeEndOfTurnStats(ThisGame.TurnNumber); // Must be done to update stats for the end of the game
			}
			catch
			{
			}
			this._running = false;
		}

		/// <summary>
		/// The first call turns the -1 sentinel into 0 and starts timing. Later calls add elapsed
		/// seconds / 0.2 and cap at 1, so a 50 ms frame adds 0.25.
		/// </summary>
		private void _updateScreenDarkening()
		{
			if (this._percentageOfScreenDarkening == -1f)
			{
				this._percentageOfScreenDarkening = 0f;
				this._lastScreenDarkeningUpdate = System.DateTime.Now;
			}
			else
			{
				System.DateTime nowTime = System.DateTime.Now;
				System.TimeSpan timeSinceLastUpdate = nowTime - this._lastScreenDarkeningUpdate;
				float secondsSinceLastUpdate = (float)timeSinceLastUpdate.TotalSeconds;

				this._percentageOfScreenDarkening += secondsSinceLastUpdate / 0.2f;	// (1 / 0.2)  ==> elapsed time * frames per second
				if (this._percentageOfScreenDarkening > 1.0f)
				{
					this._percentageOfScreenDarkening = 1.0f;
				}

				this._lastScreenDarkeningUpdate = nowTime;
			}
		}

		/// <summary>
		/// Writes both checksums' context (remote value, local save string) and the packet history
		/// to the error log.
		/// </summary>
		private void _handleOutOfSynchOccurance(string otherPlayersGameState, string localGameState)
		{
			string errorString = "ERROR:  Out of Synch error recieved in Internet Game." + System.Environment.NewLine + System.Environment.NewLine;
			errorString += "Other Player's Game State:" + System.Environment.NewLine + otherPlayersGameState + System.Environment.NewLine + System.Environment.NewLine;
			errorString += "Local Game State:" + System.Environment.NewLine + localGameState + System.Environment.NewLine + System.Environment.NewLine;
			errorString += "PacketLog:" + System.Environment.NewLine + InternetGameSettings.NetworkMessageHistory.MessageHistory;

			ExceptionHandler.RecordMessageToErrorFile(errorString);
		}

		/// <summary>
		/// A non-zero result code means the attempt failed and another one starts at once. On
		/// success the handlers are attached to the new client and a login packet with the stored
		/// credentials, game ID, client role and reconnect flags is sent guaranteed.
		/// </summary>
		private void _reconnectComplete(object sender, ConnectCompleteEventArgs eventArgs)
		{
			if (eventArgs.Message.ResultCode != 0)
			{
				this.SendSystemMessageToInternetChatConsole("Attempt to reconnect failed.  Trying again.");

				// Error connecting - try again
				this._startReconnectAttempt();
				return;
			}

			this._gameClient.Receive += new ReceiveEventHandler(this.DataRecieve);
			this._gameClient.SessionTerminated += new SessionTerminatedEventHandler(this.ServerDisconnect);

			NetworkPacket outgoingData = new NetworkPacket();
			outgoingData.Write(GameMessageType.Login);
			outgoingData.Write(true);
			outgoingData.Write(InternetGameSettings.Username);
			outgoingData.Write(InternetGameSettings.Password);
			outgoingData.Write("Land of Legends");
			outgoingData.Write("2.00");
			outgoingData.Write(InternetGameSettings.DestinationGameID);
			outgoingData.Write(InternetGameSettings.ClientRoleInGame);
			outgoingData.Write(true);

			try
			{
				this._gameClient.Send(outgoingData, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
			}
			catch
			{
				// A failed send is only recorded in the message history.
				InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected..");
			}

			outgoingData.Dispose();
		}

		private void _reconnectAsynchAttemptComplete(object sender, AsyncOperationCompleteEventArgs eventArgs)
		{
			this.SendSystemMessageToInternetChatConsole("_reconnectAsynchAttemptComplete() called");
		}

		/// <summary>
		/// Builds a new DirectPlay client and installs it everywhere the old one was referenced,
		/// then starts an async connect to the configured server address, port and application
		/// GUID. The result arrives in _reconnectComplete, and the handle is kept so the timeout
		/// path can cancel it.
		/// </summary>
		private void _startReconnectAttempt()
		{
			this._connectionAttemptNum++;
			this.SendSystemMessageToInternetChatConsole("Starting reconnect attempt #" + this._connectionAttemptNum.ToString());

			this._gameClient = new Client(InitializeFlags.DisableParameterValidation);

			PacketSender.GameClient = this._gameClient;
			InternetGameSettings.GameClient = this._gameClient;
			this._myMainMenu.GameClient = this._gameClient;

			this._gameClient.ConnectComplete += new ConnectCompleteEventHandler(this._reconnectComplete);
			this._gameClient.AsyncOperationComplete += new AsyncOperationCompleteEventHandler(this._reconnectAsynchAttemptComplete);

			Address localhost = new Address();
			localhost.ServiceProvider = Address.ServiceProviderTcpIp;

			IPAddress serverIP = IPAddress.Parse(GameProfile.CurrentGameProfile.GameServerAddress);
			Address hostAddress = new Address(serverIP);
			hostAddress.ServiceProvider = Address.ServiceProviderTcpIp;
			hostAddress.AddComponent(Address.KeyPort, Global.GameServerPort);

			ApplicationDescription appDesc = new ApplicationDescription();
			appDesc.GuidApplication = new Guid(Global.GameServerGuid);
			appDesc.Flags = SessionFlags.ClientServer | SessionFlags.NoDpnServer;

			this._gameClient.Connect(appDesc, hostAddress, localhost, null, out this._reconnectAsynchHandle, 0);
		}


		/// <summary>
		/// Scans rows from the selected cell onward, then wraps to the rows above, and selects the
		/// first empty ownable square the current seat owns. Cells earlier in the selected row are
		/// not scanned again after the wrap.
		/// </summary>
		private void _selectNextActiveCity()
		{
			int xCell = this._myGameMap.SelectedSquareX;
			int yCell = this._myGameMap.SelectedSquareY;

			for (int j = yCell; j < 15; j++)
			{
				for (int i = 0; i < 15; i++)
				{
					if (j == yCell && i <= xCell)
					{
						continue;
					}
					if (this._myGameMap.gameMapTerrainSquares[i, j].TerrainType.CanBeOwned && this._myGameMap.gameMapTerrainSquares[i, j].OwningPlayer == this.CurrentPlayer.PlayerNumber && this._myGameMap.gameMapUnits[i, j] == null)
					{
						this._myGameMap.SelectCell(i, j);
						return;
					}
				}
			}

			// Wrap around if selection found none
			for (int j = 0; j < yCell; j++)
			{
				for (int i = 0; i < 15; i++)
				{
					if (this._myGameMap.gameMapTerrainSquares[i, j].TerrainType.CanBeOwned && this._myGameMap.gameMapTerrainSquares[i, j].OwningPlayer == this.CurrentPlayer.PlayerNumber && this._myGameMap.gameMapUnits[i, j] == null)
					{
						this._myGameMap.SelectCell(i, j);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Same scan as _selectNextActiveCity, looking for the current seat's unspent units.
		/// </summary>
		private void _selectNextActiveUnit()
		{
			int xCell = this._myGameMap.SelectedSquareX;
			int yCell = this._myGameMap.SelectedSquareY;

			for (int j = yCell; j < 15; j++)
			{
				for (int i = 0; i < 15; i++)
				{
					if (j == yCell && i <= xCell)
					{
						continue;
					}
					if (this._myGameMap.gameMapUnits[i, j] != null && !this._myGameMap.gameMapUnits[i, j].IsSpent && this._myGameMap.gameMapUnits[i, j].PlayerNum == this.CurrentPlayer.PlayerNumber)
					{
						this._myGameMap.SelectCell(i, j);
						return;
					}
				}
			}

			// Wrap around if selection found none
			for (int j = 0; j < yCell; j++)
			{
				for (int i = 0; i < 15; i++)
				{
					if (this._myGameMap.gameMapUnits[i, j] != null && !this._myGameMap.gameMapUnits[i, j].IsSpent && this._myGameMap.gameMapUnits[i, j].PlayerNum == this.CurrentPlayer.PlayerNumber)
					{
						this._myGameMap.SelectCell(i, j);
						return;
					}
				}
			}
		}

		// Only used in campaign mode!
		private void _saveAndQuit()
		{
			// Saves the current state to the campaign save folder, then ends the game with a
			// Victory for the other seat labelled "Saved and Quit".
			SavedGameState gameState = new SavedGameState(this.GenerateGameState());
			// Get the folder location to save the game
			string modName = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name;
			// For a map file "maps\\m1.map" this yields "m1.map", then "m1", then "m1.sav" under
			// the campaign saves folder and the campaign name.
			string baseGameFilename = this._myGameMap.MapInfo.Filename.Substring(this._myGameMap.MapInfo.Filename.LastIndexOf("\\") + 1);
			baseGameFilename = baseGameFilename.Substring(0, baseGameFilename.LastIndexOf("."));	// remove file ext .map
			baseGameFilename = baseGameFilename + ".sav";	// cat saved game file ext
			string pathToSaveFile = Global.PathToCampaignSaves + modName + "\\" + baseGameFilename;
			
			// Save the game
			gameState.SaveGameToFile(pathToSaveFile);

			// Concede
			this._handleCommonEndOfGameTasks();

			Player winner = null;
			if (this.CurrentPlayer.PlayerNumber == 1)
			{
				winner = Player.Players[2];
			}
			else
			{
				winner = Player.Players[1];
			}

			this._gameOverInfo = new GameOverInfo(GameOverType.Victory, "Saved and Quit", "", winner, ThisGame, Player.Players);
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;

		}

		/// <summary>
		/// Opens the concede dialog and holds the queue while it is up. Campaigns get the
		/// save-and-quit variant; other games get a yes/no confirm that concedes on accept.
		/// </summary>
		private void _exitGameClick()
		{
			this.SetClickAction("ShowConcedeConfirm");
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
			if (!(this._gameType == GameType.Campaign))
			{
				string theMessage = "Are you sure you want to concede?";
				this._uiPopup = new UIConfirmPopup(new Size(346, 275), theMessage, "PopupBackground");
				((UIConfirmPopup)this._uiPopup).OnAccept += new UIConfirmPopup.DismissEventHandler(this._exitGameInstance);
				((UIConfirmPopup)this._uiPopup).OnDecline += new UIConfirmPopup.DismissEventHandler(this._cancelPopup);
			}
			else
			{
				this._uiPopup = new UIConcedeSaveQuitPopup("PopupTemplate", new Size(40, 40));
				((UIConcedeSaveQuitPopup)this._uiPopup).OnSaveAndQuit += new UIConcedeSaveQuitPopup.DismissEventHandler(this._saveAndQuit);
				((UIConcedeSaveQuitPopup)this._uiPopup).OnConcede += new UIConcedeSaveQuitPopup.DismissEventHandler(this._exitGameInstance);
				((UIConcedeSaveQuitPopup)this._uiPopup).OnCancel += new UIConcedeSaveQuitPopup.DismissEventHandler(this._cancelPopup);
			}

		}
		private void _undoClick()
		{
			// Both the button and the shortcut go through _invokeUndo.
			this._invokeUndo();
		}

		/// <summary>
		/// Closes any popup, disables Save, and records the state for the AI debug file. Offline
		/// the turn change starts at once. Online this seat waits for the peer's ENDTURNCONFIRM,
		/// which calls _beginNewTurn.
		/// </summary>
		private void _confirmEndTurnClick()
		{
			this._uiPopup = null;
			this.SetClickAction("BenignClickOwner");

			if (this._gameType == GameType.Skirmish)
			{
				this._UIControls["TopButtons2Save"].IsEnabled = false;
			}

			this._gameStateBeforeLastAITurn = this.GenerateGameState();

			if (!InternetGameSettings.InInternetGame)
			{
				this._beginNewTurn();
			}
			else
			{
				this.SetClickAction("WaitForEndTurnConfirmation");
				InternetGameSettings.SendEndOfTurnMessage();
			}
		}

		/// <summary>
		/// Ignored while events are still queued or the objectives box is open. With unspent units
		/// a confirmation popup appears first; otherwise the end is confirmed directly.
		/// </summary>
		private void _endTurnClick()
		{
			if (GameInProgress.GameActionQueueEvent.ActionQueue.Count == 0 && !this._showObjectivesBox)
			{
				if (this._playerHasUnspentUnits(this._playersTurn))
				{
					this.SetClickAction("ShowEndTurnConfirm");
					this._uiPopup = new UIConfirmPopup(new Size(346, 275), "You still have unspent units.  Are you sure you want to end your turn?", "PopupBackground");
					((UIConfirmPopup)this._uiPopup).OnAccept += new UIConfirmPopup.DismissEventHandler(this._confirmEndTurnClick);
					((UIConfirmPopup)this._uiPopup).OnDecline += new UIConfirmPopup.DismissEventHandler(this._cancelPopup);
				}
				else
				{
					this._confirmEndTurnClick();
				}
			}
		}

		/// <summary>
		/// Opening shows the controls at once; closing only clears the flag, and the slide hides
		/// the controls when it reaches 0.
		/// </summary>
		private void _toggleChatClick()
		{
			if (!this._showInternetChatBox)
			{
				this._showInternetChatBox = true;
				this._internetChatControls.IsVisible = true;
			}
			else
			{
				this._showInternetChatBox = false;
			}
		}

		/// <summary>
		/// Same open and close behavior as the chat toggle, for the objectives widget.
		/// </summary>
		private void _toggleObjectivesClick()
		{
			if (!this._showObjectivesBox)
			{
				this._showObjectivesBox = true;
				this._objectivesControls.IsVisible = true;
			}
			else
			{
				this._showObjectivesBox = false;
			}
		}

		private void _submitInternetChatMessage(string message)
		{
			Player chattingPlayer = null;

			if (InternetGameSettings.InInternetGame)
			{
				// In internet games the sender is the local seat, searched from seat 1 to seat 2.
				for (int i = 1; i <= 2; i++)
				{
					if (Player.Players[i].ThisPlayerType == Player.PlayerType.Local)
					{
						chattingPlayer = Player.Players[i];
					}
				}
				// An observer has neither seat, and the chat message names a seat, so an observer's
				// message is not sent.
				if (chattingPlayer == null)
				{
					return;
				}
			}
			else
			{
				// Offline the current seat is the sender.
				chattingPlayer = this.CurrentPlayer;
			}

			((UITextarea)(this._internetChatControls)["InternetChatHistory"]).AddMessage(chattingPlayer.Name + ": " + message, chattingPlayer.PlayerColor[3]);
			((UITextbox)(this._internetChatControls)["InternetChatMessageToSend"]).Value = "";

			// Only internet games send the line; offline it stays in the local history.
			if (InternetGameSettings.InInternetGame)
			{
				InternetGameSettings.SendChatMessage(chattingPlayer, message);
			}
		}

		/// <summary>
		/// The Send button submits the textbox, which calls _submitInternetChatMessage through
		/// OnSubmit.
		/// </summary>
		private void _submitChatbox()
		{
			((UITextbox)(this._internetChatControls)["InternetChatMessageToSend"]).Submit();
		}

		/// <summary>
		/// Only clears the target flag; the slide does the hiding.
		/// </summary>
		private void _closeInternetChatWidget()
		{
			if (InternetGameSettings.InInternetGame && this._showInternetChatBox)
			{
				this._showInternetChatBox = false;
			}
		}

		private void _closeObjectivesWidget()
		{
			if (this._gameType == GameType.Campaign && this._showObjectivesBox)
			{
				this._showObjectivesBox = false;
			}
		}

		/// <summary>
		/// The popup's dismissal goes through _cancelPopup, which releases the queue.
		/// </summary>
		private void _optionsPopupClick()
		{
			this._uiPopup = new UIPreferencesPopup("PopupTemplate", new Size(40, 40), false);
			((UIPreferencesPopup)this._uiPopup).OnDismiss += new UIPreferencesPopup.DismissEventHandler(this._cancelPopup);

			this.SetClickAction("ShowOptionsPopup");
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;
		}

		/// <summary>
		/// Shared dismissal for every popup: drop it, hand the mouse to a neutral owner, resume the
		/// queue.
		/// </summary>
		private void _cancelPopup()
		{
			this._uiPopup = null;
			this.SetClickAction("BenignClickOwner");
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
		}

		/// <summary>
		/// Ends the wait loop in _runGame and marks the game over for network code, so _runGame
		/// returns a SetupCancel result.
		/// </summary>
		private void _cancelConnect()
		{
			// Kill the connection
			this._clickedCancelConnect = true;
			this._isWaitingOnSynch = false;
			InternetGameSettings.IsGameOver = true;
		}

		/// <summary>
		/// Opens the save dialog with the current state and holds the queue while it is open.
		/// </summary>
		private void _showSaveSkirmishPopup()
		{
			this.SetClickAction("ShowSaveGamePopup");
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;

			this._uiPopup = new UISaveGamePopup("PopupTemplate", new Size(40, 40), Global.PathToSkirmishSaves, new SavedGameState(this.GenerateGameState()));
			((UISaveGamePopup)this._uiPopup).OnDismiss += new UISaveGamePopup.DismissEventHandler(this._saveGamePopupDismiss);
		}

		/// <summary>
		/// An empty name means the dialog was cancelled. Otherwise a new state string is generated
		/// and written to the chosen file. Either way the popup closes and the queue resumes.
		/// </summary>
		private void _saveGamePopupDismiss(string saveGameFilename)
		{
			if (saveGameFilename != "")
			{
				SavedGameState gameState = new SavedGameState(this.GenerateGameState());
				gameState.SaveGameToFile(saveGameFilename);
				this.SetClickAction("BenignClickOwner");
			}
			else
			{
				this.SetClickAction("BenignClickOwner");
			}

			this._uiPopup = null;
			GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
		}

		#endregion

		#region Internet Event Handlers

		/// <summary>
		/// DirectPlay receive callback. It reads the message type and then that type's fields in
		/// order, and acts under the queue lock. Most types are acknowledged with their counter so
		/// the sender can stop resending. Game events are queued for the frame loop, except chat,
		/// which is shown immediately.
		/// </summary>
		public void DataRecieve(object sender, ReceiveEventArgs e)
		{
			NetworkPacket incomingData = e.Message.ReceiveData;
			GameMessageType messageType = (GameMessageType)e.Message.ReceiveData.Read(typeof(GameMessageType));

			int messageCounter = 0;
			string key = "";
			string state = "";
            string gameState = "";

			lock (GameInProgress.GameActionQueueEvent.ActionQueue)
			{
				switch (messageType)
				{
					case GameMessageType.MessageConfirmation:
						messageCounter = (int)incomingData.Read(typeof(int));

						PacketSender.HandleMessageConfirmation(messageCounter);
						break;
					case GameMessageType.EndTurn:
						messageCounter = (int)incomingData.Read(typeof(int));
						gameState = incomingData.ReadString();
						// The peer's ENDTURN carries its checksum, which _processEventsQueue
						// compares before starting the turn change.
						GameInProgress.GameActionQueueEvent.ActionQueue.Enqueue(new GameActionQueueEvent("ENDTURN", "ENDTURN", gameState));
						InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME #" + messageCounter.ToString() + ": ENDTURN");

						PacketSender.SendMessageConfirmation(messageCounter);
						break;
					case GameMessageType.EndTurnConfirm:
						messageCounter = (int)incomingData.Read(typeof(int));
						GameInProgress.GameActionQueueEvent.ActionQueue.Enqueue(new GameActionQueueEvent("ENDTURNCONFIRM", "ENDTURNCONFIRM", ""));
						InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME #" + messageCounter.ToString() + ": ENDTURNCONFIRM");
						PacketSender.SendMessageConfirmation(messageCounter);
						break;
					case GameMessageType.GameAction:
						messageCounter = (int)incomingData.Read(typeof(int));
						key = incomingData.ReadString();
						state = incomingData.ReadString();
						gameState = incomingData.ReadString();
						// Chat lines skip the queue, so they appear even while the queue is held.
						if (key == "CHAT")
						{
							this._handleIncomingChatMessage(state);
						}
						else
						{
							GameInProgress.GameActionQueueEvent.ActionQueue.Enqueue(new GameActionQueueEvent(key, state, gameState));
						}
						
						InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME #" + messageCounter.ToString() + ": " + state);
						PacketSender.SendMessageConfirmation(messageCounter);
						break;
					case GameMessageType.GameStarted:
						messageCounter = (int)incomingData.Read(typeof(int));
						// Ends the wait in _runGame's synch loop.
						this._isWaitingOnSynch = false;
						InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME #" + messageCounter.ToString() + ": GAME STARTED");
						
						PacketSender.SendMessageConfirmation(messageCounter);
						break;
					case GameMessageType.PlayerLoggedOff:
						string playerDropped = incomingData.ReadString();
						// The peer dropped; false tells the disconnect handler this client still
						// has the server.
						this._handleInternetDisconnect(false);
						InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME: USERLOGOFF: " + playerDropped);
						break;
					case GameMessageType.PlayerReconnection:
						if (!this._isDisconnected)
						{
							ExceptionHandler.RecordMessageToErrorFile("We got a GameMessageType.PlayerReconnection message but _isDisconnected was false!");
						}
						this._handleInternetReconnect();
						break;
					case GameMessageType.LastRecievedMessage:
						messageCounter = (int)incomingData.Read(typeof(int));

						// The peer says which of this client's messages it last received. If it
						// has everything, catch-up is declared done; otherwise resending starts
						// from that counter.
						if (messageCounter >= PacketSender.SentMessageCounter)
						{
							// lrc == sentMessageCounter means they didn't miss anything
							PacketSender.SendCaughtUpMessage();
						}
						else
						{
							PacketSender.StartCatchup(messageCounter);
						}
						break;
					case GameMessageType.CaughtUpOnResentPackets:
						PacketSender.HandleCaughtUpMessage();
						break;
					case GameMessageType.CaughtUpConfirm:
						PacketSender.HandleCaughtUpConfirm();
						break;
					case GameMessageType.GameOver:

						// A game over from the server stops the loop first, then its fields are
						// read in order; the trailing fields must still be read even though they
						// are not used.
						this._handleCommonEndOfGameTasks();

						GameOverType gameType = (GameOverType)e.Message.ReceiveData.Read(typeof(GameOverType));
						string reason = e.Message.ReceiveData.ReadString();
						string details = e.Message.ReceiveData.ReadString();
						string winnerUsername = e.Message.ReceiveData.ReadString();

						int isCatchupGameOver = (int)incomingData.Read(typeof(int));	// dont care here
						int turnEnd = (int)incomingData.Read(typeof(int));	// dont care here
						string messageHistory = e.Message.ReceiveData.ReadString();	// dont care here
						string allUsers = e.Message.ReceiveData.ReadString();	// dont care here

						Player winnerPlayer = null;
						for (int i = 0; i < Player.Players.Length; i++)
						{
							// The winner is matched by username without case; no match leaves a
							// null winner.
							if (Player.Players[i].Name.ToLower() == winnerUsername.ToLower())
							{
								winnerPlayer = Player.Players[i];
							}
						}

						// Handlers move to the game-over screen, so messages arriving after this
						// frame reach it instead of this instance.
						this._gameClient.Receive -= new ReceiveEventHandler(this.DataRecieve);
						this._gameClient.Receive += new ReceiveEventHandler(GameOverScreen.GameOverScreenActionQueueEvent.DataRecieve);
						this._gameClient.SessionTerminated -= new SessionTerminatedEventHandler(this.ServerDisconnect);
						this._gameClient.SessionTerminated += new SessionTerminatedEventHandler(GameOverScreen.GameOverScreenActionQueueEvent.ServerDisconnect);

						// Cache these to pass to the next manager state
						this._gameOverInfo = new GameOverInfo(gameType, reason, details, winnerPlayer, ThisGame, Player.Players);

						InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***RECEIVED -- INGAME: GAMEOVER");
						break;
                }
            }

            incomingData.Dispose();
		}

		/// <summary>
		/// Called when the session ends. Pending operations are cancelled, ignoring errors, and
		/// every shared reference to the old client is cleared, so a later reconnect builds and
		/// installs a fresh one. Then the disconnect is handled as this client's own.
		/// </summary>
		public void ServerDisconnect(object sender, SessionTerminatedEventArgs e)
		{
			try
			{
				this._gameClient.CancelAsyncOperation(CancelFlags.AllOperations);
			}
			catch
			{

			}

			// Get rid of the event handlers (because when we construct a new game client on restart, the connect event will blow
			//    past into the GameInProgress game state on reconnect)
			this._gameClient = null;
			PacketSender.GameClient = null;
			InternetGameSettings.GameClient = null;
			this._myMainMenu.GameClient = null;

			this._handleInternetDisconnect(true);
		}

		#endregion
	}
}
