using System;
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;

/// <summary>
/// A textbox
/// </summary>
public class UITextbox : UIControl
{
    #region "Public Props"
    /// <summary>
    /// A textbox
    /// </summary>
    /// <param name="xLocation"></param>
    /// <param name="yLocation"></param>
    /// <param name="boxWidth"></param>
    /// <param name="boxHeight"></param>
    /// <param name="fontHandle"></param>
    /// <param name="maxChars"></param>
    /// <param name="backgroundColor"></param>
    /// <param name="textColor"></param>
    /// <param name="isPassword"></param>
    /// <param name="focusOrder"></param>
    /// <param name="defaultValue" ></param>
    public UITextbox(
        UIControlContainer uiControlContainer,
        int xLocation, int yLocation, int boxWidth, int boxHeight,
        string fontHandle, int maxChars,
        Color backgroundColor, Color textColor, bool isPassword, int focusOrder,
        string defaultValue)
    {
        // Any focusOrder of zero or more makes the box focusable; -1 or lower leaves it out of
        // focus order.
        lock (this)
        {
            this._uiControlContainer = uiControlContainer;
            this._boxWidth = boxWidth;
            this._boxHeight = boxHeight;
            this._xLocation = xLocation;
            this._yLocation = yLocation;
            this._maxChars = maxChars;
            this._textColor = textColor;
            this._backgroundColor = backgroundColor;
            this._fontHandle = fontHandle;
            this._isPassword = isPassword;
            this._focusOrder = focusOrder;
            this._value = defaultValue;

            // _canHaveFocus is only ever set here, so a negative focusOrder keeps clicks from
            // moving focus to this box.
            if (focusOrder > -1)
            {
                this._canHaveFocus = true;
            }
        }
    }

    /// <summary>
    /// A no frills version of the textbox
    /// </summary>
    /// <param name="xLocation"></param>
    /// <param name="yLocation"></param>
    /// <param name="boxWidth"></param>
    /// <param name="boxHeight"></param>
    /// <param name="fontHandle"></param>
    /// <param name="maxChars"></param>
    /// <param name="backgroundColor"></param>
    /// <param name="textColor"></param>
    /// <param name="isPassword" ></param>
    /// <param name="defaultValue"></param>
    public UITextbox(
        UIControlContainer uiControlContainer,
        int xLocation, int yLocation, int boxWidth, int boxHeight,
        string fontHandle, int maxChars,
        Color backgroundColor, Color textColor, bool isPassword, string defaultValue)
    {
        lock (this)
        {
            this._uiControlContainer = uiControlContainer;
            this._boxWidth = boxWidth;
            this._boxHeight = boxHeight;
            this._xLocation = xLocation;
            this._yLocation = yLocation;
            this._maxChars = maxChars;
            this._textColor = textColor;
            this._backgroundColor = backgroundColor;
            this._fontHandle = fontHandle;
            this._isPassword = isPassword;
            this._value = defaultValue;

            // This overload always builds a box that cannot take focus.
            this._focusOrder = -1;
        }
    }
    #endregion

    #region Events we publish
    public delegate void OnSubmitEventHandler(string submitText);
    public event OnSubmitEventHandler OnSubmit;
    public delegate void ChangeEventHandler(string newValue);
    public event ChangeEventHandler OnChange;
    #endregion

    #region Private Methods
    /// <summary>
    /// An empty value never raises OnSubmit, so Enter on a blank box does nothing.
    /// </summary>
    private void _submit()
    {
        string submitText = this._value;
        if (submitText != "" && this.OnSubmit != null)
        {
            this.OnSubmit(submitText);
        }
    }

