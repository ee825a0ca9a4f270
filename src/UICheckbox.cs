/*
 * Two-state checkbox that toggles when it is left-clicked inside its 20-by-20 box, and raises
 * OnCheck or OnUncheck only when the state actually changes. Draw moves _hoverPercent toward 1
 * while checked and toward 0 while unchecked. It blends an unchecked tile and a checked tile from
 * the "Checkbox" sprite sheet by that value, so the picture catches up with the state over the
 * fade time.
 */
using System.Drawing;

public class UICheckbox : UIControl
{
    #region Properties
    private bool _isChecked = false;
    public bool IsChecked
    {
        get { return _isChecked; }
    }
    #endregion

    private int _boxWidth = 0;
    private int _boxHeight = 0;

    public delegate void CheckEventHandler();
    public event CheckEventHandler OnCheck;

    public delegate void UncheckEventHandler();
    public event UncheckEventHandler OnUncheck;

    public UICheckbox(UIControlContainer uiControlContainer, int xLocation, int yLocation, bool isChecked)
    {
        _uiControlContainer = uiControlContainer;
        _xLocation = xLocation;
        _yLocation = yLocation;
        _boxWidth = 20;
        _boxHeight = 20;
        _isChecked = isChecked;
        // Starting the fade value at the end that matches the initial state means a new checkbox
        // draws in its settled look, with no fade on its first frames.
        if (_isChecked)
        {
            _hoverPercent = 1;
        }
        else
        {
            _hoverPercent = 0;
        }
    }
	public override void Draw()
	{
        // Tile 0 is the base tile and tile 1 is the tile faded in over it; a disabled box uses
        // tiles 4 and 5 instead.
        int tileNum = 0;

        if (!_isEnabled)
            tileNum = 4;

        if (_isChecked)
        {
            // Advances by elapsed seconds divided by TimeToHoverFade; for example 16 ms with a
            // fade time of 0.2 s adds 0.08, so the fade finishes in about 12 frames.
            _hoverPercent += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1.0 / TimeToHoverFade) / 1000;
            if (_hoverPercent > 1)
                _hoverPercent = 1;
        }
        else
        {
            _hoverPercent -= _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1.0 / TimeToHoverFade) / 1000;
            if (_hoverPercent < 0)
                _hoverPercent = 0;
        }

        // While the value is between 0 and 1 both tiles are drawn: the base tile opaque, then the
        // second tile on top with alpha 255 times the value, e.g. 0.5 gives alpha 127.
        if (_hoverPercent < 1)
        {
            Global.DrawingWrapper.SpriteBegin("Checkbox");
            Global.DrawingWrapper.DrawSpriteTile(tileNum, 1.0f, _xLocation, _yLocation);
            Global.DrawingWrapper.SpriteEnd();
        }
        if (_hoverPercent > 0)
        {
            Global.DrawingWrapper.SpriteBegin("Checkbox");
            Global.DrawingWrapper.DrawSpriteTile(tileNum + 1, 1.0f, _xLocation, _yLocation, Color.White.ToArgb(), (int)(255 * _hoverPercent));
            Global.DrawingWrapper.SpriteEnd();
        }
	}
    public void Check()
    {
        if (!_isChecked)
        {
            _isChecked = true;
            // Restarts the fade from the unchecked look so the change animates in; Uncheck does
            // the reverse, starting from 1.
            _hoverPercent = 0;
            _raiseOnCheck();
        }
    }
    public void Uncheck()
    {
        if (_isChecked)
        {
            _isChecked = false;
            _hoverPercent = 1;
            _raiseOnUncheck();
        }
    }
    public override bool PointIsOverControl(Point pointToCheck)
    {
        // X counts from one pixel past _xLocation through _xLocation + 20 inclusive, while Y
        // excludes both edges.
        if (pointToCheck.X > _xLocation && pointToCheck.X <= _xLocation + _boxWidth && pointToCheck.Y > _yLocation && pointToCheck.Y < _yLocation + _boxHeight)
            return true;
        else
            return false;
    }
    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (this)
        {
            if (!isUnderPopup)
            {
                if (PointIsOverControl(mouse.Location) && IsEnabled)
                {
                    if (mouse.LeftButtonJustPressed)
                    {
                        if (_isChecked)
                            Uncheck();
                        else
                            Check();
                    }
                }
            }
        }
    }
    public override string GetUIControlType()
    {
        return "UICheckbox";
    }

    private void _raiseOnCheck()
    {
        if (OnCheck != null)
            OnCheck();
    }
    private void _raiseOnUncheck()
    {
        if (OnUncheck != null)
            OnUncheck();
    }
}
