/*
 * Draws a filled rectangle with a one-pixel border in its own colour, at the position and size
 * given to the constructor.
 */
using System.Drawing;

public class UIBox : UIControl
{
	protected Color _backgroundColor;
	protected Color _borderColor;
	protected int _boxWidth = 0;
	protected int _boxHeight = 0;

	#region Constructor
	public UIBox(UIControlContainer uiControlContainer, int xLocation, int yLocation,
		int boxWidth, int boxHeight, Color backgroundColor, Color borderColor)
	{
		_uiControlContainer = uiControlContainer;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_boxWidth = boxWidth;
		_boxHeight = boxHeight;
		_backgroundColor = backgroundColor;
		_borderColor = borderColor;
	}
	#endregion

	public override void Draw()
	{
		// Border strips go first: left, top, right and bottom, each one pixel thick. The right and
		// bottom strips sit at width-1 and height-1 so they stay inside the box; a 100x50 box at
		// (10,10) gets its right strip at x=109 and its bottom strip at y=59.
		Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, 1, _boxHeight, _borderColor);
		Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, _boxWidth, 1, _borderColor);
		Global.DrawingWrapper.DrawBox(_xLocation + _boxWidth - 1, _yLocation, 1, _boxHeight, _borderColor);
		Global.DrawingWrapper.DrawBox(_xLocation, _yLocation + _boxHeight - 1, _boxWidth, 1, _borderColor);
		// The fill is inset by one pixel on every side and shrunk by two, so it never covers the
		// border. For the 100x50 box at (10,10) it is 98x48 at (11,11).
		Global.DrawingWrapper.DrawBox(_xLocation + 1, _yLocation + 1, _boxWidth - 2, _boxHeight - 2, _backgroundColor);
	}

	#region Other Methods
	/// <summary>
	/// Returns type of this instance UIControl
	/// </summary>
	/// <returns>Returns type of this instance UIControl</returns>
	public override string GetUIControlType() { return "UIBox"; }
	#endregion
}
