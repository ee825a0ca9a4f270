/*
 * Base for centred popups on a fixed 800x600 screen. Subclasses set the size, position and
 * _UIControls, and override Draw.
 */
using System.Drawing;
using Microsoft.DirectX.DirectInput;

public class UIPopup
{
	protected const int _screenWidth = 800;
	protected const int _screenHeight = 600;
	protected UIControlContainer _UIControls;
	protected int _width = 0;
	protected int _height = 0;
	protected int _left = 0;
	protected int _top = 0;
	protected string _borderSpriteName = "";
	protected Size _frameSize;
	#region Constructor
	public UIPopup()
	{
	}
	#endregion

	public virtual void Draw(bool darkenBackground)
	{
	}
	public virtual void ProcessMouse(DIMouse mouse)
	{
		// A subclass must have created _UIControls first; false is passed as the under-popup flag
		// for its controls.
		_UIControls.ProcessMouse(mouse, false);

	}
	public virtual void ProcessKeyboard(DIKeyboard keyboard)
	{
		_UIControls.ProcessKeyboard(keyboard, false);
	}
}
