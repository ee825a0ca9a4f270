using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.DirectX.DirectSound;

namespace TorrobexHoldings
{
	/// <summary>
	/// A popup offering to load a saved game or to start a new one
	/// </summary>
	public class UILoadGameOrNewGamePopup : UIPopup 
	{
        #region Events

        public delegate void DismissEventHandler();
        public event DismissEventHandler OnLoadGame;
        public event DismissEventHandler OnNewGame;
        public event DismissEventHandler OnCancel;

        protected void _raiseOnLoadGame()
        {
            if (OnLoadGame != null)
                OnLoadGame();
        }
        protected void _raiseOnNewGame()
        {
            if (OnNewGame != null)
                OnNewGame();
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
		/// Constructor using a size and some border info
		/// </summary>
        /// <param name="popupSize"></param>
        /// <param name="messageText"></param>
		/// <param name="borderSpriteName"></param>
		public UILoadGameOrNewGamePopup( Size popupSize, string messageText, string borderSpriteName) 
		{
			_width = popupSize.Width;
			_height = popupSize.Height;
			_messageText = messageText;
			_borderSpriteName = borderSpriteName;

			// Centres the popup on screen; e.g. an 800-wide screen and a 400-wide popup give _left
			// = 200.
			_left = (_screenWidth - _width)/2;
			_top = (_screenHeight - _height)/2;

			_UIControls = new UIControlContainer();
            // The x expression repeats the _left calculation, so both buttons sit 169 pixels in
            // from the popup's left edge. Their y positions are measured up from the popup's
            // bottom edge, 85 and 45 pixels.
            _UIControls.Add("PopupLoadGameButton", new UIButton(_UIControls, 153, 26, (_screenWidth - _width) / 2 + 169, _top + _height - 85, "LoadButton"));
            _UIControls["PopupLoadGameButton"].OnClick += new UIButton.ClickEventHandler(_raiseOnLoadGame);
			_UIControls.Add("PopupNewGameButton", new UIButton( _UIControls, 153, 26, (_screenWidth - _width)/2 + 169, _top + _height - 45, "NewGameButton"));
			_UIControls["PopupNewGameButton"].OnClick += new UIButton.ClickEventHandler(_raiseOnNewGame);

			Global.SoundWrapper.SoundBegin("GenericPopup");
		}



		/// <summary>
		/// Draw the popup, darkening the background if we're told to
		/// </summary>
		/// <param name="darkenBackground"></param>
		public override void Draw( bool darkenBackground )
		{
			if (darkenBackground)
				Global.DrawingWrapper.DrawBox(0, 0, _screenWidth, _screenHeight, Color.Black.ToArgb(), 127);

			//draw our background
			Global.DrawingWrapper.SpriteBegin("PopupBackground");
				// Only tile 0 of the "PopupBackground" sprite is drawn, unstretched, so that image
				// has to match popupSize. _borderSpriteName is stored but not used when drawing.
				Global.DrawingWrapper.DrawSpriteTile(0 /*Popup background*/, 1, _left, _top);
			Global.DrawingWrapper.SpriteEnd();

			//draw our text - simple centering attempt
			int offsetX = 36, offsetY = 35; 
			Global.DrawingWrapper.FontBegin("GeneralBoldFont"); 
				// The text wraps inside the popup width minus the left offset on both sides; e.g.
				// a width of 400 leaves 328 pixels.
				Global.DrawingWrapper.DrawText(_messageText, _left + offsetX, _top + offsetY, _width - offsetX*2, Color.Black); 
			Global.DrawingWrapper.FontEnd(); 

			_UIControls.Draw();
		}

		/// <summary>
		/// Process the keyboard
		/// </summary>
		/// <param name="keyboard"></param>
		public override void ProcessKeyboard( DIKeyboard keyboard )
		{
			_UIControls.ProcessKeyboard(keyboard, false);

            if (keyboard.KeysPressed != null)
            {
                foreach (Microsoft.DirectX.DirectInput.BufferedData data in keyboard.KeysPressed)
                {
                    // DirectInput sets the high bit (128) in buffered data on key-down, so key
                    // releases are ignored. Offset 1 is the escape scan code.
                    if (data.Data == 128)
                    {
                        if (data.Offset == 1) //user hit escape
                            _raiseOnCancel();
                    }
                }
            }
		}
	}
}