    private void _raiseOnChange()
    {
        if (this.OnChange != null)
        {
            this.OnChange(this._value);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Draws the textbox.
    /// </summary>
    public override void Draw()
    {
        if (_isVisible == false) return;
        lock (this)
        {
            System.Drawing.Graphics gr = LOLMainMenu.ThisMenu.GameForm.CreateGraphics();

            //base box
            Global.DrawingWrapper.DrawBox(this._xLocation, _yLocation, 1, this._boxHeight, Color.White);
            Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, _boxWidth, 1, Color.White);
            Global.DrawingWrapper.DrawBox(_xLocation + (_boxWidth - 1), _yLocation, 1, _boxHeight, Color.White);
            Global.DrawingWrapper.DrawBox(_xLocation, _yLocation + (_boxHeight - 1), _boxWidth, 1, Color.White);
            Global.DrawingWrapper.DrawBox(_xLocation + 1, _yLocation + 1, _boxWidth - 2, _boxHeight - 2, this._backgroundColor);

            // font
            string returnText = "";
            // An empty, unfocused box draws only its frame and background, with no text and no
            // cursor.
            if (this._value != "" || this._isFocused == true)
            {
                Global.DrawingWrapper.FontBegin(this._fontHandle);

                string sPass = "";

                if (this._isPassword == false)
                {
                    returnText = this._value;
                }
                else
                {
                    // Password mode draws one asterisk per character, so the masked width follows
                    // the real length.
                    for (int i = 0; i < this._value.Length; i++)
                    {
                        sPass += "*";
                    }
                    returnText = sPass;
                }

                //find start offset

                string startOffsetString = returnText;

                // Only the tail of the text that fits inside the padded width is drawn, so the
                // newest characters stay visible as the user types past the edge. With a 100 pixel
                // box and a buffer of 5, the text gets 90 pixels.
                returnText =
                    Global.BitmapFontHandler[
                        this._fontHandle].GetEndOfStringThatFitsInWidth(
                            startOffsetString, this._boxWidth - HorizontalBuffer * 2);

                Global.DrawingWrapper.DrawText(returnText, this._xLocation + HorizontalBuffer, this._yLocation + 2, this._textColor);

                Global.DrawingWrapper.FontEnd();

                //cursor

                if (this._isFocused == true)
                {
                    // the cursor is the same color as the text, just don't do any shifting
                    // for the color.
                    int stringWidth = Global.BitmapFontHandler[this._fontHandle].GetWidthForString(returnText);

                    // The cursor sits one pixel past the drawn text, inset 4 pixels top and
                    // bottom, so a 20 pixel box gives a 12 pixel cursor.
                    Global.DrawingWrapper.DrawBox(this._xLocation + stringWidth + HorizontalBuffer + 1,
                        this._yLocation + 4, 1, this._boxHeight - 8, this._textColor);
                }
            }
            gr.Dispose();
        }

    }

    /// <summary>
    /// You must call this method for the textbox to work, place this code in a keyboarddown handler!
    /// </summary>
    /// <param name="keyboard"></param>
    /// <param name="isUnderPopup"></param>
    public override void ProcessKeyboardBuffer(DIKeyboard keyboard, bool isUnderPopup)
    {

        // All edits go to the local copy sTemp and are written back to _value once at the end, so
        // OnChange fires at most once per call.
        lock (this)
        {
            string sKey;
            string sTemp = this._value;
            string oldValue = this._value;

            if (isUnderPopup == false && _isVisible == true)
            {
                // attempting to fix directinput repeat time
                // Look into the DirectInput.KeyboardHandler to see where I got the
                // BufferedDataItemList offset from.  The offsets correlate to the Key
                // codes located at:
                //
                // http://archive.gamedev.net/reference/articles/article60.asp
                //
                if (keyboard.KeysPressed != null)
                {
                    foreach (BufferedData item in keyboard.KeysPressed)
                    {
                        if (item.Data == 0x80)  // 0x80 = Is Pressed; 0x00 = Not Pressed
                        {
                            // A backspace on an empty value changes nothing and does not start the
                            // hold-to-repeat timer.
                            if (item.Offset == 14) // backspace		                                     
                            {
                                if (sTemp.Length > 0)
                                {
                                    sTemp = sTemp.Substring(0, sTemp.Length - 1);

                                    // Starting the hold timer here makes the first repeat wait
                                    // TimeToFirstKeypress before deleting again.
                                    this._backspaceIsPressed = true;
                                    this._lastKeyOrButtonPressTime = DateTime.Now;
                                    this._isFirstKeyPress = true;
                                    this._timeSinceLastKeyOrButtonPress = new TimeSpan(0);
                                }
                            }
                            else
                            {
                                // convert the bufferdataitem into a string
                                sKey = keyboard.GetCharFromKey(item, keyboard.IsShiftPressed);
                                if (sKey != null)
                                {
                                    sTemp += sKey;
                                }

                                // Enter is still passed to GetCharFromKey first, which gives no
                                // character for it; text typed earlier in this same buffer is
                                // submitted and kept.
                                if (item.Offset == (int)Microsoft.DirectX.DirectInput.Key.Return)
                                {
                                    // if the control has been submitted
                                    // raise an event.
                                    this._value = sTemp;
                                    _submit();
                                    sTemp = this._value;
                                }
                            }
                        }
                        else if (item.Data == 0x00)
                        {
                            // Releasing backspace stops the repeat; any other key release is
                            // ignored.
                            if (item.Offset == 14) // backspace		                                     
                            {
                                this._backspaceIsPressed = false;
                            }
                        }
                    }
                }
                // The repeat runs on every call while backspace is held, even when no new buffered
                // data arrived, so the caller must keep calling this each frame.
                if (this._backspaceIsPressed == true)
                {
                    // Figure out how much time has elapsed since our
                    // last keypress/keyboard poll and add it to our
                    // _timeSinceLastKeyOrButtonPress variable

                    TimeSpan TimeSinceLastKeyOrButtonPress = DateTime.Now - _lastKeyOrButtonPressTime;
                    _lastKeyOrButtonPressTime = DateTime.Now;

                    // add the time elapsed to the amount of time elapsed since the last
                    // key or button was pressed (for repetition)
                    this._timeSinceLastKeyOrButtonPress =
                        new TimeSpan(0, 0, 0, 0,
                            (int)(TimeSinceLastKeyOrButtonPress.TotalMilliseconds +
                             this._timeSinceLastKeyOrButtonPress.TotalMilliseconds));

                    // check first key press
                    if (this._isFirstKeyPress == true)
                    {
                        // The leftover time after the first delay carries into the repeat phase.
                        // With a 0.5 s first delay and 620 ms held, 120 ms carries over.
                        if (this._timeSinceLastKeyOrButtonPress.TotalMilliseconds >
                            TimeToFirstKeypress * 1000)
                        {
                            // long enough has passed, backspace the value
                            if (sTemp.Length > 0)
                                sTemp = sTemp.Substring(0, sTemp.Length - 1);
                            this._isFirstKeyPress = false;
                            this._timeSinceLastKeyOrButtonPress =
                                new TimeSpan(0, 0, 0, 0,
                                    (int)(this._timeSinceLastKeyOrButtonPress.TotalMilliseconds -
                                    (TimeToFirstKeypress * 1000)));
                        }
                    }
                    // This also runs straight after the first repeat fires in the same call, so a
                    // long stall can delete several characters at once.
                    if (this._isFirstKeyPress == false)
                    {
                        // check subsequent key presses
                        while (this._timeSinceLastKeyOrButtonPress.TotalMilliseconds >
                            TimeToRecurringKeypress * 1000)
                        {
                            // long enough has passed, backspace the value
                            if (sTemp.Length == 0)
                                break;
                            sTemp = sTemp.Substring(0, sTemp.Length - 1);
                            this._timeSinceLastKeyOrButtonPress =
                                new TimeSpan(0, 0, 0, 0, (int)(this._timeSinceLastKeyOrButtonPress.TotalMilliseconds -
                                    (TimeToRecurringKeypress * 1000)));
                        }
                    }
                }
                // To prevent people from typing more chars than they should
                // just hack them off.
                if (sTemp.Length > this._maxChars)
                {
                    // Text over the limit is cut from the end, so a paste or a burst of keys keeps
                    // only the first _maxChars characters.
                    sTemp = sTemp.Substring(0, this._maxChars);
                }

                this._value = sTemp;

                // OnChange fires only when the value really differs, not for every key handled.
                if (oldValue != _value)
                {
                    _raiseOnChange();
                }
            }
        } //lock
    }

    public void Submit()
    {
        this._submit();
    }
    /// <summary>
    /// Checks to see if a click is over this textbox
    ///     [Programmer should use this when checking for a click on each open frame]
    /// </summary>
    /// <param name="pointToCheck"></param>
    /// <returns></returns>
    public override bool PointIsOverControl(System.Drawing.Point pointToCheck)
    {
        // The bounds are exclusive, so a click exactly on the border lines does not count as over
        // the box.
        if (pointToCheck.X > this._xLocation && pointToCheck.X < this._boxWidth + this._xLocation
            && pointToCheck.Y > this._yLocation && pointToCheck.Y < this._boxHeight + this._yLocation)
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (this)
        {
            if (isUnderPopup == false && _isVisible == true)
            {
                if (PointIsOverControl(mouse.Location))
                {
                    if (mouse.LeftButtonJustPressed == true && this.IsEnabled == true)
                    {
                        // A click still raises OnClick when the box cannot take focus.
                        if (this._canHaveFocus == true)
                        {
                            this._uiControlContainer.FocusItem(this);
                        }
                        _raiseOnClick();
                    }
                }
            }
        }
    }

    public override string GetUIControlType()
    {
        return "UITextbox";
    }
    #endregion
    #region "Private Constants"
    private const int HorizontalBuffer = 5;

    private Color _textColor;
    private Color _backgroundColor;
    private int _boxWidth = 0;
    private int _boxHeight = 0;
    private int _maxChars = 0;
    private string _fontHandle = "";
    private bool _isPassword = false;
    private bool _backspaceIsPressed = false;
    #endregion
}
