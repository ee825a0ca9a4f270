/*
 * Holds one map cell's terrain, its ownership and its resistance to takeover, and draws that cell
 * at normal, double and half size. Static members keep status-area state set by
 * InitializeTerrainInfo. They draw the terrain info card, which slides in when the selection
 * changes, and the stat popup for a hovered card icon. Road, water and bridge cells choose their
 * sprite frame from a key built by checking the four neighbours in the GameInProgress.ThisGame map
 * grid. HandleInfluence lowers resistance turn by turn through CalculateInfluence, and
 * CheckForNewOwner hands the cell over once resistance reaches zero.
 */
using System;
using System.Drawing;
using IWClient;
using LOL;

public class TerrainSquare
{
        public static int TerrainSquareWidth = 40;
        public static int TerrainSquareHeight = 40;

        /// <summary>
        /// Stays null until InitializeTerrainInfo runs. DrawTerrainInfo and DrawTerrainInfoCard
        /// dereference it, so calling them first throws a NullReferenceException.
        /// </summary>
        private static GameInProgress _myGameInProgress = null;
        /// <summary>
        /// Top edge of the terrain card on the status area. DrawTerrainInfo uses it as the card's y
        /// position.
        /// </summary>
        private static int _yLocationOnStatusArea = 0;
        private static int _terrainInfoWidth = 0;
        private static int _terrainInfoHeight = 0;
        private static int _lastDisplayedTerrainInfoIdleFrameNum = -1;
        private static int _lastDisplayedTerrainInfoTerrainCellX = -1;
        private static int _lastDisplayedTerrainInfoTerrainCellY = -1;

        /// <summary>
        /// The stat index last stored by UpdateHoveredStat. The four-argument DrawStatInfo overload
        /// is reached with this value through the three-argument overload.
        /// </summary>
        private static int _hoveredTerrainStat = -1;

        /// <summary>
        /// Must be called before any card drawing. It only stores the game reference and the layout
        /// values; it draws nothing.
        /// </summary>
        public static void InitializeTerrainInfo(GameInProgress myGameInProgress, int yLocationOnStatusArea,
            int TerrainInfoWidth, int TerrainInfoHeight)
        {
            _myGameInProgress = myGameInProgress;
            _yLocationOnStatusArea = yLocationOnStatusArea;
            _terrainInfoWidth = TerrainInfoWidth;
            _terrainInfoHeight = TerrainInfoHeight;
        }

        /// <summary>
        /// Draws the terrain card at x 600. When the map selection differs from the one recorded on
        /// the status area, the previous card slides 200 pixels to the right and out, while the new
        /// card slides in from 200 pixels right of its resting place.
        /// </summary>
        public static void DrawTerrainInfo()
        {

            int xLocationOfTerrainCard = 600;
            int yLocationOfTerrainCard = _yLocationOnStatusArea;

            // Reads the swap start time from GameInProgress.ThisGame rather than from the stored
            // reference.
            TimeSpan timeSinceSlideStarted = DateTime.Now - GameInProgress.ThisGame.MyStatusArea.CardSwapStartTime;
            // The slide lasts 250 ms. For example, 125 ms elapsed gives 0.5. The value is clamped
            // at 1 so cards stop at their end positions.
            float slideProgress = (float)timeSinceSlideStarted.TotalMilliseconds / 250;
            if (slideProgress > 1)
            {
                slideProgress = 1;
            }
            //last card's progress is whatever percent progress it had when the new card started sliding in
            //this is a bit inaccurate, but so small as to be imperceptible
            float percentProgress = slideProgress + (1 - GameInProgress.ThisGame.MyStatusArea.LastCardSlidePercent);
            if (percentProgress > 1)
            {
                percentProgress = 1;
            }

            // A mismatch means a swap is animating between the last recorded selection and the
            // current one.
            if ((_myGameInProgress.MyStatusArea.LastSelectedX != _myGameInProgress.MyGameMap.SelectedSquareX)
                || (_myGameInProgress.MyStatusArea.LastSelectedY != _myGameInProgress.MyGameMap.SelectedSquareY))
            {
                // The outgoing card is drawn only while the slide runs, and before the incoming
                // card, so the incoming card is drawn after it.
                if (slideProgress < 1)
                {
                    DrawTerrainInfoCard(_myGameInProgress.MyStatusArea.LastSelectedX,
                        _myGameInProgress.MyStatusArea.LastSelectedY, xLocationOfTerrainCard + (int)(200.0f * percentProgress),
                        yLocationOfTerrainCard);
                }
                // The offset shrinks from 200 to 0. For example, at slideProgress 0.5 the card is
                // drawn at x 700, and it reaches 600 when the slide finishes.
                DrawTerrainInfoCard(_myGameInProgress.MyGameMap.SelectedSquareX, 
                    _myGameInProgress.MyGameMap.SelectedSquareY, 
                    xLocationOfTerrainCard + (int)(200.0f - (200.0f * slideProgress)),
                    yLocationOfTerrainCard);
            }
            else
            {
                // No selection change, so a single card is drawn at rest.
                DrawTerrainInfoCard(_myGameInProgress.MyGameMap.SelectedSquareX,
                    _myGameInProgress.MyGameMap.SelectedSquareY,
                    xLocationOfTerrainCard,
                    yLocationOfTerrainCard);
            }
        }

