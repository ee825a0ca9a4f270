/*
 * A message popup with a single OK button, centred on the screen and framed by tiles from a
 * nine-tile border sprite whose cell size is frameSize. Clicking OK, or pressing Return, Escape,
 * Space or O, raises OnDismiss.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

public class UIInfoPopup : UIPopup
{
	#region Events
	public delegate void DismissEventHandler();
	public event DismissEventHandler OnDismiss;
	protected void _raiseOnDismiss()
	{
		if (OnDismiss != null)
			OnDismiss();
	}
	#endregion

	private string _messageText = "";

	#region Constructor
	public UIInfoPopup(Size popupSize, string messageText, string borderSpriteName, Size frameSize)
	{
		_width = popupSize.Width;
		_height = popupSize.Height;
		// Widths and heights below 80 are raised to 80.
		if (_width < 80)
			_width = 80;
		if (_height < 80)
			_height = 80;
		_messageText = messageText;
		_borderSpriteName = borderSpriteName;
		_frameSize = frameSize;

		_left = (_screenWidth - _width) / 2;
		_top = (_screenHeight - _height) / 2;

		_UIControls = new UIControlContainer();
		// The small OK button sits 90 pixels left of the right edge and 48 pixels above the
		// bottom.
		_UIControls.Add("PopupOkayButton", new UIButton(_UIControls, 65, 21, (_left) + _width - 90, _top + _height - 48, "OKButtonSmall"));
		_UIControls["PopupOkayButton"].OnClick += new UIControl.ClickEventHandler(_raiseOnDismiss);

		Global.SoundWrapper.SoundBegin("GenericPopup");
	}
	#endregion

	public override void Draw(bool darkenBackground)
	{
		int i = 0;
		int j = 0;

		if (darkenBackground)
			Global.DrawingWrapper.DrawBox(0, 0, _screenWidth, _screenHeight, (Color.Black).ToArgb(), 127);

		// Tile roles follow their positions: 0, 2, 6 and 8 are the corners, 1 and 7 the top and
		// bottom edges, 3 and 5 the left and right edges, and 4 the interior.
		Global.DrawingWrapper.SpriteBegin(_borderSpriteName);
		Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, _left, _top);

		// Edge tiles repeat while one more full frame still fits before the far edge. A 200-pixel
		// height with 32-pixel frames gives j = 1 to 5, and the bottom row starts at 168, so the
		// last repeat overlaps it.
		for (j = 1; (j + 1) * _frameSize.Height < _height; j++)
			Global.DrawingWrapper.DrawSpriteTile(3, 1.0f, _left, _top + j * _frameSize.Height);

		for (i = 1; (i + 1) * _frameSize.Width < _width; i++)
			Global.DrawingWrapper.DrawSpriteTile(1, 1.0f, _left + i * _frameSize.Width, _top);

		Global.DrawingWrapper.DrawSpriteTile(6, 1.0f, _left, _top + _height - _frameSize.Height);

		Global.DrawingWrapper.DrawSpriteTile(2, 1.0f, _left + _width - _frameSize.Width, _top);

		// The interior fills the same grid of cells that the edge loops use.
		for (i = 1; (i + 1) * _frameSize.Width < _width; i++)
			for (j = 1; (j + 1) * _frameSize.Height < _height; j++)
				Global.DrawingWrapper.DrawSpriteTile(4, 1.0f, _left + i * _frameSize.Width, _top + j * _frameSize.Height);

		for (j = 1; (j + 1) * _frameSize.Height < _height; j++)
			Global.DrawingWrapper.DrawSpriteTile(5, 1.0f, _left + _width - _frameSize.Width, _top + j * _frameSize.Height);

		for (i = 1; (i + 1) * _frameSize.Width < _width; i++)
			Global.DrawingWrapper.DrawSpriteTile(7, 1.0f, _left + i * _frameSize.Width, _top + _height - _frameSize.Height);

		Global.DrawingWrapper.DrawSpriteTile(8, 1.0f, _left + _width - _frameSize.Width, _top + _height - _frameSize.Height);

		Global.DrawingWrapper.SpriteEnd();

		int messageboxBorderHorzTextIndent = 30;
		int _messageBorderVertTextIndent = 25;
		Global.DrawingWrapper.FontBegin("GeneralBoldFont");
		// Text starts 30 pixels in and 25 pixels down, within the width minus two frame widths.
		Global.DrawingWrapper.DrawText(_messageText, _left + messageboxBorderHorzTextIndent, _top + _messageBorderVertTextIndent, _width - _frameSize.Width * 2, Color.Black);
		Global.DrawingWrapper.FontEnd();

		_UIControls.Draw();
	}
	public override void ProcessKeyboard(DIKeyboard keyboard)
	{
		// The controls handle the keyboard first. Then each press of any of the four keys (Data
		// 128) raises OnDismiss once.
		_UIControls.ProcessKeyboard(keyboard, false);
		//check in general
		if (keyboard.KeysPressed != null)
			foreach (BufferedData bd in keyboard.KeysPressed)
				//check to see if a key was pressed
				if (bd.Data == 128)
					//check for Enter, Escape, space or O key
					if (bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.Return ||
						bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.Escape ||
						bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.Space ||
						bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.O)
						_raiseOnDismiss();
	}
}
