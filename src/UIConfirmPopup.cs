/*
 * A yes/no popup centred on an 800x600 screen, showing a message over a background sprite with OK
 * and Cancel buttons. Clicking OK, or pressing Return, Space or O, raises OnAccept. Clicking
 * Cancel, or pressing Escape or C, raises OnDecline.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

public class UIConfirmPopup : UIPopup
{
	#region Events
	public delegate void DismissEventHandler();
	public event DismissEventHandler OnAccept, OnDecline;
	protected void _raiseOnAccept()
	{
		if (OnAccept != null)
			OnAccept();
	}
	protected void _raiseOnDecline()
	{
		if (OnDecline != null)
			OnDecline();
	}
	#endregion

	private string _messageText = "";

	#region Constructor
	public UIConfirmPopup(Size popupSize, string messageText, string borderSpriteName)
	{
		_width = popupSize.Width;
		_height = popupSize.Height;
		_messageText = messageText;
		_borderSpriteName = borderSpriteName;

		// Centres the popup; a 400x200 popup gets left 200 and top 200.
		_left = (_screenWidth - _width) / 2;
		_top = (_screenHeight - _height) / 2;

		_UIControls = new UIControlContainer();
		// Both buttons sit 169 pixels right of the left edge. OK is 85 pixels and Cancel 45 pixels
		// above the bottom, which is y 315 and y 355 for a 400x200 popup.
		_UIControls.Add("PopupOkayButton", new UIButton(_UIControls, 153, 26, (_screenWidth - _width) / 2 + 169, _top + _height - 85, "OKButton"));
		_UIControls["PopupOkayButton"].OnClick += new UIControl.ClickEventHandler(_raiseOnAccept);
		_UIControls.Add("PopupCancelButton", new UIButton(_UIControls, 153, 26, (_screenWidth - _width) / 2 + 169, _top + _height - 45, "CancelButton"));
		_UIControls["PopupCancelButton"].OnClick += new UIControl.ClickEventHandler(_raiseOnDecline);

		Global.SoundWrapper.SoundBegin("GenericPopup");
	}
	#endregion

	public override void Draw(bool darkenBackground)
	{
		if (darkenBackground)
			Global.DrawingWrapper.DrawBox(0, 0, _screenWidth, _screenHeight, (Color.Black).ToArgb(), 127);
		Global.DrawingWrapper.SpriteBegin("PopupBackground");
		Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, _left, _top);

		Global.DrawingWrapper.SpriteEnd();

		int messageboxBorderHorzTextIndent = 36;
		int messageBoxBorderVertTextIndent = 35;
		Global.DrawingWrapper.FontBegin("GeneralBoldFont");
		// The message wraps within the popup width minus a 36-pixel indent on each side.
		Global.DrawingWrapper.DrawText(_messageText, _left + messageboxBorderHorzTextIndent, _top + messageBoxBorderVertTextIndent, _width - messageboxBorderHorzTextIndent * 2, Color.Black);
		Global.DrawingWrapper.FontEnd();
		_UIControls.Draw();
	}
	public override void ProcessKeyboard(DIKeyboard keyboard)
	{
		// The controls see the keyboard first; the shortcut keys are checked afterwards.
		_UIControls.ProcessKeyboard(keyboard, false);
		// A Data value of 128 marks a key press in DirectInput buffered data. Each matching press
		// raises its event, so one buffer can raise both events.
		if (keyboard.KeysPressed != null)
			foreach (BufferedData bd in keyboard.KeysPressed)
				if (bd.Data == 128 && (bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.Return ||
					bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.Space ||
					bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.O))
					_raiseOnAccept();
				else if (bd.Data == 128 && (bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.Escape ||
					bd.Offset == (int)Microsoft.DirectX.DirectInput.Key.C))
					_raiseOnDecline();
	}
}
