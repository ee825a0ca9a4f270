/*
 * Abstract base for UI controls, holding the position, visibility, enabled, focus and value state
 * that UIControlContainer and the derived controls read and write. Subclasses must supply Draw and
 * a type name, and the container compares that name to order drawing. Input handling does nothing
 * by default, and the overloads without isUnderPopup forward false.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;

public abstract class UIControl {
	public delegate void ClickEventHandler();

	//Things that should be changed by the inheriting controls
	public abstract void Draw();
	public abstract string GetUIControlType();
	/// <summary>
	/// Seconds for a full hover fade; UIButton divides elapsed milliseconds by 1000 and by this
	/// value.
	/// </summary>
	public virtual double TimeToHoverFade {
		get {
			return .125;
		}
	}

	public virtual double TimeToFirstKeypress {
		get {
			return .3f;
		}
	}

	public virtual double TimeToRecurringKeypress {
		get {
			return .05f;
		}
	}


	public virtual double TimeToFirstButtonPress {
		get {
			return .3f;
		}
	}

	public virtual double TimeToRecurringButtonPress {
		get {
			return .05f;
		}
	}

	public virtual int XLocation {
		get {
			return _xLocation;
		}
		set {
			_xLocation = value;
		}
	}
	
	public virtual int YLocation {
		get {
			return _yLocation;
		}
		set {
			_yLocation = value;
		}
	}

	public bool IsFocused {
		get { return _isFocused; }
		set { _isFocused = value; }
	}

	public bool CanHaveFocus {
		get { return _canHaveFocus; }
		set { _canHaveFocus = value; }
	}

	public bool IsEnabled {
		get {
			return _isEnabled;
		}
		set {
			_isEnabled = value;
		}
	}

	public int FocusOrder {
		get { return _focusOrder; }
		set { _focusOrder = value; }
	}

	public virtual string Value {
		get { return _value; }
		set { _value = value; }
	}
	public Point Location {
		get {
			return new Point(_xLocation, _yLocation);
		}
	}

	public virtual bool IsVisible { 
		get {
			return _isVisible;
		}
		set {
			_isVisible = value;
		}
	}

	public event ClickEventHandler OnClick;

	protected int _xLocation = 0;
	protected int _yLocation = 0;
	protected double _hoverPercent = 0;
	protected bool _canHaveFocus = false;
	protected int _focusOrder = -1; //Objects with the lowest numbers get focus first
	protected bool _isFocused = false;
	protected string _value = "";
	protected bool _isEnabled = true;
	protected bool _isVisible = true;
	/// <summary>
	/// Owning container, set by each derived constructor; UIButton reads the frame interval and the
	/// click-cancel flag through it.
	/// </summary>
	protected UIControlContainer _uiControlContainer;

	protected DateTime _lastKeyOrButtonPressTime = DateTime.Now;
	protected TimeSpan _timeSinceLastKeyOrButtonPress = TimeSpan.Zero;
	protected bool _isFirstKeyPress = true;

	/// <summary>
	/// The click sound plays only after the handlers run, and neither happens when no handler is
	/// attached; an exception thrown by a handler skips the sound.
	/// </summary>
	protected void _raiseOnClick() {
		if (OnClick != null) {
			OnClick();
			Global.SoundWrapper.SoundBegin("Click");
		} 
	} 

	protected UIControl() {}
	
	
	public void Focus() {
		_isFocused = true;
	}
	
	public void Blur() {
		_isFocused = false;
	}

	public virtual void ProcessKeyboardBuffer(DIKeyboard keyboard) {
		ProcessKeyboardBuffer(keyboard, false);
	}

	public virtual void ProcessKeyboardBuffer(DIKeyboard keyboard, bool isUnderPopup) {
		//If the keyboard buffer contains this control's "OnChar" event, do it here, and for the buffer value.
	}

	public virtual void ProcessMouse(DIMouse mouse) {
		ProcessMouse(mouse, false);
	}

	public virtual void ProcessMouse(DIMouse mouse, bool isUnderPopup) {
		
	}

	//Test if a point is over the control
	public virtual bool PointIsOverControl(Point pointToCheck) {
		return false;
	}

	public virtual void Dispose() {}

}
