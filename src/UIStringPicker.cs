/*
 * Shows one string from a fixed array between two arrow sprites and lets the user cycle through
 * the array by clicking the arrows. Each update ProcessMouse hit-tests both arrows, advances their
 * hover fade levels and steps the index on a fresh left click. Draw then renders the arrows with
 * those levels as alpha and the current string in the given font. The index and the inherited
 * value field change together under the lock, and OnChange fires after the lock is released.
 */
using System.Drawing;
using Microsoft.DirectX;

public class UIStringPicker :UIControl
{
    #region "Events"
    /// <summary>
    /// true only for a step made by ChooseNextItem; ChoosePreviousItem and ChooseItem both pass
    /// false.
    /// </summary>
    public delegate void ChangeEventHandler(bool selectedNextItem);
    public event ChangeEventHandler OnChange;
    #endregion
    #region "Public Methods"
    /// <summary>
    /// Reading choices[startingIndex] here means an out-of-range index or a null array throws
    /// during construction. Arrows and height are fixed at 20 pixels, so the control spans 40 +
    /// stringWidth horizontally.
    /// </summary>
    public UIStringPicker(UIControlContainer uiControlContainer,
        int xLocation, int yLocation, int stringWidth, string fontHandle,
        Color textColor, Color disabledTextColor, string[] choices, int startingIndex)
    {
        this._uiControlContainer = uiControlContainer;
        this._xLocation = xLocation;
        this._yLocation = yLocation;
        this._arrowWidth = 20;
        this._stringWidth = stringWidth;
        this._height = 20;
        this._fontHandle = fontHandle;
        this._textColor = textColor;
        this._disabledTextColor = disabledTextColor;
        this._choices = choices;
        this._currentChoice = startingIndex;
        this._value = _choices[this._currentChoice];
    }

