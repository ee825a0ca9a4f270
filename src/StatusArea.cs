/*
 * Draws the status panel and remembers the previous selection for info card slide animations. The
 * BeginNewInfoCardSlide overloads record the old cell, its unit, whether it showed the buy button,
 * and how far the previous slide had progressed. They then restart the slide clock, and these
 * values are exposed through read-only properties.
 */
using System;
using System.Drawing;
using LOL;

public class StatusArea
{
    private int x = 0;
    private int y = 0;
    private GameInProgress _myGameInProgress = null;
    private int _lastSelectedX = 0;
    private int _lastSelectedY = 0;
    private Unit _lastSelectedUnit = null;
    private bool _lastSelectedUnitWasBuyButton = false;
    private bool _slideTerrainCardOnly = false;
    private DateTime _cardSwapStartTime;
    private float _lastCardSlidePercent;

    public DateTime CardSwapStartTime { get { return _cardSwapStartTime; } }
    public float LastCardSlidePercent { get { return _lastCardSlidePercent; } }
    public int LastSelectedX { get { return _lastSelectedX; } }
    public int LastSelectedY { get { return _lastSelectedY; } }
    public Unit LastSelectedUnit { get { return _lastSelectedUnit; } }
    public bool LastSelectedUnitWasBuyButton { get { return _lastSelectedUnitWasBuyButton; } }
    public bool SlideTerrainCardOnly { get { return _slideTerrainCardOnly; } }

    public StatusArea(GameInProgress myGameInProgress)
    {
        _myGameInProgress = myGameInProgress;
        Unit.InitializeUnitInfo(myGameInProgress, 152, 200, 233);
        TerrainSquare.InitializeTerrainInfo(myGameInProgress, 387, 200, 172);
    }

    public void BeginNewInfoCardSlide(int oldX, int oldY, bool lastSelectedUnitWasBuyButton, Unit lastSelectedUnit, bool slideTerrainCardOnly) {
        _lastSelectedX = oldX;
        _lastSelectedY = oldY;
        _lastSelectedUnitWasBuyButton = lastSelectedUnitWasBuyButton;
        _lastSelectedUnit = lastSelectedUnit;
        TimeSpan elapsedTime = DateTime.Now - _cardSwapStartTime;
        // Measures the progress of the interrupted slide at 250 ms per slide: a new slide 100 ms
        // after the last one gives 0.4, capped at 1. On the first call the start time is the
        // DateTime default, so the value clamps to 1. This step must run before the start time is
        // reset.
        _lastCardSlidePercent = (float)elapsedTime.TotalMilliseconds / 250f;
        if (_lastCardSlidePercent > 1f) { _lastCardSlidePercent = 1f; }
        _cardSwapStartTime = DateTime.Now;
        _slideTerrainCardOnly = slideTerrainCardOnly;
    }

    /// <summary>
    /// After a move, the moving unit is passed in directly, the buy button is ruled out, and only
    /// the terrain card slides.
    /// </summary>
    public void BeginNewInfoCardSlideAfterUnitMovement(int oldX, int oldY, Unit unitMoving) {
        this.BeginNewInfoCardSlide(oldX, oldY, false, unitMoving, true);
    }

    public void BeginNewInfoCardSlide(int oldX, int oldY) {
        Unit lastSelectedUnit = GameInProgress.ThisGame.MyGameMap.gameMapUnits[oldX, oldY];
        bool lastSelectedUnitWasBuyButton;
        // The old cell counts as the buy button when it has no unit, belongs to the player whose
        // turn it is, and that player is local.
        if (GameInProgress.ThisGame.MyGameMap.gameMapUnits[oldX, oldY] == null && 
            GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[oldX, oldY].OwningPlayer == GameInProgress.ThisGame.PlayersTurn &&
            GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local) {
            lastSelectedUnitWasBuyButton = true;
        }
        else { lastSelectedUnitWasBuyButton = false; }
        this.BeginNewInfoCardSlide(oldX, oldY, lastSelectedUnitWasBuyButton, lastSelectedUnit, false);
    }

    public void DrawStatusArea() {
        Global.DrawingWrapper.SpriteBegin("StatusAreaBackground");
        Global.DrawingWrapper.DrawSprite(1f, 0f, 600, 0, Color.White);
        Global.DrawingWrapper.SpriteEnd();

        Player.DrawPlayerInfo();
        Unit.DrawUnitInfo();
        TerrainSquare.DrawTerrainInfo();
    }
}