        /// <summary>
        /// Renders one card for the cell at the given grid indices: the enlarged tile, the flag for
        /// ownable terrain, the background, the name, the stat icons and values, and the ability
        /// icons. The tile and flag are drawn before the background sprite. The indices must lie
        /// inside the map grid because nothing checks them.
        /// </summary>
        public static void DrawTerrainInfoCard(int selectedSquareX, int selectedSquareY,
            int xLocation, int yLocation)
        {
            // Reads the resolved TerrainType, so map-level overrides of city and capitol types
            // show their own stats.
            TerrainSquare mySquare = _myGameInProgress.MyGameMap.gameMapTerrainSquares[selectedSquareX, selectedSquareY];
            TerrainSquareType myTerrainType = mySquare.TerrainType;

            mySquare.DrawDoubleSizeTerrainTile(xLocation + 106, yLocation + 31);

            // Only ownable terrain shows a pole and a flag. The flag sprite name is built from the
            // owner number; for example, owner 2 gives "FlagLarge_Player2".
            if (myTerrainType.CanBeOwned)
            {
                Global.DrawingWrapper.SpriteBegin("FlagPoleLarge");
                mySquare.DrawDoubleSizeOwnerFlagPole(xLocation + 106, yLocation + 31);
                Global.DrawingWrapper.SpriteEnd();

                Global.DrawingWrapper.SpriteBegin("FlagLarge_Player" + mySquare.OwningPlayer.ToString());
                mySquare.DrawDoubleSizeOwnerFlag(xLocation + 106, yLocation + 31);
                Global.DrawingWrapper.SpriteEnd();
            }

            Global.DrawingWrapper.SpriteBegin("TerrainInfoBackground");
            Global.DrawingWrapper.DrawSprite(1.0f, 0, xLocation, yLocation, Color.White);
            Global.DrawingWrapper.SpriteEnd();

            Global.DrawingWrapper.FontBegin("CardNameFont");
            Global.DrawingWrapper.DrawText(myTerrainType.Name, xLocation + 12, yLocation + 5, Color.Black);
            Global.DrawingWrapper.FontEnd();

            Global.DrawingWrapper.SpriteBegin("StatIcons");
            // Icon tiles 1, 3, 2 and 4 are defense, movement, resistance and income. These are the
            // same frame numbers DrawStatInfo uses, and the y offsets line up with the hit rows in
            // CheckCardForStatHover.
            Global.DrawingWrapper.DrawSpriteTile(1, 1.0f, xLocation + 43, yLocation + 37, Color.White);
            Global.DrawingWrapper.DrawSpriteTile(3, 1.0f, xLocation + 43, yLocation + 61, Color.White);
            Global.DrawingWrapper.DrawSpriteTile(2, -1.0f, xLocation + 68, yLocation + 99, Color.White);
            Global.DrawingWrapper.DrawSpriteTile(4, 1.0f, xLocation + 68, yLocation + 134, Color.White);
            Global.DrawingWrapper.SpriteEnd();

            // yValue is the fourth argument of the aligned DrawText overload. DrawStatInfo passes
            // 15 in the same slot, with right alignment, so here both numbers end at the same
            // right edge from xValue.
            int xValue = 10 + xLocation;
            int yValue = 25;
            Global.DrawingWrapper.FontBegin("StatIconValueFont");
            // A negative stat is printed as "--" instead of the number. For example, a
            // MovementCost of -1 shows "--".
            if (myTerrainType.DefenseValue >= 0)
            {
                Global.DrawingWrapper.DrawText(myTerrainType.DefenseValue.ToString(), xValue, yLocation + 33, yValue, Color.Black, FontHandler.TextAlign.Right);
            }
            else
            {
                Global.DrawingWrapper.DrawText("--", xValue, yLocation + 33, yValue, Color.Black, FontHandler.TextAlign.Right);
            }
            if (myTerrainType.MovementCost >= 0)
            {
                Global.DrawingWrapper.DrawText(myTerrainType.MovementCost.ToString(), xValue, yLocation + 57, yValue, Color.Black, FontHandler.TextAlign.Right);
            }
            else
            {
                Global.DrawingWrapper.DrawText("--", xValue, yLocation + 57, yValue, Color.Black, FontHandler.TextAlign.Right);
            }
            Global.DrawingWrapper.FontEnd();

            Global.DrawingWrapper.FontBegin("12ptBoldFont");                        
            // Ownable terrain shows current over maximum resistance, such as "7/10", and income
            // such as "$3". Other terrain shows "N/A" on both rows.
            if (myTerrainType.CanBeOwned)
            {
                Global.DrawingWrapper.DrawText(mySquare.CurrentResistance.ToString() + "/" + myTerrainType.Resistance.ToString(), xLocation + 20, yLocation + 99, Color.Black);
                Global.DrawingWrapper.DrawText("$" + myTerrainType.Income.ToString(), xLocation + 20, yLocation + 134, Color.Black);
            }
            else
            {
                Global.DrawingWrapper.DrawText("N/A", xLocation + 30, yLocation + 99, Color.Black);
                Global.DrawingWrapper.DrawText("N/A", xLocation + 30, yLocation + 134, Color.Black);
            }
            Global.DrawingWrapper.FontEnd();

            // Ability icons are laid out left to right, 41 pixels apart from x+105. The third
            // ability (i = 2) lands at x+187. Each entry is an ID that is looked up in
            // TerrainAbility.TerrainAbilities to get its frame.
            if (myTerrainType.TerrainAbilities.Length != 0)
            {
                Global.DrawingWrapper.SpriteBegin("TerrainAbilityIcons");
                for (int i = 0; i <= myTerrainType.TerrainAbilities.GetUpperBound(0); i++)
                {
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainAbility)TerrainAbility.TerrainAbilities[myTerrainType.TerrainAbilities[i]]).FrameNum,
                        1.0f, xLocation + 105 + (41 * i), yLocation + 118, Color.White);
                }
                Global.DrawingWrapper.SpriteEnd();
            }
        }

        /// <summary>
        /// Stores the index that the three-argument DrawStatInfo overload will display.
        /// </summary>
        public static void UpdateHoveredStat(int statIndex)
        {
            _hoveredTerrainStat = statIndex;
        }

        /// <summary>
        /// Maps a pointer position to a stat index, using the offset from the card's top-left
        /// corner. Example: card at (600, 400) and pointer at (650, 470) gives (50, 70). That falls
        /// in 13..67 and 61..80, so the result is movement. Positions between rows, such as y
        /// 81..95, return STAT_NONE.
        /// </summary>
        public static int CheckCardForStatHover(Point location, Point cardLocation)
        {
            int relativeX = location.X - cardLocation.X;
            int relativeY = location.Y - cardLocation.Y;
            int hoverIconHeight = 20;
            if ((relativeX >= 13) && (relativeX < 68))
            {
                // The defense row spans y 37..60; the extra 4 pixels make it meet the movement row
                // at 61 without overlap.
                if (((relativeY >= 37) &&
                    (relativeY < 37 + hoverIconHeight + 4)))
                {
                    //hovering over defense stat
                    return StatIndexes.STAT_DEFENSE;
                }
                else if ((relativeY >= 61) &&
                    (relativeY < 61 + hoverIconHeight))
                {
                    //hovering over terrain movement stat
                    return StatIndexes.STAT_MOVEMENT;
                }
            }
            // The resistance and income rows accept a wider x range, out to 96, because their
            // values are longer text. Their y ranges do not overlap the upper rows.
            if ((relativeX >= 13) && (relativeX < 97))
            {
                if (((relativeY >= 96) &&
                    (relativeY < 122)))
                {
                    //hovering over resistance stat
                    return StatIndexes.STAT_RESISTANCE;
                }
                else if ((relativeY >= 131) &&
                    (relativeY < 157))
                {
                    //hovering over income stat
                    return StatIndexes.STAT_INCOME;
                }
            }

            return StatIndexes.STAT_NONE;
        }

        /// <summary>
        /// Shows the stat stored by UpdateHoveredStat.
        /// </summary>
        public static void DrawStatInfo(int locationX, int locationY, TerrainSquare terrainToShow)
        {
            DrawStatInfo(locationX, locationY, _hoveredTerrainStat, terrainToShow);
        }

        /// <summary>
        /// Draws a popup for one terrain stat: top panel, tiled middle, bottom, large icon, name,
        /// value and description. The resistance popup also shows current against maximum and who
        /// is influencing the cell. An index that matches no case leaves the name and description
        /// empty and uses icon frame 0.
        /// </summary>
        public static void DrawStatInfo(int locationX, int locationY, int statIndex, TerrainSquare terrainToShow)
        {
            int statFrame = 0;
            string name = "";
            string description = "";
            int statValue = 0;
            int baseValue = 0;

            switch (statIndex)
            {
                case StatIndexes.STAT_DEFENSE:
                    name = "Defense";
                    description = "A terrain square's Defense value is subtracted from all attacks against any unit in this square.";
                    // Defense, movement and income take both values from the type, so they never
                    // differ; only resistance compares the cell's current value with the type's
                    // maximum.
                    statValue = terrainToShow.TerrainType.DefenseValue;
                    baseValue = terrainToShow.TerrainType.DefenseValue;
                    statFrame = 1;
                    break;
                case StatIndexes.STAT_MOVEMENT:
                    name = "Movement Cost";
                    description = "This is the number of movement points a unit must spend in order to enter this square when moving.";
                    statValue = terrainToShow.TerrainType.MovementCost;
                    baseValue = terrainToShow.TerrainType.MovementCost;
                    statFrame = 3;
                    break;
                case StatIndexes.STAT_RESISTANCE:
                    name = "Resistance";
                    description = "A city's resistance shows how difficult it is for an enemy Unit to take over.";
                    // Current resistance comes from the cell and the maximum from the resolved
                    // type. A difference between them marks a takeover in progress.
                    statValue = terrainToShow.CurrentResistance;
                    baseValue = terrainToShow.TerrainType.Resistance;
                    statFrame = 2;
                    break;
                case StatIndexes.STAT_INCOME:
                    name = "Income";
                    description = "A city's Income reflects how much money its owner will earn from that city each turn.";
                    statValue = terrainToShow.TerrainType.Income;
                    baseValue = terrainToShow.TerrainType.Income;
                    statFrame = 4;
                    break;
            }

            Color statValueColor;
            
            int topTextHeight = 115;
            int middleTextHeight = 45;
            // The resistance popup needs 13 more pixels, 58 instead of 45, for the divider and the
            // "Influenced By" line.
            if (statIndex == StatIndexes.STAT_RESISTANCE)
            {
                middleTextHeight += 13;
            }
            int bottomTextHeight = 25;
            int fullTextHeight = topTextHeight + middleTextHeight + bottomTextHeight;
            
            Global.DrawingWrapper.SpriteBegin("AbilityPopupActionTop");
            Global.DrawingWrapper.DrawSprite(1.0f, 0, locationX, locationY);
            Global.DrawingWrapper.SpriteEnd();

            Global.DrawingWrapper.SpriteBegin("AbilityPopupMiddle");
            for (int i = 0; ((i + 1) * 60) < middleTextHeight; i++)
            {
                Global.DrawingWrapper.DrawSprite(1.0f, 0, locationX, locationY + topTextHeight + (i * 60));
            }
            Global.DrawingWrapper.SpriteEnd();
            
            Global.DrawingWrapper.DrawSectionVertical("AbilityPopupMiddle", 0, 0, (middleTextHeight % 60), locationX, locationY + topTextHeight + ((middleTextHeight / 60) * 60));

            Global.DrawingWrapper.SpriteBegin("AbilityPopupBottom");
            // The bottom sits directly below the variable-height middle.
            Global.DrawingWrapper.DrawSprite(1.0f, 0, locationX, locationY + topTextHeight + middleTextHeight);
            Global.DrawingWrapper.SpriteEnd();

            Global.DrawingWrapper.SpriteBegin("OldLargeStatIcons");
            Global.DrawingWrapper.DrawSpriteTile(statFrame, 1.0f, locationX + 15, locationY + 16);
            Global.DrawingWrapper.SpriteEnd();

            Global.DrawingWrapper.FontBegin("12ptBoldFont");
            Global.DrawingWrapper.DrawText(name, locationX + 103, locationY + 16, Color.Black);
            Global.DrawingWrapper.FontEnd();

            Global.DrawingWrapper.FontBegin("GeneralBoldFont");
            Global.DrawingWrapper.DrawText("(Terrain Statistic)", locationX + 103, locationY + 36, Color.Black);

            // For stats other than resistance only the base value is printed, with a "$" prefix
            // for income.
            if (statIndex != StatIndexes.STAT_RESISTANCE)
            {
                Global.DrawingWrapper.DrawText("Value:", locationX + 113, locationY + 64, Color.Black);
                if (statIndex == StatIndexes.STAT_INCOME)
                {
                    Global.DrawingWrapper.DrawText("$" + baseValue.ToString(), locationX + 163, locationY + 64, Color.Black);
                }
                else
                {
                    Global.DrawingWrapper.DrawText(baseValue.ToString(), locationX + 163, locationY + 64, Color.Black);
                }
            }
            else
            {
                statValueColor = Color.Black;
                // Current resistance is shown in red when it is below the maximum, for example a
                // red "6" followed by "/10".
                if (statValue != baseValue)
                {
                    statValueColor = Color.Red;
                }
                Global.DrawingWrapper.DrawText("Value:", locationX + 113, locationY + 64, Color.Black);
                // The current value is right-aligned in 15 pixels ending at x+178, so the "/" and
                // maximum drawn at x+178 follow it directly.
                Global.DrawingWrapper.DrawText(statValue.ToString(), locationX + 163, locationY + 64, 15, statValueColor, FontHandler.TextAlign.Right);
                Global.DrawingWrapper.DrawText("/" + baseValue.ToString(), locationX + 178, locationY + 64, Color.Black);

                statValueColor = Color.Black;
                string influenceString = "N/A";
                // The influencing player's name and team color are read from Player.Players using
                // PlayerTakingOver. At full resistance the line reads "N/A" in black.
                if (statValue != baseValue)
                {
                    influenceString = Player.Players[terrainToShow.PlayerTakingOver].Name;
                    statValueColor = Player.Players[terrainToShow.PlayerTakingOver].PlayerColor[ColorIndexes.TEAM_COLOR_2];
                }
                Global.DrawingWrapper.DrawText("Influenced By:", locationX + 23, locationY + 159, Color.Black);
                Global.DrawingWrapper.DrawText(influenceString, locationX + 123, locationY + 159, statValueColor);
            }

            // Drawn at the same y for every stat, with 274 passed as the span. The resistance
            // divider at y+153 uses the same width.
            Global.DrawingWrapper.DrawText(description, locationX + 23, locationY + 114, 274, Color.Black);
            Global.DrawingWrapper.FontEnd();

            if (statIndex == StatIndexes.STAT_RESISTANCE)
            {
                Global.DrawingWrapper.DrawBox(locationX + 23, locationY + 153, 274, 1, Color.Black);
            }
        }

        #region variable declarations
        private int _xCellLocation;
        // Public Variable xCellLocation
        // Set XCellLocation Property
        public int XCellLocation
        {
            get
            {
                return _xCellLocation;
            }
            set
            {
                _xCellLocation = value;
            }
        }

        private int _yCellLocation;
        // Public Variable yCellLocation
        // Set YCellLocation Property
        public int YCellLocation
        {
            get
            {
                return _yCellLocation;
            }
            set
            {
                _yCellLocation = value;
            }
        }

        // Public Variable terrainType
        private TerrainSquareType _terrainType;

        /// <summary>
        /// Returns the stored type without the map overrides that TerrainType applies. The
        /// neighbour checks below also read the stored type's ID directly.
        /// </summary>
        public TerrainSquareType TerrainTypeSource
        {
            get
            {
                return _terrainType;
            }
        }

        /// <summary>
        /// Resolves placeholder types. A cell whose stored ID is one of the player or random city
        /// or capitol IDs reports the matching MapInfo type when that type is set. Otherwise the
        /// stored type is returned. All stat reads such as Resistance, Income and FrameNum go
        /// through this.
        /// </summary>
        public TerrainSquareType TerrainType
        {
            get
            {
                switch (_terrainType.ID)
                {
                    case "Player1Capitol":
                        if (MapInfo.Player1CapitolType != null)
                        {
                            return MapInfo.Player1CapitolType;
                        }
                        break;
                    case "Player2Capitol":
                        if (MapInfo.Player2CapitolType != null)
                        {
                            return MapInfo.Player2CapitolType;
                        }
                        break;
                    case "Player1City":
                        if (MapInfo.Player1CityType != null)
                        {
                            return MapInfo.Player1CityType;
                        }
                        break;
                    case "Player2City":
                        if (MapInfo.Player2CityType != null)
                        {
                            return MapInfo.Player2CityType;
                        }
                        break;
                    case "Random1City":
                        if (MapInfo.Random1CityType != null)
                        {
                            return MapInfo.Random1CityType;
                        }
                        break;
                    case "Random2City":
                        if (MapInfo.Random2CityType != null)
                        {
                            return MapInfo.Random2CityType;
                        }
                        break;
                }

                return _terrainType;
            }
        }        
        
        //variables for influenceable terrain squares
        private int _owningPlayer = 0;
        /// <summary>
        /// Resistance left before the cell changes hands; HandleInfluence lowers it.
        /// </summary>
        private int _currentResistance = 0;
        /// <summary>
        /// The value the flag height is drawn from. Setting CurrentResistance overwrites it, so any
        /// separate ResistanceToShow value must be set after CurrentResistance.
        /// </summary>
        private int _resistanceToShow = 0;
        /// <summary>
        /// The player currently reducing this cell's resistance. HandleInfluence compares it with
        /// the acting unit's player to decide whether to continue or restart the takeover.
        /// </summary>
        private int _playerTakingOver = 0;

        public int OwningPlayer
        {
            get
            {
                return _owningPlayer;
            }
            set
            {
                _owningPlayer = value;
            }
        }

        public int CurrentResistance
        {
            get
            {
                return _currentResistance;
            }
            set
            {
                // Both fields are set together so the drawn flag height follows every resistance
                // change made through this property.
                _currentResistance = value;
                _resistanceToShow = value;
            }
        }

        public int ResistanceToShow
        {
            get
            {
                return _resistanceToShow;
            }
            set
            {
                _resistanceToShow = value;
            }
        }

        public int PlayerTakingOver
        {
            get
            {
                return _playerTakingOver;
            }
            set
            {
                _playerTakingOver = value;
            }
        }
        #endregion

        // terrainSquare Class Constructor
        public TerrainSquare(TerrainSquareType TerrainType, int incomingXCellLocation, int incomingYCellLocation)
        {
            _terrainType = TerrainType;
            _xCellLocation = incomingXCellLocation;
            _yCellLocation = incomingYCellLocation;
            // Starting resistance is read through TerrainType, so MapInfo overrides that are
            // already set when the cell is built decide the starting value.
            _currentResistance = this.TerrainType.Resistance;
            _resistanceToShow = this.TerrainType.Resistance;
            _playerTakingOver = 0;
        }

        /// <summary>
        /// Builds the RoadSubtypes key. It starts with RoadID and appends N, E, S, W for each
        /// neighbour that is a road or has a road subtype. Example: roads to the north and west
        /// give RoadID + "NW"; a road with no road neighbours gives RoadID alone. It returns ""
        /// when this cell is not road terrain.
        /// </summary>
        private string _getRoadStringForRoadTile()
        {
            if ((_terrainType.Name != TerrainSquareType.RoadID) && !(TerrainType.TerrainHasSubType(TerrainSquareType.RoadID)))
            {
                return "";
            }

            bool roadUp = false;
            bool roadRight = false;
            bool roadDown = false;
            bool roadLeft = false;

            // Uses the current game's grid, so the cell's coordinates must index that grid.
            TerrainSquare[,] gameMapTerrainSquares = GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares;

            // Each bounds check comes before its grid access, so a direction off the map edge
            // counts as having no road.
            if ((_yCellLocation > 0) && ((gameMapTerrainSquares[_xCellLocation, _yCellLocation - 1]._terrainType.ID ==
                TerrainSquareType.RoadID) || (gameMapTerrainSquares[_xCellLocation, _yCellLocation - 1].TerrainType.TerrainHasSubType(TerrainSquareType.RoadID))))
            {
                roadUp = true;
            }
            if ((_xCellLocation < MapInfo.XCellsPerMap - 1) && ((gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation]._terrainType.ID ==
                TerrainSquareType.RoadID) || (gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation].TerrainType.TerrainHasSubType(TerrainSquareType.RoadID))))
            {
                roadRight = true;
            }
            if ((_yCellLocation < MapInfo.YCellsPerMap - 1) && ((gameMapTerrainSquares[_xCellLocation, _yCellLocation + 1]._terrainType.ID ==
                TerrainSquareType.RoadID) || (gameMapTerrainSquares[_xCellLocation, _yCellLocation + 1].TerrainType.TerrainHasSubType(TerrainSquareType.RoadID))))
            {
                roadDown = true;
            }
            if ((_xCellLocation > 0) && ((gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation]._terrainType.ID ==
                TerrainSquareType.RoadID) || (gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation].TerrainType.TerrainHasSubType(TerrainSquareType.RoadID))))
            {
                roadLeft = true;
            }

            // The letters are always appended in N, E, S, W order, so each set of neighbours
            // produces a single key.
            string roadTileString = TerrainSquareType.RoadID;
            if (roadUp)
            {
                roadTileString += "N";
            }
            if (roadRight)
            {
                roadTileString += "E";
            }
            if (roadDown)
            {
                roadTileString += "S";
            }
            if (roadLeft)
            {
                roadTileString += "W";
            }

            return roadTileString;
        }

        /// <summary>
        /// Builds the WaterSubtypes key. Here a letter marks a side where the neighbour is not
        /// water, meaning shore. Example: land to the north and east gives WaterID + "NE". A
        /// direction off the map edge counts as water, so no letter is added for it.
        /// </summary>
        private string _getWaterStringForWaterTile()
        {
            if ((_terrainType.Name != TerrainSquareType.WaterID) && !(TerrainType.TerrainHasSubType(TerrainSquareType.WaterID)))
            {
                return "";
            }

            bool waterUp = false;
            bool waterRight = false;
            bool waterDown = false;
            bool waterLeft = false;

            TerrainSquare[,] gameMapTerrainSquares = GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares;

            if ((_yCellLocation > 0) && ((gameMapTerrainSquares[_xCellLocation, _yCellLocation - 1]._terrainType.ID !=
                TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation, _yCellLocation - 1].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
            {
                waterUp = true;
            }
            if ((_xCellLocation < MapInfo.XCellsPerMap - 1) && ((gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation]._terrainType.ID !=
                TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
            {
                waterRight = true;
            }
            if ((_yCellLocation < MapInfo.YCellsPerMap - 1) && ((gameMapTerrainSquares[_xCellLocation, _yCellLocation + 1]._terrainType.ID !=
                TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation, _yCellLocation + 1].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
            {
                waterDown = true;
            }
            if ((_xCellLocation > 0) && ((gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation]._terrainType.ID !=
                TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
            {
                waterLeft = true;
            }

            string waterTileString = TerrainSquareType.WaterID;
            // With no land on any side, the diagonals are tried in the order NE, ES, SW, NW. The
            // first diagonal with land picks its corner tile, so only one corner is shown even
            // when several diagonals are land. With no land diagonal either, the open-water ID is
            // returned.
            if (!waterUp & !waterRight & !waterDown & !waterLeft)
            {
                if ((_yCellLocation > 0) && (_xCellLocation < MapInfo.XCellsPerMap - 1) && ((gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation - 1]._terrainType.ID !=
                    TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation - 1].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
                {
                    return TerrainSquareType.WaterCornerNEID;
                }
                else if ((_xCellLocation < MapInfo.XCellsPerMap - 1) && (_yCellLocation < MapInfo.YCellsPerMap - 1) && ((gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation + 1]._terrainType.ID !=
                    TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation + 1].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
                {
                    return TerrainSquareType.WaterCornerESID;
                }
                else if ((_yCellLocation < MapInfo.YCellsPerMap - 1) && (_xCellLocation > 0) && ((gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation + 1]._terrainType.ID !=
                    TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation + 1].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
                {
                    return TerrainSquareType.WaterCornerSWID;
                }
                else if ((_xCellLocation > 0) && (_yCellLocation > 0) && ((gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation - 1]._terrainType.ID !=
                    TerrainSquareType.WaterID) && !(gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation - 1].TerrainType.TerrainHasSubType(TerrainSquareType.WaterID))))
                {
                    return TerrainSquareType.WaterCornerNWID;
                }

                return TerrainSquareType.WaterNoLandID;
            }

            if (waterUp)
            {
                waterTileString += "N";
            }
            if (waterRight)
            {
                waterTileString += "E";
            }
            if (waterDown)
            {
                waterTileString += "S";
            }
            if (waterLeft)
            {
                waterTileString += "W";
            }

            return waterTileString;
        }

        /// <summary>
        /// Chooses a bridge key from which neighbours have the bridge ID as their stored ID. It
        /// returns "" for cells that are not bridges or that have no bridge neighbours. Horizontal
        /// neighbours take priority over vertical ones.
        /// </summary>
        private string _getBridgeStringForBridgeTile()
        {
            if (_terrainType.Name != TerrainSquareType.BridgeID)
            {
                return "";
            }

            bool bridgeUp = false;
            bool bridgeRight = false;
            bool bridgeDown = false;
            bool bridgeLeft = false;

            TerrainSquare[,] gameMapTerrainSquares = GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares;
            if ((_yCellLocation > 0) && (gameMapTerrainSquares[_xCellLocation, _yCellLocation - 1]._terrainType.ID ==
                TerrainSquareType.BridgeID))
            {
                bridgeUp = true;
            }
            if ((_xCellLocation < MapInfo.XCellsPerMap - 1) && (gameMapTerrainSquares[_xCellLocation + 1, _yCellLocation]._terrainType.ID ==
                TerrainSquareType.BridgeID))
            {
                bridgeRight = true;
            }
            if ((_yCellLocation < MapInfo.YCellsPerMap - 1) && (gameMapTerrainSquares[_xCellLocation, _yCellLocation + 1]._terrainType.ID ==
                TerrainSquareType.BridgeID))
            {
                bridgeDown = true;
            }
            if ((_xCellLocation > 0) && (gameMapTerrainSquares[_xCellLocation - 1, _yCellLocation]._terrainType.ID ==
                TerrainSquareType.BridgeID))
            {
                bridgeLeft = true;
            }
            if ((!bridgeUp) && (!bridgeRight) && (!bridgeDown) && (!bridgeLeft))
            {
                return "";
            }
            // Both side neighbours give BridgeHID; only a right neighbour gives "BridgeHW"; only a
            // left neighbour gives "BridgeHE".
            if (bridgeRight | bridgeLeft)
            {
                if (bridgeRight)
                {
                    if (bridgeLeft)
                    {
                        return TerrainSquareType.BridgeHID;
                    }
                    return "BridgeHW";
                }
                return "BridgeHE";
            }
            // Reached only with no side neighbours. Both vertical neighbours give BridgeVID; only
            // an upper neighbour gives "BridgeVS"; only a lower neighbour gives "BridgeVN".
            if (bridgeUp | bridgeDown)
            {
                if (bridgeUp)
                {
                    if (bridgeDown)
                    {
                        return TerrainSquareType.BridgeVID;
                    }
                    return "BridgeVS";
                }
                return "BridgeVN";
            }
            return "";
        }

        /// <summary>
        /// The constructor resets resistance from the type, so the four state fields are copied
        /// afterwards to make the copy match this cell. The stored type object is shared between
        /// the two cells.
        /// </summary>
        public TerrainSquare Clone()
        {
            TerrainSquare returnSquare = new TerrainSquare(_terrainType, _xCellLocation, _yCellLocation);
            returnSquare._currentResistance = _currentResistance;
            returnSquare._resistanceToShow = _resistanceToShow;
            returnSquare._playerTakingOver = _playerTakingOver;
            returnSquare._owningPlayer = _owningPlayer;
            return returnSquare;
        }

        /// <summary>
        /// Acts only once resistance has fallen to zero or below. The unit's player becomes owner
        /// and resistance is refilled through the property, which also resets the drawn flag
        /// height. Player info is refreshed, a sound plays, and a "ConquerCity:x,y" trigger is
        /// queued, such as "ConquerCity:4,7", with the current player's number.
        /// </summary>
        public void CheckForNewOwner(Unit influencingUnit)
        {
            if (_currentResistance <= 0)
            {
                _owningPlayer = influencingUnit.PlayerNum;
                this.CurrentResistance = TerrainType.Resistance;
                Player.UpdatePlayerInfo();
                Global.SoundWrapper.SoundBegin("HandleInfluence");

                Scripting.AddAnyActionsForTriggerToGameActionQueue("ConquerCity:" + this.XCellLocation.ToString() + "," + this.YCellLocation.ToString(), GameInProgress.ThisGame.CurrentPlayer.PlayerNumber);
            }
        }

        /// <summary>
        /// Returns the unit's Influence plus a bonus. The bonus applies when the unit's own square
        /// has a "Make" terrain ability and the unit has a "RaceInfluence" component whose first
        /// parameter equals Make's parameter 1. Its amount is parsed from that component's second
        /// parameter. Example: Influence 3 and a parameter of "2" gives 5. A non-numeric parameter
        /// makes int.Parse throw.
        /// </summary>
        public int CalculateInfluence(Unit influencingUnit)
        {
            int influenceEarned = influencingUnit.Influence;
            //check terrain square for terrain features that modify influence gained here
            if ((influencingUnit.GetTerrainSquare().TerrainType.TerrainHasAbilityComponent("Make")) &&
                (influencingUnit.HasAbilityComponentWith1Parameter("RaceInfluence",
                influencingUnit.GetTerrainSquare().TerrainType.GetParameterForTerrainAbility("Make", 1))))
            {
                influenceEarned += int.Parse(influencingUnit.GetParameterForAbilityComponentWith1Parameter("RaceInfluence",
                    influencingUnit.GetTerrainSquare().TerrainType.GetParameterForTerrainAbility("Make", 1), 2), Global.NumFormatInfo);
            }

            return influenceEarned;
        }

        /// <summary>
        /// Only a unit of the player whose turn it is has any effect. Example with maximum
        /// resistance 10 and influence 4: a new taker leaves 6, the same taker next turn leaves 2,
        /// and the turn after that reaches -2, so CheckForNewOwner transfers the cell.
        /// </summary>
        public void HandleInfluence(Unit influencingUnit, int playersTurn)
        {
            if ((influencingUnit.PlayerNum == playersTurn) && (influencingUnit.PlayerNum == _owningPlayer))
            {
                // The owner standing on its own cell restores full resistance and becomes the
                // recorded taker, which cancels any enemy progress.
                this.CurrentResistance = TerrainType.Resistance;
                _playerTakingOver = _owningPlayer;
            }
            else if ((influencingUnit.PlayerNum == playersTurn) && (influencingUnit.PlayerNum == _playerTakingOver))
            {
                // The same taker as before continues from the remaining resistance.
                this.CurrentResistance = _currentResistance - CalculateInfluence(influencingUnit);
                CheckForNewOwner(influencingUnit);
            }
            else if ((influencingUnit.PlayerNum == playersTurn) && (influencingUnit.PlayerNum != _playerTakingOver))
            {
                // A different player restarts from full resistance, so progress made by a previous
                // taker is discarded.
                _playerTakingOver = influencingUnit.PlayerNum;
                this.CurrentResistance = TerrainType.Resistance - CalculateInfluence(influencingUnit);
                CheckForNewOwner(influencingUnit);
            }
        }

        /// <summary>
        /// Draws into a sprite batch the caller has already begun, because this method calls no
        /// SpriteBegin. The switch uses the stored type's Name. Road, water and bridge cells draw
        /// the frame for their neighbour key; other cells draw their own frame. Road-based types
        /// draw the matching road tile underneath first.
        /// </summary>
        public void DrawTerrainTile(int x, int y)
        {
            string roadTileString = "";
            string waterTileString = "";
            string bridgeTileString = "";
            switch (_terrainType.Name)
            {
                case TerrainSquareType.RoadID:
                    roadTileString = _getRoadStringForRoadTile();
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.RoadSubtypes[roadTileString]).FrameNum, 1.0f, x, y);
                    break;
                case TerrainSquareType.WaterID:
                    waterTileString = _getWaterStringForWaterTile();
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.WaterSubtypes[waterTileString]).FrameNum, 1.0f, x, y);
                    break;
                case TerrainSquareType.BridgeID:
                    bridgeTileString = _getBridgeStringForBridgeTile();
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.BridgeSubtypes[bridgeTileString]).FrameNum, 1.0f, x, y);
                    break;
                default:
                    if (this.TerrainType.BaseType == TerrainSquareType.RoadID)
                    {
                        roadTileString = _getRoadStringForRoadTile();
                        Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.RoadSubtypes[roadTileString]).FrameNum, 1.0f, x, y);
                    }
                    Global.DrawingWrapper.DrawSpriteTile(TerrainType.FrameNum, 1.0f, x, y);
                    break;
            }
        }

        /// <summary>
        /// Same tile choice as DrawTerrainTile, but it opens and closes its own
        /// "TerrainSquaresLarge" batch, so the caller must not have a batch open for it.
        /// </summary>
        public void DrawDoubleSizeTerrainTile(int x, int y)
        {
            string roadTileString = "";
            string waterTileString = "";
            string bridgeTileString = "";
            switch (_terrainType.Name)
            {
                case TerrainSquareType.RoadID:
                    roadTileString = _getRoadStringForRoadTile();
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresLarge");
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.RoadSubtypes[roadTileString]).FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                case TerrainSquareType.WaterID:
                    waterTileString = _getWaterStringForWaterTile();
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresLarge");
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.WaterSubtypes[waterTileString]).FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                case TerrainSquareType.BridgeID:
                    bridgeTileString = _getBridgeStringForBridgeTile();
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresLarge");
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.BridgeSubtypes[bridgeTileString]).FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                default:
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresLarge");
                    if (this.TerrainType.BaseType == TerrainSquareType.RoadID)
                    {
                        roadTileString = _getRoadStringForRoadTile();
                        Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.RoadSubtypes[roadTileString]).FrameNum, 1.0f, x, y);
                    }
                    Global.DrawingWrapper.DrawSpriteTile(TerrainType.FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();

                    // Adds a crown to types whose resolved name ends in "capitol", ignoring case,
                    // and is longer than 7 characters. For example, "Player1Capitol" gets the
                    // crown but a name that is exactly "Capitol" does not.
                    if ((TerrainType.Name.Length > 7) && (TerrainType.Name.Substring(TerrainType.Name.Length - 7, 7).ToLower() == "capitol"))
                    {
                        Global.DrawingWrapper.SpriteBegin("CrownLarge");
                        Global.DrawingWrapper.DrawSprite(1.0f, 0, x, y);
                        Global.DrawingWrapper.SpriteEnd();
                    }
                    break;
            }
        }

        /// <summary>
        /// The half-size version of the same selection, using its own "TerrainSquaresSmall" batch
        /// and adding no crown.
        /// </summary>
        public void DrawHalfSizeTerrainTile(int x, int y)
        {
            string roadTileString = "";
            string waterTileString = "";
            string bridgeTileString = "";
            switch (_terrainType.Name)
            {
                case TerrainSquareType.RoadID:
                    roadTileString = _getRoadStringForRoadTile();
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresSmall");
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.RoadSubtypes[roadTileString]).FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                case TerrainSquareType.WaterID:
                    waterTileString = _getWaterStringForWaterTile();
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresSmall");
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.WaterSubtypes[waterTileString]).FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                case TerrainSquareType.BridgeID:
                    bridgeTileString = _getBridgeStringForBridgeTile();
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresSmall");
                    Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.BridgeSubtypes[bridgeTileString]).FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
                default:
                    Global.DrawingWrapper.SpriteBegin("TerrainSquaresSmall");
                    if (this.TerrainType.BaseType == TerrainSquareType.RoadID)
                    {
                        roadTileString = _getRoadStringForRoadTile();
                        Global.DrawingWrapper.DrawSpriteTile(((TerrainSquareSubtype)TerrainSquareType.RoadSubtypes[roadTileString]).FrameNum, 1.0f, x, y);
                    }
                    Global.DrawingWrapper.DrawSpriteTile(TerrainType.FrameNum, 1.0f, x, y);
                    Global.DrawingWrapper.SpriteEnd();
                    break;
            }
        }

        //draws the pole and flag that's on the square using the indicated player number and color
        public void DrawOwnerFlag(int playerNumOverride, Color colorToTint, float percentageofColorToTint)
        {
            int terrainCellX = this.XCellLocation;
            int terrainCellY = this.YCellLocation;
            int flagFrameX = GameInProgress.ThisGame.IdleFrame;
            int playerNum = playerNumOverride;

            Color tintColor = Global.AverageTwoColorsWithPercent(colorToTint, Color.White, percentageofColorToTint);

            if (playerNum == -1)
            {
                playerNum = GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[terrainCellX, terrainCellY].OwningPlayer;
            }

            // The flag drops as resistance falls. Example: 5 of 10 remaining and a maximum raise
            // of 20 pixels gives (1 - 0.5) * 20 = 10 pixels lower. At full resistance the offset
            // is 0.
            int resistancePix = (int)((1 - (_resistanceToShow / (float)this.TerrainType.Resistance)) * GameMap.FlagMaxRaisePixels);

            Global.DrawingWrapper.SpriteBegin("FlagPole");
            Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, GameMap.GetXMapLocationForMapCell(terrainCellX), GameMap.GetYMapLocationForMapCell(terrainCellY), tintColor);
            Global.DrawingWrapper.SpriteEnd();

            // The flag sprite is chosen per player, and the current idle frame selects its
            // animation tile.
            Global.DrawingWrapper.SpriteBegin("Flag_Player" + playerNum.ToString());
            Global.DrawingWrapper.DrawSpriteTile(flagFrameX, 1.0f, GameMap.GetXMapLocationForMapCell(terrainCellX),
                GameMap.GetYMapLocationForMapCell(terrainCellY) + resistancePix, tintColor);
            Global.DrawingWrapper.SpriteEnd();
        }

        /// <summary>
        /// Draws only the flag, at the given point, into a batch the caller must already have
        /// begun. It uses the same resistance offset as the overload above.
        /// </summary>
        public void DrawOwnerFlag(int x, int y)
        {
            int flagFrameX = GameInProgress.ThisGame.IdleFrame;
            int resistancePix = (int)((1 - (_resistanceToShow / (float)this.TerrainType.Resistance)) * GameMap.FlagMaxRaisePixels);
            Global.DrawingWrapper.DrawSpriteTile(flagFrameX, 1.0f, x, y + resistancePix);
        }

        public void DrawDoubleSizeOwnerFlag(int x, int y)
        {
            int flagFrameX = GameInProgress.ThisGame.IdleFrame;
            // The offset is truncated to whole pixels before it is doubled. For example, 10.5
            // becomes 10 and then 20, so the large flag always moves in even steps.
            int resistancePix = (int)((1 - (_resistanceToShow / (float)this.TerrainType.Resistance)) * GameMap.FlagMaxRaisePixels) * 2;
            Global.DrawingWrapper.DrawSpriteTile(flagFrameX, 1.0f, x, y + resistancePix);
        }

        public void DrawDoubleSizeOwnerFlagPole(int x, int y)
        {
            // Tile 0 of whatever batch the caller has begun, as DrawTerrainInfoCard does with
            // "FlagPoleLarge".
            Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, x, y);
        }
}
