/*
 * A single radio button belonging to a UIRadioButtonGroup: it registers itself with the group on
 * construction, asks the group to select it on a click and leaves all drawing to the group. Its
 * own state is the selected flag and a hover level that ProcessMouse moves towards 1 while
 * selected and towards 0 otherwise. DrawButton uses that level as the alpha of the selected
 * overlay.
 */
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;

/// <summary>
/// A radio button with two images, which cycle as needed
/// </summary>
public class UIRadioButton : UIControl
{
    #region Public methods
    /// <summary>
    /// The button is added to the group before its value and position are set, and the first button
    /// added to an empty group becomes selected at once. radioButtonName serves as both the group's
    /// key and this control's value.
    /// </summary>
    public UIRadioButton(
        UIControlContainer uiControlContainer,
        UIRadioButtonGroup parentGroup,
        string radioButtonName, int xLocation, int yLocation)
    {
        this._uiControlContainer = uiControlContainer;
        this._parentGroup = parentGroup;

        this._parentGroup.Add(radioButtonName, this);

        this._value = radioButtonName;
        this._xLocation = xLocation;
        this._yLocation = yLocation;
    }

    /// <summary>
    /// With showAnimation the overlay jumps straight to full; without it the level is left to rise
    /// in ProcessMouse.
    /// </summary>
    public void Select(bool showAnimation)
    {
        this._isSelected = true;
        if (showAnimation == true)
            this._hoverPercent = 1;
    }

    /// <summary>
    /// Without showAnimation the overlay drops to 0 at once; with it the level falls gradually in
    /// ProcessMouse.
    /// </summary>
    public void Unselect(bool showAnimation)
    {
        this._isSelected = false;
        if (showAnimation == false)
            this._hoverPercent = 0;
    }

    public override void Draw()
    {
        lock (this)
        {
            this._parentGroup.DrawButton(this, this._hoverPercent);
        }
    }

    /// <summary>
    /// Checks to see if a click is over this radiobutton
    /// </summary>
    /// <param name="pointToCheck"></param>
    /// <returns></returns>
    public override bool PointIsOverControl(System.Drawing.Point pointToCheck)
    {
        // The hit box is the group's button size measured from the top-left corner, edges
        // excluded.
        if (pointToCheck.X > this._xLocation && pointToCheck.X < this._parentGroup.ButtonWidth + this._xLocation
            && pointToCheck.Y > this._yLocation && pointToCheck.Y < this._parentGroup.ButtonHeight + this._yLocation)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    #endregion

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (this)
        {
            if (isUnderPopup == false)
            {
                if (PointIsOverControl(mouse.Location))
                {
                    if (mouse.LeftButtonJustPressed == true && this.IsEnabled == true)
                    {
                        this._parentGroup.SelectButton(this, true);
                        _raiseOnClick();


                    }
                }
            }

            // The fade runs on every call, even under a popup, so a button keeps animating after
            // selection changes; while a fade is midway the calling thread also sleeps 1 ms.
            if (this._hoverPercent > 0 && this._hoverPercent < 1)
                System.Threading.Thread.Sleep(1);
            if (this._isSelected == true)
            {
                this._hoverPercent += (double)(this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds
                    * (1 / this.TimeToHoverFade) / 1000);
                if (this._hoverPercent > 1)
                    this._hoverPercent = 1;
            }
            else
            {
                this._hoverPercent -= (double)(this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds
                    * (1 / this.TimeToHoverFade) / 1000);
                if (this._hoverPercent < 0)
                    this._hoverPercent = 0;
            }
        }
    }

    public override string GetUIControlType()
    {
        return "UIRadioButton";
    }
    #region Public props
    public bool IsSelected
    {
        get { return this._isSelected; }
    }
    #endregion
    #region Private vars
    private UIRadioButtonGroup _parentGroup;
    private bool _isSelected = false;
    #endregion
}
