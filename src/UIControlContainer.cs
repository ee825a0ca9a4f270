/*
 * Holds a page of UI controls by string key, passes mouse and keyboard input to them, draws them
 * and tracks keyboard focus. Draw must be called each frame, because it advances the timer whose
 * interval controls read as TimeSinceLastUpdate. ProcessMouse clears the click-cancel flag before
 * passing the mouse to every control, so the first control that sets the flag can keep later ones
 * from acting on the same press.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

public class UIControlContainer {
	private bool _hasFocusedItem = false;
	private UIControl _focusedItem = null;
	private bool _isVisible = true;

	public TimeSpan TimeSinceLastUpdate {
		get {
			return _timeSinceLastUpdate;
		}
	}

	public Hashtable Controls {
		get {
			return _uiControls;
		}
	}

	public UIControl this[string key] {
		get {
			return (UIControl)_uiControls[key];
		}
	}
	public UIControl FocusedItem {
		get { return _focusedItem; }
	}
	public bool IsVisible {
		get { return _isVisible; }
		set { _isVisible = value; }
	}

	public bool IsClickBubbleCancelled { 
		get { return _isClickBubbleCancelled; }
		set { _isClickBubbleCancelled = value; }
	} 
	private Hashtable _uiControls;
	private DateTime _lastUpdate;
	private DateTime _thisUpdate;
	private TimeSpan _timeSinceLastUpdate;

	private bool _isClickBubbleCancelled; 
	
	public UIControlContainer() {
		_uiControls = new Hashtable();
		_updateTimer();
	}

	private void _updateTimer() {
		// Until the first Draw, the interval runs from DateTime.MinValue and is very large; after
		// that it is the time between two Draw calls.
		_lastUpdate = _thisUpdate;
		_thisUpdate = DateTime.Now;
		_timeSinceLastUpdate = _thisUpdate - _lastUpdate;
	}

	public void Add(string key, UIControl control) {
		lock (this) {
			// Hashtable.Add throws on a duplicate key. Only the first focusable control added gets
			// focus automatically.
			_uiControls.Add(key, control);
			if (!_hasFocusedItem && control.CanHaveFocus) {
				((UIControl)_uiControls[key]).Focus();
				_focusedItem = control;
				_hasFocusedItem = true;
			}
		}
	}

	public void Remove(string key) {
		lock (this) {
			// Focus tracking is cleared when the removed control held focus; a missing key changes
			// nothing, since the lookup gives null and Hashtable.Remove ignores it.
			if (_hasFocusedItem && ((UIControl)_uiControls[key]) == _focusedItem) {
				_focusedItem = null;
				_hasFocusedItem = false;
			}
			_uiControls.Remove(key);
		}
	}

	/// <summary>
	/// Moves focus to the focusable control with the next higher FocusOrder, wrapping round by
	/// adding one more than the highest order to those at or below the current one; e.g. orders
	/// 1,2,3 with 3 focused give 5,6,7, so order 1 is chosen. Nothing happens when no control is
	/// focused.
	/// </summary>
	public void FocusNext() {
		lock (this) {
			int nextOrder = -1;
			int focusOrder = -1;
			int lowestOrder = -1;
			int maxOrder = -1;
			UIControl nextControl = null;
			UIControl focusedControl = null;
			UIControl iterControl = null;
		
			foreach (string key in _uiControls.Keys) {
				iterControl = (UIControl)_uiControls[key];
				if (iterControl.IsFocused) {
					focusOrder = iterControl.FocusOrder;
					focusedControl = iterControl;
					break;
				}
			}
		
			foreach (UIControl control in _uiControls.Values) {
				if (control.CanHaveFocus) {
					if (control.FocusOrder > maxOrder) {
						maxOrder = control.FocusOrder;
					}
				}
			}
		
			foreach (UIControl control in _uiControls.Values) {
				if (control.CanHaveFocus) {
					if (control.FocusOrder <= focusOrder) {
						nextOrder = control.FocusOrder + maxOrder + 1;
					} else {
						nextOrder = control.FocusOrder;
					}
					if (lowestOrder == -1 || nextOrder < lowestOrder) {
						lowestOrder = nextOrder;
						nextControl = control;
					}
				}
			}
		
			if (focusedControl != null && nextControl != null) {
				focusedControl.Blur();
				nextControl.Focus();
				_focusedItem = nextControl;
			}
		}
	}

	public void FocusItem(UIControl control) {
		lock (this) {
			// Blurs the current item only if one has focus.
			if (FocusedItem != null) {
				FocusedItem.Blur();
			}
			_focusedItem = control;
			_hasFocusedItem = true;
			control.Focus();		
		}
	}

	public void Draw() {
		lock (this) {
			_updateTimer();
			if (_isVisible) {
				foreach (UIControl control in _uiControls.Values) {
					// Boxes and campaign tabs are drawn in a first pass so that every other
					// control lands on top of them; within each pass the order follows the
					// Hashtable and is not fixed.
					if (control.GetUIControlType() == "UIBox" || control.GetUIControlType() == "UICampaignTab") {
						control.Draw();
					}
				}
				foreach (UIControl control in _uiControls.Values) {
					if (control.GetUIControlType() != "UIBox" && control.GetUIControlType() != "UICampaignTab" ) {
						control.Draw();
					}
				}
			}
		}
	}

	public void ProcessMouse(DIMouse mouse, bool isUnderPopup) {
		lock (_uiControls) {
			IsClickBubbleCancelled = false;
		    foreach (object control in _uiControls.Values) {
				UIControl uicontrol = (UIControl)control;
				uicontrol.ProcessMouse(mouse, isUnderPopup);
			} 
		}
	}

	public void ProcessKeyboard(DIKeyboard keyboard, bool isUnderPopup) {
		lock(this) {
			if (! isUnderPopup) {			
				if (keyboard.KeysPressed != null) {
					foreach (BufferedData item in keyboard.KeysPressed) {
						// Each matching key-down entry in the buffer moves focus once, before the
						// focused control handles the same buffer; under a popup nothing is
						// processed.
						if (item.Offset == 0x0F && item.Data == 0x80) {
							FocusNext();
						}
					}
				}
	
				if (FocusedItem != null) {
					FocusedItem.ProcessKeyboardBuffer(keyboard, isUnderPopup);				
				}			
			}
		}
	}

	public void Dispose() {
		foreach (UIControl control in _uiControls.Values) {
			control.Dispose();
		}
		// Every control is disposed before the table is emptied.
		_uiControls.Clear();
	}

}