    public override void Draw()
    {
        lock (this)
        {
            // Enabled arrows use tiles 0 (left) and 1 (right), disabled ones 4 and 5; only enabled
            // arrows get the hover overlay at base + 2.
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
                // Alpha is 255 × hover level, truncated; a level of 0.5 gives 127.
                Global.DrawingWrapper.DrawSpriteTile(newState + 2, 1.0f, _xLocation, _yLocation,
                    Color.White.ToArgb(), (int)(255 * this._hoverPercentLeft));
                Global.DrawingWrapper.SpriteEnd();
            }

            // font
            Color textColor = this._textColor;
            if (IsEnabled == false) textColor = this._disabledTextColor;

            Global.DrawingWrapper.FontBegin(this._fontHandle);
            // The string starts right after the left arrow, at x + 20, and 2 pixels below the top.
            Global.DrawingWrapper.DrawText(_choices[this._currentChoice],
                this._xLocation + this._arrowWidth,
                this._yLocation + 2,
                textColor);
            Global.DrawingWrapper.FontEnd();

            // right arrow(normal then hover)
            if (this._isEnabled == true)
                newState = 1;
            else newState = 5;

            Global.DrawingWrapper.SpriteBegin("PickerArrows");
            // The right arrow sits at x + 20 + stringWidth, directly after the text area.
            Global.DrawingWrapper.DrawSpriteTile(newState, 1.0f,
                this._xLocation + this._arrowWidth + this._stringWidth, this._yLocation);
            Global.DrawingWrapper.SpriteEnd();
            if (this._isEnabled == true)
            {
                Global.DrawingWrapper.SpriteBegin("PickerArrows");
                Global.DrawingWrapper.DrawSpriteTile(newState + 2, 1.0f,
                    this._xLocation + this._arrowWidth + this._stringWidth, this._yLocation,
                    Color.White.ToArgb(), (int)(255 * this._hoverPercentRight));
                Global.DrawingWrapper.SpriteEnd();
            }
        }







    }

    /// <summary>
    /// Moves to the next entry, wrapping from the last to index 0, updates the value, and raises
    /// OnChange(true) once the lock is released.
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
            this._value = this._choices[this._currentChoice];
        }

        _raiseOnChange(true);

    }

    /// <summary>
    /// Moves back, wrapping from 0 to Length − 1; with ["Low", "High"] at 0 it lands on 1 ("High"),
    /// then raises OnChange(false).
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
            this._value = this._choices[this._currentChoice];
        }

        _raiseOnChange(false);
    }

    /// <summary>
    /// Searches forward from the next entry with wraparound, using ordinal string equality, and
    /// stops on the first match or on returning to the start. A missing string, or one held only by
    /// the current entry, leaves the index unchanged; with ["A", "B", "C"] at 1, choosing "A"
    /// checks 2, then 0, and stops at 0. OnChange(false) is raised when raiseEvent is true, whether
    /// or not the index moved.
    /// </summary>
    public void ChooseItem(string newValue, bool raiseEvent)
    {
        lock (this)
        {
            int i = this._currentChoice;
            this._currentChoice++;
            if (this._currentChoice > this._choices.GetUpperBound(0))
            {
                this._currentChoice = 0;
            }
            while (i != this._currentChoice && newValue != this._choices[this._currentChoice])
            {
                this._currentChoice++;
                if (this._currentChoice > this._choices.GetUpperBound(0))
                {
                    this._currentChoice = 0;
                }
            }
            // Resynchronises the value with the index even when the search found nothing.
            this._value = this._choices[this._currentChoice];

        }

        if (raiseEvent == true)
            _raiseOnChange(false);
    }
    #endregion

    #region "Private methods"
    /// <summary>
    /// Does nothing when no handler is attached.
    /// </summary>
    private void _raiseOnChange(bool selectedNextItem)
    {
        if (this.OnChange != null)
        {
            this.OnChange(selectedNextItem);
        }
    }
    /// <summary>
    /// Left arrow hit box: x between x and x + 20, y between y and y + 20, edges excluded.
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
    /// The right arrow hit box starts after the text area, x between x + 20 + stringWidth and x +
    /// 40 + stringWidth, with the same vertical band.
    /// </summary>
    private bool _pointIsOverRightArrow(System.Drawing.Point pointToCheck)
    {
        if (pointToCheck.X > this._xLocation + this._arrowWidth + this._stringWidth
            && pointToCheck.X < this._xLocation + this._arrowWidth + this._arrowWidth + this._stringWidth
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

    private int _currentChoice = 0;
    private int _arrowWidth;
    private int _stringWidth;
    private int _height;
    private string _fontHandle;
    private Color _textColor;
    private Color _disabledTextColor;
    private string[] _choices;
    private string _textureName;
    /// <summary>
    /// Per-arrow hover levels, kept between 0 and 1 by ProcessMouse and used by Draw as overlay
    /// alpha.
    /// </summary>
    private double _hoverPercentLeft = 0;
    private double _hoverPercentRight = 0;
    #endregion

    /// <summary>
    /// While a popup covers the control, both hover levels keep their values; when disabled they
    /// neither rise nor fall and clicks are ignored.
    /// </summary>
    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (this)
        {
            if (isUnderPopup == false)
            {
                if (_pointIsOverLeftArrow(mouse.Location) && this.IsEnabled == true)
                {
                    // Each call adds elapsed ms × (1 / TimeToHoverFade) / 1000; with
                    // TimeToHoverFade 0.25, a 50 ms frame adds 0.2, and the sum is capped at 1.
                    this._hoverPercentLeft += (this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds
                        * (1 / this.TimeToHoverFade) / 1000);
                    if (this._hoverPercentLeft > 1)
                        this._hoverPercentLeft = 1;
                    // A fresh left click on the left arrow steps back one entry.
                    if (mouse.LeftButtonJustPressed == true)
                    {
                        this.ChoosePreviousItem();
                    }
                }
                else
                {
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
                    // Moving off the arrow fades the level back down by the same step, floored at
                    // 0.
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

    /// <summary>
    /// Only the field is set; Draw shows the disabled tiles and text colour from the next frame.
    /// </summary>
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
        return "UIStringPicker";
    }

}
