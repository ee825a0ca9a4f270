/*
 * Shows a centred 425-by-450 popup listing the .sav files in a folder, a panel describing the
 * highlighted save, and Cancel and OK buttons. Picking a list entry enables OK and rebuilds the
 * info panel from that file. OK, Enter or Space first test-loads the save; if that throws, an
 * error popup held in _infoPopup opens instead of OnDismiss being raised. While _infoPopup is set
 * it is drawn on top and receives all input, until its dismissal clears it. OnDismiss carries the
 * chosen name without folder or extension, or an empty string when nothing is selected; Escape and
 * Cancel raise OnCancel.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using LOL;

public class UILoadGamePopup : UIPopup
{
	#region Declaration Section

		public event DismissEventHandler OnDismiss;
		public delegate void DismissEventHandler(string result);

		public event CancelEventHandler OnCancel;
		public delegate void CancelEventHandler();

		/// <summary>
		/// Joined directly to a list name and ".sav" when files are read, so it must end with a
		/// folder separator: saves\ plus Game1 gives saves\Game1.sav.
		/// </summary>
		private string _pathToFolder = "";

		/// <summary>
		/// Set in the constructor and afterwards only replaced, never cleared, so Draw always has a
		/// panel to draw.
		/// </summary>
		private UISaveGameInfoDisplay _uiSaveGameInfoDisplay = null;

        protected UIInfoPopup _infoPopup = null;

	#endregion

	public UILoadGamePopup(string borderSpriteName, Size frameSize, string pathToFolder)
    {
		_pathToFolder = pathToFolder;

        int screenWidth = _screenWidth;
        int screenHeight = _screenHeight;
       _width = 425;
       _height = 450;
	   _borderSpriteName = borderSpriteName;
    	_frameSize = frameSize;
	   _left = (screenWidth - _width) / 2;
    	_top = (screenHeight - _height) / 2;

		_UIControls = new UIControlContainer();

        Color infoLabelColor = Color.FromArgb(64, 64, 64);

		_UIControls.Add("LoadGameLabel", new UILabel(_UIControls, "Load Game:", "CardNameFont", _left + 25, _top + 20, System.Drawing.Color.Black, System.Drawing.Color.Black));
		_UIControls.Add("LoadGameList", new UIFileListbox(_UIControls, _left + 25, _top + 50, 375, 230, System.Drawing.Color.Black, System.Drawing.Color.White));
		((UIFileListbox)_UIControls["LoadGameList"]).OnChange += new UIFileListbox.ChangeEventHandler(_selectedItem);

        // Starts as a placeholder panel, since no save is selected yet.
        _uiSaveGameInfoDisplay = new UISaveGameInfoDisplay(_UIControls, _left + 10, _top + 290, null);

		if (System.IO.Directory.Exists(pathToFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar)))
		{
			string display = "";
			string[] files = System.IO.Directory.GetFiles(pathToFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar), "*.sav");
			for (int i = 0; i < files.Length; i++)
			{
				// The list shows bare names: everything after the last separator, then everything
				// before the last dot, so a path ending in Game 1.sav becomes Game 1.
				display = files[i].Substring(files[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
				display = display.Substring(0, display.LastIndexOf("."));
				((UIFileListbox)_UIControls["LoadGameList"]).AddFilename(display);
			}
		}

        UIButton button = new UIButton(_UIControls, 65, 21, (_left + _width) - 160, (_top + _height) - 48, "CancelButtonSmall");
	    button.OnClick += new UIButton.ClickEventHandler(_raiseCancel);
	    _UIControls.Add("PopupCancelButton", button);

        button = new UIButton(_UIControls, 65, 21, (_left + _width) - 90, (_top + _height) - 48, "OKButtonSmall");
        button.OnClick += new UIButton.ClickEventHandler(_raiseOnDismiss);
        _UIControls.Add("PopupOkayButton", button);
		// OK stays disabled until _selectedItem runs for a picked entry.
		_UIControls["PopupOkayButton"].IsEnabled = false;
    }

    protected void _raiseOnDismiss()
    {
        string result = "";
		if (((UIFileListbox)_UIControls["LoadGameList"]).SelectedListItem != null)
		{
			// The loaded state and setup info are not kept; these calls test that the save can be
			// read and turned into setup info for the selected mod, and any exception stops the
			// dismissal.
			try
			{
				string fullPathAndFilename = _pathToFolder + ((UIFileListbox)_UIControls["LoadGameList"]).SelectedListItem.Value + ".sav";
				SavedGameState gameState = SavedGameState.LoadGameFromFile(fullPathAndFilename);
				string serverGameState = gameState.GetGameState();
				GameSetup.GameSetupInfo setup = GameInProgress.GetGameSetupInfo(LOLMainMenu.ThisMenu.SelectedModInfo, serverGameState);
			}
			catch
			{
                _infoPopup = new UIInfoPopup(new Size(300, 130), "An error was encountered loading that save game.  Perhaps it was saved in an older version of Land of Legends?", "PopupTemplate", new Size(40, 40));
                _infoPopup.OnDismiss += new UIInfoPopup.DismissEventHandler(_popupDismissal);
                // Returning here leaves this popup open with the error popup above it, and
                // OnDismiss is not raised.
                return;
			}
		}

        if (OnDismiss != null)
        {
            if (((UIFileListbox)(_UIControls["LoadGameList"])).SelectedListItem != null)
            {
                result = ((UIFileListbox)(_UIControls["LoadGameList"])).SelectedListItem.Value;
				
                OnDismiss(result);
            }
            else
            {
                // Reached when nothing is selected, which the Enter and Space keys can do even
                // while OK is disabled.
                OnDismiss("");
            }
        }

    }

    protected void _raiseCancel()
    {
        if (OnCancel != null)
        {
            OnCancel();
        }
    }

    protected void _selectedItem(UIFileListbox.UIFileListboxItem changedListItem)
    {
		string fileName = changedListItem.Value;
		_UIControls["PopupOkayButton"].IsEnabled = true;

		// An empty state string leaves the previous panel in place, so it can still describe the
		// earlier selection.
		string gameState = LOLMainMenu.GetGameStateStringFromSaveFile(_pathToFolder + fileName + ".sav");

		if (gameState != "")
		{
			try
			{
				SavedGameState savedGame = new SavedGameState(gameState);
				// A new panel replaces the old one rather than updating it; if parsing the state
				// or building the panel throws, a placeholder panel is shown instead.
				_uiSaveGameInfoDisplay = new UISaveGameInfoDisplay(_UIControls, _left + 10, _top + 290, savedGame);
			}
			catch
			{
				_uiSaveGameInfoDisplay = new UISaveGameInfoDisplay(_UIControls, _left + 10, _top + 290, null);
			}
		}
    }

    private void _popupDismissal()
    {
        // Clearing this returns drawing and input to the list and buttons.
        _infoPopup = null;
    }

     public override void Draw(bool darkenBackground)
    {
        int lEnd = 0;
        int tEnd = 0;

        if (darkenBackground == true)
            Global.DrawingWrapper.DrawBox(0, 0,
                                          _screenWidth, _screenHeight,
                                          Color.Black.ToArgb(), 127);

        Global.DrawingWrapper.SpriteBegin(_borderSpriteName);

        // Draw the Top-Left Corner
        Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, _left, _top);

        // Draw the Left Side
        tEnd = 1;
        while (((tEnd + 1) * _frameSize.Height) < (_height))
        {
            Global.DrawingWrapper.DrawSpriteTile(3, 1.0f, _left,
                                                _top + (tEnd * _frameSize.Height));
            tEnd++;
        }

        // Draw the Top Side
        lEnd = 1;
        while (((lEnd + 1) * _frameSize.Width) < (_width))
        {
            Global.DrawingWrapper.DrawSpriteTile(1, 1.0f, _left + (lEnd * _frameSize.Width), _top);
            lEnd++;
        }

        // Draw the Bottom-Left Corner
        Global.DrawingWrapper.DrawSpriteTile(6, 1.0f, _left, _top + _height - _frameSize.Height);

        // Draw the Top-Right Corner
        Global.DrawingWrapper.DrawSpriteTile(2, 1.0f, _left + _width - _frameSize.Width, _top);

        // Draw the Fill
        lEnd = 1;
        while (((lEnd + 1) * _frameSize.Width) < (_width))
        {
            tEnd = 1;
            while (((tEnd + 1) * _frameSize.Height) < (_height))
            {
                Global.DrawingWrapper.DrawSpriteTile(4, 1.0f, _left + (lEnd * _frameSize.Width), _top + (tEnd * _frameSize.Height));

                tEnd++;
            }
            lEnd++;
        }
        // Draw the right Side
        tEnd = 1;
        while (((tEnd + 1) * _frameSize.Height) < (_height))
        {
            Global.DrawingWrapper.DrawSpriteTile(5, 1.0f, _left + _width - _frameSize.Width,
                                              _top + (tEnd * _frameSize.Height));
            tEnd++;
        }
        // Draw the bottom edge
        lEnd = 1;
        while (((lEnd + 1) * _frameSize.Width) < (_width))
        {
            Global.DrawingWrapper.DrawSpriteTile(7, 1.0f, _left + (lEnd * _frameSize.Width),
                                              _top + _height - _frameSize.Height);
            lEnd++;
        }
        // Draw the bottom right corner
        Global.DrawingWrapper.DrawSpriteTile(8, 1.0f, _left + _width - _frameSize.Width,
                                          _top + _height - _frameSize.Height);

        Global.DrawingWrapper.SpriteEnd();

        // The info panel is drawn between the frame and the controls.
        _uiSaveGameInfoDisplay.Draw();

        _UIControls.Draw();

        if (_infoPopup != null)
        {
            _infoPopup.Draw(false);
        }
    }

    public override void ProcessMouse(DIMouse mouse)
    {
        if (_infoPopup == null)
        {
            _UIControls.ProcessMouse(mouse, false);
        }
        else
        {
            _infoPopup.ProcessMouse(mouse);
        }
    }

    public override void ProcessKeyboard(DIKeyboard keyboard)
    {
        if (_infoPopup == null)
        {
            _UIControls.ProcessKeyboard(keyboard, false);

            if (keyboard.KeysPressed != null)
            {
                foreach (BufferedData bd in keyboard.KeysPressed)
                {
                    // Keys are handled in buffer order; once a confirm key fails to load and opens
                    // the error popup, later keys in the same buffer still reach this loop.
                    if (bd.Data == 0x80)
                    {
                        if (bd.Offset == 0x1C || bd.Offset == 0x39) // Enter or Space Bar
                        {
                            _raiseOnDismiss();
                        }
                        if (bd.Offset == 0x01) // Escape
                        {
                            _raiseCancel();
                        }
                    }
                }
            }
        }
        else
        {
            _infoPopup.ProcessKeyboard(keyboard);
        }
    }
}
