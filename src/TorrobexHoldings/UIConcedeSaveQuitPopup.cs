/*
 * Shows a fixed-size, screen-centred dialog with a message and three buttons, and turns the
 * player's choice into one of three events for its owner. Save-and-quit and cancel raise their
 * events at once. Concede first opens a nested yes/no popup and raises OnConcede only if that
 * popup is accepted. While the nested popup exists, _isUnderPopup is true, and Draw,
 * ProcessKeyboard and ProcessMouse draw it on top and pass it the input. Declining clears both
 * fields and hands control back to the three buttons.
 */
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.DirectX.DirectSound;

namespace TorrobexHoldings
{
	/// <summary>
	/// A popup offering to save and quit, to concede the mission, or to cancel
	/// </summary>
	public class UIConcedeSaveQuitPopup : UIPopup 
	{
        #region Events

        /// <summary>
        /// All three events share this signature and carry no data, so a listener knows the choice
        /// only by which event fired.
        /// </summary>
        public delegate void DismissEventHandler();
        public event DismissEventHandler OnConcede;
        public event DismissEventHandler OnSaveAndQuit;
        public event DismissEventHandler OnCancel;

        /// <summary>
        /// Each raiser checks for null because invoking an event that has no subscribers would
        /// throw a NullReferenceException.
        /// </summary>
        protected void _raiseOnConcede()
        {
            if (OnConcede != null)
                OnConcede();
        }
        protected void _raiseOnSaveAndQuit()
        {
            if (OnSaveAndQuit != null)
                OnSaveAndQuit();
        }
        protected void _raiseOnCancel()
        {
            if (OnCancel != null)
                OnCancel();
        }

        #endregion Events

		//Data members
		private string _messageText = "";
        /// <summary>
        /// Set by _concedeClick and cleared by _concedeCancelClick. The drawing and input methods
        /// use it only while _isUnderPopup is true, so the two fields must change together.
        /// </summary>
        private UIConfirmPopup _uiPopup = null;
        private bool _isUnderPopup = false;

		/// <summary>
		/// Constructor using some border info
		/// </summary>
		/// <param name="borderSpriteName"></param>
		/// <param name="frameSize"></param>
		public UIConcedeSaveQuitPopup(string borderSpriteName, Size frameSize) 
		{
			// The size is fixed here rather than passed in. With a 340-wide box, the message in
			// Draw gets 340 - 2*36 = 268 pixels of wrap width.
			_width = 340;
			_height = 260;

			_borderSpriteName = borderSpriteName;
			_frameSize = frameSize;

			// Integer centring: on an 800x600 screen this gives left (800-340)/2 = 230 and top
			// (600-260)/2 = 170.
			_left = (_screenWidth - _width)/2;
			_top = (_screenHeight - _height)/2;

			_messageText = "If you save and quit your game, you will be able to resume from this point later.  If you concede, all progress in this mission will be lost.";

			_UIControls = new UIControlContainer();
                // The buttons are stacked 35 pixels apart, measured from _top. Their x of 323 is
                // an absolute screen position, not an offset from _left. On an 800-wide screen the
                // 153-wide button spans 323..476 inside a box spanning 230..570, which is almost
                // exactly centred. Other screen widths move the box but not the buttons.
                _UIControls.Add("PopupSaveAndQuitButton", new UIButton(_UIControls, 153, 26, 323, _top + 130, "SaveAndQuitButton"));
                _UIControls["PopupSaveAndQuitButton"].OnClick += new UIButton.ClickEventHandler(_raiseOnSaveAndQuit);
                _UIControls.Add("PopupConcedeButton", new UIButton(_UIControls, 153, 26, 323, _top + 165, "ConcedeButton"));
                // Concede goes through _concedeClick instead of raising OnConcede, so the owner
                // hears of it only after confirmation.
                _UIControls["PopupConcedeButton"].OnClick += new UIButton.ClickEventHandler(_concedeClick);
                _UIControls.Add("PopupCancelButton", new UIButton(_UIControls, 153, 26, 323, _top + 200, "CancelButton"));
				_UIControls["PopupCancelButton"].OnClick += new UIButton.ClickEventHandler(_raiseOnCancel);

			// The popup sound starts once, at construction, not on each Draw.
			Global.SoundWrapper.SoundBegin("GenericPopup");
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
			// The edge loops run while (x+1)*frame < size. With height 260 and 40-pixel frames, y
			// runs from 1 to 5 and fills 40..240. This bottom row at 220 then overlaps the last
			// edge tile instead of leaving a gap.
			Global.DrawingWrapper.DrawSpriteTile(6, 1, _left, _top + _height - _frameSize.Height);
			Global.DrawingWrapper.DrawSpriteTile(2, 1, _left + _width - _frameSize.Width, _top);

			//draw each box
			for (x = 1; (x+1)*_frameSize.Width < _width; x++)
				for (y = 1; (y+1)*_frameSize.Height < _height; y++)
					Global.DrawingWrapper.DrawSpriteTile(4, 1, _left + x*_frameSize.Width, _top + y*_frameSize.Height);

			//right side, bottom side and lower right
			for (y = 1; (y+1)*_frameSize.Height < _height; y++)
				Global.DrawingWrapper.DrawSpriteTile(5, 1, _left + _width - _frameSize.Width, _top + y*_frameSize.Height);
			// The right and bottom edges are drawn after the centre fill, so in draw order they
			// land over any centre tiles that overlap them.
			for (x = 1; (x+1)*_frameSize.Width < _width; x++)
				Global.DrawingWrapper.DrawSpriteTile(7, 1, _left + x*_frameSize.Width, _top + _height - _frameSize.Height);
			Global.DrawingWrapper.DrawSpriteTile(8, 1, _left + _width - _frameSize.Width, _top + _height - _frameSize.Height);

			Global.DrawingWrapper.SpriteEnd();

            //draw our text - simple centering attempt
            int offsetX = 36, offsetY = 35;
            Global.DrawingWrapper.FontBegin("GeneralBoldFont");
            // The wrap width is the box width less both margins, which keeps the text 36 pixels in
            // from each side.
            Global.DrawingWrapper.DrawText(_messageText, _left + offsetX, _top + offsetY, _width - offsetX * 2, Color.Black);
            Global.DrawingWrapper.FontEnd(); 

			_UIControls.Draw();

			// Drawn last, and with false, so it sits above the buttons and the screen is not
			// darkened a second time.
			if (_isUnderPopup)
				_uiPopup.Draw(false);
		}

