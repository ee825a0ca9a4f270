/*
 * Draws a list of strings as dash-bulleted rows, one row per string, in the enabled or disabled
 * colour.
 */
using System.Drawing;
using Microsoft.DirectX;

public class UIBulletList : UIControl {
	private Color _color;
	private Color _disabledColor;
	private string[] _values;
	private string _fontKey = "";
	private int _width = 0;

	public UIBulletList(UIControlContainer uiControlContainer, string[] stringValues, string fontKey, int xLocation, int yLocation, Color color, Color disabledColor, int width) {
		_uiControlContainer = uiControlContainer;
		_values = stringValues;
		_fontKey = fontKey;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_color = color;
		_disabledColor = disabledColor;
		_width = width;
	}

	public override void Draw() {
		// Row spacing and bullet indent are fixed pixel values that do not follow the font; e.g.
		// row 2 is drawn 30 pixels below the top, with its text 10 pixels right of the dash and 10
		// pixels narrower than the width.
		int fontHeight = 15;
		int fontWidth = 10;
		lock (this) {
			if (!_isVisible) {
				return;
			}
			Color _bulletColor;
			if (_isEnabled) {
				_bulletColor = _color;
			} else {
				_bulletColor = _disabledColor;
			}
			Global.DrawingWrapper.FontBegin(_fontKey);
			for (int i=0;i<_values.Length;i++) {
				Global.DrawingWrapper.DrawText("-", _xLocation, _yLocation + i*fontHeight, _width, _bulletColor, FontHandler.TextAlign.Left);
				Global.DrawingWrapper.DrawText(_values[i], _xLocation+fontWidth, _yLocation + i*fontHeight, _width-fontWidth, _bulletColor, FontHandler.TextAlign.Left);
			}
	
			Global.DrawingWrapper.FontEnd();
		}
	}

	public override string GetUIControlType() { return "UIBulletList"; }
}
