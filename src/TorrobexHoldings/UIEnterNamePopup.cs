/*
 * Asks for a new profile name in a centred dialog and reports the result through a single
 * OnDismiss event that carries a string. The OK button, the Enter key and the text box's own
 * submit all go through _raiseOnDismiss. That method rejects an empty or already-used name by
 * opening an info popup instead of raising the event. While the info popup exists it is drawn on
 * top and receives all input, and its own dismissal clears the field so the dialog works again.
 * Cancelling is allowed only when the constructor's flag is set, and it raises OnDismiss with an
 * empty string.
 */
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.DirectX.DirectSound;

namespace TorrobexHoldings
{
	/// <summary>
	/// A popup asking the user to enter a profile name
	/// </summary>
	public class UIEnterNamePopup : UIPopup 
	{
        #region Events

        /// <summary>
        /// A listener tells cancel from success by the argument. A successful submit never passes
        /// an empty string, because _raiseOnDismiss refuses one.
        /// </summary>
        public delegate void DismissEventHandler(string newName);
        public event DismissEventHandler OnDismiss;

        protected void _raiseCancel()
        {
            if (OnDismiss != null)
                OnDismiss(""); //if they cancel we don't care what the name is
        }
        protected void _raiseOnDismiss()
		{
			// Emptiness is checked before the profile lookup, so UserProfileDoesExist is never
			// asked about an empty name.
			string name = _UIControls["PopupNameTextBox"].Value;
			if (name == "")
			{
				// Assigning _infoPopup is what blocks further input to the dialog. The text box is
				// not cleared, so the user can correct the name after dismissing the message.
				_infoPopup = new UIInfoPopup(new Size(300, 130), "You must enter a name.", "PopupTemplate", new Size(40, 40));
				_infoPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
			} else if (UserProfile.UserProfileDoesExist(name)) {
				_infoPopup = new UIInfoPopup(new Size(300, 130), "That name already exists.  Please enter a new name for this profile.", "PopupTemplate", new Size(40, 40));
				_infoPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
			} else {
				// Only a name that is non-empty and not already a profile reaches here. The text
				// box is read again rather than reusing name.
				if (OnDismiss != null)
					OnDismiss(_UIControls["PopupNameTextBox"].Value);
			}
		}
        #endregion Events

		/// <summary>
		/// Non-null exactly while a validation message is showing. Draw, ProcessMouse and
		/// ProcessKeyboard all branch on it.
		/// </summary>
		protected UIInfoPopup _infoPopup = null;

		/// <summary>
		/// Controls both the Cancel button and the Escape key. Without it, the only way out of the
		/// dialog is a valid name.
		/// </summary>
		private bool _canCancel;


		/// <summary>
		/// Constructor using some border info
		/// </summary>
		/// <param name="canCancel"></param>
		/// <param name="borderSpriteName"></param>
		/// <param name="frameSize"></param>
		public UIEnterNamePopup(bool canCancel, string borderSpriteName, Size frameSize) 
		{
			_canCancel = canCancel;
			// The size is fixed. With this height, the buttons sit 48 pixels above the bottom
			// edge, at _top + 177.
			_width = 350;
			_height = 225;

			_borderSpriteName = borderSpriteName;
			_frameSize = frameSize;

			_left = (_screenWidth - _width)/2;
			_top = (_screenHeight - _height)/2;

			_UIControls = new UIControlContainer();

			_UIControls.Add("PopupNameLabel", new UILabel(_UIControls, "Enter Your Name:", "GeneralBoldFont", _left + 30, _top + 25, Color.Black, Color.Black));

			_UIControls.Add("PopupNameTextBox", new UITextbox(_UIControls, _left + 30, _top + 50, 290, 20, "GeneralFont", 15, Color.Black, Color.White, false, 0,""));
				((UITextbox)(_UIControls["PopupNameTextBox"])).OnSubmit += new UITextbox.OnSubmitEventHandler(_nameEnter);
				// Focus is given at construction so typing goes into the name box without a click.
				_UIControls["PopupNameTextBox"].Focus();

			_UIControls.Add("NameInfoNoteLabel", new UILabel(_UIControls, "Note:", "GeneralBoldFont", _left + 30, _top + 80, Color.Black, Color.Black));
			_UIControls.Add("NameInfoLabel", new UILabel(_UIControls, "The name you entered will be used frequently in the campaign, so try to make it something that sounds good in context.", "GeneralFont", _left + 75, _top + 80, Color.Black, Color.Black, FontHandler.TextAlign.Left, 240));
			_UIControls.Add("NameInfoLabel2", new UILabel(_UIControls, "Ex: 'Welcome back, [Name], it's been a long time!'", "GeneralFont", _left + 75, _top + 135, Color.Black, Color.Black, FontHandler.TextAlign.Left, 240));

			// Button x positions are absolute screen coordinates, not offsets from _left. Cancel
			// at 380 and OK at 455 leave a 10-pixel gap between the two 65-wide buttons.
			_UIControls.Add("PopupOkayButton", new UIButton(_UIControls, 65, 21, 455, _top + _height - 48, "OKButtonSmall"));
			_UIControls["PopupOkayButton"].OnClick += new UIButton.ClickEventHandler(_raiseOnDismiss);
			
			if (canCancel)
			{
				_UIControls.Add("PopupCancelButton", new UIButton(_UIControls, 65, 21, 380, _top + _height - 48, "CancelButtonSmall"));
				_UIControls["PopupCancelButton"].OnClick += new UIButton.ClickEventHandler(_raiseCancel);
			}
		}