		/// <summary>
		/// Process the keyboard
		/// </summary>
		/// <param name="keyboard"></param>
		public override void ProcessKeyboard( DIKeyboard keyboard )
		{
			// The buttons still receive the keyboard while the confirmation is open, with
			// _isUnderPopup passed along. Mouse input, by contrast, is withheld from them
			// entirely.
			_UIControls.ProcessKeyboard(keyboard, _isUnderPopup);

			if (_isUnderPopup)
				_uiPopup.ProcessKeyboard(keyboard);
			else
			{
				if (keyboard.KeysPressed != null)
				{
					foreach (Microsoft.DirectX.DirectInput.BufferedData data in keyboard.KeysPressed)
					{
						// 128 is the high bit that DirectInput sets on a key press, so key
						// releases are ignored and Escape acts once per stroke.
						if (data.Data == 128)
						{
							if (data.Offset == 1) //user hit escape
								_raiseOnCancel();
						}
					}
				}
			}
		}

		/// <summary>
		/// Get mouse input
		/// </summary>
		/// <param name="mouse"></param>
		public override void ProcessMouse( DIMouse mouse )
		{
			if (!_isUnderPopup)
				_UIControls.ProcessMouse(mouse, false);
			else
				_uiPopup.ProcessMouse(mouse);
		}

		/// <summary>
		/// Concede button clicked event handler
		/// </summary>
		protected void _concedeClick() 
		{ 
			// Setting the flag routes all later draw and input calls to the new popup. The three
			// buttons stay in place beneath it.
			_isUnderPopup = true;
			_uiPopup = new UIConfirmPopup(new Size(346, 275), "Do you really wish to concede?  (If you want to save your game, click 'Cancel' and then 'Save & Quit'.)", "PopupTemplate");
			_uiPopup.OnAccept += new UIConfirmPopup.DismissEventHandler(_concedeConfirmClick);
			_uiPopup.OnDecline += new UIConfirmPopup.DismissEventHandler(_concedeCancelClick);
		}

		protected void _concedeConfirmClick()
		{
			// Only accepting the confirmation reaches OnConcede.
			_raiseOnConcede();
		}

		protected void _concedeCancelClick()
		{
			// Both fields are reset together so Draw and the input methods go back to the three
			// buttons.
			_isUnderPopup = false;
			_uiPopup = null;
		}
	}
}
