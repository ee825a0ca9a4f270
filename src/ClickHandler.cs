/*
 * Maps named screen rectangles to action names and hit-tests mouse positions against them.
 * InitializeClickHandlers fills the static click table and then the hover table; HandleClick,
 * HandleHover and HandleNoClick each leave CurrentClick holding either a copy of the matching
 * handler or the shared empty handler. Entries with the rectangle (-2,-2)-(-1,-1) can never match
 * a point, so they are reached only by their key.
 */
using System;
using System.Collections;

public class ClickHandler
{
    public string ActionName
    {
        get
        {
            return _actionName;
        }
        set
        {
            _actionName = value;
        }
    }
    public bool OwnsClick
    {
        get
        {
            return _ownsClick;
        }
    }
    public bool OnLeftClick
    {
        get
        {
            return _onLeftClick;
        }
    }

    #region Variables and Initialization

    /// <summary>
    /// Both tables are null until the Initialize methods run, so a hit test before then throws
    /// NullReferenceException when enumerating the keys.
    /// </summary>
    public static Hashtable Handlers;
    public static Hashtable HoverHandlers;
    /// <summary>
    /// Either the shared empty handler or a MemberwiseClone of the last match, so setting its
    /// ActionName leaves the registered entry unchanged.
    /// </summary>
    public static ClickHandler CurrentClick;
    private static ClickHandler _nullClick;

    private int _x1 = 0;
    private int _y1 = 0;
    private int _x2 = 0;
    private int _y2 = 0;
    private string _actionName = "";
    private bool _ownsClick = false;
    private bool _onLeftClick = false;

    /// <summary>
    /// The corners are exclusive bounds for hit tests; ownsClick is only stored and exposed through
    /// OwnsClick.
    /// </summary>
    public ClickHandler(int x1, int y1, int x2, int y2, string actionName, bool ownsClick, bool onLeftClick)
    {
        _x1 = x1;
        _y1 = y1;
        _x2 = x2;
        _y2 = y2;
        _actionName = actionName;
        _ownsClick = ownsClick;
        _onLeftClick = onLeftClick;
    }

    public static void InitializeClickHandlers()
    {
        // Creates fresh tables, so calling this again does not trigger Hashtable.Add's
        // duplicate-key exception.
        Handlers = new Hashtable();
        _nullClick = new ClickHandler(0, 0, 0, 0, "", false, false);

        // Main Map cell left clicks
        Handlers.Add("MainMapCellLeftClick", new ClickHandler(0, 0, 600, 600, "MainMapCellLeftClick", true, true));

        // Buy a unit with a nonzero (single digit) number in the left click events
        Handlers.Add("BuyUnitEvent", new ClickHandler(600, 152, 800, 385, "BuyUnitEvent", true, true));
        // Hit tests use strict comparisons, and no integer x satisfies x > -2 and x < -1, so this
        // placeholder rectangle never matches a click.
        Handlers.Add("ShowMovementMapForUnit", new ClickHandler(-2, -2, -1, -1, "ShowMovementMapForUnit", true, false));

        // Main Map cell right clicks
        Handlers.Add("MainMapCellRightClick", new ClickHandler(0, 0, 600, 600, "MainMapCellRightClick", true, false));

        // BuyMenu item info preview
        Handlers.Add("BuyMenuPreview", new ClickHandler(600, 387, 800, 559, "BuyMenuPreview", true, false));

        // Unit left click fade all
        Handlers.Add("MakeUnitsTransparent", new ClickHandler(-2, -2, -1, -1, "MakeUnitsTransparent", true, true));

        // End turn left click
        Handlers.Add("EndTurnLeftClick", new ClickHandler(-2, -2, -1, -1, "EndTurnLeftClick", true, true));

        // Wait for endturn confirmation during left click
        Handlers.Add("WaitForEndTurnConfirmation", new ClickHandler(-2, -2, -1, -1, "WaitForEndTurnConfirmation", true, true));
        
        Handlers.Add("ObserveUnitInMotion", new ClickHandler(-2, -2, -1, -1, "ObserveUnitInMotion", true, true));
        Handlers.Add("UnitInMotion", new ClickHandler(-2, -2, -1, -1, "UnitInMotion", true, true));

        // Show battle animation during left click
        Handlers.Add("ShowBattleAnimation", new ClickHandler(-2, -2, -1, -1, "ShowBattleAnimation", true, true));

        // Select action target
        Handlers.Add("SelectActionTarget", new ClickHandler(-2, -2, -1, -1, "SelectActionTarget", true, true));

        // Move unit
        Handlers.Add("MoveUnit", new ClickHandler(-2, -2, -1, -1, "MoveUnit", true, true));

        // Finish buy unit
        Handlers.Add("FinishedBuyingUnit", new ClickHandler(-2, -2, -1, -1, "FinishedBuyingUnit", true, true));

        // The character (Mushroom, in this case) is speaking
        Handlers.Add("CharacterSpeech", new ClickHandler(-2, -2, -1, -1, "CharacterSpeech", true, true));

        // concede confirm
        Handlers.Add("ShowConcedeConfirm", new ClickHandler(-2, -2, -1, -1, "ShowConcedeConfirm", true, true));

        // ShowEndTurnConfirmWidget
        Handlers.Add("ShowEndTurnConfirm", new ClickHandler(-2, -2, -1, -1, "ShowEndTurnConfirm", true, true));

        // Show save game popup
        Handlers.Add("ShowSaveGamePopup", new ClickHandler(-2, -2, -1, -1, "ShowSaveGamePopup", true, true));

        // Bring up profile after options dialog
        Handlers.Add("ShowOptionsPopup", new ClickHandler(-2, -2, -1, -1, "ShowOptionsPopup", true, true));

        // Undo Last Action
        Handlers.Add("UndoLastActionFlashUp", new ClickHandler(-2, -2, -1, -1, "UndoLastActionFlashUp", true, true));
        Handlers.Add("UndoLastActionFlashDown", new ClickHandler(-2, -2, -1, -1, "UndoLastActionFlashDown", true, true));

        // AI Action Delay
        Handlers.Add("AIActionDelay", new ClickHandler(-2, -2, -1, -1, "AIActionDelay", true, true));

        // Benign click to satisfy game screen state when zoom map is done
        Handlers.Add("BenignClickOwner", new ClickHandler(-2, -2, -1, -1, "BenignClickOwner", true, true));

        // Full unit info screen load
        Handlers.Add("FullUnitInfo", new ClickHandler(-2, -2, -1, -1, "FullUnitInfo", true, true));

        // Initialize Hover Handlers
        InitializeHoverHandlers();
    }

