/*
 * Draws a single line of text from the inherited Value in the enabled or disabled colour.
 */
using System.Drawing;
using Microsoft.DirectX;

public class UILabel : UIControl {
	private Color _color;
	private Color _disabledColor;
	private string _fontKey = "";
	private int _width = 0;
	private FontHandler.TextAlign _textAlignment;

	public UILabel(UIControlContainer uiControlContainer, string labelValue, string fontKey, int xLocation, int yLocation, Color color, Color disabledColor) {
		_uiControlContainer = uiControlContainer;
		_value = labelValue;
		_fontKey = fontKey;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_color = color;
		_disabledColor = disabledColor;
		_width = 0;
		_textAlignment = FontHandler.TextAlign.Left;
	}

	/// <summary>
	/// Alignment takes effect only through this constructor, since the other fixes the width at 0
	/// and the alignment at Left.
	/// </summary>
	public UILabel(UIControlContainer uiControlContainer, string labelValue, string fontKey, int xLocation, int yLocation, Color color, Color disabledColor, FontHandler.TextAlign textAlignment, int width) {
		_uiControlContainer = uiControlContainer;
		_value = labelValue;
		_fontKey = fontKey;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_color = color;
		_disabledColor = disabledColor;
		_width = width;
		_textAlignment = textAlignment;
	}

	public override void Draw() {
		lock (this) {
			if (!_isVisible) {
				return;
			}

			Color _labelColor;
			if (_isEnabled) {
				_labelColor = _color;
			} else {
				_labelColor = _disabledColor;
			}
			Global.DrawingWrapper.FontBegin(_fontKey);
			// A width of 0, which the first constructor always sets, draws the text unbounded and
			// ignores the alignment; any other width draws the text within that width using the
			// alignment.
			if (_width == 0) {
				Global.DrawingWrapper.DrawText(_value, _xLocation, _yLocation, _labelColor);
			} else {
				Global.DrawingWrapper.DrawText(_value, _xLocation, _yLocation, _width, _labelColor, _textAlignment);
			}		
			Global.DrawingWrapper.FontEnd();
		}
	}

	public override string GetUIControlType() { return "UILabel"; }
}