		/// <summary>
		/// Draw the popup, darkening the background if we're told to
		/// </summary>
		/// <param name="darkenBackground"></param>
		public override void Draw( bool darkenBackground )
		{
			int x = 0, y = 0;

			if (darkenBackground)
				Global.DrawingWrapper.DrawBox(0, 0, _screenWidth, _screenHeight, Color.Black.ToArgb(), 127);

			//draw our background
			Global.DrawingWrapper.SpriteBegin(_borderSpriteName);
			//upper left
			Global.DrawingWrapper.DrawSpriteTile(0, 1, _left, _top);
			//left side
			for (y = 1; (y+1)*_frameSize.Height < _height; y++)
				Global.DrawingWrapper.DrawSpriteTile(3, 1, _left, _top + y*_frameSize.Height);
			//top side, lower left and upper right
			for (x = 1; (x+1)*_frameSize.Width < _width; x++)
				Global.DrawingWrapper.DrawSpriteTile(1, 1, _left + x*_frameSize.Width, _top);
			Global.DrawingWrapper.DrawSpriteTile(6, 1, _left, _top + _height - _frameSize.Height);
			Global.DrawingWrapper.DrawSpriteTile(2, 1, _left + _width - _frameSize.Width, _top);

			//draw each box
			for (x = 1; (x+1)*_frameSize.Width < _width; x++)
				for (y = 1; (y+1)*_frameSize.Height < _height; y++)
					Global.DrawingWrapper.DrawSpriteTile(4, 1, _left + x*_frameSize.Width, _top + y*_frameSize.Height);

			//right side, bottom side and lower right
			for (y = 1; (y+1)*_frameSize.Height < _height; y++)
				Global.DrawingWrapper.DrawSpriteTile(5, 1, _left + _width - _frameSize.Width, _top + y*_frameSize.Height);
			for (x = 1; (x+1)*_frameSize.Width < _width; x++)
				Global.DrawingWrapper.DrawSpriteTile(7, 1, _left + x*_frameSize.Width, _top + _height - _frameSize.Height);
			Global.DrawingWrapper.DrawSpriteTile(8, 1, _left + _width - _frameSize.Width, _top + _height - _frameSize.Height);

			Global.DrawingWrapper.SpriteEnd();

			

			// The controls are drawn after the frame, and the info popup after them with false, so
			// it covers them without a second darkening.
			_UIControls.Draw();

			if (_infoPopup != null)
				_infoPopup.Draw(false);
		}

		public override void ProcessMouse( DIMouse mouse )
		{
			// The mouse reaches either the dialog's controls or the info popup, never both.
			if (_infoPopup == null)
				_UIControls.ProcessMouse(mouse, false);
			else
				_infoPopup.ProcessMouse(mouse);
		}
		
		public override void ProcessKeyboard( DIKeyboard keyboard )
		{
			// While the info popup is up, the Enter and Escape checks below are skipped as well,
			// so a key press cannot resubmit or cancel past the message.
			if (_infoPopup == null)
			{
				_UIControls.ProcessKeyboard(keyboard, false);

				if (keyboard.KeysPressed != null)
				{
					foreach (Microsoft.DirectX.DirectInput.BufferedData data in keyboard.KeysPressed)
					{
						// Only key-down events, which have the 128 bit set in DirectInput's data,
						// are counted, so key releases are ignored.
						if (data.Data == 128)
						{
                            if (data.Offset == 28) //user hit enter
                            {
                                // Enter here and the text box's OnSubmit both lead to
                                // _raiseOnDismiss, so the same validation applies to either path.
                                _raiseOnDismiss();
                            }
                            else if (data.Offset == 1 && _canCancel) //user hit escape
							    _raiseCancel();
						}
					}
				}
			}
			else
				_infoPopup.ProcessKeyboard(keyboard);
		}

		/// <summary>
		/// The submitted text is ignored; _raiseOnDismiss rereads the text box, so every path
		/// validates the same value.
		/// </summary>
		private void _nameEnter(string name)
		{
			_raiseOnDismiss();
		}

		/// <summary>
		/// Called when the info popup dismisses
		/// </summary>
		private void _popupDismissal()
		{
			// Clearing the reference is all it takes to hand input back to the dialog's own
			// controls.
			_infoPopup = null;
		}

	}
}
