/*
 * Builds the end-of-game statistics panel for a two-player match, setting the winner's figures
 * against the loser's. The constructor reads per-turn stats from the finished game and sums them
 * into totals. It then lays out a summary page of labels, race pictures and a minimap, and builds
 * four line graphs in advance. A tab strip on the bottom edge fires OnChange, which records the
 * chosen page. Draw paints the framed background and the tabs, then only the page matching that
 * choice. Mouse input goes only to the tab strip, and Dispose releases both control containers and
 * all four graphs.
 */
using System;
using System.Drawing;
using LOL;
using LOL.RenderEngine;

public class UIStatBox : UIControl
{
	/// <summary>
	/// The numeric values match the tab indexes in the order the tab labels are given at
	/// construction, which lets OnChange map a tab index straight to a page.
	/// </summary>
	private enum StatType {Summary = 0,
						   MoneyEarnedAndSpent = 1,
						   NumberOfUnits = 2,
						   ValueOfUnits = 3,
						   CitiesOwned = 4};

	// Data members
	private UIControlContainer _uiSummaryControls = null;
	/// <summary>
	/// Holds only the tab strip, which is drawn on every page and is the only container that
	/// receives mouse input.
	/// </summary>
	private UIControlContainer _uiStatControls = null;
	/// <summary>
	/// Kept so Draw can reach the game's stats after construction; Dispose sets it to null.
	/// </summary>
	private GameOverInfo _gameOverInfo = null;
	/// <summary>
	/// Width and height set both the drawn frame and the bounds given to every graph, so all pages
	/// cover the same rectangle.
	/// </summary>
	private int _width = 0;
	private int _height = 0;

	// Graph of Cities owned
	private UIStatGraph _citiesOwned;

	// Graph of units owned
	private UIStatGraph _numUnitsOwned;
	
	// Graph of unit value
	private UIStatGraph _totalUnitValue;
	
	// Graph of money earned and spent
	private UIStatGraph _moneyEarnedAndSpent;

	/// <summary>
	/// Selects which page Draw renders. Only OnChange changes it after construction.
	/// </summary>
	private StatType _statType = StatType.Summary;

