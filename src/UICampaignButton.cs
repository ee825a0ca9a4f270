/*
 * A sprite button that changes between normal, hover and pressed looks by cross-fading tiles of
 * one texture. ProcessMouse runs once per update. It sets the draw state from hit testing, raises
 * the click event on a fresh left press, and advances two blend values, _hoverPercent and
 * _clickedPercent, by elapsed time. Draw then layers tiles with alpha taken from those values.
 * Clicking does not set the pressed look; callers switch it with MakeDepressed and
 * MakeUndepressed.
 */
using System.Drawing;
using Microsoft.DirectX.DirectInput;

public class UICampaignButton : UIControl
{
	#region Public Properties
	/// <summary>
	/// This applies to border drawing
	/// </summary>
	public int LeftEdge { get { return _xLocation; } }

	/// <summary>
	/// This applies to border drawing
	/// </summary>
	public int TopEdge { get { return _yLocation; } }

	/// <summary>
	/// This applies to border drawing
	/// </summary>
	public int RightEdge { get { return _xLocation + _buttonWidth; } }

	/// <summary>
	/// This applies to border drawing
	/// </summary>
	public int BottomEdge { get { return _yLocation + _buttonHeight; } }

	/// <summary>
	/// Writable from outside, so callers can force a state, but the next ProcessMouse overwrites it
	/// from the mouse position.
	/// </summary>
	public int CurrentDrawState
	{
		get { return _currentDrawState; }
		set { _currentDrawState = value; }
	}

	public Size Size
	{
		get { return new Size(_buttonWidth, _buttonHeight); }
	}
	#endregion


	private int _buttonWidth = 0;
	private int _buttonHeight = 0;
	private string _textureName = "";
	private int _currentDrawState = 0; //0 = normal, 1 = mouse over, 2 = clicked
	private bool _depressed = false;
	/// <summary>
	/// Blend value in the range 0..1 for the pressed tile. It rises while _depressed is set and
	/// falls otherwise.
	/// </summary>
	private double _clickedPercent;
	/// <summary>
	/// When set, Draw adds 4 to every tile index in the enabled looks, picking the checked variant
	/// of each.
	/// </summary>
	private bool _checked;

	#region Constructor
	public UICampaignButton(UIControlContainer uiControlContainer, int buttonWidth, int buttonHeight,
		int xLocation, int yLocation, bool isChecked, string textureName)
	{
		_uiControlContainer = uiControlContainer;
		_buttonWidth = buttonWidth;
		_buttonHeight = buttonHeight;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_textureName = textureName;
		_checked = isChecked;
	}
	#endregion
	#region Draw/Process
	public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
	{
		// Locks on the instance, as Draw does, so Draw never reads the blend values halfway
		// through an update.
		lock (this)
		{
			if (!isUnderPopup)
				if (PointIsOverControl(mouse.Location) && IsEnabled)
				{
					SetDrawStateForButton(1);

					if (mouse.LeftButtonJustPressed)
						_raiseOnClick();
				}
				else
					SetDrawStateForButton(0);
			else
				SetDrawStateForButton(0);

			if (_depressed)
			{
				// The step is elapsed seconds divided by TimeToHoverFade, so a full fade takes
				// TimeToHoverFade seconds at any frame rate. A 50 ms frame with a 0.5 s fade adds
				// 0.1.
				_clickedPercent += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * 1.0 / TimeToHoverFade / 1000.0;
				if (_clickedPercent > 1)
					_clickedPercent = 1;
			}
			else
			{
				_clickedPercent -= _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * 1.0 / TimeToHoverFade / 1000.0;
				if (_clickedPercent < 0)
					_clickedPercent = 0;
			}

			// State 2 matches neither branch, so the hover blend holds its value while clicked.
			if (_currentDrawState == 1)
			{
				//increment burn up
				_hoverPercent += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * 1.0 / TimeToHoverFade / 1000.0;
				if (_hoverPercent > 1)
					_hoverPercent = 1;
			}
			else if (_currentDrawState == 0)
			{
				//decrement burn up
				_hoverPercent -= _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * 1.0 / TimeToHoverFade / 1000.0;
				if (_hoverPercent < 0)
					_hoverPercent = 0;
			}
		}
	}