    /// <summary>
    /// The hover regions lie in the right-hand panel and do not overlap one another, so Hashtable's
    /// unordered enumeration cannot change which one matches.
    /// </summary>
    public static void InitializeHoverHandlers()
    {
        HoverHandlers = new Hashtable();

        // Unit stat info bubbleup
        HoverHandlers.Add("ViewUnitStatInfo", new ClickHandler(613, 188, 668, 288, "ViewUnitStatInfo", false, false));

        // Unit ability info bubbleup
        HoverHandlers.Add("ViewAbilityInfo", new ClickHandler(613, 292, 794, 373, "ViewAbilityInfo", false, false));

        // Terrain ability info widget
        HoverHandlers.Add("ViewTerrainAbilityInfo", new ClickHandler(705, 505, 786, 545, "ViewTerrainAbilityInfo", false, false));

        // Terrain stat info bubbleup
        HoverHandlers.Add("ViewTerrainStatInfo", new ClickHandler(613, 424, 697, 544, "ViewTerrainStatInfo", false, false));
        
    }
#endregion

    #region Methods

    /// <summary>
    /// Returns the name of the first hover region strictly containing the point, or an empty
    /// string; a point on an edge, such as x = 613 for ViewUnitStatInfo, misses. CurrentClick is
    /// set as a side effect either way.
    /// </summary>
    public static string HandleHover(int x, int y)
    {
        ClickHandler c = null;
        foreach (string key in HoverHandlers.Keys)
        {
            c = (ClickHandler)HoverHandlers[key];
            if (x > c._x1 && y > c._y1 && x < c._x2 && y < c._y2)
            {
                CurrentClick = (ClickHandler)c.MemberwiseClone();
                return c._actionName;
            }
        }
        CurrentClick = _nullClick;
        return "";
    }

    /// <summary>
    /// Like HandleHover, but the entry's button flag must also equal onLeftClick. The map regions
    /// need x &lt; 600 and the buy panel regions x &gt; 600, so x = 600 matches nothing and each
    /// point matches at most one region per button.
    /// </summary>
    public static string HandleClick(int x, int y, bool onLeftClick)
    {
        ClickHandler c = null;
        foreach (string key in Handlers.Keys)
        {
            c = (ClickHandler)Handlers[key];
            if (x > c._x1 && y > c._y1 && x < c._x2 && y < c._y2 && onLeftClick == c._onLeftClick)
            {
                CurrentClick = (ClickHandler)c.MemberwiseClone();
                return c._actionName;
            }
        }
        CurrentClick = _nullClick;
        return "";
    }

    /// <summary>
    /// Resets CurrentClick to the empty handler when no button is pressed.
    /// </summary>
    public static void HandleNoClick()
    {
        CurrentClick = _nullClick;
    }

    #endregion

}
