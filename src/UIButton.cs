/*
 * Clickable image button whose texture holds three frames: the normal image, a hover image blended
 * over it, and a disabled image. On each update ProcessMouse sets the draw state from the pointer,
 * fires the click event once per press, and moves the hover fade toward full or zero using the
 * container's time since its last Draw. Draw then uses that fade as the alpha of the overlay.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

public class UIButton : UIControl {

	//Things that something else might want to know
	public int LeftEdge {
		get { return _xLocation; }
	}

	public int TopEdge {
		get { return _yLocation; }
	}

	public int RightEdge {
		get { return _xLocation + _buttonWidth; }
	}

	public int BottomEdge {
		get { return _yLocation + _buttonHeight; }
	}

	public int CurrentDrawState {
		get { return _currentDrawState; }
		set { _currentDrawState = value; }
	}

	public Size Size {
		get{return new Size(_buttonWidth, _buttonHeight);}
	}

	//Drawing-related
	
	private int _buttonWidth = 0;
	private int _buttonHeight = 0;
	private string _textureName = "";
	private int _currentDrawState = 0;

	public UIButton(UIControlContainer uiControlContainer, int buttonWidth, int buttonHeight, int xLocation, int yLocation, string textureName) {
		_uiControlContainer = uiControlContainer;
		//Assume that we're given width and height
		_buttonWidth = buttonWidth;
		_buttonHeight = buttonHeight;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_textureName = textureName;
	}

	public override void ProcessMouse(DIMouse mouse, bool isUnderPopup) {
		// Purpose: Tells if the state of the button is disabled, normal, pressed or up
		lock (this) {
			if(!isUnderPopup && _isVisible) {
				// Edges are exclusive, so a pointer exactly on the border counts as outside. A
				// press fires only if no earlier control has taken it in this container pass, and
				// setting the flag stops later controls in the same pass from also firing.
				if (PointIsOverControl(mouse.Location) && IsEnabled) {
					SetDrawStateForButton(1);
					if (mouse.LeftButtonJustPressed  && !_uiControlContainer.IsClickBubbleCancelled) {
						_raiseOnClick();
						_uiControlContainer.IsClickBubbleCancelled = true;
					}
				} else {
					SetDrawStateForButton(0);
				}
			} else {
				SetDrawStateForButton(0);
			}

			if (CurrentDrawState==1) {
				// With the default 0.125 s fade, each millisecond adds 0.008; e.g. a 16 ms frame
				// adds 0.128, so the overlay goes from 0 to full in about eight frames.
				_hoverPercent += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1/TimeToHoverFade) / 1000;
				if (_hoverPercent > 1) {
					_hoverPercent = 1;
				}
			}
			if (CurrentDrawState==0) {
				_hoverPercent -= _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1/TimeToHoverFade) / 1000;
				if (_hoverPercent < 0) {
					_hoverPercent = 0;
				}
			}
		}
	}

	public override bool PointIsOverControl(Point pointToCheck) {
		// Purpose: Tells if the point is over the buttons
		if (pointToCheck.X > LeftEdge && pointToCheck.X < RightEdge &&
			pointToCheck.Y > TopEdge && pointToCheck.Y < BottomEdge)
		{
			return true;
		} else {
			return false;
		}
	}

	public void SetDrawStateForButton(int drawState) {
		_currentDrawState = drawState;
	}

	public override void Draw() {
		lock (this) {
			if (_isVisible) {
				if (_isEnabled) {
					Global.DrawingWrapper.SpriteBegin(_textureName);
					Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, _xLocation, _yLocation);
					Global.DrawingWrapper.SpriteEnd();
					if (_hoverPercent > 0) {
						Global.DrawingWrapper.SpriteBegin(_textureName);
						// Alpha scales with the fade; e.g. 0.5 gives 127, because the cast
						// truncates.
						Global.DrawingWrapper.DrawSpriteTile(1, 1.0f, _xLocation, _yLocation, 0xFFFFFF, (int)(255*_hoverPercent));
						Global.DrawingWrapper.SpriteEnd();
					}
				} else {
					Global.DrawingWrapper.SpriteBegin(_textureName);
					Global.DrawingWrapper.DrawSpriteTile(2, 1.0f, _xLocation, _yLocation);
					Global.DrawingWrapper.SpriteEnd();
				}
			}
		}
	}

	public override string GetUIControlType() { return "UIButton";}
}
