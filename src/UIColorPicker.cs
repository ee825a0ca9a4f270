/*
 * Shows one colour from a fixed array between a left and a right arrow sprite and lets the user
 * step through the array by clicking the arrows. ProcessMouse is called each update: it hit-tests
 * both arrows, advances a hover fade level for each and calls ChoosePreviousItem or ChooseNextItem
 * on a fresh left click. Draw later renders those levels as sprite alpha around a framed swatch of
 * the current colour. The current index is the only selection state; each change path wraps it
 * within the array and raises OnChange after the lock is released.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

public class UIColorPicker : UIControl
{
    #region "Events"
    /// <summary>
    /// The flag is true only when the change came from ChooseNextItem; ChoosePreviousItem and
    /// ChooseItem both pass false, so handlers cannot tell a backward step from a direct pick.
    /// </summary>
    public delegate void ChangeEventHandler(bool selectedNextItem);
    public event ChangeEventHandler OnChange;
    #endregion
    #region "Public Methods"
    /// <summary>
    /// Reads the array at the current index without locking; an out-of-range startingIndex from the
    /// constructor first surfaces here or in Draw as an IndexOutOfRangeException.
    /// </summary>
    public Color ChosenColor
    {
        get
        {
            return _choices[_currentChoice];
        }
    }
    /// <summary>
    /// Arrows and control height are fixed at 20 pixels, so the whole control spans 40 + colorWidth
    /// horizontally. choices and startingIndex are stored as given with no range check, and the
    /// array reference is kept, not copied.
    /// </summary>
    public UIColorPicker(UIControlContainer uiControlContainer, int xLocation, int yLocation,
        int colorWidth, Color[] choices, int startingIndex)
    {
        this._uiControlContainer = uiControlContainer;
        this._xLocation = xLocation;
        this._yLocation = yLocation;
        this._arrowWidth = 20;
        this._colorWidth = colorWidth;
        this._height = 20;
        this._choices = choices;
        this._currentChoice = startingIndex;
    }

    public override void Draw()
    {
        lock (this)
        {
            // Tiles 0 and 1 are used for the left and right arrows when enabled, 4 and 5 when
            // disabled; the hover overlay is the base tile plus 2 and is drawn only when enabled.
            int newState = 0;
            if (this._isEnabled == true)
            {
                newState = 0;
            }
            else
            {
                newState = 4;
            }

            // left arrow (normal then hover)
            Global.DrawingWrapper.SpriteBegin("PickerArrows");
            Global.DrawingWrapper.DrawSpriteTile(newState, 1.0f, _xLocation, _yLocation);
            Global.DrawingWrapper.SpriteEnd();
            if (this._isEnabled == true)
            {
                Global.DrawingWrapper.SpriteBegin("PickerArrows");
                // Overlay alpha is the hover level scaled to 0–255 and truncated, e.g. a level of
                // 0.4 gives 102, so the arrow brightens as ProcessMouse fades the level in.
                Global.DrawingWrapper.DrawSpriteTile(newState + 2, 1.0f, _xLocation, _yLocation,
                    Color.White.ToArgb(), (int)(255 * this._hoverPercentLeft));
                Global.DrawingWrapper.SpriteEnd();
            }

            // box
            Global.DrawingWrapper.DrawBox(this._xLocation + this._arrowWidth, this._yLocation,
                this._colorWidth, this._height, Color.Black);
            Global.DrawingWrapper.DrawBox(this._xLocation + this._arrowWidth + 1, this._yLocation + 1,
                this._colorWidth - 2, this._height - 2, this._choices[this._currentChoice]);

            if (this._isEnabled == true)
                newState = 1;
            else newState = 5;

            Global.DrawingWrapper.SpriteBegin("PickerArrows");
            // The right arrow starts where the colour box ends, at x + 20 + colorWidth.
            Global.DrawingWrapper.DrawSpriteTile(newState, 1.0f,
                this._xLocation + this._arrowWidth + this._colorWidth, this._yLocation);
            Global.DrawingWrapper.SpriteEnd();
            if (this._isEnabled == true)
            {
                Global.DrawingWrapper.SpriteBegin("PickerArrows");
                Global.DrawingWrapper.DrawSpriteTile(newState + 2, 1.0f,
                    this._xLocation + this._arrowWidth + this._colorWidth, this._yLocation,
                    Color.White.ToArgb(), (int)(255 * this._hoverPercentRight));
                Global.DrawingWrapper.SpriteEnd();
            }
        }







    }

    /// <summary>
    /// Steps forward and wraps past the last element back to 0, e.g. with 3 colours index 2 becomes
    /// 0. OnChange(true) is raised after the lock is released, so handlers run without holding it.
    /// </summary>
    public void ChooseNextItem()
    {
        lock (this)
        {
            this._currentChoice++;
            if (this._currentChoice > this._choices.GetUpperBound(0))
            {
                this._currentChoice = 0;
            }
        }

        _raiseOnChange(true);

    }

    /// <summary>
    /// Steps back and wraps from 0 to GetUpperBound(0), which is Length − 1, then raises
    /// OnChange(false) outside the lock.
    /// </summary>
    public void ChoosePreviousItem()
    {
        lock (this)
        {
            this._currentChoice--;
            if (this._currentChoice < 0)
            {
                this._currentChoice = this._choices.GetUpperBound(0);
            }
        }

        _raiseOnChange(false);
    }

    /// <summary>
    /// Searches forward from the entry after the current one, wrapping, until a colour equal to
    /// choice is found or the search returns to the start index. With [Red, Green, Blue] at index
    /// 0, choosing Blue stops at 2 and choosing Black comes back to 0, so a missing colour leaves
    /// the index unchanged. Color equality also compares whether a colour is named, so Color.Red
    /// does not match FromArgb(255, 0, 0). When raiseEvent is true OnChange(false) fires even if
    /// nothing moved.
    /// </summary>
    public void ChooseItem(Color choice, bool raiseEvent)
    {
        lock (this)
        {
            int i = this._currentChoice;
            this._currentChoice++;
            if (this._currentChoice > this._choices.GetUpperBound(0))
            {
                this._currentChoice = 0;
            }
            while (i != this._currentChoice && choice != this._choices[this._currentChoice])
            {
                this._currentChoice++;
                if (this._currentChoice > this._choices.GetUpperBound(0))
                {
                    this._currentChoice = 0;
                }
            }
        }

        if (raiseEvent == true)
            _raiseOnChange(false);
    }
    #endregion

    #region "Private methods"
    /// <summary>
    /// Skips the call when no handler is attached.
    /// </summary>
    private void _raiseOnChange(bool selectedNextItem)
    {
        if (this.OnChange != null)
        {
            this.OnChange(selectedNextItem);
        }
    }
    /// <summary>
    /// Strict comparisons exclude the edge pixels, so a point exactly on x, x + 20, y or y + 20
    /// counts as outside the left arrow.
    /// </summary>
    private bool _pointIsOverLeftArrow(System.Drawing.Point pointToCheck)
    {
        if (pointToCheck.X > this._xLocation && pointToCheck.X < this._xLocation + this._arrowWidth
            && pointToCheck.Y > this._yLocation && pointToCheck.Y < this._yLocation + this._height)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Covers the 20-pixel band after the colour box, between x + 20 + colorWidth and x + 40 +
    /// colorWidth, edges excluded.
    /// </summary>
    private bool _pointIsOverRightArrow(System.Drawing.Point pointToCheck)
    {
        if (pointToCheck.X > this._xLocation + this._arrowWidth + this._colorWidth
            && pointToCheck.X < this._xLocation + this._arrowWidth + this._arrowWidth + this._colorWidth
            && pointToCheck.Y > this._yLocation && pointToCheck.Y < this._yLocation + this._height)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    #endregion
    #region "Private vars"
    /// <summary>
    /// Index into _choices; each stepping method keeps it within 0 to Length − 1.
    /// </summary>
    private int _currentChoice = 0;
    private int _arrowWidth;
    private int _colorWidth;
    private int _height;
    private Color[] _choices;
    /// <summary>
    /// Hover levels between 0 and 1, advanced by ProcessMouse and read by Draw as overlay alpha.
    /// </summary>
    private double _hoverPercentLeft = 0;
    private double _hoverPercentRight = 0;
    #endregion

    /// <summary>
    /// While a popup covers the control nothing runs, so both hover levels stay frozen at their
    /// last values.
    /// </summary>
    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (this)
        {
            if (isUnderPopup == false)
            {
                if (_pointIsOverLeftArrow(mouse.Location) && this.IsEnabled == true)
                {
                    // The step is elapsed milliseconds × (1 / TimeToHoverFade) / 1000; with
                    // TimeToHoverFade 0.5 a 100 ms frame adds 0.2, so a full fade takes five such
                    // frames. The sum is capped at 1.
                    this._hoverPercentLeft += (this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds
                        * (1 / this.TimeToHoverFade) / 1000);
                    if (this._hoverPercentLeft > 1)
                        this._hoverPercentLeft = 1;
                    // A click counts only while the pointer is over the arrow and the control is
                    // enabled; the left arrow selects the previous entry.
                    if (mouse.LeftButtonJustPressed == true)
                    {
                        this.ChoosePreviousItem();
                    }
                }
                else
                {
                    // When disabled the level keeps its value instead of fading out.
                    if (this.IsEnabled == true)
                    {
                        this._hoverPercentLeft -= (this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds
                            * (1 / this.TimeToHoverFade) / 1000);
                        if (this._hoverPercentLeft < 0)
                            this._hoverPercentLeft = 0;
                    }
                }

                if (_pointIsOverRightArrow(mouse.Location) && this.IsEnabled == true)
                {
                    this._hoverPercentRight += (this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds
                        * (1 / this.TimeToHoverFade) / 1000);
                    if (this._hoverPercentRight > 1)
                        this._hoverPercentRight = 1;
                    if (mouse.LeftButtonJustPressed == true)
                    {
                        this.ChooseNextItem();
                    }
                }
                else
                {
                    if (this.IsEnabled == true)
                    {
                        this._hoverPercentRight -= (this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds
                            * (1 / this.TimeToHoverFade) / 1000);
                        if (this._hoverPercentRight < 0)
                            this._hoverPercentRight = 0;
                    }
                }
            }
        }
    }
    public void Disable()
    {
        this._isEnabled = false;
    }
    public void Enable()
    {
        this._isEnabled = true;
    }

    public override string GetUIControlType()
    {
        return "UIColorPicker";
    }
}