	/// <summary>
	/// Expects Players to be indexed by player number 1 and 2, and GameStats to hold TurnStats for
	/// turns 1 through NumTurns for each of those player numbers. A missing entry throws here,
	/// before any control is created.
	/// </summary>
	public UIStatBox(UIControlContainer uiContainer, int xLocation, int yLocation, int width, int height, GameOverInfo gameOverInfo)
	{
		_uiControlContainer = uiContainer;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_width = width;
		_height = height;

		// Default is the Summary
		_statType = StatType.Summary;

		_gameOverInfo = gameOverInfo;

		#region Calculate things we need
		// Stats are looked up as PlayerStats[playerNumber].TurnStats[turn], so the winner and
		// loser are resolved by PlayerNumber rather than by array position.
		GameStats stats = _gameOverInfo.Game.GameStats;

		Player winner;
		Player loser;
		int winnerXP = 0;
		int loserXP = 0;
		// Only player number 1 is tested. Any other winning number makes player 2 the winner and
		// player 1 the loser, and the two XP values are swapped to match.
		if (gameOverInfo.WinningPlayer.PlayerNumber == 1)
		{
			winner = gameOverInfo.Players[1];
			loser = gameOverInfo.Players[2];
			winnerXP = gameOverInfo.Player1XP;
			loserXP = gameOverInfo.Player2XP;
		}
		else
		{
			loser = gameOverInfo.Players[1];
			winner = gameOverInfo.Players[2];
			loserXP = gameOverInfo.Player1XP;
			winnerXP = gameOverInfo.Player2XP;
		}
		// Cities owned is a snapshot taken from the last turn's entry (index NumTurns), not a sum
		// over turns. When NumTurns is 0 it reads entry 0.
		int winnerCitiesOwned = stats.PlayerStats[winner.PlayerNumber].TurnStats[stats.NumTurns].CitiesOwned;
		int winnerMoneyEarned = 0;
		int winnerMoneySpent = 0;
		int winnerUnitsBuilt = 0;
		int winnerUnitsLost = 0;
		int winnerAverageUnitCost = 0;
		// Turns are counted from 1 up to and including NumTurns. Earned, spent, built and lost are
		// summed over the whole game.
		for (int i = 1; i <= stats.NumTurns; i++)
		{
			winnerMoneyEarned += stats.PlayerStats[winner.PlayerNumber].TurnStats[i].MoneyEarned;
			winnerMoneySpent += stats.PlayerStats[winner.PlayerNumber].TurnStats[i].MoneySpent;
			winnerUnitsBuilt += stats.PlayerStats[winner.PlayerNumber].TurnStats[i].UnitsBuilt;
			winnerUnitsLost += stats.PlayerStats[winner.PlayerNumber].TurnStats[i].UnitsLost;
		}
		// Skips the division when nothing was built, so the average stays 0. Integer division
		// truncates: 1050 spent over 4 units shows as $262.
		if (winnerUnitsBuilt > 0)
		{
			winnerAverageUnitCost = winnerMoneySpent / winnerUnitsBuilt;
		}
		// Same totals as the winner's, built the same way for the other player.
		int loserCitiesOwned = stats.PlayerStats[loser.PlayerNumber].TurnStats[stats.NumTurns].CitiesOwned;
		int loserMoneyEarned = 0;
		int loserMoneySpent = 0;
		int loserUnitsBuilt = 0;
		int loserUnitsLost = 0;
		int loserAverageUnitCost = 0;
		for (int i = 1; i <= stats.NumTurns; i++)
		{
			loserMoneyEarned += stats.PlayerStats[loser.PlayerNumber].TurnStats[i].MoneyEarned;
			loserMoneySpent += stats.PlayerStats[loser.PlayerNumber].TurnStats[i].MoneySpent;
			loserUnitsBuilt += stats.PlayerStats[loser.PlayerNumber].TurnStats[i].UnitsBuilt;
			loserUnitsLost += stats.PlayerStats[loser.PlayerNumber].TurnStats[i].UnitsLost;
		}
		// Same zero-units guard as for the winner.
		if (loserUnitsBuilt > 0)
		{
			loserAverageUnitCost = loserMoneySpent / loserUnitsBuilt;
		}
		// Total game time adds both players' playing times rather than taking the wall-clock
		// length of the match.
		TimeSpan gameTime = TimeSpan.FromMilliseconds(winner.TimePlayedMilliseconds +
													  loser.TimePlayedMilliseconds);
		string gameTimeString = Global.MakeStringFromTimeSpan(gameTime);
		// Each player's milliseconds are cast to int, so only values up to int.MaxValue (about
		// 24.8 days) convert unchanged.
		TimeSpan winnerTime = new TimeSpan(0, 0, 0, 0, (int)winner.TimePlayedMilliseconds);
		TimeSpan loserTime = new TimeSpan(0, 0, 0, 0, (int)loser.TimePlayedMilliseconds);
		#endregion

		#region Create stat control
		_uiStatControls = new UIControlContainer();
		// Tab labels appear in the same order as the StatType values. The strip starts at
		// yLocation + _height - 1, which puts its top on the frame's bottom border line.
		_uiStatControls.Add("StatTabs", new UITabs(_uiStatControls, new string[] { "Summary", "Money", "# of Units", "Unit Value", "Cities" }, _xLocation, yLocation + _height - 1, 113, 23));
		((UITabs)_uiStatControls["StatTabs"]).OnChange += new UITabs.ChangeEventHandler(OnChange);
		#endregion

		#region Create SummaryControls
		// The summary page has the winner's column on the left and the loser's on the right. The
		// map name, minimap and result text sit between them.
		_uiSummaryControls = new UIControlContainer();
		// Player Photo Name
		_uiSummaryControls.Add("WinnerPhotoLabel", new UILabel(_uiSummaryControls,
															   winner.Name,
															   "StatIconValueFont",
															   xLocation,
															   yLocation + 10,
															   winner.PlayerColor[3],
															   winner.PlayerColor[3],
															   FontHandler.TextAlign.Center,
															   300));
		// Winner Race
		_uiSummaryControls.Add("WinnerRace", new UILabel(_uiSummaryControls,
														  "Race:",
														  "12ptBoldFont",
														  xLocation + 15,
														  yLocation + 42,
														  Color.Gold,
														  Color.Gold));
		// Captions use xLocation + 15, but values use a fixed x of 225. Rows step down 25 pixels
		// from yLocation + 42, so each value lines up with its caption's row.
		_uiSummaryControls.Add("WinnerRaceValue", new UILabel(_uiSummaryControls,
														winner.CapitolRace.Name,
														"12ptBoldFont",
														225,
														yLocation + 42,
														winner.PlayerColor[3],
														winner.PlayerColor[3]));
		// Winner Cities Owned
		_uiSummaryControls.Add("WinnerCitiesOwned", new UILabel(_uiSummaryControls,
														  "Cities Owned:",
														  "12ptBoldFont",
														  xLocation + 15,
														  yLocation + 67,
														  Color.Gold,
														  Color.Gold));
		// Shows the last-turn city count computed above, drawn in the player's color like the
		// other value labels.
		_uiSummaryControls.Add("WinnerCitiesOwnedValue", new UILabel(_uiSummaryControls,
														winnerCitiesOwned.ToString(),
														"12ptBoldFont",
														225,
														yLocation + 67,
														winner.PlayerColor[3],
														winner.PlayerColor[3]));
		// Winner Total Money Earned
		_uiSummaryControls.Add("WinnerMoneyEarned", new UILabel(_uiSummaryControls,
														  "Total Money Earned:",
														  "12ptBoldFont",
														  xLocation + 15,
														  yLocation + 92,
														  Color.Gold,
														  Color.Gold));
		// Money values get a "$" prefix. The totals are raw sums of per-turn MoneyEarned.
		_uiSummaryControls.Add("WinnerMoneyEarnedValue", new UILabel(_uiSummaryControls,
														"$" + winnerMoneyEarned.ToString(),
														"12ptBoldFont",
														225,
														yLocation + 92,
														winner.PlayerColor[3],
														winner.PlayerColor[3]));
		// Winner Total Units Lost/Built
		_uiSummaryControls.Add("WinnerTotalUnitsLostBuilt", new UILabel(_uiSummaryControls,
														  "Total Units Lost/Built:",
														  "12ptBoldFont",
														  xLocation + 15,
														  yLocation + 117,
														  Color.Gold,
														  Color.Gold));
		// Lost comes before built, so "3/10" means 3 units lost out of 10 built.
		_uiSummaryControls.Add("WinnerTotalUnitsLostBuiltValue", new UILabel(_uiSummaryControls,
														winnerUnitsLost.ToString() + "/" + winnerUnitsBuilt.ToString(),
														"12ptBoldFont",
														225,
														yLocation + 117,
														winner.PlayerColor[3],
														winner.PlayerColor[3]));
		// Winner Average Unit Cost
		_uiSummaryControls.Add("WinnerAverageUnitCost", new UILabel(_uiSummaryControls,
														  "Average Unit Cost:",
														  "12ptBoldFont",
														  xLocation + 15,
														  yLocation + 142,
														  Color.Gold,
														  Color.Gold));
		_uiSummaryControls.Add("WinnerAverageUnitCostValue", new UILabel(_uiSummaryControls,
														"$" + winnerAverageUnitCost.ToString(),
														"12ptBoldFont",
														225,
														yLocation + 142,
														winner.PlayerColor[3],
														winner.PlayerColor[3]));
		// Winner Time Played
		_uiSummaryControls.Add("WinnerTimePlayed", new UILabel(_uiSummaryControls,
														  "Time Played:",
														  "12ptBoldFont",
														  xLocation + 15,
														  yLocation + 167,
														  Color.Gold,
														  Color.Gold));
		// Shows this player's own playing time, not the combined total shown at the bottom.
		_uiSummaryControls.Add("WinnerTimePlayedValue", new UILabel(_uiSummaryControls,
														Global.MakeStringFromTimeSpan(winnerTime),
														"12ptBoldFont",
														225,
														yLocation + 167,
														winner.PlayerColor[3],
														winner.PlayerColor[3]));
		// XP only if we're playing online
		if (gameOverInfo.Game.MyGameType == GameInProgress.GameType.Internet)
		{
			// Winner XP
			_uiSummaryControls.Add("WinnerXPEarned", new UILabel(_uiSummaryControls, "XP Earned:",
														  "12ptBoldFont",
														  xLocation + 15,
														  yLocation + 192,
														  Color.Gold,
														  Color.Gold));
			// XP rows are added only for Internet games. In any other game type the row at
			// yLocation + 192 stays empty.
			_uiSummaryControls.Add("WinnerXPEarnedValue", new UILabel(_uiSummaryControls,
														winnerXP.ToString(),
														"12ptBoldFont",
														225,
														yLocation + 192,
														winner.PlayerColor[3],
														winner.PlayerColor[3]));
		}
		// Winning Race picture
		_uiSummaryControls.Add("WinnerPhoto", new UIGroupPhotoPreview(_uiSummaryControls,
																	  xLocation,
																	  yLocation + height - 201,
																	  false,
																	  winner.CapitolRace.ID,
																	  winner.PlayerColor,
																	  _gameOverInfo.Game.MyModInfo.ReplacementColor,
																	  false));

		// Player Photo Name
		_uiSummaryControls.Add("LoserPhotoLabel", new UILabel(_uiSummaryControls,
															  loser.Name,
															  "StatIconValueFont",
															  xLocation + width - 300,
															  yLocation + 10,
															  loser.PlayerColor[3],
															  loser.PlayerColor[3],
															  FontHandler.TextAlign.Center,
															  300));
		// Loser Race
		_uiSummaryControls.Add("LoserRace", new UILabel(_uiSummaryControls,
														  "Race:",
														  "12ptBoldFont",
														  490,
														  yLocation + 42,
														  Color.Gold,
														  Color.Gold));
		// The loser's column mirrors the winner's rows at fixed x positions of 490 for captions
		// and 680 for values.
		_uiSummaryControls.Add("LoserRaceValue", new UILabel(_uiSummaryControls,
														loser.CapitolRace.Name,
														"12ptBoldFont",
														680,
														yLocation + 42,
														loser.PlayerColor[3],
														loser.PlayerColor[3]));
		// Loser Cities Owned
		_uiSummaryControls.Add("LoserCitiesOwned", new UILabel(_uiSummaryControls,
														  "Cities Owned:",
														  "12ptBoldFont",
														  490,
														  yLocation + 67,
														  Color.Gold,
														  Color.Gold));
		_uiSummaryControls.Add("LoserCitiesOwnedValue", new UILabel(_uiSummaryControls,
														loserCitiesOwned.ToString(),
														"12ptBoldFont",
														680,
														yLocation + 67,
														loser.PlayerColor[3],
														loser.PlayerColor[3]));
		// Loser Total Money Earned
		_uiSummaryControls.Add("LoserMoneyEarned", new UILabel(_uiSummaryControls,
														  "Total Money Earned:",
														  "12ptBoldFont",
														  490,
														  yLocation + 92,
														  Color.Gold,
														  Color.Gold));
		_uiSummaryControls.Add("LoserMoneyEarnedValue", new UILabel(_uiSummaryControls,
														"$" + loserMoneyEarned.ToString(),
														"12ptBoldFont",
														680,
														yLocation + 92,
														loser.PlayerColor[3],
														loser.PlayerColor[3]));
		// Loser Total Units Lost/Built
		_uiSummaryControls.Add("LoserTotalUnitsLostBuilt", new UILabel(_uiSummaryControls,
														  "Total Units Lost/Built:",
														  "12ptBoldFont",
														  490,
														  yLocation + 117,
														  Color.Gold,
														  Color.Gold));
		_uiSummaryControls.Add("LoserTotalUnitsLostBuiltValue", new UILabel(_uiSummaryControls,
														loserUnitsLost.ToString() + "/" + loserUnitsBuilt.ToString(),
														"12ptBoldFont",
														680,
														yLocation + 117,
														loser.PlayerColor[3],
														loser.PlayerColor[3]));
		// Loser Average Unit Cost
		_uiSummaryControls.Add("LoserAverageUnitCost", new UILabel(_uiSummaryControls,
														  "Average Unit Cost:",
														  "12ptBoldFont",
														  490,
														  yLocation + 142,
														  Color.Gold,
														  Color.Gold));
		_uiSummaryControls.Add("LoserAverageUnitCostValue", new UILabel(_uiSummaryControls,
														"$" + loserAverageUnitCost.ToString(),
														"12ptBoldFont",
														680,
														yLocation + 142,
														loser.PlayerColor[3],
														loser.PlayerColor[3]));
		// Loser Time Played
		_uiSummaryControls.Add("LoserTimePlayed", new UILabel(_uiSummaryControls,
														  "Time Played:",
														  "12ptBoldFont",
														  490,
														  yLocation + 167,
														  Color.Gold,
														  Color.Gold));
		_uiSummaryControls.Add("LoserTimePlayedValue", new UILabel(_uiSummaryControls,
														Global.MakeStringFromTimeSpan(loserTime),
														"12ptBoldFont",
														680,
														yLocation + 167,
														loser.PlayerColor[3],
														loser.PlayerColor[3]));
		// XP only if we're playing online
		if (gameOverInfo.Game.MyGameType == GameInProgress.GameType.Internet)
		{
			// Loser XP
			_uiSummaryControls.Add("LoserXPEarned", new UILabel(_uiSummaryControls, "XP Earned:",
														  "12ptBoldFont",
														  490,
														  yLocation + 192,
														  Color.Gold,
														  Color.Gold));
			_uiSummaryControls.Add("LoserXPEarnedValue", new UILabel(_uiSummaryControls,
														loserXP.ToString(),
														"12ptBoldFont",
														680,
														yLocation + 192,
														loser.PlayerColor[3],
														loser.PlayerColor[3]));
		}
		// Losing Race picture
		_uiSummaryControls.Add("LoserPhoto", new UIGroupPhotoPreview(_uiSummaryControls,
																	  xLocation + _width - 300,
																	  yLocation + height - 201,
																	  true,
																	  loser.CapitolRace.ID,
																	  loser.PlayerColor,
																	  _gameOverInfo.Game.MyModInfo.ReplacementColor,
																	  false));

		// Total Game Time
		_uiSummaryControls.Add("TotalTimeLabel", new UILabel(_uiSummaryControls, "Total Time: " + gameTimeString,
														   "12ptBoldFont",
														   320,
														   yLocation + height - 40,
														   Color.White,
														   Color.White,
														   FontHandler.TextAlign.Center,
														   160));

		// The key says "Defeated", but the label shows the winner's name followed by "wins!". Keys
		// must stay distinct within the container.
		_uiSummaryControls.Add("DefeatedLabel", new UILabel(_uiSummaryControls, winner.Name + " wins!",
														   "CardNameFont",
														   320,
														   yLocation + height - 220,
														   winner.PlayerColor[3],
														   winner.PlayerColor[3],
														   FontHandler.TextAlign.Center,
														   160));

		// Victory message
		_uiSummaryControls.Add("DefeatedLabel2", new UILabel(_uiSummaryControls, _gameOverInfo.GameOverReason,
														   "12ptBoldFont",
														   320,
														   yLocation + height - 150,
														   Color.Gold,
														   Color.Gold,
														   FontHandler.TextAlign.Center,
														   160));

		// The map
		_uiSummaryControls.Add("MiniMap", new UIMiniMap(_uiSummaryControls, 325, yLocation + 45, _gameOverInfo.Game.MyGameMap.MapInfo, false));
		// The map's name is centered above the minimap placed at yLocation + 45.
		_uiSummaryControls.Add("MiniMapLabel", new UILabel(_uiSummaryControls,
														   _gameOverInfo.Game.MyGameMap.MapInfo.Name,
														   "CardNameFont",
														   300,
														   yLocation + 3,
														   Color.Gold,
														   Color.Gold,
														   FontHandler.TextAlign.Center,
														   200));
		#endregion

		// Value of Units graph points
		UIStatDataLine[] dataLines = new UIStatDataLine[2];
		// Graph lines are built by player number 1 then 2, not in winner/loser order, so line
		// order and color follow player numbers.
		for (int player = 1; player <= 2; player++)
		{
			// The array has NumTurns + 1 entries so each index equals its turn number. Index 0
			// keeps its default of 0, giving every line a zero start; 3 turns yields {0, v1, v2,
			// v3}.
			int[] dataPoints = new int[stats.NumTurns + 1];
			for (int turn = 1; turn <= stats.NumTurns; turn++)
			{
				// Note, the 1st element in the data point array is always zero
				dataPoints[turn] = stats.PlayerStats[player].TurnStats[turn].ValueOfUnits;
			}
			// Each line is named after its player and drawn in PlayerColor[3], the same color the
			// summary uses for that player's values.
			dataLines[player - 1] = new UIStatDataLine(gameOverInfo.Players[player].Name, dataPoints, _gameOverInfo.Players[player].PlayerColor[3]);
		}
		// Every graph gets a null container and the box's own position and size, so it fills the
		// same area as the summary. Each graph is drawn only from Draw, when its tab is selected.
		_totalUnitValue = new UIStatGraph(null, _xLocation, _yLocation, _width, _height, _gameOverInfo, "Value of Units Owned",
			"Turn Number", "Value of Units", true,
			dataLines);

		// Number of Units graph points
		dataLines = new UIStatDataLine[2];
		for (int player = 1; player <= 2; player++)
		{
			int[] dataPoints = new int[stats.NumTurns + 1];
			for (int turn = 1; turn <= stats.NumTurns; turn++)
			{
				// Note, the 1st element in the data point array is always zero
				dataPoints[turn] = stats.PlayerStats[player].TurnStats[turn].NumberOfUnits;
			}
			dataLines[player - 1] = new UIStatDataLine(gameOverInfo.Players[player].Name, dataPoints, _gameOverInfo.Players[player].PlayerColor[3]);
		}
		// Same per-turn build as the unit-value graph, here taken from NumberOfUnits.
		_numUnitsOwned = new UIStatGraph(null, _xLocation, _yLocation, _width, _height, _gameOverInfo, "Number of Units Owned",
			"Turn Number", "# of Units", false,
			dataLines);

		// Cities graph points
		dataLines = new UIStatDataLine[2];
		for (int player = 1; player <= 2; player++)
		{
			int[] dataPoints = new int[stats.NumTurns + 1];
			for (int turn = 1; turn <= stats.NumTurns; turn++)
			{
				// Note, the 1st element in the data point array is always zero
				dataPoints[turn] = stats.PlayerStats[player].TurnStats[turn].CitiesOwned;
			}
			dataLines[player - 1] = new UIStatDataLine(gameOverInfo.Players[player].Name, dataPoints, _gameOverInfo.Players[player].PlayerColor[3]);
		}
		// Same build again, from each turn's CitiesOwned count.
		_citiesOwned = new UIStatGraph(null, _xLocation, _yLocation, _width, _height, _gameOverInfo, "Cities Owned",
			"Turn Number", "# of Cities", false,
			dataLines);

		// Money Earned and Spent graph points
		dataLines = new UIStatDataLine[4];
		// This graph holds four lines. Spent series go at indexes 0 and 1 and earned series at 2
		// and 3, each pair ordered player 1 then player 2.
		for (int player = 1; player <= 2; player++)
		{
			int[] dataPoints = new int[stats.NumTurns + 1];
			for (int turn = 1; turn <= stats.NumTurns; turn++)
			{
				// Note, the 1st element in the data point array is always zero
				dataPoints[turn] = stats.PlayerStats[player].TurnStats[turn].MoneyEarned;
			}
			// Earned lines use PlayerColor[4] so they stand apart from the same player's spent
			// line in PlayerColor[3].
			dataLines[player - 1 + 2] = new UIStatDataLine(gameOverInfo.Players[player].Name + " Earned", dataPoints, _gameOverInfo.Players[player].PlayerColor[4]);
			// A new array is allocated for the spent series, so the earned and spent lines never
			// share storage.
			dataPoints = new int[stats.NumTurns + 1];
			for (int turn = 1; turn <= stats.NumTurns; turn++)
			{
				// Note, the 1st element in the data point array is always zero
				dataPoints[turn] = stats.PlayerStats[player].TurnStats[turn].MoneySpent;
			}
			// The spent series goes in the first two slots of the array.
			dataLines[player - 1] = new UIStatDataLine(gameOverInfo.Players[player].Name + " Spent", dataPoints, _gameOverInfo.Players[player].PlayerColor[3]);
		}
		_moneyEarnedAndSpent = new UIStatGraph(null, _xLocation, _yLocation, _width, _height, _gameOverInfo, "Money Earned and Spent",
			"Turn Number", "Money", true,
			dataLines);

	}
	/// <summary>
	/// Paint order matters: frame, then translucent fill, then tabs, then the page, so later layers
	/// appear on top.
	/// </summary>
	public override void Draw()
	{
		// Let's box ourselves in
		Global.DrawingWrapper.DrawBox(_xLocation,
									  _yLocation,
									  _width,
									  1,
									  Color.White);
		// Together with the neighbouring boxes, this draws the frame as four 1-pixel white strips
		// along the edges.
		Global.DrawingWrapper.DrawBox(_xLocation,
									  _yLocation,
									  1,
									  _height,
									  Color.White);
		Global.DrawingWrapper.DrawBox(_xLocation,
									  _yLocation + _height - 1,
									  _width,
									  1,
									  Color.White);
		// The right edge sits at _xLocation + _width - 1, so the frame stays within the given
		// width.
		Global.DrawingWrapper.DrawBox(_xLocation + _width - 1,
									  _yLocation,
									  1,
									  _height,
									  Color.White);
		// The largest part of the stat screen
		Global.DrawingWrapper.DrawBox(_xLocation + 1,
									  _yLocation + 1,
									  _width - 2,
									  _height - 2,
									  Color.FromArgb(160, Color.Black));
		// Tabs are drawn before the page content, and every page shares the same tabs.
		_uiStatControls.Draw();

		GameStats stats = _gameOverInfo.Game.GameStats;
		// Only the selected page is drawn. All graphs are built in the constructor, so switching
		// tabs does no stat work.
		switch (_statType)
		{
			case StatType.Summary:
				_uiSummaryControls.Draw();
				break;
			case StatType.MoneyEarnedAndSpent:
				_moneyEarnedAndSpent.Draw();
				break;
			case StatType.NumberOfUnits:
				_numUnitsOwned.Draw();
				break;
			case StatType.ValueOfUnits:
				_totalUnitValue.Draw();
				break;
			case StatType.CitiesOwned:
				_citiesOwned.Draw();
				break;
		}
	}
	/// <summary>
	/// Only the tab strip gets mouse input. The summary controls and graphs never see the mouse.
	/// </summary>
	public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
	{
		_uiStatControls.ProcessMouse(mouse, isUnderPopup);
	}
	public override string GetUIControlType()
	{
		// Returns the fixed type name string for this control.
		return "UIStatBox";
	}
	/// <summary>
	/// Draw must not be called after this, because the graph fields and _gameOverInfo are set to
	/// null.
	/// </summary>
	public override void Dispose()
	{
		_uiSummaryControls.Dispose();
		_uiStatControls.Dispose();

		_gameOverInfo = null;

		_citiesOwned.Dispose();
		_citiesOwned = null;

		_numUnitsOwned.Dispose();
		_numUnitsOwned = null;

		_totalUnitValue.Dispose();
		_totalUnitValue = null;

		_moneyEarnedAndSpent.Dispose();
		_moneyEarnedAndSpent = null;
	}
	/// <summary>
	/// Maps a tab index to a page. Indexes outside 0 to 4 leave the current page unchanged.
	/// </summary>
	private void OnChange(int _newSelectedTab)
	{
		switch (_newSelectedTab)
		{
			case 0: // Summary
				_statType = StatType.Summary;
				break;
			case 1: // Money Earned & Spent
				_statType = StatType.MoneyEarnedAndSpent;
				break;
			case 2: // # of Units
				_statType = StatType.NumberOfUnits;
				break;
			case 3: // Value of Units
				_statType = StatType.ValueOfUnits;
				break;
			case 4: // Cities owned
				_statType = StatType.CitiesOwned;
				break;
		}
	}
}