	public override bool PointIsOverControl(Point pointToCheck)
	{
		// Strict comparisons leave the edge pixels themselves outside the button.
		if (pointToCheck.X > LeftEdge && pointToCheck.X < RightEdge &&
			pointToCheck.Y > TopEdge && pointToCheck.Y < BottomEdge)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Sets the CurrentDrawState for this button, where 0 is normal, 1 is hover, and 2 is clicked
	/// </summary>
	public void SetDrawStateForButton(int drawState)
	{
		_currentDrawState = drawState;
	}

	/// <summary>
	/// Draws button to the render device
	/// </summary>
	public override void Draw()
	{
		int offset = 0;
		if (_checked)
			offset = 4;
		lock (this)
		{
			if (_isEnabled)
				if (_depressed)
				{
					if (_clickedPercent < 1)
					{
						Global.DrawingWrapper.SpriteBegin(_textureName);
						// While the pressed tile is still fading in, tile 1 is drawn fully opaque
						// beneath it. Once _clickedPercent reaches 1, only tile 2 is drawn.
						Global.DrawingWrapper.DrawSpriteTile(1 + offset, 1.0f, _xLocation, _yLocation);
						Global.DrawingWrapper.SpriteEnd();
					}
					Global.DrawingWrapper.SpriteBegin(_textureName);
					// Alpha is 255 times the blend; a blend of 0.5 gives 127 after truncation.
					Global.DrawingWrapper.DrawSpriteTile(2 + offset, 1.0f, _xLocation, _yLocation, 0xFFFFFF, (int)(255 * _clickedPercent));
					Global.DrawingWrapper.SpriteEnd();
				}
				else //_depressed == false
				{
					Global.DrawingWrapper.SpriteBegin(_textureName);
					Global.DrawingWrapper.DrawSpriteTile(0 + offset, 1.0f, _xLocation, _yLocation);
					Global.DrawingWrapper.SpriteEnd();
					// After release, tile 1 is laid over the base tile twice: once with the
					// falling click blend and once with the hover blend. The two overlays stack.
					if (_clickedPercent > 0)
					{
						Global.DrawingWrapper.SpriteBegin(_textureName);
						Global.DrawingWrapper.DrawSpriteTile(1 + offset, 1.0f, _xLocation, _yLocation,
							0xFFFFFF, (int)(255 * _clickedPercent));
						Global.DrawingWrapper.SpriteEnd();
					}
					if (_hoverPercent > 0)
					{
						Global.DrawingWrapper.SpriteBegin(_textureName);
						Global.DrawingWrapper.DrawSpriteTile(1 + offset, 1.0f, _xLocation, _yLocation,
							0xFFFFFF, (int)(255 * _hoverPercent));
						Global.DrawingWrapper.SpriteEnd();
					}
				}
			else //_isEnabled == false
			{
				Global.DrawingWrapper.SpriteBegin(_textureName);
				// The disabled look always uses tile 3, with no checked offset, and ignores both
				// blend values.
				Global.DrawingWrapper.DrawSpriteTile(3, 1.0f, _xLocation, _yLocation);
				Global.DrawingWrapper.SpriteEnd();
			}
		}
	}

	public void MakeDepressed()
	{
		// Only flips the flag; the visible change is gradual because ProcessMouse ramps
		// _clickedPercent from it.
		_depressed = true;
	}

	public void MakeUndepressed()
	{
		_depressed = false;
	}
	#endregion
	#region Other Methods
	/// <summary>
	/// Returns type of this instance UIControl
	/// </summary>
	/// <returns>Returns type of this instance UIControl</returns>
	public override string GetUIControlType() { return "UICampaignButton"; }
	#endregion
}
