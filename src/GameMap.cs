/*
 * Holds the battle map for one game. It shares the unit grid and terrain squares of a MapInfo,
 * tracks the selected square, the chosen destination and the scroll position, and draws terrain,
 * flags, units and overlays each frame. Clicks come in through HandleStartLeftClick,
 * HandleStartRightClick and CheckClickForActionTarget, which switch the game's click action by
 * name; Draw reads that name to choose its overlays. Reachable squares come from a recursive
 * depth-first search that stores a direction list, last index and cost for each square, cached
 * behind flags that ClearMovementCache resets. A move goes: select the unit, enter MoveUnit,
 * HandleStartUnitMoving starts the timed animation, a target is picked in SelectActionTarget, then
 * CheckClickForActionTarget applies it through MoveUnitAfterActionSelect.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using IWClient;
using LOL;

/// <summary>
/// Several static helpers below read scroll and view state through
/// GameInProgress.ThisGame.MyGameMap rather than through an instance. They therefore describe
/// whichever map that game object holds, not necessarily the one they are called on.
/// </summary>
public  class GameMap
{
    /// <summary>
    /// Allocation size of every cached grid in this class and the scan bound of
    /// GetUnitListForPlayer. Arrays passed in from outside must be at least this large in each
    /// dimension.
    /// </summary>
    public static int NumMaxCellsInAnyMapX = 15;
    public static int NumMaxCellsInAnyMapY = 15;

    /// <summary>
    /// Size of the visible window in squares. IsMouseOnMap and RefreshOwnerFlagsMap use it to bound
    /// the view.
    /// </summary>
    public static int NumSquaresToDisplayX = 15;
    public static int NumSquaresToDisplayY = 15;

    /// <summary>
    /// Playable map size in cells, used by most loops and bounds checks. DrawGrid,
    /// SelectPlayerCapitol, ShouldShowActionAbilityTargetInfo, CheckForActionAbilityTargetInfo, one
    /// branch of Draw and the 225-entry path buffer use literal values equal to 15 instead of these
    /// fields.
    /// </summary>
    public static int NumCellsX = 15;
    public static int NumCellsY = 15;

    // How far the owner's flag drops down its pole when the square's resistance is gone.
    public static int FlagMaxRaisePixels = 20;

    public static Unit UnitToDisplayFullInfoFor = null;

    /// <summary>
    /// Instance-level cell counters. RefreshOwnerFlagsMap and DrawUnitMap step them as loop
    /// indices, while other methods declare locals or parameters of the same names that hide these
    /// fields.
    /// </summary>
    private int x = 0;
    private int y = 0;

    /// <summary>
    /// _timespan and _nowTime are scratch values rewritten by HandleMoveUnit and DrawMovingUnit.
    /// The animation position is the time elapsed since _actionStartTime, which
    /// HandleStartLeftClick and HandleStartUnitMoving reset.
    /// </summary>
    TimeSpan _timespan;
    DateTime _actionStartTime;                          //Used for unit movement (also double click)
    DateTime _nowTime;
    /// <summary>
    /// Time of the previous Draw call; Draw advances the icon pulse by the seconds elapsed since
    /// this moment.
    /// </summary>
    DateTime _iconFadeLastUpdatedTime;
    /// <summary>
    /// The selected square. During a move it is the unit's starting square, and the unit stays in
    /// gameMapUnits there until MoveUnitAfterActionSelect moves it and shifts the selection to the
    /// destination.
    /// </summary>
    private int _selectedSquareX = 0;
    private int _selectedSquareY = 0;
    /// <summary>
    /// Square the selected unit is heading to, set by HandleStartUnitMoving.
    /// CheckClickForActionTarget treats a click on it as a plain move.
    /// </summary>
    private int _destinationX = 0;
    private int _destinationY = 0;
    /// <summary>
    /// View origin in cells. This field is the x offset (multiplied by TerrainSquareWidth in the
    /// pixel helpers) and _topmostDisplayedCol is the y offset. UpdateMapViewArea is the only
    /// writer in this class.
    /// </summary>
    private int _leftmostDisplayedRow = 0;
    private int _topmostDisplayedCol = 0;
    /// <summary>
    /// Pulse level for ability icons, kept in 0..1 by Draw and mapped to alpha in
    /// _drawValidTargetsForSquare. _iconFadeUp tells which way the pulse is moving.
    /// </summary>
    private float _iconFadePercent = 0.0f;
    private bool _iconFadeUp = true;
    /// <summary>
    /// Movement cache for the selected unit with units blocking. It holds reachable flags and a
    /// direction list per square (0 north, 1 east, 2 south, 3 west, -1 ends the list). It also
    /// holds the index of the last step, which is -1 for unreached squares and for the start, and
    /// the total cost.
    /// </summary>
    bool[,] _validMoveLocations;
    int[,][] _movePathsForValidMoveLocations;
    int[,] _lengthOfMovePaths;
    int[,] _costOfMovePaths;
    private Point _lastHoveredLocation = new Point(16, 16);
    /// <summary>
    /// Set by ComputeValidMoveMap and cleared by ClearMovementCache. While it is true,
    /// HandleMoveUnit and the draw code reuse the arrays above instead of searching again.
    /// </summary>
    private bool _validMoveLocationsIsComputed = false;

    /// <summary>
    /// Same layout as the main cache, but computed with units ignored, for the right-click overlay.
    /// It is compared against the main cache to find squares blocked only by units.
    /// </summary>
    bool[,] _validMoveLocationsForRightClick;
    int[,][] _movePathsForValidMoveLocationsForRightClick;
    int[,] _lengthOfMovePathsForRightClick;
    int[,] _costOfMovePathsForRightClick;

    private bool _validMoveLocationsForRightClickIsComputed = false;

    /// <summary>
    /// Exposed through ActingUnitHasChangedLocation and reset to false by EndUnitAction.
    /// </summary>
    private bool _actingUnitHasChangedLocation = false;

    /// <summary>
    /// Per-square flag and ability for the current ability-target overlay, rewritten on each
    /// CalculateValidActionTargetsForUnit call. An entry's ability is meaningful only where its
    /// flag is true.
    /// </summary>
    bool[,] _validActionAbilityLocations;
    Ability[,] _actionAbilityForTargetSquare;
    private GameInProgress _myGameInProgress = null;

    /// <summary>
    /// Scroll animation state read by the static pixel helpers. The direction uses the movement
    /// numbering (0 moves the view up, 1 right, 2 down, 3 left). The percentage is the fraction of
    /// one square already scrolled.
    /// </summary>
    private bool _isScrolling = false;
    private int _scrollDirection = 0;
    private float _scrollPercentageComplete = 0.0f;

    /// <summary>
    /// Inputs of the last RefreshOwnerFlagsMap pass; when idle frame, view origin and turn all
    /// match, that method returns at once. Starting at -1 makes the first call run.
    /// </summary>
    int _lastDisplayedFlagsIdleFrameNum = -1;
    int _lastDisplayedFlagsX = -1;
    int _lastDisplayedFlagsY = -1;
    int _lastDisplayedFlagsTurn = -1;

    /// <summary>
    /// Same early-out keys for RefreshUnitGameMap, with the click action name in place of the view
    /// origin.
    /// </summary>
    int _lastDisplayedUnitsIdleFrameNum = -1;
    int _lastDisplayedUnitsTurn = -1;
    string _lastDisplayedUnitsClickAction = "";

    /// <summary>
    /// Unit whose movement range the right-click overlay shows; _drawRightClickMovementMapForUnit
    /// reads its XLocation and YLocation.
    /// </summary>
    private Unit _unitToShowRightClickMoveMapFor = null;

    /// <summary>
    /// Last action built by CheckClickForActionTarget from the start, move and target squares; null
    /// before the first one.
    /// </summary>
    private GameInProgress.UnitAction _unitAction = null;

    /// <summary>
    /// Source of both the unit grid and the terrain grid; gameMapTerrainSquares reads and writes
    /// through it.
    /// </summary>
    private MapInfo _mapInfo = null;
    /// <summary>
    /// After InitializeGameMap this refers to the same array object as _mapInfo.gameMapUnits, so
    /// unit changes made through either name are seen by both.
    /// </summary>
    public Unit[,] gameMapUnits;
    #region constructors_____________________________________

    /// <summary>
    /// Loads map data by file name, then calls InitializeGameMap. That call needs _mapInfo already
    /// set because it takes the MapInfo's unit grid reference.
    /// </summary>
    public GameMap(string mapFileName, GameInProgress MyGameInProgress, bool isCampaignMission)
    {
        _myGameInProgress = MyGameInProgress;
        _mapInfo = new MapInfo(mapFileName, isCampaignMission);

        InitializeGameMap();
    }

    /// <summary>
    /// Uses an existing MapInfo, so this map and that MapInfo share the same unit and terrain
    /// arrays.
    /// </summary>
    public GameMap(MapInfo mapInfo, GameInProgress MyGameInProgress)
    {
        _myGameInProgress = MyGameInProgress;
        _mapInfo = mapInfo;

        InitializeGameMap();
    }
    #endregion block

    #region Unit functions____________________________________

    /// <summary>
    /// Gets a list of all Units of the given player.  If Playernum is PlayerNumber.NeutralPlayer, get a list of all Units
    /// </summary>
    /// <param name="playerNum"></param>
    /// <returns></returns>
    public static Unit[] GetUnitListForPlayer(Unit[,] gameMapUnits, int playerNum)
    {
        bool addUnit = false;
        Queue myContinaingQueue = new Queue();
        int numFoundUnits;
        Unit[] resultArray;

        // Scans the whole maximum-size grid with x in the outer loop, so results come column by
        // column. A playerNum of 0 matches every unit; any other value matches only units with
        // that PlayerNum.
        for (int x = 0; x < GameMap.NumMaxCellsInAnyMapX; x++)
        {
            for (int y = 0; y < GameMap.NumMaxCellsInAnyMapY; y++)
            {
                if (gameMapUnits[x, y] != null)
                {
                    if (playerNum == 0 || gameMapUnits[x, y].PlayerNum == playerNum)
                    {   addUnit = true;
                    }
                    else
                    {   addUnit = false;
                    }

                    if (addUnit == true)
                    {   myContinaingQueue.Enqueue(gameMapUnits[x, y]);
                    }
                }
            }
        }

        // The queue keeps scan order. An empty grid or no matches gives a zero-length array rather
        // than null.
        numFoundUnits = myContinaingQueue.Count;

        resultArray = new Unit[numFoundUnits];
        for (int i = 0; i < numFoundUnits; i++)
        {   resultArray[i] = (Unit)myContinaingQueue.Dequeue();
        }

        return resultArray;
    }
    #endregion block

    #region Static methods____________________________________

    //Map to pixels
    public static int GetXMapLocationForMapCell(int x)
    {   return x * TerrainSquare.TerrainSquareWidth;
    }

    //Map to pixels
    public static int GetYMapLocationForMapCell(int y)
    {   return y * TerrainSquare.TerrainSquareHeight;
    }
    /// <summary>
    /// Pixel x of the view's left edge: the cell offset times square width, shifted by part of a
    /// square during a horizontal scroll. With offset 2, a square width of 40, direction 1 and 25%
    /// done, the result is 2*40 + 10 = 90; direction 3 gives 70.
    /// </summary>
    public static int GetMapLeftDisplayPixel()
    {
        if (GameInProgress.ThisGame.MyGameMap._isScrolling == false)
        {   return GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow * TerrainSquare.TerrainSquareWidth;
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 1)
        {
            return (GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow * TerrainSquare.TerrainSquareWidth) + (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareWidth);
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 3)
        {
            return (GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow * TerrainSquare.TerrainSquareWidth) - (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareWidth);
        }

        // Reached while scrolling vertically, when the horizontal offset is not shifted.
        return GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow * TerrainSquare.TerrainSquareWidth;
    }
    /// <summary>
    /// Pixel y of the view's top edge. Direction 0 moves it up by the scrolled fraction and
    /// direction 2 moves it down; any other value leaves it at offset times square height.
    /// </summary>
    public static int GetMapTopDisplayPixel()
    {
        if (GameInProgress.ThisGame.MyGameMap._isScrolling == false)
        {   return GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol * TerrainSquare.TerrainSquareHeight;
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 0)
        {
            return (GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol * TerrainSquare.TerrainSquareHeight) - (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareHeight);
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 2)
        {
            return (GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol * TerrainSquare.TerrainSquareHeight) + (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareHeight);
        }

        return GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol * TerrainSquare.TerrainSquareHeight;
    }

    /// <summary>
    /// Screen x of map cell x relative to the view. The scroll shift has the opposite sign to
    /// GetMapLeftDisplayPixel, so cells slide left while the view moves right. Cell 5 with offset
    /// 2, width 40, direction 1 at 25% gives 3*40 - 10 = 110.
    /// </summary>
    public static int GetDisplayLocationForCellX(int x)
    {
        if (GameInProgress.ThisGame.MyGameMap._isScrolling == false)
        {   return (x - GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow) * TerrainSquare.TerrainSquareWidth;
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 1)
        {
            return ((x - GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow) * TerrainSquare.TerrainSquareWidth) - (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareWidth);
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 3)
        {
            return ((x - GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow) * TerrainSquare.TerrainSquareWidth) + (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareWidth);
        }

        return (x - GameInProgress.ThisGame.MyGameMap._leftmostDisplayedRow) * TerrainSquare.TerrainSquareWidth;
    }

    /// <summary>
    /// Screen y counterpart: direction 0 pushes cells down and direction 2 pulls them up by the
    /// scrolled fraction.
    /// </summary>
    public static int GetDisplayLocationForCellY(int y)
    {
        if (GameInProgress.ThisGame.MyGameMap._isScrolling == false)
        {   return (y - GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol) * TerrainSquare.TerrainSquareHeight;
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 0)
        {
            return ((y - GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol) * TerrainSquare.TerrainSquareHeight) + (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareHeight);
        }
        else if (GameInProgress.ThisGame.MyGameMap._scrollDirection == 2)
        {
            return ((y - GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol) * TerrainSquare.TerrainSquareHeight) - (int)(GameInProgress.ThisGame.MyGameMap._scrollPercentageComplete * (float)TerrainSquare.TerrainSquareHeight);
        }

        return  (y - GameInProgress.ThisGame.MyGameMap._topmostDisplayedCol) * TerrainSquare.TerrainSquareHeight;
    }

    //Takes a screen pixel location, returns the actual Xcell
    public static int GetXCellFromMouseLocation(Point mouseLocation)
    {   return (mouseLocation.X / TerrainSquare.TerrainSquareWidth) + GameInProgress.ThisGame.MyGameMap.LeftmostDisplayedRow;
    }

    //Takes a screen pixel location, returns the actual Ycell
    public static int GetYCellFromMouseLocation(Point mouseLocation)
    {   return (mouseLocation.Y / TerrainSquare.TerrainSquareHeight) + GameInProgress.ThisGame.MyGameMap.TopmostDisplayedCol;
    }

    /// <summary>
    /// Converts a pixel to map cells by adding the view offset; the in-progress scroll fraction is
    /// not included. Integer division truncates toward zero, so x from -39 to -1 maps to the same
    /// column as 0 to 39.
    /// </summary>
    public static Point GetMapCellFromMouseLocation(Point mouseLocation)
    {   return new Point(GetXCellFromMouseLocation(mouseLocation), GetYCellFromMouseLocation(mouseLocation));
    }

    /// <summary>
    /// Covers the two motion modes plus SelectActionTarget and ShowBattleAnimation. It is therefore
    /// true while a moved unit picks its target or a battle animation plays, not just during the
    /// slide.
    /// </summary>
    public bool IsUnitMoving
    {   get { if ((ClickHandler.CurrentClick.ActionName == "SelectActionTarget") || 
                    (ClickHandler.CurrentClick.ActionName == "ShowBattleAnimation") ||
                    (ClickHandler.CurrentClick.ActionName == "UnitInMotion") ||
                    (ClickHandler.CurrentClick.ActionName == "ObserveUnitInMotion"))
                    {   return true;    }
                    else
                    {   return false;   }                
            }
    }

    public bool ActingUnitHasChangedLocation
    {   get { return _actingUnitHasChangedLocation; }
        set { _actingUnitHasChangedLocation = value; }
    }

    //Info used to start the unit movement
    public int SelectedSquareX
    {   get { return _selectedSquareX; }
        set { _selectedSquareX = value; }
    }

    /// <summary>
    /// The property setters write the selection directly and skip the info-card slide that
    /// SelectCell and HandleStartLeftClick trigger.
    /// </summary>
    public int SelectedSquareY
    {   get { return _selectedSquareY; }
        set { _selectedSquareY = value; }
    }

    public int DestinationX
    {   get { return _destinationX; }
        set { _destinationX = value; }
    }

    public int DestinationY
    {   get { return _destinationY; }
        set { _destinationY = value; }
    }

    /// <summary>
    /// Read-only; UpdateMapViewArea changes the view origin.
    /// </summary>
    public int LeftmostDisplayedRow
    {   get { return _leftmostDisplayedRow; }
    }

    public int TopmostDisplayedCol
    {   get { return _topmostDisplayedCol; }
    }

    /// <summary>
    /// Passes through to the MapInfo arrays. Setting it replaces the grid stored in that MapInfo,
    /// which any other holder of the same MapInfo also sees.
    /// </summary>
    public TerrainSquare[,] gameMapTerrainSquares
    {   get { return _mapInfo.gameMapTerrainSquares; }
        set { _mapInfo.gameMapTerrainSquares = value; }
    }

    public GameInProgress.UnitAction CurrentUnitAction
    {   get { return _unitAction; }       
    }

    public MapInfo MapInfo
    {   get { return _mapInfo; }
    }

    /// <summary>
    /// Tests view-relative cell indices, without the view offset. Both ends are inclusive, so with
    /// 15 visible squares an index of 15 still passes. Truncating division also lets pixels -39 to
    /// -1 pass as index 0.
    /// </summary>
    public bool IsMouseOnMap(Point mouseLocation)
    {
        int x;
        int y;

        x = mouseLocation.X / TerrainSquare.TerrainSquareWidth;
        y = mouseLocation.Y / TerrainSquare.TerrainSquareHeight;

        if ((x <= NumSquaresToDisplayX) && (x >= 0) && (y <= NumSquaresToDisplayY) && (y >= 0))
        {   return true;
        }
        else
        {   return false;
        }
    }

    public void ClearSpentOverlay()
    {
    }

    /// <summary>
    /// Unlike GetXCellFromMouseLocation, these do not add the view offset. Draw and the instance
    /// CalculateValidActionTargetsForUnit use them as map cells, which equal the offset cells when
    /// the view origin is 0,0.
    /// </summary>
    public static int GetXMapCoordinateFromMouseLocation(Point MouseLocation)
    {   return MouseLocation.X / TerrainSquare.TerrainSquareWidth;
    }

    public static int GetYMapCoordinateFromMouseLocation(Point MouseLocation)
    {   return MouseLocation.Y / TerrainSquare.TerrainSquareHeight;
    }

    /// <summary>
    /// Convenience overload that passes the unit's location as the mouse cell and
    /// isSelectingUnitDestination false. As a result, any NoAttackIfMove ability is hidden whenever
    /// the location differs from the origin.
    /// </summary>
    public static bool CalculateValidActionTargetsForUnit(Unit unit, int unitLocationX, int unitLocationY,
                                                int unitOriginX, int unitOriginY, bool includeSelf, ref bool[,] validActionAbilityLocations, 
                                                ref Ability[,] actionAbilityForTargetSquare, Unit[,] gameMapOfUnits)
    {
        return CalculateValidActionTargetsForUnit(unit, unitLocationX, unitLocationY, unitOriginX, unitOriginY, includeSelf, ref validActionAbilityLocations, ref actionAbilityForTargetSquare, gameMapOfUnits,
            unitLocationX, unitLocationY,
            false);

    }

    /// <summary>
    /// Rebuilds both target grids from scratch and returns whether any action ability found a
    /// target from unitLocation. With includeSelf, the unit's square gets None and the origin gets
    /// Cancel; when they are the same square, Cancel is written second and is the one kept.
    /// </summary>
    public static bool CalculateValidActionTargetsForUnit(Unit unit, int unitLocationX, int unitLocationY, 
                                                int unitOriginX, int unitOriginY, bool includeSelf, ref bool [,] validActionAbilityLocations, 
                                                ref Ability[,] actionAbilityForTargetSquare, Unit[,] gameMapOfUnits, int mouseOverCellX, int mouseOverCellY, bool isSelectingUnitDestination)
    {
        bool anyValidActionTargetsFoundForThisUnit = false;

        //Clear out all existing entries
        for (int x = 0; x < GameMap.NumCellsX; x++)
        {
            for (int y = 0; y < GameMap.NumCellsY; y++)
            {
                validActionAbilityLocations[x, y] = false;
                actionAbilityForTargetSquare[x, y] = null;
            }
        }

        //Add option to cancel
        if (includeSelf == true)
        {
            validActionAbilityLocations[unitLocationX, unitLocationY] = true;
            actionAbilityForTargetSquare[unitLocationX, unitLocationY] = (Ability)Ability.Abilities["None"];

            validActionAbilityLocations[unitOriginX, unitOriginY] = true;
            actionAbilityForTargetSquare[unitOriginX, unitOriginY] = (Ability)Ability.Abilities["Cancel"];
        }

        // Abilities are checked in array order, and each writes its targets over earlier ones.
        // Where two action abilities reach the same square, the later ability is the one stored.
        bool showAbilities = true;

        //Go through all the abilities of the unit,
        for (int i = 0; i <= unit.Abilities.GetUpperBound(0); i++)
        {
            showAbilities = true;
            if (unit.Abilities[i].IsActionAbility == true)
            {
                // While a destination is being chosen, a NoAttackIfMove ability stays visible if
                // the hovered cell holds a unit or lies off the map. It is hidden only when the
                // hovered cell is an empty in-bounds square and the checked location is away from
                // the origin.
                if ((isSelectingUnitDestination) && unit.Abilities[i].HasAbilityComponent("NoAttackIfMove") &&
                    ((unitLocationX != unitOriginX) || (unitLocationY != unitOriginY)))
                {                    
                    if ((mouseOverCellX >= 0) && (mouseOverCellX < GameMap.NumCellsX) && (mouseOverCellY >= 0) && (mouseOverCellY < GameMap.NumCellsY))
                    {
                        if (gameMapOfUnits[mouseOverCellX, mouseOverCellY] == null)
                        {
                                showAbilities = false;
                        }
                    }
                }

                // Outside destination selection, any displacement from the origin hides
                // NoAttackIfMove abilities.
                if ((isSelectingUnitDestination == false) && (unit.Abilities[i].HasAbilityComponent("NoAttackIfMove")) &&
                    ((unitOriginX != unitLocationX) || (unitOriginY != unitLocationY)))
                {
                    showAbilities = false;
                }

                if (showAbilities == true)
                {
                    if (_lookForValidAbilityTargets(unit, unit.Abilities[i], unitLocationX, unitLocationY, includeSelf, ref validActionAbilityLocations, ref actionAbilityForTargetSquare, gameMapOfUnits))
                    {
                        anyValidActionTargetsFoundForThisUnit = true;
                    }
                }
            }
        }

        // The None and Cancel entries do not affect this value; true means at least one real
        // target was found.
        return anyValidActionTargetsFoundForThisUnit;
    }

    /// <summary>
    /// Returns a set of values to be used for move calculations - if the value is -1, it is unpassable for the given unit, 
    /// </summary>
    /// <param name="unit"></param>
    /// <returns></returns>
    public static int[,] CalculateStreamlinedMoveMapForUnit(Unit unit, TerrainSquare[,] gameMapOfTerrainSquares)
    {
        // Per-square cost for the unit. A positive value is the cost to enter, a negative value
        // marks a passable square the unit cannot stop on (its magnitude is the cost), and 0 marks
        // a square the unit cannot enter.
        int[,] valuesToUse = new int[NumCellsX, NumCellsY];

        //Cleanup the initial values
        for (int x = 0; x < GameMap.NumCellsX; x++)
        {
            for (int y = 0; y < GameMap.NumCellsY; y++)
            {
                valuesToUse[x, y] = 0;        //Unpassable
            }
        }
        
        int currMove = 0;
        for (int x = 0; x < GameMap.NumCellsX; x++)
        {
            for (int y = 0; y < GameMap.NumCellsY; y++)
            {
                currMove = 0;
                // Impassable terrain maps to 0. So does terrain whose movement cost is at least
                // the unit's NoMoveCost parameter: NoMoveCost 3 blocks terrain of cost 3 or more.
                if (gameMapOfTerrainSquares[x, y].TerrainType.TerrainHasAbilityComponent("Impassable") == true)
                {
                    valuesToUse[x, y] = 0;      //Unpassable
                }
                else if (unit.HasAbilityComponent("NoMoveCost") == true &&
                    int.Parse(unit.GetParameterForAbilityComponent("NoMoveCost", 1)) <= gameMapOfTerrainSquares[x, y].TerrainType.MovementCost)
                {   valuesToUse[x, y] = 0;
                }
                else
                {
                    // FlatTerrainCost replaces the terrain cost, because currMove starts at 0.
                    // ReduceTerrainCost subtracts from the terrain cost with a floor of 1, so
                    // terrain cost 2 with a reduction of 3 gives 1.
                    if (unit.HasAbilityComponent("FlatTerrainCost") == true)
                    {   currMove += int.Parse(unit.GetParameterForAbilityComponent("FlatTerrainCost", 1));
                    }
                    else if (unit.HasAbilityComponent("ReduceTerrainCost") == true)
                    {   currMove = gameMapOfTerrainSquares[x, y].TerrainType.MovementCost - int.Parse(unit.GetParameterForAbilityComponent("ReduceTerrainCost", 1));
                        if (currMove <= 0)
                        {   currMove = 1;       //Minimum cost of 1
                        }
                    }
                    else
                    {   currMove = gameMapOfTerrainSquares[x, y].TerrainType.MovementCost;
                    }


                    // IncreaseTerrainTypeCost is matched on the terrain type's name and added to
                    // whichever base was chosen, including a flat cost, again floored at 1. Flat 1
                    // plus 2 gives 3.
                    if (unit.HasAbilityComponentWith1Parameter("IncreaseTerrainTypeCost", gameMapOfTerrainSquares[x, y].TerrainType.Name) == true)
                    {
                        currMove += int.Parse(unit.GetParameterForAbilityComponentWith1Parameter("IncreaseTerrainTypeCost", gameMapOfTerrainSquares[x, y].TerrainType.Name, 2));
                        if (currMove <= 0)
                        {   currMove = 1;       //Minimum cost of 1
                        }
                    }

                    // The sign carries the NoEndMove flag, so cost 2 becomes -2.
                    if (gameMapOfTerrainSquares[x, y].TerrainType.TerrainHasAbilityComponent("NoEndMove") == true)
                    {   currMove = 0 - currMove;
                    }

                    valuesToUse[x, y] = currMove;
                }
            }
        }
        return valuesToUse;
    }

    /// <summary>
    /// Fills fresh arrays through the out parameters, so the caller's previous arrays are replaced,
    /// not cleared. Cost entries start at 0 from allocation; a lengthOfMovePaths of -1 is what
    /// marks a square as unreached. The unit must be present at unitLocation in gameMapOfUnits,
    /// because both this method and the search read it there.
    /// </summary>
    public static void ComputeValidMoveMap(int unitLocationX, int unitLocationY, out bool[,] validMoveLocations, out int[,][] movePathsForValidMoveLocations, out int[,] lengthOfMovePaths, out int[,] costOfMovePaths, Unit[,] gameMapOfUnits, TerrainSquare[,] gameMapOfTerrainSquares, bool obstructedByUnits, bool infiniteUnitMovement)
    {
        validMoveLocations = new bool[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
        movePathsForValidMoveLocations = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY][];
        costOfMovePaths = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
        lengthOfMovePaths = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];

        //Cleanup the initial values
        for (int x = 0; x < GameMap.NumCellsX; x++)
        {
            for (int y = 0; y < GameMap.NumCellsY; y++)
            {
                validMoveLocations[x, y] = false;
                movePathsForValidMoveLocations[x, y] = null;
                lengthOfMovePaths[x, y] = -1;
            }
        }

        // Direction buffer long enough for a path through all 225 cells. Unused entries stay -1,
        // which the path drawing and animation code read as the end of the path.
        int[] newDirections = new int[225];

        for (int x = 0; x < 225; x++)   //15x15 = 225
            newDirections[x] = -1;

        // CannotMove sets the budget to 0, but infiniteUnitMovement is applied after it and wins,
        // using -1 as the unlimited marker.
        int availableMovement = gameMapOfUnits[unitLocationX, unitLocationY].MaxMovement;

        if (gameMapOfUnits[unitLocationX, unitLocationY].HasAbilityComponent("CannotMove"))
        {   availableMovement = 0;
        }
        if (infiniteUnitMovement == true)
        {   availableMovement = -1;      //Infinite movement
        }

        // Seeds the start square with cost 0 and last index -1. The search then starts there with
        // counter -1, so no direction slot is written for the start.
        movePathsForValidMoveLocations[unitLocationX, unitLocationY] = (int[])newDirections.Clone();
        costOfMovePaths[unitLocationX, unitLocationY] = 0;
        lengthOfMovePaths[unitLocationX, unitLocationY] = -1;
        GameMap._tryMoveDirection((int[])newDirections.Clone(), -1, availableMovement, 0, unitLocationX, unitLocationY, -1,
            unitLocationX, unitLocationY, ref validMoveLocations, ref movePathsForValidMoveLocations, ref lengthOfMovePaths, ref costOfMovePaths, 0, obstructedByUnits,
            gameMapOfUnits, gameMapOfTerrainSquares);

        //Units can move in place
        validMoveLocations[unitLocationX, unitLocationY] = true;
        // The start square is always marked reachable and gets a null path. No arrow is drawn for
        // staying put, and DrawMovingUnit finds zero cells to move.
        movePathsForValidMoveLocations[unitLocationX, unitLocationY] = null;
    }

    /// <summary>
    /// One depth-first step onto square x,y after spending totalMovementCost, with directions
    /// holding the steps so far. Each call gets its own copy of the array, so sibling branches
    /// cannot overwrite each other. A square is expanded again only when reached more cheaply than
    /// before; with step costs of at least 1, any loop raises the cost, which is what ends the
    /// search even with unlimited movement.
    /// </summary>
    private static void _tryMoveDirection(int[] directions, int counter, int movementLeft, int totalMovementCost, int x, int y, int directionWent,
                                          int unitOriginX, int unitOriginY, ref bool[,] validMoveLocations, ref int[,][] movePathsForValidMoveLocations,
                                          ref int[,] lengthOfMovePaths, ref int[,] costOfMovePaths, int unmovableMoveTotal, bool obstructedByUnits,
                                          Unit[,] gameMapForUnits, TerrainSquare[,] gameMapOfTerrainSquares)
    {
        //Never path back through the starting square
        if ((x == unitOriginX) && (y == unitOriginY) && (counter > -1))
        {   return;
        }

        // The moving unit is read from its origin square, so it must still stand there during the
        // search.
        Unit movingUnit = gameMapForUnits[unitOriginX, unitOriginY];

        //Movement spent in a row on squares the unit can't stop on
        int noEndMoveTotal = unmovableMoveTotal;
        // Adds this square's cost while a run of NoEndMove squares continues, and resets to 0 on a
        // normal square. With MaxMovement 4, two NoEndMove squares costing 2 each reach 4, and the
        // search stops extending past the second one.
        if (gameMapOfTerrainSquares[x, y].TerrainType.TerrainHasAbilityComponent("NoEndMove") == true)
        {   noEndMoveTotal += _calculateMovementForSquare(movingUnit, gameMapOfTerrainSquares[x, y]);
        }
        else
        {   noEndMoveTotal = 0;
        }

        // The step that entered this square goes at index counter. The first call passes -1 and
        // writes nothing.
        if (counter >= 0)
        {   directions[counter] = directionWent;
        }

        //Already reached this square at least as cheaply
        if ((lengthOfMovePaths[x, y] > -1) && (totalMovementCost >= costOfMovePaths[x, y]))
        {   return;
        }

        // Records the square as a candidate only if units do not block or the square is empty.
        // NoEndMove squares get a path and cost but are not marked as destinations.
        if ((obstructedByUnits == false) || (gameMapForUnits[x, y] == null))
        {
            if ((lengthOfMovePaths[x, y] == -1) || (totalMovementCost < costOfMovePaths[x, y]))
            {
                movePathsForValidMoveLocations[x, y] = (int[])directions.Clone();
                costOfMovePaths[x, y] = totalMovementCost;
                lengthOfMovePaths[x, y] = counter;

                if (gameMapOfTerrainSquares[x, y].TerrainType.TerrainHasAbilityComponent("NoEndMove") == false)
                {   validMoveLocations[x, y] = true;
                }
            }
        }

        // Occupied squares still get their path, last index and cost, so later, dearer arrivals
        // there are pruned. With units blocking they do not become destinations, since only the
        // branch above sets that flag.
        if (gameMapForUnits[x, y] != null)
        {
            lengthOfMovePaths[x, y] = counter;
            movePathsForValidMoveLocations[x, y] = (int[])directions.Clone();
            costOfMovePaths[x, y] = totalMovementCost;
        }

        // The square itself was recorded before this cut-off, so it keeps a path and cost even
        // when its neighbours are not explored.
        if (noEndMoveTotal >= movingUnit.MaxMovement)
        {   return;
        }

        //Enemy units block the way
        if ((obstructedByUnits == true) && (gameMapForUnits[x, y] != null) && (gameMapForUnits[x, y].PlayerNum != movingUnit.PlayerNum) &&
            (movingUnit.HasAbilityComponent("CanMoveThroughEnemyUnits") == false))
        {   return;
        }

        //0 = North, 1 = East, 2 = South, 3 = West
        int[] xChange = new int[] { 0, 1, 0, -1 };
        // y decreases going north, matching the direction codes stored in each path.
        int[] yChange = new int[] { -1, 0, 1, 0 };
        int moveCost = 0;
        int remainingMovement = 0;

        for (int direction = 0; direction < 4; direction++)
        {
            //Don't step straight back to where we came from
            if (directionWent == (direction + 2) % 4)
            {   continue;
            }

            int nextX = x + xChange[direction];
            int nextY = y + yChange[direction];

            if ((nextX < 0) || (nextX >= NumCellsX) || (nextY < 0) || (nextY >= NumCellsY))
            {   continue;
            }

            TerrainSquare nextSquare = gameMapOfTerrainSquares[nextX, nextY];
            moveCost = _calculateMovementForSquare(movingUnit, nextSquare);

            // A step is allowed when the budget covers the cost (or is unlimited), the unit has no
            // NoMove entry for that terrain name, and its NoMoveCost parameter, if any, exceeds
            // the terrain's base cost. The terrain must also not be Impassable. With 3 movement
            // left and a cost-2 square, the next call gets 1 left.
            if (((movementLeft == -1) || (movementLeft - moveCost >= 0)) &&
                (movingUnit.HasAbilityComponentWith1Parameter("NoMove", nextSquare.TerrainType.Name) == false) &&
                ((movingUnit.HasAbilityComponent("NoMoveCost") == false) ||
                    (int.Parse(movingUnit.GetParameterForAbilityComponent("NoMoveCost", 1), Global.NumFormatInfo) > nextSquare.TerrainType.MovementCost)) &&
                (nextSquare.TerrainType.TerrainHasAbilityComponent("Impassable") == false))
            {
                if (movementLeft != -1)
                {   remainingMovement = movementLeft - moveCost;
                }
                else
                {   remainingMovement = -1;     //Infinite movement
                }

                // Passes the running NoEndMove total on, so the run check continues in the next
                // square.
                _tryMoveDirection((int[])directions.Clone(), counter + 1, remainingMovement, totalMovementCost + moveCost, nextX, nextY, direction,
                    unitOriginX, unitOriginY, ref validMoveLocations, ref movePathsForValidMoveLocations, ref lengthOfMovePaths, ref costOfMovePaths,
                    noEndMoveTotal, obstructedByUnits, gameMapForUnits, gameMapOfTerrainSquares);
            }
        }
    }

    /// <summary>
    /// Cost of entering a square: base terrain cost, minus ReduceTerrainCost, plus
    /// IncreaseTerrainTypeCost for that terrain name, floored at 1. FlatTerrainCost then replaces
    /// the result without the floor. Base 3, reduce 2 and increase 1 gives 2; with flat 1 it is 1
    /// whatever the terrain.
    /// </summary>
    private static int _calculateMovementForSquare(Unit unit, TerrainSquare terrainSquare)
    {
        int moveCost = terrainSquare.TerrainType.MovementCost;

        if (unit.HasAbilityComponent("ReduceTerrainCost") == true)
        {   moveCost -= int.Parse(unit.GetParameterForAbilityComponent("ReduceTerrainCost", 1));
        }

        if (unit.HasAbilityComponentWith1Parameter("IncreaseTerrainTypeCost", terrainSquare.TerrainType.Name) == true)
        {   moveCost += int.Parse(unit.GetParameterForAbilityComponentWith1Parameter("IncreaseTerrainTypeCost", terrainSquare.TerrainType.Name, 2));
        }

        if (moveCost < 1)
        {   moveCost = 1;       //Minimum cost of 1
        }

        if (unit.HasAbilityComponent("FlatTerrainCost") == true)
        {   moveCost = int.Parse(unit.GetParameterForAbilityComponent("FlatTerrainCost", 1), Global.NumFormatInfo);
        }

        return moveCost;
    }

    #endregion block

    #region Initial functions_________________________________

    /// <summary>
    /// Called by both constructors. It links the unit grid, allocates every cache at maximum size
    /// so indexing works before the first search, then starts the icon pulse at full.
    /// </summary>
    public void InitializeGameMap()
    {
        gameMapUnits = _mapInfo.gameMapUnits;

        _validMoveLocations = new bool[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
        _movePathsForValidMoveLocations = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY][];
        _lengthOfMovePaths = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
        _costOfMovePaths = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];

        _validMoveLocationsForRightClick = new bool[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
        _movePathsForValidMoveLocationsForRightClick = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY][];
        _lengthOfMovePathsForRightClick = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
        _costOfMovePathsForRightClick = new int[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];

        _validActionAbilityLocations = new bool[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
        _actionAbilityForTargetSquare = new Ability[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];

        RestartIconPulseAtMax();
    }

    /// <summary>
    /// Puts the pulse at its peak heading down and resets its clock, so the next Draw does not
    /// count time spent elsewhere.
    /// </summary>
    public void RestartIconPulseAtMax()
    {
        _iconFadePercent = 1.0f;
        _iconFadeUp = false;
        _iconFadeLastUpdatedTime = DateTime.Now;
    }
    #endregion block

    #region Draw functions____________________________________
    public void RefreshOwnerFlagsMap()
    {
        int xStart = _leftmostDisplayedRow;
        int yStart = _topmostDisplayedCol;
        int xTiles = NumSquaresToDisplayX;
        int yTiles = NumSquaresToDisplayY;

        // Skips the pass when nothing it depends on has changed since the last one.
        if ((_lastDisplayedFlagsIdleFrameNum == GameInProgress.ThisGame.IdleFrame) &&
            (_lastDisplayedFlagsX == xStart) &&
            (_lastDisplayedFlagsY == yStart) &&
            (_lastDisplayedFlagsTurn == _myGameInProgress.PlayersTurn))
        {   return;
        }

        _lastDisplayedFlagsIdleFrameNum = GameInProgress.ThisGame.IdleFrame;
        _lastDisplayedFlagsX = xStart;
        _lastDisplayedFlagsY = yStart;
        _lastDisplayedFlagsTurn = _myGameInProgress.PlayersTurn;

        for (x = xStart; x < xStart + xTiles; x++)
        {
            for (y = yStart; y < yStart + yTiles; y++)
            {
                if (gameMapTerrainSquares[x, y].TerrainType.CanBeOwned == true)
                {
                }
            }
        }
    }

    public void RefreshUnitGameMap()
    {
        // A missing click handler is treated as the empty action name.
        string currentAction = "";

        if (ClickHandler.CurrentClick != null)
        {   currentAction = ClickHandler.CurrentClick.ActionName;
        }

        // When idle frame, click action and turn all match the last call, nothing happens;
        // otherwise only the cache keys are updated.
        if ((_lastDisplayedUnitsIdleFrameNum == GameInProgress.ThisGame.IdleFrame) &&
            (_lastDisplayedUnitsClickAction == currentAction) &&
            (_lastDisplayedUnitsTurn == _myGameInProgress.PlayersTurn))
        {   return;
        }

        _lastDisplayedUnitsIdleFrameNum = GameInProgress.ThisGame.IdleFrame;
        _lastDisplayedUnitsTurn = _myGameInProgress.PlayersTurn;
        _lastDisplayedUnitsClickAction = currentAction;
    }

    /// <summary>
    /// An hpOverride of -1 means the unit's current HP is used.
    /// </summary>
    public void DrawUnitTileWithHPBar(int x, int y, Color colorToTint, float percentageofColorToTint)
    {   DrawUnitTileWithHPBar(x, y, colorToTint, percentageofColorToTint, -1);
    }

    /// <summary>
    /// Draws at alpha 225 unless a caller passes another level.
    /// </summary>
    public void DrawUnitTileWithHPBar(int x, int y, Color colorToTint, float percentageofColorToTint, int hpOverride)
    {   DrawUnitTileWithHPBar(x, y, colorToTint, percentageofColorToTint, hpOverride, 225);
    }

    /// <summary>
    /// Draws the unit at map cell x,y in map pixels, not adjusted for the view. A health bar is
    /// added below it when HP is under the maximum.
    /// </summary>
    public void DrawUnitTileWithHPBar(int x, int y, Color colorToTint, float percentageofColorToTint, int hpOverride, int alphaOverride)
    {
        float rotationAmount = 1.0f;
        Color drawnColor;
        int unitTile;
        Color backColor;
        Color backColor1, backColor2;
        float healthInCells;

        int healthToUse = hpOverride;
        
        if (healthToUse == -1)
        {   healthToUse = gameMapUnits[x, y].CurrentHP;
        }
        // Float division: a MaxHP of 0 gives infinity or NaN rather than an exception, and neither
        // is below 1, so no bar is drawn.
        healthInCells = (float)healthToUse / (float)gameMapUnits[x, y].MaxHP;
        
        // Even player numbers pass -1 instead of 1 as the rotation argument.
        if (gameMapUnits[x, y].PlayerNum % 2 == 0)
        {
            rotationAmount = -1.0f;
        }

        // Blends the tint with white by the given percent; spent units blend the tint with grey
        // instead of white.
        drawnColor = Global.AverageTwoColorsWithPercent(colorToTint, Color.White, percentageofColorToTint);

        if (gameMapUnits[x, y].IsSpent == true)
        {   drawnColor = Global.AverageTwoColorsWithPercent(colorToTint, Color.FromArgb(255, 128, 128, 128), percentageofColorToTint);
        }

        // Each unit image occupies two consecutive tiles, and IdleFrame is added as the offset.
        unitTile = (gameMapUnits[x, y].UnitType.UnitImageNum * 2) + GameInProgress.ThisGame.IdleFrame;


        // The sprite sheet key combines race ID and player number, so each race and player pair
        // has its own sheet.
        Global.DrawingWrapper.SpriteBegin("UnitTiles_" + gameMapUnits[x, y].UnitType.Race.ID + "_Player" + gameMapUnits[x, y].PlayerNum.ToString());

        Global.DrawingWrapper.DrawSpriteTile(unitTile, rotationAmount, GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y), drawnColor.ToArgb(), alphaOverride);

        Global.DrawingWrapper.SpriteEnd();

        // Black outline first, then the background colour and the filled colour, both blended with
        // the tint like the sprite.
        backColor = Color.Black;
        backColor1 = Global.AverageTwoColorsWithPercent(colorToTint, Color.FromArgb(255, Color.FromArgb(unchecked((int)0xFF880000))), percentageofColorToTint);
        backColor2 = Global.AverageTwoColorsWithPercent(colorToTint, Color.FromArgb(255, Color.FromArgb(unchecked((int)0x0044FF44))), percentageofColorToTint);

        // The outline is 36 pixels wide and the interior 34. The fill is 34 times the HP ratio,
        // truncated, so 5 of 10 HP fills 17 pixels.
        if (healthInCells < 1f)
        {
            Global.DrawingWrapper.DrawBox(GetXMapLocationForMapCell(x) + 2, GetYMapLocationForMapCell(y) + 35, 36, 4, backColor.ToArgb(), alphaOverride);      //Outline
            Global.DrawingWrapper.DrawBox(GetXMapLocationForMapCell(x) + 3, GetYMapLocationForMapCell(y) + 36, 34, 2, backColor1.ToArgb(), alphaOverride);     //Back
            Global.DrawingWrapper.DrawBox(GetXMapLocationForMapCell(x) + 3, GetYMapLocationForMapCell(y) + 36, (int)(34f * healthInCells), 2, backColor2.ToArgb(), alphaOverride);     //Filled health
        }
    }

    /// <summary>
    /// Steps the pixel offsets and the x and y fields together, one square at a time, across
    /// NumCellsX by NumCellsY.
    /// </summary>
    public void DrawUnitMap()
    {
        int xLocationInPixels = 0;
        int yLocationInPixels = 0;
        int xOffsetCounter = 0;
        int yOffsetCounter = 0;

        int unitAlphaLevel = 225;

        x = 0;

        for (xLocationInPixels = 0; xLocationInPixels < (GameMap.NumCellsX * TerrainSquare.TerrainSquareWidth); xLocationInPixels += TerrainSquare.TerrainSquareWidth)
        {
            y = 0;
            for (yLocationInPixels = 0; yLocationInPixels < (GameMap.NumCellsY * TerrainSquare.TerrainSquareHeight); yLocationInPixels += TerrainSquare.TerrainSquareHeight)
            {
                unitAlphaLevel = 225;
                // A right-click on a plain square sets MakeUnitsTransparent, which draws every
                // unit at alpha 95.
                if (ClickHandler.CurrentClick.ActionName == "MakeUnitsTransparent")
                {   unitAlphaLevel = 95;
                }

                    // The selected unit is skipped during UnitInMotion, ObserveUnitInMotion and
                    // SelectActionTarget. In those modes DrawMovingUnit or
                    // DrawMovingUnitAtDestination draws it at its moving position.
                    if ((gameMapUnits[x, y] != null) && ((_selectedSquareX != x) || (_selectedSquareY != y) || (ClickHandler.CurrentClick == null) ||
                         ((ClickHandler.CurrentClick.ActionName != "UnitInMotion") && (ClickHandler.CurrentClick.ActionName != "ObserveUnitInMotion")
                                   && (ClickHandler.CurrentClick.ActionName != "SelectActionTarget"))))
                    {
                        DrawUnitTileWithHPBar(x, y, Color.White, 0.0f, -1, unitAlphaLevel);

                        //Status effect icons
                        Global.DrawingWrapper.SpriteBegin("StatusEffectTileIcons");

                        // One icon per status-effect ability, placed left to right 8 pixels apart.
                        xOffsetCounter = 0;
                        for (int i = 0; i <= gameMapUnits[x, y].Abilities.GetUpperBound(0); i++)
                        {
                            if (gameMapUnits[x, y].Abilities[i].IsAbilityAStatusEffect(gameMapUnits[x, y].UnitType) == true)
                            {
                                Global.DrawingWrapper.DrawSpriteTile(2, 1f, xLocationInPixels + 2 + (xOffsetCounter * 8), yLocationInPixels + 2, Color.White.ToArgb(), unitAlphaLevel);
                                xOffsetCounter++;
                            }
                        }

                        // Stat icons stack downward 4 pixels apart from y+12. Tile 0 is drawn for
                        // each of skill, armor, influence and movement above the type's base
                        // value, then tile 1 for each below. One shared counter keeps them apart,
                        // so two raised stats and one lowered stat land at +12, +16 and +20.
                        yOffsetCounter = 0;

                        if (gameMapUnits[x, y].Skill > gameMapUnits[x, y].UnitType.Skill)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(0, 1f, xLocationInPixels + 2, yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }
                        if (gameMapUnits[x, y].Armor > gameMapUnits[x, y].UnitType.Armor)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(0, 1f, xLocationInPixels + 2, yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }
                        if (gameMapUnits[x, y].Influence > gameMapUnits[x, y].UnitType.Influence)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(0, 1f, xLocationInPixels + 2, yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }
                        if (gameMapUnits[x, y].MaxMovement > gameMapUnits[x, y].UnitType.MaxMovement)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(0, 1f, xLocationInPixels + 2, yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }

                        if (gameMapUnits[x, y].Skill < gameMapUnits[x, y].UnitType.Skill)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(1, 1f, xLocationInPixels + 2,yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }
                        if (gameMapUnits[x, y].Armor < gameMapUnits[x, y].UnitType.Armor)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(1, 1f, xLocationInPixels + 2, yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }
                        if (gameMapUnits[x, y].Influence < gameMapUnits[x, y].UnitType.Influence)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(1, 1f, xLocationInPixels + 2,yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }
                        if (gameMapUnits[x, y].MaxMovement < gameMapUnits[x, y].UnitType.MaxMovement)
                        {
                            Global.DrawingWrapper.DrawSpriteTile(1, 1f, xLocationInPixels + 2, yLocationInPixels + 12 + (yOffsetCounter * 4), Color.White.ToArgb(), unitAlphaLevel);
                            yOffsetCounter++;
                        }

                        Global.DrawingWrapper.SpriteEnd();

                    }
                y += 1;
            }
            x += 1;
        }
    }

    /// <summary>
    /// The unit is still stored at the selected square, so it is read from there and drawn at the
    /// destination cell while the player picks a target.
    /// </summary>
    public void DrawMovingUnitAtDestination()
    {
        int colorToTintX = _selectedSquareX;
        int colorToTintY = _selectedSquareY;

        Unit movedUnit = gameMapUnits[colorToTintX, colorToTintY];

        float rotationAmount = 1.0f;

        int unitTile = (movedUnit.UnitType.UnitImageNum * 2) + GameInProgress.ThisGame.IdleFrame;
        if (movedUnit.PlayerNum % 2 == 0)
        {
            rotationAmount = -1.0f;
        }

        Global.DrawingWrapper.SpriteBegin("UnitTiles_" + movedUnit.UnitType.Race.ID + "_Player" + movedUnit.PlayerNum.ToString());
        Global.DrawingWrapper.DrawSpriteTile(unitTile, rotationAmount, GetXMapLocationForMapCell(_destinationX), GetYMapLocationForMapCell(_destinationY));
        Global.DrawingWrapper.SpriteEnd();
    }

    /// <summary>
    /// Called each frame in the motion modes. It places the unit by elapsed time at 0.1 seconds per
    /// cell along the stored path from the main move cache, which must already hold this unit's
    /// search. When the time is up it moves on to the target-selection step itself.
    /// </summary>
    public void DrawMovingUnit()
    {
        //Okay, we need to animate the movement of the unit here...
        int destination_x = _selectedSquareX;
        // destination_x and destination_y hold the selected starting square; the path is replayed
        // from there.
        int destination_y = _selectedSquareY;

        Unit movedUnit = gameMapUnits[destination_x, destination_y];

        int[] moveDirections = _movePathsForValidMoveLocations[_destinationX, _destinationY];

        // The stored value is the index of the last step, so adding one gives the number of steps;
        // the start square gives 0.
        int numCellsToMove = _lengthOfMovePaths[_destinationX, _destinationY] + 1;

        int unitTile;
        float rotationAmount = 1.0f;
        if (movedUnit.PlayerNum % 2 == 0)
        {
            rotationAmount = -1.0f;
        }

        //Draw the unit at the destination only
        unitTile = (movedUnit.UnitType.UnitImageNum * 2) + GameInProgress.ThisGame.IdleFrame;

        int x, y;

        _nowTime = DateTime.Now;
        _timespan = new TimeSpan(_nowTime.Ticks - _actionStartTime.Ticks);

        //Check to see if we should end the movement animation
        if ((numCellsToMove == 0) || (_timespan.TotalSeconds > 0.1f * numCellsToMove))
        {   //Unit has reached it's destination

            // Replays every step from the start to land on the final cell. Steps east, east, south
            // from 2,3 end at 4,4.
            x = destination_x;
            y = destination_y;
            for (int index = 0; index < numCellsToMove; index++)
            {
                switch (moveDirections[index])
                {
                    case 0:
                        y--;
                        break;
                    case 1:
                        x++;
                        break;
                    case 2:
                        y++;
                        break;
                    case 3:
                        x--;
                        break;
                }
            }

            Global.DrawingWrapper.SpriteBegin("UnitTiles_" + movedUnit.UnitType.Race.ID + "_Player" + movedUnit.PlayerNum.ToString());
            Global.DrawingWrapper.DrawSpriteTile(unitTile, rotationAmount, GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y));
            Global.DrawingWrapper.SpriteEnd();

            // For a non-local player, the stored UnitAction is replayed: targets are computed from
            // its move square, and its target square is clicked with localMove false, so
            // CheckClickForActionTarget does not send the action message again. A local player
            // instead enters SelectActionTarget with the pulse at full.
            if (GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType != Player.PlayerType.Local)
            {   this.CalculateValidActionTargetsForUnit(gameMapUnits[GameInProgress.ThisGame.MyUnitAction.StartLocationX, GameInProgress.ThisGame.MyUnitAction.StartLocationY], GameInProgress.ThisGame.MyUnitAction.MoveLocationX, GameInProgress.ThisGame.MyUnitAction.MoveLocationY, true);
                CheckClickForActionTarget(GameInProgress.ThisGame.MyUnitAction.TargetLocationX, GameInProgress.ThisGame.MyUnitAction.TargetLocationY, false);
            }
            else
            {   _myGameInProgress.SetClickAction("SelectActionTarget");
                RestartIconPulseAtMax();
            }
        }
        else
        {
            // Whole steps done and the fraction of the current step. At 0.25 seconds that is 2
            // whole steps and 0.5 of the third, so the sprite sits halfway between the second and
            // third cells of the path.
            int wholeCellsMoved = (int)((float)_timespan.TotalSeconds / 0.1f);

            float subCellsMoved;
            subCellsMoved = (float)((_timespan.TotalSeconds - (0.1f * wholeCellsMoved)) * 10.0);
            int xOffset, yOffset;

            xOffset = 0;
            yOffset = 0;

            x = destination_x;
            y = destination_y;
            for (int index = 0; index < wholeCellsMoved; index++)
            {
                switch (moveDirections[index])
                {
                    case 0:
                        y -= 1;
                        break;
                    case 1:
                        x += 1;
                        break;
                    case 2:
                        y += 1;
                        break;
                    case 3:
                        x -= 1;
                        break;
                }
            }

            // The offset follows the direction of the step in progress. If the elapsed time lands
            // exactly on the end, the index reaches the -1 terminator and no offset is added.
            switch (moveDirections[wholeCellsMoved])
            {
                case 0:
                    yOffset = 0 - (int)(subCellsMoved * (float)TerrainSquare.TerrainSquareHeight);
                    break;
                case 1:
                    xOffset = (int)(subCellsMoved * (float)TerrainSquare.TerrainSquareWidth);
                    break;
                case 2:
                    yOffset = (int)(subCellsMoved * (float)TerrainSquare.TerrainSquareHeight);
                    break;
                case 3:
                    xOffset = 0 - (int)(subCellsMoved * (float)TerrainSquare.TerrainSquareWidth);
                    break;
            }

            Global.DrawingWrapper.SpriteBegin("UnitTiles_" + movedUnit.UnitType.Race.ID + "_Player" + movedUnit.PlayerNum.ToString());
            Global.DrawingWrapper.DrawSpriteTile(unitTile, rotationAmount, GetXMapLocationForMapCell(x) + xOffset, GetYMapLocationForMapCell(y) + yOffset);
            Global.DrawingWrapper.SpriteEnd();
        }
    }

    /// <summary>
    /// Converts the mouse position to map cells with the view offset and delegates.
    /// </summary>
    public void HandleStartUnitMoving(Unit movingUnit, Point MouseLocation)
    {
        _destinationX = GetXCellFromMouseLocation(MouseLocation);
        _destinationY = GetYCellFromMouseLocation(MouseLocation);        
        HandleStartUnitMoving(movingUnit, _destinationX, _destinationY);
    }

    /// <summary>
    /// Stores the destination on both the map and the unit, and restarts the animation clock. The
    /// moving sound starts only when the destination differs from the unit's location.
    /// </summary>
    public void HandleStartUnitMoving(Unit movingUnit, int xDestination, int yDestination)
    {
        _destinationX = xDestination;
        _destinationY = yDestination;
        movingUnit.DestinationXLocation = _destinationX;
        movingUnit.DestinationYLocation = _destinationY;
        _actionStartTime = DateTime.Now;

        if ((movingUnit.XLocation != movingUnit.DestinationXLocation) || (movingUnit.YLocation != movingUnit.DestinationYLocation))
        {   Global.SoundWrapper.SoundBegin("UnitMoving");
        }
    }

    /// <summary>
    /// RefreshOwnerFlagsMap compares against this origin, so a change here makes its next pass run.
    /// </summary>
    public void UpdateMapViewArea(int LeftmostDisplayedRow, int TopmostDisplayedCol)
    {
        _leftmostDisplayedRow = LeftmostDisplayedRow;
        _topmostDisplayedCol = TopmostDisplayedCol;
    }

    /// <summary>
    /// Each frame this advances the pulse and paints terrain, flags, the optional grid, units and
    /// unit animations. It then adds overlays for the current click action, and later layers cover
    /// earlier ones.
    /// </summary>
    public void Draw()
    {
        //*****************Update the icon pulse*****************
        TimeSpan timeSinceLastCheck = DateTime.Now - _iconFadeLastUpdatedTime;
        _iconFadeLastUpdatedTime = DateTime.Now;

        // The pulse moves by one full range per second of elapsed time.
        float changePerSecond = ((float)timeSinceLastCheck.TotalMilliseconds / 1000.0f);
        if (_iconFadeUp == true)
        {   _iconFadePercent += changePerSecond;
        }
        else
        {   _iconFadePercent -= changePerSecond;
        }

        // Reflects off 0 and 1, repeating for long gaps. At 0.9 rising with 0.3 seconds gone it
        // becomes 1.2, then 0.8 falling.
        while ((_iconFadePercent < 0.0f) || (_iconFadePercent > 1.0f))
        {
            if (_iconFadePercent < 0.0f)
            {
                _iconFadePercent = 0.0f - _iconFadePercent;
                _iconFadeUp = true;
            }

            if (_iconFadePercent > 1.0f)
            {
                _iconFadePercent = 1.0f - (_iconFadePercent - 1.0f);
                _iconFadeUp = false;
            }
        }
  
        _drawTerrainSquaresToMap();
        _drawFlagsToMap();

        if (UserProfile.CurrentUserProfile.ShowGrid == true)
        {   DrawGrid();
        }
        DrawUnitMap();

        UnitAnimation.DrawUnitAnimations();
        
        Point MouseLocation = GameInProgress.ThisGame.Mouse.Location;

        // View-relative cells, without the view offset.
        int mouseMapCoordinateX = GetXMapCoordinateFromMouseLocation(MouseLocation);
        int mouseMapCoordinateY = GetYMapCoordinateFromMouseLocation(MouseLocation);

        // While a destination is being chosen, hovering a reachable square that has targets shows
        // the targets from that square. Hovering an in-map square that is not reachable shows
        // targets from the unit's own square; otherwise the pulse is reset. The target-grid call
        // inside the condition runs only when the earlier tests pass, and it rewrites the shared
        // grids as a side effect.
        if (ClickHandler.CurrentClick.ActionName == "MoveUnit")
        {
            if ((mouseMapCoordinateX >= 0) && (mouseMapCoordinateX < GameMap.NumCellsX) &&
                (mouseMapCoordinateY >= 0) && (mouseMapCoordinateY < GameMap.NumCellsY) &&
            (_validMoveLocations[mouseMapCoordinateX, mouseMapCoordinateY] == true) &&
            //Cursor is over a tile I can move to now
                    (this.CalculateValidActionTargetsForUnit(gameMapUnits[SelectedSquareX, SelectedSquareY], mouseMapCoordinateX, mouseMapCoordinateY, false)))
            {
                _drawValidTargetsForSquare(mouseMapCoordinateX, mouseMapCoordinateY);
            }
            else
            {
                if ((mouseMapCoordinateX >= 0) && (mouseMapCoordinateX < 15) &&
                    (mouseMapCoordinateY >= 0) && (mouseMapCoordinateY < 15) &&
                     (_validMoveLocations[mouseMapCoordinateX, mouseMapCoordinateY] == false))
                {
                    this.CalculateValidActionTargetsForUnit(gameMapUnits[SelectedSquareX, SelectedSquareY], SelectedSquareX, SelectedSquareY, false);
                    _drawValidTargetsForSquare(SelectedSquareX, SelectedSquareY);
                }
                else
                {
                    RestartIconPulseAtMax();
                }
            }

            // Computes the move cache here if it is not yet marked computed.
            _drawValidMovementTargets();

            int newMapCoordinateX, newMapCoordinateY;
            newMapCoordinateX = GetXMapCoordinateFromMouseLocation(GameInProgress.ThisGame.Mouse.Location);
            newMapCoordinateY = GetYMapCoordinateFromMouseLocation(GameInProgress.ThisGame.Mouse.Location);
            // A path arrow is drawn only for reachable squares; the start square has a null path
            // and draws none.
            if ((newMapCoordinateX >= 0) && (newMapCoordinateX < GameMap.NumCellsX) &&
                (newMapCoordinateY >= 0) && (newMapCoordinateY < GameMap.NumCellsY) &&
                (_validMoveLocations[newMapCoordinateX, newMapCoordinateY] == true))
            {
                Global.DrawingWrapper.SpriteBegin("MovementArrows");
                _drawMovementPathFromPath(_movePathsForValidMoveLocations[newMapCoordinateX, newMapCoordinateY]);
                Global.DrawingWrapper.SpriteEnd();
            }
        }

        if ((ClickHandler.CurrentClick.ActionName == "UnitInMotion") || (ClickHandler.CurrentClick.ActionName == "ObserveUnitInMotion"))
        {   DrawMovingUnit();
        }

        if (ClickHandler.CurrentClick.ActionName == "SelectActionTarget")
        {   DrawMovingUnitAtDestination();
        }

        // Recomputed every frame with includeSelf, so the destination shows None and the start
        // square shows Cancel beside any real targets.
        if (ClickHandler.CurrentClick.ActionName == "SelectActionTarget")
        {
            this.CalculateValidActionTargetsForUnit(gameMapUnits[SelectedSquareX, SelectedSquareY], DestinationX, DestinationY, true);
            _drawValidTargetsForSquare(DestinationX, DestinationY);
        }

        if (ClickHandler.CurrentClick.ActionName == "ShowMovementMapForUnit")
        {   _drawRightClickMovementMapForUnit();
        }

        // The selection frame is hidden in the move, target, motion and range-preview modes, which
        // draw their own markers.
        if ((ClickHandler.CurrentClick.ActionName != "UnitInMotion") &&
            (ClickHandler.CurrentClick.ActionName != "ShowMovementMapForUnit") &&
            (ClickHandler.CurrentClick.ActionName != "ObserveUnitInMotion") &&
            (ClickHandler.CurrentClick.ActionName != "SelectActionTarget") &&
            (ClickHandler.CurrentClick.ActionName != "MoveUnit"))
        {   _drawSelectedSqaureFrame();
        }
    }

    /// <summary>
    /// Fixed pixel grid of 14 interior lines each way, 40 pixels apart and 600 long, at alpha 64.
    /// It does not follow TerrainSquare sizes or the view offset.
    /// </summary>
    public void DrawGrid()
    {
        for (int x = 1; x < 15; x++)
        {
            Global.DrawingWrapper.DrawBox(x * 40, 0, 1, 600, Color.Black.ToArgb(), 64);
        }
        for (int y = 1; y < 15; y++)
        {
            Global.DrawingWrapper.DrawBox(0, y * 40, 600, 1, Color.Black.ToArgb(), 64);
        }
    }

    /// <summary>
    /// Chooses a preview by what is under the cursor. A unit shows its movement range; a square
    /// with the Make terrain component shows the buy-menu preview unless a campaign NoBuild rule
    /// applies to the player on turn. Anything else makes units transparent.
    /// </summary>
    public void HandleStartRightClick(Point MouseLocation)
    {
        int xMapCellLocation;
        int yMapCellLocation;

        xMapCellLocation = GetXCellFromMouseLocation(MouseLocation);
        yMapCellLocation = GetYCellFromMouseLocation(MouseLocation);

        if (gameMapUnits[xMapCellLocation, yMapCellLocation] != null)
        {   Unit.UpdateUnitToShowRightClickMoveMapFor(gameMapUnits[xMapCellLocation, yMapCellLocation]);
            GameInProgress.ThisGame.SetClickAction("ShowMovementMapForUnit");
        }
        else if ((gameMapTerrainSquares[xMapCellLocation, yMapCellLocation].TerrainType.TerrainHasAbilityComponent("Make")) &&
                 ((_myGameInProgress.MyCampaignMission == null) || (_myGameInProgress.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoBuild", _myGameInProgress.PlayersTurn) == false)))
        {   //Preview the buy units menu
            GameInProgress.ThisGame.SetClickAction("BuyMenuPreview");
            Unit.SetupBuyUnitMenu(xMapCellLocation, yMapCellLocation);
        }
        else
        {   GameInProgress.ThisGame.SetClickAction("MakeUnitsTransparent");
        }
    }

    /// <summary>
    /// Selects the clicked square and checks for a double-click, meaning the same cell as the
    /// previous click within DoubleClickTimeWindow seconds.
    /// </summary>
    public void HandleStartLeftClick(Point MouseLocation)
    {
        int oldSquareX = _selectedSquareX;
        int oldSquareY = _selectedSquareY;

        _actionStartTime = System.DateTime.Now;

        _selectedSquareX = GetXCellFromMouseLocation(MouseLocation);
        _selectedSquareY = GetYCellFromMouseLocation(MouseLocation);

        // The info card slides only when the selection actually changes.
        if ((oldSquareX != _selectedSquareX) || (oldSquareY != _selectedSquareY))
        {   GameInProgress.ThisGame.MyStatusArea.BeginNewInfoCardSlide(oldSquareX, oldSquareY);
        }

        if (GameInProgress.LastClick != null)
        {
            TimeSpan howLong = new TimeSpan(_actionStartTime.Ticks - GameInProgress.LastClick.BeginClick.Ticks);

            // A double-click on an unspent unit of the player on turn, when that player is local,
            // enters MoveUnit. The two double-click branches exclude each other, since one needs a
            // unit on the square and the other needs it empty.
            if ((_selectedSquareX == GetXCellFromMouseLocation(GameInProgress.LastClick.MouseLocation)) && (_selectedSquareY == GetYCellFromMouseLocation(GameInProgress.LastClick.MouseLocation)) &&
                        (howLong.TotalSeconds < GameInProgress.MouseClick.DoubleClickTimeWindow) && (gameMapUnits[_selectedSquareX, _selectedSquareY] != null) &&
                        (gameMapUnits[_selectedSquareX, _selectedSquareY].PlayerNum == GameInProgress.ThisGame.PlayersTurn) && (gameMapUnits[_selectedSquareX, _selectedSquareY].IsSpent == false) &&
                        (GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local))
            {   //Start moving the unit
                GameInProgress.ThisGame.SetClickAction("MoveUnit");
                // CheckClickForActionTarget ignores clicks while StillInLastClick is true, so the
                // click that opened this mode is not read as a target.
                GameInProgress.ThisGame.StillInLastClick = true;

                // The destination starts as the unit's own square, so the unit can act without
                // moving.
                gameMapUnits[_selectedSquareX, _selectedSquareY].DestinationXLocation = _selectedSquareX;
                gameMapUnits[_selectedSquareX, _selectedSquareY].DestinationYLocation = _selectedSquareY;
                RestartIconPulseAtMax();
            }

            // A double-click on an empty ownable square owned by the player on turn opens the buy
            // menu, subject to the same local-player and NoBuild checks.
            if ((_selectedSquareX == GetXCellFromMouseLocation(GameInProgress.LastClick.MouseLocation)) && (_selectedSquareY == GetYCellFromMouseLocation(GameInProgress.LastClick.MouseLocation)) &&
                (howLong.TotalSeconds < GameInProgress.MouseClick.DoubleClickTimeWindow) && 
                    (gameMapTerrainSquares[_selectedSquareX,_selectedSquareY].TerrainType.CanBeOwned) && 
                    (gameMapTerrainSquares[_selectedSquareX,_selectedSquareY].OwningPlayer == GameInProgress.ThisGame.PlayersTurn) && (gameMapUnits[_selectedSquareX,_selectedSquareY] == null) && 
                    (GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local) &&
                    ((_myGameInProgress.MyCampaignMission == null) || (_myGameInProgress.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoBuild", _myGameInProgress.PlayersTurn) == false)))
            {   //Show buy units menu
                GameInProgress.ThisGame.SetClickAction("BuyUnitEvent");
                GameInProgress.ThisGame.StillInLastClick = true;
                Unit.SetupBuyUnitMenu(GetXCellFromMouseLocation(GameInProgress.LastClick.MouseLocation), GetYCellFromMouseLocation(GameInProgress.LastClick.MouseLocation));
            }
        }

        // The click is remembered for pairing unless SurpressDoubleClick is set, in which case the
        // history is dropped. The flag is then reset, so it affects a single click.
        if (GameInProgress.ThisGame.SurpressDoubleClick == false)
        {   GameInProgress.LastClick = new GameInProgress.MouseClick(MouseLocation, _actionStartTime, GameInProgress.MouseClick.MouseButton.LeftButton);
        }
        else
        {   GameInProgress.LastClick = null;
        }

        GameInProgress.ThisGame.SurpressDoubleClick = false;
    }

    //Keyboard equivalent of the double click
    public void HandleDoubleClickKeyboardShortcut()
    {        
        // Gives the same two outcomes as a double-click, applied to the current selection without
        // the time and position test.
        if ((gameMapUnits[_selectedSquareX, _selectedSquareY] != null) && (gameMapUnits[_selectedSquareX, _selectedSquareY].PlayerNum == GameInProgress.ThisGame.PlayersTurn) &&
            (gameMapUnits[_selectedSquareX, _selectedSquareY].IsSpent == false) &&
                    (GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local))
        {   //Start moving the unit
            GameInProgress.ThisGame.SetClickAction("MoveUnit");
            GameInProgress.ThisGame.StillInLastClick = true;

            gameMapUnits[_selectedSquareX, _selectedSquareY].DestinationXLocation = _selectedSquareX;
            gameMapUnits[_selectedSquareX, _selectedSquareY].DestinationYLocation = _selectedSquareY;
            RestartIconPulseAtMax();
        }

        if ((gameMapTerrainSquares[_selectedSquareX, _selectedSquareY].TerrainType.CanBeOwned) && 
                (gameMapTerrainSquares[_selectedSquareX, _selectedSquareY].OwningPlayer == GameInProgress.ThisGame.PlayersTurn) && 
                (gameMapUnits[_selectedSquareX, _selectedSquareY] == null) &&
                (GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local) &&
                ((_myGameInProgress.MyCampaignMission == null) || (_myGameInProgress.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoBuild", _myGameInProgress.PlayersTurn) == false)))
        {   //Show buy units menu
            GameInProgress.ThisGame.SetClickAction("BuyUnitEvent");
            GameInProgress.ThisGame.StillInLastClick = true;
            Unit.SetupBuyUnitMenu(_selectedSquareX, _selectedSquareY);
        }
    }
    
    /// <summary>
    /// Resets the elapsed time. Once per cache lifetime, it also computes moves for the selected
    /// unit when that unit belongs to the player on turn and is unspent.
    /// </summary>
    public void HandleMoveUnit(Point MouseLocation)
    {
        _nowTime = System.DateTime.Now;
        _timespan = new System.TimeSpan(_nowTime.Ticks - _actionStartTime.Ticks);

        if ((_validMoveLocationsIsComputed == false) && (gameMapUnits[_selectedSquareX, _selectedSquareY] != null))
        {
            //Get the new available move spaces
            if ((gameMapUnits[_selectedSquareX, _selectedSquareY].IsSpent == false) && (gameMapUnits[_selectedSquareX, _selectedSquareY].PlayerNum == _myGameInProgress.PlayersTurn))
            {
                this.ComputeValidMoveMap(_selectedSquareX, _selectedSquareY);
                _validMoveLocationsIsComputed = true;
            }
        }
    }

    /// <summary>
    /// Reads the main cache as last computed; out-of-map coordinates give false.
    /// </summary>
    public bool IsValidMoveLocationForUnit(int x, int y, Unit unitToCheck)
    {
        if ((x >= 0) && (x < NumCellsX) && (y >= 0) && (y < NumCellsY) && (_validMoveLocations[x, y] == true))
        {   return true;
        }

        return false;
    }

    /// <summary>
    /// Resets only the flags. The arrays keep their old data until the next computation replaces
    /// them.
    /// </summary>
    public void ClearMovementCache()
    {
        _validMoveLocationsIsComputed = false;
        _validMoveLocationsForRightClickIsComputed = false;
    }

    #region Action Ability functions_________________________

    /// <summary>
    /// Uses map cells with the view offset; off-map cells give false.
    /// </summary>
    public bool ShouldShowActionAbilityTargetInfo(Point MouseLocation)
    {
        int mouseSelectionX = GetXCellFromMouseLocation(MouseLocation);
        int mouseSelectionY = GetYCellFromMouseLocation(MouseLocation);

        if ((mouseSelectionX >= 0) && (mouseSelectionX < 15) && (mouseSelectionY >= 0) && (mouseSelectionY < 15))
        {   return _validActionAbilityLocations[mouseSelectionX, mouseSelectionY];
        }
        else
        {   return false;
        }
    }

    /// <summary>
    /// The target square's unit argument can be null, for example on the None entry of an empty
    /// destination.
    /// </summary>
    public void CheckForActionAbilityTargetInfo(Point MouseLocation)
    {
        int mouseSelectionX = GetXCellFromMouseLocation(MouseLocation);
        int mouseSelectionY = GetYCellFromMouseLocation(MouseLocation);

        if ((mouseSelectionX >= 0) && (mouseSelectionX < 15) && (mouseSelectionY >= 0) && (mouseSelectionY < 15))
        {
            if (_validActionAbilityLocations[mouseSelectionX, mouseSelectionY] == true)
            {   Ability.DrawAbilityTargetInfo(_actionAbilityForTargetSquare[mouseSelectionX, mouseSelectionY], gameMapUnits[_selectedSquareX, _selectedSquareY], gameMapUnits[mouseSelectionX, mouseSelectionY]);
            }
        }
    }

    /// <summary>
    /// Applies the chosen move: the unit goes to its stored destination, is spent unless it stayed
    /// put without using an ability, and the selection follows it. Then it queues the scripting
    /// triggers: UnitMove, the escort check, and AbilityXY when an ability was used. Moving from
    /// 2,3 to 4,3 queues "UnitMove:4,3".
    /// </summary>
    public void MoveUnitAfterActionSelect(bool UsedActionAbility, int abilityUsedOnX, int abilityUsedOnY)
    {
        Unit movingUnit = gameMapUnits[_selectedSquareX, _selectedSquareY];

        int startMoveX = _selectedSquareX;
        int startMoveY = _selectedSquareY;

        // Uses the unit's DestinationXLocation and DestinationYLocation, which
        // HandleStartUnitMoving set to the same values as _destinationX and _destinationY.
        movingUnit.MoveToNewLocation(movingUnit.DestinationXLocation, movingUnit.DestinationYLocation);

        if ((UsedActionAbility == true) || (startMoveX != _destinationX) || (startMoveY != _destinationY))
        {   movingUnit.Spend(); //Don't spend if he's just waiting
        }

        _selectedSquareX = _destinationX;
        _selectedSquareY = _destinationY;

        ClearMovementCache();
        Scripting.DismissTutorialHover(Scripting.TutorialHoverTypes.MoveToDestination, _selectedSquareX.ToString() + "," + _selectedSquareY.ToString());

        //Process the follow on actions
        Scripting.AddAnyActionsForTriggerToGameActionQueue("UnitMove:" + _destinationX.ToString() + "," + _destinationY.ToString(), GameInProgress.ThisGame.CurrentPlayer.PlayerNumber);

        //Process the escort events
        if (movingUnit != null && movingUnit.CurrentHP >= 0)
            Scripting.AddAnyActionsForTriggerToGameActionQueue("EscortUnitTypeToLocation:" + movingUnit.UnitType.Name + "," + _destinationX.ToString() + "," 
															   + _destinationY.ToString(), GameInProgress.ThisGame.CurrentPlayer.PlayerNumber);

        // Reads the ability from the target grid, so this must run before the grids are
        // recalculated for another square.
        if (UsedActionAbility == true)
        {   Scripting.AddAnyActionsForTriggerToGameActionQueue("AbilityXY:" + _actionAbilityForTargetSquare[abilityUsedOnX, abilityUsedOnY].ID + "," + abilityUsedOnX.ToString() + "," + abilityUsedOnY.ToString(), GameInProgress.ThisGame.CurrentPlayer.PlayerNumber);
        }
    }

    /// <summary>
    /// Returns the map to its idle state: clears the click action and the relocated flag, lets the
    /// game action queue continue, and cancels any pending double-click.
    /// </summary>
    public void EndUnitAction()
    {
        _myGameInProgress.ClearClickAction();
        _actingUnitHasChangedLocation = false;

        GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
    
        GameInProgress.ThisGame.CancelDoubleClick();
    }

    /// <summary>
    /// Mouse clicks count as local moves.
    /// </summary>
    public void CheckClickForActionTarget(Point mouseLocation)
    {
        int mouseSelectionX = GetXCellFromMouseLocation(mouseLocation);
        int mouseSelectionY = GetYCellFromMouseLocation(mouseLocation);

        CheckClickForActionTarget(mouseSelectionX, mouseSelectionY, true);
    }

    /// <summary>
    /// Acts on a square only if it is a current target and the opening click has ended. Clicking
    /// the start square cancels and clicking the destination moves. Clicking any other marked
    /// square moves and then uses that square's ability.
    /// </summary>
    public void CheckClickForActionTarget(int x, int y, bool localMove)
    {
        //Perform the action
        if ((x < 0) || (x >= NumCellsX) || (y < 0) || (y >= NumCellsY))
        {   return;
        }

        if ((_validActionAbilityLocations[x,y] == true) && (GameInProgress.ThisGame.StillInLastClick == false))
        {
            Unit unitUsingAbility = _myGameInProgress.MyGameMap.gameMapUnits[_selectedSquareX, _selectedSquareY];
            // When the grids were built with includeSelf, the start square holds Cancel. So when
            // the destination equals the start, a click there cancels rather than waiting in
            // place.
            if ((x == _selectedSquareX) && (y == _selectedSquareY))
            {   //Cancel was selected
                ClearMovementCache();
                EndUnitAction();
                GameInProgress.ThisGame.CancelDoubleClick();
                // Suppressing the double-click keeps this click from pairing with the next one.
                GameInProgress.ThisGame.SurpressDoubleClick = true;
            }
            else
            {
                // Records start, destination and target for replay, the network message and
                // scripting.
                _unitAction = new GameInProgress.UnitAction(_selectedSquareX, _selectedSquareY, _destinationX, _destinationY, x, y);

                //Did not select cancel, choose merge, attack, or special option
                if ((x == _destinationX) && (y == _destinationY))
                {   //Move
                    // A forced next action is a '|'-separated string. If it does not contain
                    // "NEXTMOVE:" plus this move as "sx,sy|dx,dy|tx,ty", its second-to-last
                    // segment is queued and the move is abandoned; otherwise its last segment is
                    // queued and the move goes on. For 2,3 to 4,3 with no attack, the text sought
                    // is "NEXTMOVE:2,3|4,3|4,3".
                    if (GameInProgress.ThisGame.ForcedNextAction != "")
                    {
                        string unitMoveString = _selectedSquareX.ToString() + "," + _selectedSquareY.ToString() + "|" + _destinationX.ToString() + "," + _destinationY.ToString() + "|" + x.ToString() + "," + y.ToString();
                        string[] trigger = GameInProgress.ThisGame.ForcedNextAction.Split('|');

                        if (GameInProgress.ThisGame.ForcedNextAction.IndexOf("NEXTMOVE:" + unitMoveString) < 0)      //Not switching state
                        {
                            Scripting.AddActionsToGameActionQueue(new string[] { trigger[trigger.GetUpperBound(0) - 1] });
                            GameInProgress.ThisGame.ForcedNextAction = "";

                            ClearMovementCache();
                            EndUnitAction();
                            return;
                        }
                        else
                        {   Scripting.AddActionsToGameActionQueue(new string[] { trigger[trigger.GetUpperBound(0)] });
                            GameInProgress.ThisGame.ForcedNextAction = "";
                        }
                    }

                    // Order: apply the move, end the action, fill the undo buffer, then send the
                    // message for local moves only.
                    MoveUnitAfterActionSelect(false, -1, -1);
                    EndUnitAction();
                    GameInProgress.ThisGame.PopulateUndoBuffer();

                    if (localMove == true)
                    {   InternetGameSettings.SendUnitActionMessage(_unitAction.StartLocationX, _unitAction.StartLocationY, _unitAction.MoveLocationX, _unitAction.MoveLocationY, _unitAction.TargetLocationX, _unitAction.TargetLocationY);
                    }
                }
                else
                {   //Use an action ability on the target
                    // The unit on the target square; it is used for the battle animation, the
                    // retaliation check and ApplyAbility.
                    Unit defendingUnit = _myGameInProgress.MyGameMap.gameMapUnits[x, y];

                    // Same forced-action check as the move branch, with the target square as the
                    // third part of the move string.
                    if (GameInProgress.ThisGame.ForcedNextAction != "")
                    {
                        string unitMoveString = _unitAction.StartLocationX.ToString() + "," + _unitAction.StartLocationY.ToString() + "|" + _unitAction.MoveLocationX.ToString() + "," + _unitAction.MoveLocationY.ToString() + "|" + _unitAction.TargetLocationX.ToString() + "," + _unitAction.TargetLocationY.ToString();
                        string[] trigger = GameInProgress.ThisGame.ForcedNextAction.Split('|');

                        if (GameInProgress.ThisGame.ForcedNextAction.IndexOf("NEXTMOVE:" + unitMoveString) < 0)      //Not switching state
                        {
                            Scripting.AddActionsToGameActionQueue(new string[] { trigger[trigger.GetUpperBound(0) - 1] });
                            GameInProgress.ThisGame.ForcedNextAction = "";
                            ClearMovementCache();
                            EndUnitAction();
                            return;
                        }
                        else
                        {   Scripting.AddActionsToGameActionQueue(new string[] { trigger[trigger.GetUpperBound(0)] });
                            GameInProgress.ThisGame.ForcedNextAction = "";
                        }
                    }

                    Scripting.DismissTutorialHover(Scripting.TutorialHoverTypes.AttackUnit, x.ToString() + "," + y.ToString());

                    // The action message goes out before the attacker moves or the ability
                    // applies, and only when the current player is local.
                    if (GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local)
                    {   InternetGameSettings.SendUnitActionMessage(_unitAction.StartLocationX, _unitAction.StartLocationY, _unitAction.MoveLocationX, _unitAction.MoveLocationY, _unitAction.TargetLocationX, _unitAction.TargetLocationY);
                    }
                    // The attacker moves first, so the ability applies from its new square.
                    MoveUnitAfterActionSelect(true, x, y);

                    // With battle animations on, retaliation is computed now and passed to the
                    // animation, and the click handler switches straight to ShowBattleAnimation.
                    // Otherwise the ability applies at once and the next double-click is
                    // suppressed.
                    if (UserProfile.CurrentUserProfile.ShowBattleAnimations == true)
                    {   Ability.StartBattleAnimation(unitUsingAbility, defendingUnit, _actionAbilityForTargetSquare[x,y], defendingUnit.CheckForRetaliation(unitUsingAbility, _actionAbilityForTargetSquare[x,y], true));
                        ClickHandler.CurrentClick = (ClickHandler)ClickHandler.Handlers["ShowBattleAnimation"];
                    }
                    else
                    {
                        Ability.ApplyAbility(unitUsingAbility, defendingUnit, _actionAbilityForTargetSquare[x, y]);
                        GameInProgress.ThisGame.SurpressDoubleClick = true;
                    }
                    // Queues the "UnitAction:x,y" trigger for the target square.
                    Scripting.AddAnyActionsForTriggerToGameActionQueue("UnitAction:" + _unitAction.TargetLocationX.ToString() + "," + _unitAction.TargetLocationY.ToString(), GameInProgress.ThisGame.CurrentPlayer.PlayerNumber);
                }
            }
        }
    }
    #endregion block

    #endregion block

    #region Private functions_________________________________
    //Map to pixels
    public int GetTerrainSquareXCoordinateFromMapcoordinate(int x)
    {   return x * TerrainSquare.TerrainSquareWidth;
    }

    //Map to pixels
    public int GetTerrainSquareYCoordinateFromMapcoordinate(int y)
    {   return y * TerrainSquare.TerrainSquareHeight;
    }

    /// <summary>
    /// Units are ignored here, which shows where the unit could go if no units were in the way.
    /// </summary>
    public void ComputeValidMoveMapForRightClick(int unitLocationX, int unitLocationY)
    {
        ComputeValidMoveMap(unitLocationX, unitLocationY, out _validMoveLocationsForRightClick, out _movePathsForValidMoveLocationsForRightClick, out _lengthOfMovePathsForRightClick, out _costOfMovePathsForRightClick,
            gameMapUnits, gameMapTerrainSquares, false, false);
        _validMoveLocationsForRightClickIsComputed = true;
    }

    /// <summary>
    /// Units block here; this is the map used for real moves and path arrows.
    /// </summary>
    public void ComputeValidMoveMap(int unitLocationX, int unitLocationY)
    {
        ComputeValidMoveMap(unitLocationX, unitLocationY, out _validMoveLocations, out _movePathsForValidMoveLocations, out _lengthOfMovePaths, out _costOfMovePaths,
            gameMapUnits, gameMapTerrainSquares, true, false);
        _validMoveLocationsIsComputed = true;
    }

    /// <summary>
    /// Writes targets into the instance grids with the selected square as origin. The
    /// destination-selection rules apply only in MoveUnit mode.
    /// </summary>
    public bool CalculateValidActionTargetsForUnit(Unit unit, int unitLocationX, int unitLocationY, bool includeSelf)
    {
        int mouseMapCoordinateX = GetXMapCoordinateFromMouseLocation(GameInProgress.ThisGame.Mouse.Location);
        int mouseMapCoordinateY = GetYMapCoordinateFromMouseLocation(GameInProgress.ThisGame.Mouse.Location);
        bool isSelectingUnitDestingation = false;

        if (ClickHandler.CurrentClick.ActionName == "MoveUnit")
        {   isSelectingUnitDestingation = true;
        }
        return CalculateValidActionTargetsForUnit(unit, unitLocationX, unitLocationY, SelectedSquareX, SelectedSquareY, includeSelf, ref _validActionAbilityLocations, ref _actionAbilityForTargetSquare, gameMapUnits, mouseMapCoordinateX, mouseMapCoordinateY, isSelectingUnitDestingation);
    }

    /// <summary>
    /// Returns the current ability for target square, does not check to see if the ability is valid, check wtih ValidActionAbilityLocations for that
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns>Ability - The ability currently selected for that square</returns>
    public Ability GetCurrentActionAbilityForTargetSquare(int x, int y)
    {   return _actionAbilityForTargetSquare[x, y];
    }

    /// <summary>
    /// Returns the live array, so callers see later recalculations.
    /// </summary>
    public bool[,] ValidActionAbilityLocations
    {   get { return _validActionAbilityLocations; }
    }

    public Unit UnitToShowRightClickMoveMapFor
    {   get { return _unitToShowRightClickMoveMapFor; }
        set { _unitToShowRightClickMoveMapFor = value; }
    }

    /// <summary>
    /// Selects the first matching capitol in x-major order, looking for an ID such as
    /// "Player2Capitol" for player 2. If none matches, the selection is unchanged.
    /// </summary>
    public void SelectPlayerCapitol(int playerNum)
    {
        for (int x = 0; x < 15; x++)
        {
            for (int y = 0; y < 15; y++)
            {
                if (gameMapTerrainSquares[x,y].TerrainTypeSource.ID == "Player" + playerNum.ToString() + "Capitol")
                {
                    SelectCell(x, y);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Slides the info card when the selection changes, and uses the longer form when an empty
    /// square is re-selected. Re-selecting a square that holds a unit does nothing.
    /// </summary>
    public void SelectCell(int x, int y)
    {
        int oldX = _selectedSquareX;
        int oldY = _selectedSquareY;

        _selectedSquareX = x;
        _selectedSquareY = y;
        if ((oldX != _selectedSquareX) || (oldY != _selectedSquareY))
        {   _myGameInProgress.MyStatusArea.BeginNewInfoCardSlide(oldX, oldY);
        }
        else if (_myGameInProgress.MyGameMap.gameMapUnits[oldX, oldY] == null)
        {   _myGameInProgress.MyStatusArea.BeginNewInfoCardSlide(oldX, oldY, false, null, false);
        }
    }

    /// <summary>
    /// Counts matching units of that player within the playable area.
    /// </summary>
    public int GetNumberOfUnitTypeOwnedByPlay(int playerNum, UnitType unitType)
    {
        int numUnitsAvaialble = 0;
        for (int x = 0; x < GameMap.NumCellsX; x++)
        {
            for (int y = 0; y < GameMap.NumCellsY; y++)
            {
                if ((gameMapUnits[x, y] != null) && (gameMapUnits[x, y].UnitType == unitType) && (gameMapUnits[x, y].PlayerNum == playerNum))
                {   numUnitsAvaialble++;
                }
            }
        }
        return numUnitsAvaialble;
    }
    /// <summary>
    /// Draws each current target's ability icon with the pulse alpha, which runs from 67 to 227; at
    /// 0.5 it is 147. If no icon was drawn, the pulse restarts at full.
    /// </summary>
    private void _drawValidTargetsForSquare(int mapCellX, int mapCellY)
    {
        Global.DrawingWrapper.SpriteBegin("AbilityIcons");

        int targetAlpha = (int)(67f + (160f * _iconFadePercent));
        bool drewAnActionAbility = false;

        for (int x = 0; x < GameMap.NumCellsX; x++)
        {
            for (int y = 0; y < GameMap.NumCellsY; y++)
            {
                if (_validActionAbilityLocations[x,y] == true)
                {
                    Global.DrawingWrapper.DrawSpriteTile(_actionAbilityForTargetSquare[x, y].ImageNum, 1f, GetTerrainSquareXCoordinateFromMapcoordinate(x), GetTerrainSquareYCoordinateFromMapcoordinate(y), Color.White.ToArgb(), targetAlpha);
                    drewAnActionAbility = true;
                }
            }
        }

        Global.DrawingWrapper.SpriteEnd();

        if (drewAnActionAbility == false)
        {   RestartIconPulseAtMax();
        }
    }

    /// <summary>
    /// Draws white 40-pixel boxes over reachable squares, with black 1-pixel edges where a side
    /// meets an unreachable square or the map edge. It adds single-pixel corners wherever the
    /// diagonal neighbour is unreachable.
    /// </summary>
    private void _drawValidMovementTargets()
    {
        if (_validMoveLocationsIsComputed == false)
        {
            ComputeValidMoveMap(_selectedSquareX, _selectedSquareY);
        }

        for (int xCoordinate = 0; xCoordinate < GameMap.NumCellsX; xCoordinate++)
        {
            for (int yCoordinate = 0; yCoordinate < GameMap.NumCellsY; yCoordinate++)
            {
                if (_validMoveLocations[xCoordinate, yCoordinate] == true)
                {
                    Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                 40, 40, Color.White.ToArgb(), 128);

                    // Each edge test checks the map limit first, so the neighbour index stays
                    // inside the array.
                    if ((yCoordinate == 0) || (_validMoveLocations[xCoordinate, yCoordinate - 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     40, 1, Color.Black.ToArgb(), 128);
                    }
                    if ((xCoordinate == GameMap.NumCellsX - 1) || (_validMoveLocations[xCoordinate + 1, yCoordinate] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate + 1) - 1, GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     1, 40, Color.Black.ToArgb(), 128);
                    }
                    if ((yCoordinate == GameMap.NumCellsY - 1) || (_validMoveLocations[xCoordinate, yCoordinate + 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate + 1) - 1,
                                                     40, 1, Color.Black.ToArgb(), 128);
                    }
                    if ((xCoordinate == 0) || (_validMoveLocations[xCoordinate - 1, yCoordinate] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     1, 40, Color.Black.ToArgb(), 128);
                    }


                    //Corners - the sides were handled before.  This makes the area look all smooth and awesome
                    //*-* = * 1 *
                    //| |   2 * 3
                    //*-*   * 4 *
                    if ((xCoordinate < NumCellsX - 1) && (yCoordinate > 0) && (_validMoveLocations[xCoordinate + 1, yCoordinate - 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate + 1) - 1, GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     1, 1, Color.Black.ToArgb(), 128);
                    }
                    if ((xCoordinate < NumCellsX - 1) && (yCoordinate < NumCellsY - 1) && (_validMoveLocations[xCoordinate + 1, yCoordinate + 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate + 1) - 1, GameMap.GetYMapLocationForMapCell(yCoordinate + 1) - 1,
                                                     1, 1, Color.Black.ToArgb(), 128);
                    }
                    if ((xCoordinate > 0) && (yCoordinate < NumCellsY - 1) && (_validMoveLocations[xCoordinate - 1, yCoordinate + 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate + 1) - 1,
                                                     1, 1, Color.Black.ToArgb(), 128);
                    }
                    if ((xCoordinate > 0) && (yCoordinate > 0) && (_validMoveLocations[xCoordinate - 1, yCoordinate - 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     1, 1, Color.Black.ToArgb(), 128);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws one cell of the path arrow and recurses to the next. path[counter-1] is the step that
    /// entered this cell and path[counter] the step leaving it, and the pair picks a straight or
    /// turning segment. Each recursion gets its own copy of the path, and the -1 terminator ends it
    /// with an arrowhead.
    /// </summary>
    private void _crawlMovementPath(int[] path, int counter, int x, int y)
    {
        int spriteToUse = 0;
        if (path[counter] > -1)
        {
            // A pair of opposite directions leaves tile 0, and the search never produces an
            // immediate reversal.
            switch (path[counter - 1])      //Draw THIS square's "from" half
            {
                case 0:                     //came from north
                    switch (path[counter])
                    {
                        case 0:             //going north
                            spriteToUse = 13;
                            break;
                        case 1:             //going east
                            spriteToUse = 9;
                            break;
                        case 2:             //going south
                            break;
                        case 3:             //going west
                            spriteToUse = 10;
                            break;
                    }
                    break;
                case 1:                     //came from east
                    switch (path[counter])
                    {
                        case 0:             //going north
                            spriteToUse = 11;
                            break;
                        case 1:             //going east
                            spriteToUse = 12;
                            break;
                        case 2:             //going south
                            spriteToUse = 10;
                            break;
                        case 3:             //going west
                            break;
                    }
                    break;

                case 2:                //came from south
                    switch (path[counter])
                    {
                        case 0:             //going north
                            break;
                        case 1:             //going east
                            spriteToUse = 8;
                            break;
                        case 2:             //going south
                            spriteToUse = 13;
                            break;
                        case 3:             //going west
                            spriteToUse = 11;
                            break;
                    }
                    break;
                case 3:                     //came from west
                    switch (path[counter])
                    {
                        case 0:             //going north
                            spriteToUse = 8;
                            break;
                        case 1:             //going east
                            break;
                        case 2:             //going south
                            spriteToUse = 9;
                            break;
                        case 3:             //going west
                            spriteToUse = 12;
                            break;
                    }
                    break;
            }

            Global.DrawingWrapper.DrawSpriteTile(spriteToUse, 1f,
                                    GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y), Color.White.ToArgb(), 225);

            //Draw next square lines
            switch (path[counter])
            {
                case 0:                     //North
                    _crawlMovementPath((int[])path.Clone(), counter + 1, x, y - 1);
                    break;
                case 1:                     //East
                    _crawlMovementPath((int[])path.Clone(), counter + 1, x + 1, y);
                    break;
                case 2:                     //South
                    _crawlMovementPath((int[])path.Clone(), counter + 1, x, y + 1);
                    break;
                case 3:                     //West
                    _crawlMovementPath((int[])path.Clone(), counter + 1, x - 1, y);
                    break;
            }
        }
        else
        {   //End of the line, draw the arrow
            // The arrowhead tile depends only on the direction of the final step.
            switch (path[counter - 1])
            {
                case 0:                     //Came from North
                    spriteToUse = 6;        //Point South
                    break;
                case 1:                     //Came from East
                    spriteToUse = 7;        //Point West
                    break;
                case 2:                     //Came from South
                    spriteToUse = 4;        //Point North
                    break;
                case 3:                     //Came from West
                    spriteToUse = 5;        //Point East
                    break;
            }
            Global.DrawingWrapper.DrawSpriteTile(spriteToUse, 1f, GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y));
        }
    }

    /// <summary>
    /// Does nothing for a null path (the start square) or one with no steps. Otherwise the start
    /// square uses the first direction code directly as its tile, and crawling begins at the
    /// neighbour with counter 1. The caller opens and closes the MovementArrows sprite batch.
    /// </summary>
    private void _drawMovementPathFromPath(int[] path)
    {
        //Draw this square's "from" half
        if ((path != null) && (path[0] > -1))
        {
            int spriteToUse = path[0];
            Global.DrawingWrapper.DrawSpriteTile(spriteToUse, 1f,
                                    GetXMapLocationForMapCell(_selectedSquareX), GetYMapLocationForMapCell(_selectedSquareY), Color.White.ToArgb(), 225);



            //Draw next square lines
            switch (path[0])
            {
                case 0:                     //North
                    _crawlMovementPath((int[])path.Clone(), 1, _selectedSquareX, _selectedSquareY - 1);
                    break;
                case 1:                     //East
                    _crawlMovementPath((int[])path.Clone(), 1, _selectedSquareX + 1, _selectedSquareY);
                    break;
                case 2:                     //South
                    _crawlMovementPath((int[])path.Clone(), 1, _selectedSquareX, _selectedSquareY + 1);
                    break;
                case 3:                     //West
                    _crawlMovementPath((int[])path.Clone(), 1, _selectedSquareX - 1, _selectedSquareY);
                    break;
            }
        }
    }


    /// <summary>
    /// Uses the scroll-aware display position, and the idle frame as the tile.
    /// </summary>
    private void _drawSelectedSqaureFrame()
    {
        Global.DrawingWrapper.SpriteBegin("SelectedTile");

        Global.DrawingWrapper.DrawSpriteTile(GameInProgress.ThisGame.IdleFrame, 1f, GetDisplayLocationForCellX(_selectedSquareX),
                    GetDisplayLocationForCellY(_selectedSquareY));

        Global.DrawingWrapper.SpriteEnd();
    }

    /// <summary>
    /// Walks rings at each grid distance from MinRange to MaxRange around unitLocation. The four
    /// quadrant blocks each cover range cells of a ring, so all 4*range cells are visited once.
    /// Range 1 checks the squares north, east, south and west, and range 2 covers 8 cells. Range 0
    /// visits no cells because the inner loop does not run.
    /// </summary>
    private static bool _lookForValidAbilityTargets(Unit unit, Ability ability, int unitLocationX, int unitLocationY, bool includeSelf, ref bool[,] validActionAbilityLocations, ref Ability[,] actionAbilityForTargetSquare, Unit[,] gameMapOfUnits)
    {
        bool anyTargetFound = false;

        int lookX = unitLocationX;
        int lookY = unitLocationY;

        int range;

        for (range = ability.MinRange; range <= ability.MaxRange; range++)
        {
            if ((includeSelf == true) || (range != 0))
            {
                for (int currRangeSpace = 0; currRangeSpace < range; currRangeSpace++)
                {
                    //Quadrant I
                    if ((((lookX + currRangeSpace) < GameMap.NumCellsX) && ((lookY - (range - currRangeSpace)) >= 0)) &&
                        (gameMapOfUnits[lookX + currRangeSpace, lookY - (range - currRangeSpace)] != null) &&
                        ((unit.HasAbilityComponent("CannotUseActionAbility") == false) || (range == 0)) &&
                        ((unit.HasAbilityComponent("CannotTargetEnemy") == false) || (gameMapOfUnits[lookX + currRangeSpace, lookY - (range - currRangeSpace)].PlayerNum == unit.PlayerNum)) &&
                        (((ability.TargetsEnemies == true) && (gameMapOfUnits[lookX + currRangeSpace, lookY - (range - currRangeSpace)].PlayerNum != unit.PlayerNum)) ||
                         ((ability.TargetsAllies == true) && (gameMapOfUnits[lookX + currRangeSpace, lookY - (range - currRangeSpace)].PlayerNum == unit.PlayerNum))) &&
                        (gameMapOfUnits[lookX + currRangeSpace, lookY - (range - currRangeSpace)].Equals(unit) == false))
                    {
                        // A square qualifies when it is on the map and holds a unit other than the
                        // user. The user must be free to use actions, a CannotTargetEnemy user may
                        // target only its own player's units, and the ability must target that
                        // unit's side. With range 2 this quadrant checks offsets (0,-2) then
                        // (1,-1).
                        validActionAbilityLocations[lookX + currRangeSpace, lookY - (range - currRangeSpace)] = true;
                        actionAbilityForTargetSquare[lookX + currRangeSpace, lookY - (range - currRangeSpace)] = ability;
                        anyTargetFound = true;
                    }

                    //Quadrant II
                    if ((((lookX + (range - currRangeSpace)) < GameMap.NumCellsX) && ((lookY + currRangeSpace) < GameMap.NumCellsY)) &&
                        (gameMapOfUnits[lookX + (range - currRangeSpace), lookY + currRangeSpace] != null) &&
                        ((unit.HasAbilityComponent("CannotUseActionAbility") == false) || (range == 0)) &&
                        ((unit.HasAbilityComponent("CannotTargetEnemy") == false) || (gameMapOfUnits[lookX + (range - currRangeSpace), lookY + currRangeSpace].PlayerNum == unit.PlayerNum)) &&
                        (((ability.TargetsEnemies == true) && (gameMapOfUnits[lookX + (range - currRangeSpace), lookY + currRangeSpace].PlayerNum != unit.PlayerNum)) ||
                         ((ability.TargetsAllies == true) && (gameMapOfUnits[lookX + (range - currRangeSpace), lookY + currRangeSpace].PlayerNum == unit.PlayerNum))) &&
                        (gameMapOfUnits[lookX + (range - currRangeSpace), lookY + currRangeSpace].Equals(unit) == false))
                    {
                        // With range 2 this quadrant checks offsets (2,0) then (1,1).
                        validActionAbilityLocations[lookX + (range - currRangeSpace), lookY + currRangeSpace] = true;
                        actionAbilityForTargetSquare[lookX + (range - currRangeSpace), lookY + currRangeSpace] = ability;
                        anyTargetFound = true;
                    }

                    //Quadrant III
                    if ((((lookX - currRangeSpace) >= 0) && ((lookY + (range - currRangeSpace)) < GameMap.NumCellsY)) &&
                        (gameMapOfUnits[lookX - currRangeSpace, lookY + (range - currRangeSpace)] != null) &&
                        ((unit.HasAbilityComponent("CannotUseActionAbility") == false) || (range == 0)) &&
                        ((unit.HasAbilityComponent("CannotTargetEnemy") == false) || (gameMapOfUnits[lookX - currRangeSpace, lookY + (range - currRangeSpace)].PlayerNum == unit.PlayerNum)) &&
                        (((ability.TargetsEnemies == true) && (gameMapOfUnits[lookX - currRangeSpace, lookY + (range - currRangeSpace)].PlayerNum != unit.PlayerNum)) ||
                         ((ability.TargetsAllies == true) && (gameMapOfUnits[lookX - currRangeSpace, lookY + (range - currRangeSpace)].PlayerNum == unit.PlayerNum))) &&
                        (gameMapOfUnits[lookX - currRangeSpace, lookY + (range - currRangeSpace)].Equals(unit) == false))
                    {
                        // With range 2 this quadrant checks offsets (0,2) then (-1,1).
                        validActionAbilityLocations[lookX - currRangeSpace, lookY + (range - currRangeSpace)] = true;
                        actionAbilityForTargetSquare[lookX - currRangeSpace, lookY + (range - currRangeSpace)] = ability;
                        anyTargetFound = true;
                    }

                    //Quadrant IV
                    if ((((lookX - (range - currRangeSpace)) >= 0) && ((lookY - currRangeSpace) >= 0)) &&
                        (gameMapOfUnits[lookX - (range - currRangeSpace), lookY - currRangeSpace] != null) && 
                        ((unit.HasAbilityComponent("CannotUseActionAbility") == false) || (range == 0)) &&
                        ((unit.HasAbilityComponent("CannotTargetEnemy") == false) || (gameMapOfUnits[lookX - (range - currRangeSpace), lookY - currRangeSpace].PlayerNum == unit.PlayerNum)) &&
                        (((ability.TargetsEnemies == true) && (gameMapOfUnits[lookX - (range - currRangeSpace), lookY - currRangeSpace].PlayerNum != unit.PlayerNum)) ||
                         ((ability.TargetsAllies == true) && (gameMapOfUnits[lookX - (range - currRangeSpace), lookY - currRangeSpace].PlayerNum == unit.PlayerNum))) &&
                        (gameMapOfUnits[lookX - (range - currRangeSpace), lookY - currRangeSpace].Equals(unit) == false))
                    {
                        // With range 2 this quadrant checks offsets (-2,0) then (-1,-1).
                        validActionAbilityLocations[lookX - (range - currRangeSpace), lookY - currRangeSpace] = true;
                        actionAbilityForTargetSquare[lookX - (range - currRangeSpace), lookY - currRangeSpace] = ability;
                        anyTargetFound = true;
                    }
                }
            }
        }

        // True if this ability marked any square.
        return anyTargetFound;
    }

    /// <summary>
    /// Draws terrain tiles in map pixels, then a crown on each square whose terrain name ends in
    /// "capitol" in any letter case and is longer than 7 characters. A name of exactly "Capitol"
    /// therefore gets no crown.
    /// </summary>
    private void _drawTerrainSquaresToMap()
    {
        Global.DrawingWrapper.SpriteBegin("TerrainSquares");
        for (int x = 0; x < NumCellsX; x++)
        {
            for (int y = 0; y < NumCellsY; y++)
            {
                gameMapTerrainSquares[x, y].DrawTerrainTile(GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y));
            }
        }
        Global.DrawingWrapper.SpriteEnd();

        //Crowns on the capitols
        Global.DrawingWrapper.SpriteBegin("Crown");
        for (int x = 0; x < NumCellsX; x++)
        {
            for (int y = 0; y < NumCellsY; y++)
            {
                if (gameMapTerrainSquares[x,y].TerrainType.Name.Length > 7 && gameMapTerrainSquares[x,y].TerrainType.Name.Substring(gameMapTerrainSquares[x,y].TerrainType.Name.Length - 7, 7).ToLower() == "capitol")
                {   Global.DrawingWrapper.DrawSprite(1f, 0f, GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y));
                }
            }
        }
        Global.DrawingWrapper.SpriteEnd();
    }

    /// <summary>
    /// Draws a pole on every ownable square, then flags batched by owner index from 0 through
    /// PlayerCount inclusive, one sprite sheet per index. A square owned by an index outside that
    /// range gets a pole but no flag.
    /// </summary>
    private void _drawFlagsToMap()
    {
        Global.DrawingWrapper.SpriteBegin("FlagPole");

        for (int x = 0; x < NumCellsX; x++)
        {
            for (int y = 0; y < NumCellsY; y++)
            {
                if (gameMapTerrainSquares[x, y].TerrainType.CanBeOwned == true)
                {   Global.DrawingWrapper.DrawSpriteTile(0, 1f, GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y));
                }
            }
        }
        Global.DrawingWrapper.SpriteEnd();


        for (int i = 0; i <= Player.PlayerCount(); i++)
        {
            Global.DrawingWrapper.SpriteBegin("Flag_Player" + i);
            for (int x = 0; x < NumCellsX; x++)
            {
                for (int y = 0; y < NumCellsY; y++)
                {
                    if ((gameMapTerrainSquares[x, y].TerrainType.CanBeOwned == true) && (gameMapTerrainSquares[x, y].OwningPlayer == i))
                    {   gameMapTerrainSquares[x, y].DrawOwnerFlag(GetXMapLocationForMapCell(x), GetYMapLocationForMapCell(y));
                    }
                }
            }

            Global.DrawingWrapper.SpriteEnd();
        }
    }

    /// <summary>
    /// Same outline as _drawValidMovementTargets with the caller's colour and alpha, but without
    /// corner pixels. Right and bottom edges are drawn at the neighbouring cell's first pixel.
    /// </summary>
    private void _drawMovementMap(bool[,] validMoveLocations, System.Drawing.Color overlayColor, int alpha)
    {
        for (int xCoordinate = 0; xCoordinate < GameMap.NumCellsX; xCoordinate++)
        {
            for (int yCoordinate = 0; yCoordinate < GameMap.NumCellsY; yCoordinate++)
            {
                if (validMoveLocations[xCoordinate, yCoordinate] == true)
                {
                    Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                 40, 40, overlayColor.ToArgb(), alpha);

                    if ((yCoordinate == 0) || (validMoveLocations[xCoordinate, yCoordinate - 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     40, 1, Color.Black.ToArgb(), 128);                 
                    }
                    if ((xCoordinate == GameMap.NumCellsX - 1) || (validMoveLocations[xCoordinate + 1, yCoordinate] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate + 1), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     1, 40, Color.Black.ToArgb(), 128);
                    }
                    if ((yCoordinate == GameMap.NumCellsY - 1) || (validMoveLocations[xCoordinate, yCoordinate + 1] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate + 1),
                                                     40, 1, Color.Black.ToArgb(), 128);
                    }
                    if ((xCoordinate == 0) || (validMoveLocations[xCoordinate - 1, yCoordinate] == false))
                    {
                        Global.DrawingWrapper.DrawBox(GameMap.GetXMapLocationForMapCell(xCoordinate), GameMap.GetYMapLocationForMapCell(yCoordinate),
                                                     1, 40, Color.Black.ToArgb(), 128);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True where the unit could reach a square with units ignored but cannot with units blocking,
    /// meaning squares cut off only by other units. The caller passes the blocked map as
    /// reachableMovementMap and the unit-free map as fullMovementMap.
    /// </summary>
    private bool[,] _createUnreachableMovementMap(bool[,] reachableMovementMap, bool[,] fullMovementMap)
    {
        bool[,] unreachableMoveMap = new bool[GameMap.NumCellsX, GameMap.NumCellsY];

        for (int xCoordinate = 0; xCoordinate < GameMap.NumCellsX; xCoordinate++)
        {
            for (int yCoordinate = 0; yCoordinate < GameMap.NumCellsY; yCoordinate++)
            {
                if (fullMovementMap[xCoordinate, yCoordinate] == true)
                {   //This is a possible move
                    if (reachableMovementMap[xCoordinate, yCoordinate] == true)
                    {   unreachableMoveMap[xCoordinate, yCoordinate] = false;
                    }
                    else
                    {   unreachableMoveMap[xCoordinate, yCoordinate] = true;
                    }
                }
                else
                {   //can't reach this spot no matter how hard we try
                    unreachableMoveMap[xCoordinate, yCoordinate] = false;
                }
            }
        }

        return unreachableMoveMap;
    }

    //This is called during draw, so use the same color each frame for the reachable map
    private void _drawRightClickMovementMapForUnit()
    {
        // Fills the main cache for this unit only when it is not marked computed, so this overlay
        // shares that cache and its flag with MoveUnit mode.
        if (_validMoveLocationsIsComputed == false)
        {   this.ComputeValidMoveMap(_unitToShowRightClickMoveMapFor.XLocation, _unitToShowRightClickMoveMapFor.YLocation);
        }

        if (_validMoveLocationsForRightClickIsComputed == false)
        {
            ComputeValidMoveMapForRightClick(_unitToShowRightClickMoveMapFor.XLocation, _unitToShowRightClickMoveMapFor.YLocation);
        }

        bool[,] _unreachableMovement = _createUnreachableMovementMap(_validMoveLocations, _validMoveLocationsForRightClick);

        // Shows reachable squares in white and squares blocked only by units in a reddish tint,
        // both at alpha 127.
        _drawMovementMap(_validMoveLocations, Color.White, 127);
        _drawMovementMap(_unreachableMovement, Color.FromArgb(255, 127, 127), 127); 
    }
    #endregion block
}
