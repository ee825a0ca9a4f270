/*
 * Builds and draws a four-row panel describing a saved game: the map name, both players with their
 * races in their team colours, and the turn number. Each value sits beside a right-aligned
 * caption. The constructor resolves the map's display name by matching the save's map file name
 * against the selected mod's maps. When there is no state or no map matches, every value shows
 * dashes. UpdateInfo repeats the same lookup on an existing panel, and Draw only draws the panel's
 * own control container.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;

public class UISaveGameInfoDisplay : UIControl
{

	#region Declaration Section
		private int _x = 0;
		private int _y = 0;

		private SavedGameState _gameState = null;

        /// <summary>
        /// The panel's own container; the container passed in is stored in _uiControlContainer, but
        /// the labels are added here.
        /// </summary>
        private UIControlContainer _UIControls = null;

	#endregion

		public UISaveGameInfoDisplay(UIControlContainer uiControlContainer, int xLocation, int yLocation, SavedGameState gameState)
		{
      Color labelColor = Color.FromArgb(64, 64, 64);
			_uiControlContainer = uiControlContainer;

			_xLocation = xLocation;
			_yLocation = yLocation;
			_gameState = gameState;

            _UIControls = new UIControlContainer();
			string mapFile = "";
			string mapFileName = "";
			string mapName = "";

			if (_gameState != null)
			{
				mapFileName = _gameState.Game.MapFileName;

				for (int i = 0; i < LOLMainMenu.ThisMenu.SelectedModInfo.Maps.Length; i++)
				{
					// A map matches when its Filename, cut after the last backslash and before the
					// last dot, equals MapFileName: Maps\Forest.map gives Forest. Each Filename
					// needs a dot after that backslash, or Substring gets -1 and throws; with
					// duplicates, the last matching map's Name wins.
					mapFile = LOLMainMenu.ThisMenu.SelectedModInfo.Maps[i].Filename.Substring(LOLMainMenu.ThisMenu.SelectedModInfo.Maps[i].Filename.LastIndexOf(@"\") + 1);
					mapFile = mapFile.Substring(0, mapFile.LastIndexOf("."));
					if  (mapFile == mapFileName)
					{
						mapName = LOLMainMenu.ThisMenu.SelectedModInfo.Maps[i].Name;
					}
				}
			}

			// An unmatched map gives the dashed placeholders even though a state is present.
			if ((_gameState != null) && (mapName != ""))
			{
				// The save must hold at least two players; only the first two are shown.
				string player1 = _gameState.Players[0].Name;
				string player1Race = _gameState.Players[0].Race;
				string player2 = _gameState.Players[1].Name;
				string player2Race = _gameState.Players[1].Race;
				string turnNumber;
				Color player1Color;
				Color player2Color;

				SavedGameState.GameInfo serverGame = _gameState.Game;

				turnNumber = serverGame.TurnNumber.ToString();
				// Each player's colour is entry 2 of the mod's colour set at that player's
				// TeamColorIndex, used for both colours of the name label.
				player1Color = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColors[_gameState.Players[0].TeamColorIndex][2];
				player2Color = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColors[_gameState.Players[1].TeamColorIndex][2];

                // Rows sit 25 pixels apart; captions are right-aligned in a 115-pixel width
                // starting at the x location, and values start 120 pixels in, leaving a 5-pixel
                // gap.
                _UIControls.Add("MapNameLabel", new UILabel(_UIControls, "Map Name:", "12ptBoldFont", _xLocation, _yLocation, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));
                _UIControls.Add("Player1NameLabel", new UILabel(_UIControls, "Player 1:", "12ptBoldFont", _xLocation, _yLocation + 25, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));
                _UIControls.Add("Player2NameLabel", new UILabel(_UIControls, "Player 2:", "12ptBoldFont", _xLocation, _yLocation + 50, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));
                _UIControls.Add("TurnNumberLabel", new UILabel(_UIControls, "Turn #:", "12ptBoldFont", _xLocation, _yLocation + 75, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));

                _UIControls.Add("MapName", new UILabel(_UIControls, mapName, "12ptBoldFont", _xLocation + 120, _yLocation, labelColor, labelColor));
                _UIControls.Add("Player1Name", new UILabel(_UIControls, player1 + "  (" + player1Race + ")", "12ptBoldFont", _xLocation + 120, _yLocation + 25, player1Color, player1Color));
                _UIControls.Add("Player2Name", new UILabel(_UIControls, player2 + "  (" + player2Race + ")", "12ptBoldFont", _xLocation + 120, _yLocation + 50, player2Color, player2Color));
                _UIControls.Add("TurnNumber", new UILabel(_UIControls, turnNumber, "12ptBoldFont", _xLocation + 120, _yLocation + 75, labelColor, labelColor));
			}
			else
			{
                _UIControls.Add("MapNameLabel", new UILabel(_UIControls, "Map Name:", "12ptBoldFont", _xLocation, _yLocation, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));
                _UIControls.Add("Player1NameLabel", new UILabel(_UIControls, "Player 1:", "12ptBoldFont", _xLocation, _yLocation + 25, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));
                _UIControls.Add("Player2NameLabel", new UILabel(_UIControls, "Player 2:", "12ptBoldFont", _xLocation, _yLocation + 50, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));
                _UIControls.Add("TurnNumberLabel", new UILabel(_UIControls, "Turn #:", "12ptBoldFont", _xLocation, _yLocation + 75, System.Drawing.Color.Black, System.Drawing.Color.Black, FontHandler.TextAlign.Right, 115));

                _UIControls.Add("MapName", new UILabel(_UIControls, "-----", "12ptBoldFont", _xLocation + 120, _yLocation, labelColor, labelColor));
                _UIControls.Add("Player1Name", new UILabel(_UIControls, "-----  (-----)", "12ptBoldFont", _xLocation + 120, _yLocation + 25, labelColor, labelColor));
                _UIControls.Add("Player2Name", new UILabel(_UIControls, "-----  (-----)", "12ptBoldFont", _xLocation + 120, _yLocation + 50, labelColor, labelColor));
                _UIControls.Add("TurnNumber", new UILabel(_UIControls, "-----", "12ptBoldFont", _xLocation + 120, _yLocation + 75, labelColor, labelColor));
			}

		}

		/// <summary>
		/// Expects a panel built by the constructor, which adds MapName and TurnNumber in both
		/// branches; this method indexes those labels without adding them again.
		/// </summary>
		public void UpdateInfo(SavedGameState gameState)
		{
      Color labelColor = Color.FromArgb(64, 64, 64);
			_gameState = gameState;

			// The player labels are removed and re-added because their colour depends on the
			// players, while the map and turn labels only get a new Value and keep their grey.
			_UIControls.Remove("Player1Name");
			_UIControls.Remove("Player2Name");

			string mapName = "";
			string mapFileName = "";

			if (_gameState != null)
			{
				mapFileName = _gameState.Game.MapFileName;

				for (int i = 0; i < LOLMainMenu.ThisMenu.SelectedModInfo.Maps.Length; i++)
				{
					// As in the constructor, the Filename is compared with MapFileName without
					// folder or extension.
					string mapFile = LOLMainMenu.ThisMenu.SelectedModInfo.Maps[i].Filename.Substring(LOLMainMenu.ThisMenu.SelectedModInfo.Maps[i].Filename.LastIndexOf(@"\") + 1);
					mapFile = mapFile.Substring(0, mapFile.LastIndexOf("."));
					if (mapFile == mapFileName)
					{
						mapName = LOLMainMenu.ThisMenu.SelectedModInfo.Maps[i].Name;
					}
				}
			}

			if ((_gameState != null) && (mapName != ""))
			{
				string player1 = _gameState.Players[0].Name;
				string player1Race = _gameState.Players[0].Race;
				string player2 = _gameState.Players[1].Name;
				string player2Race = _gameState.Players[1].Race;
				string turnNumber;
				Color player1Color;
				Color player2Color;

				SavedGameState.GameInfo serverGame = _gameState.Game;

				turnNumber = serverGame.TurnNumber.ToString();
				player1Color = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColors[_gameState.Players[0].TeamColorIndex][2];
				player2Color = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColors[_gameState.Players[1].TeamColorIndex][2];

				_UIControls["MapName"].Value = mapName;
				// Re-added at the same positions as in the constructor, now in the new players'
				// colours.
				_UIControls.Add("Player1Name", new UILabel(_UIControls, player1 + "  (" + player1Race + ")", "12ptBoldFont", _xLocation + 120, _yLocation + 25, player1Color, player1Color));
				_UIControls.Add("Player2Name", new UILabel(_UIControls, player2 + "  (" + player2Race + ")", "12ptBoldFont", _xLocation + 120, _yLocation + 50, player2Color, player2Color));
				_UIControls["TurnNumber"].Value = turnNumber;
			}
			else
			{
				_UIControls["MapName"].Value = "-----";
				_UIControls.Add("Player1Name", new UILabel(_UIControls, "-----  (-----)", "12ptBoldFont", _xLocation + 120, _yLocation + 25, labelColor, labelColor));
				_UIControls.Add("Player2Name", new UILabel(_UIControls, "-----  (-----)", "12ptBoldFont", _xLocation + 120, _yLocation + 50, labelColor, labelColor));
				_UIControls["TurnNumber"].Value = "-----";
			}

		}

        public override void Draw()
        {
            _UIControls.Draw();
        }

		/// <summary>
		/// Returns a fixed type name for this control.
		/// </summary>
		public override string GetUIControlType()
		{
			return "UISaveGameInfoDisplay";
		}
}
