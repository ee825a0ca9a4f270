/*
 * Shows a centred 340-by-340 popup that lists the stored profiles by name, with buttons to add a
 * profile and to confirm the choice. The list is filled from registry subkeys and preselects the
 * game profile's selected profile. New opens a nested name-entry popup held in _namePopup. While
 * that field is set, Draw paints the nested popup over the frame and controls, and all mouse and
 * keyboard input goes to it instead of the list. Confirming loads the chosen user profile, saves
 * it as the game profile's selection, sets the mod's current campaign from it and raises
 * OnDismiss.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using TorrobexHoldings;

public class UIChangeProfilePopup : UIPopup
{
	#region Declaration Section

		public event DismissEventHandler OnDismiss;
		public delegate void DismissEventHandler();

		/// <summary>
		/// Non-null only while a new profile name is being entered; _namePopupDismiss sets it back
		/// to null.
		/// </summary>
		private UIEnterNamePopup _namePopup = null;
	#endregion

	public UIChangeProfilePopup(string borderSpriteName, Size frameSize)
    {
        int screenWidth = _screenWidth;
        int screenHeight = _screenHeight;
       _width = 340;
       _height = 340;
	   _borderSpriteName = borderSpriteName;
    	_frameSize = frameSize;
	   _left = (screenWidth - _width) / 2;
    	_top = (screenHeight - _height) / 2;

		_UIControls = new UIControlContainer();

		_UIControls.Add("ChangeProfileLabel", new UILabel(_UIControls, "Select Profile:", "CardNameFont", _left + 25, _top + 20, System.Drawing.Color.Black, System.Drawing.Color.Black));
		_UIControls.Add("ChangeProfileList", new UIProfileListbox(_UIControls, _left + 25, _top + 50, 290, 230, System.Drawing.Color.Black, System.Drawing.Color.White));

		// One list entry per registry subkey under the profile settings path, listed by the Name
		// stored in it: Mono's registry gives subkey names in lower case.
		string[] _arrPlayers = Global.Registry.GetSubKeysInKey(Global.RegistryPathToProfileSettings);
		for (int i = 0; i < _arrPlayers.Length; i++)
		{
			((UIProfileListbox)_UIControls["ChangeProfileList"]).AddPlayer(Global.Registry.GetRegistryValue(Global.RegistryPathToProfileSettings + _arrPlayers[i] + "\\Name"));
        }

		// Select the player in the list that is our default player

		((UIProfileListbox)_UIControls["ChangeProfileList"]).SelectListItem(GameProfile.CurrentGameProfile.SelectedProfile);

		UIButton button = new UIButton(_UIControls, 65, 21, 405, (_top + _height) - 48, "NewButtonSmall");
       	button.OnClick += new UIButton.ClickEventHandler(_raiseNewProfile);
       	_UIControls.Add("PopupNewProfileButton", button);

        button = new UIButton(_UIControls, 65, 21, 480, (_top + _height) - 48, "OKButtonSmall");
       	button.OnClick += new UIButton.ClickEventHandler(_raiseOnDismiss);
       	_UIControls.Add("PopupOkayButton", button);
    }

    protected void _raiseNewProfile()
    {
		// Only creates and hooks the nested popup; it shows and takes input because Draw and the
		// input handlers check _namePopup.
		_namePopup = new UIEnterNamePopup(true, _borderSpriteName, _frameSize);
		_namePopup.OnDismiss += new UIEnterNamePopup.DismissEventHandler(_namePopupDismiss);
    }

    protected void _raiseOnDismiss()
    {
		// The load has to come first: the next line reads the Name of the profile it makes
		// current, and the campaign lookup below reads that profile's SelectedCampaign.
		UserProfile.LoadCurrentUserProfile(((UIProfileListbox)_UIControls["ChangeProfileList"]).Value);
		GameProfile.CurrentGameProfile.SelectedProfile = UserProfile.CurrentUserProfile.Name;
		GameProfile.SaveCurrentGameProfile();

		LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign = LOLMainMenu.ThisMenu.SelectedModInfo.GetCampaignInfoFromCampaignName(UserProfile.CurrentUserProfile.SelectedCampaign);

        if (OnDismiss != null)
        {
            OnDismiss();
        }
    }

    protected void _changeFavoriteColor(bool selectedNextItem)
    {
        if (((UIColorPicker)(_UIControls["ColorPickerFav"])).ChosenColor.Equals(((UIColorPicker)(_UIControls["ColorPicker2ndFav"])).ChosenColor))
        {
            if (selectedNextItem == true)
            {
                ((UIColorPicker)(_UIControls["ColorPickerFav"])).ChooseNextItem();
            }
            else
            {
                ((UIColorPicker)(_UIControls["ColorPickerFav"])).ChoosePreviousItem();
            }
        }
    }

    protected void _change2ndFavoriteColor(bool selectedNextItem)
    {
        if (((UIColorPicker)(_UIControls["ColorPicker2ndFav"])).ChosenColor.Equals(((UIColorPicker)(_UIControls["ColorPickerFav"])).ChosenColor))
        {
            if (selectedNextItem == true)
            {
                ((UIColorPicker)(_UIControls["ColorPicker2ndFav"])).ChooseNextItem();
            }
            else
            {
                ((UIColorPicker)(_UIControls["ColorPicker2ndFav"])).ChoosePreviousItem();
            }
        }
    }

	protected void _namePopupDismiss(string newName)
	{
		// An empty name adds nothing; otherwise a default profile is created under that name, then
		// added to the list and selected, so OK would load it.
		if (newName != "")
		{
			UserProfile.CreateDefaultUserProfile(newName);
			((UIProfileListbox)_UIControls["ChangeProfileList"]).AddPlayer(newName);
			((UIProfileListbox)_UIControls["ChangeProfileList"]).SelectListItem(newName);							
		}

		// Cleared in both cases, which hands input back to this popup's list and buttons and stops
		// drawing the nested popup.
		_namePopup = null;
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
        // Frame tiling works as in the campaign popup: each loop stops once the next tile would
        // reach the size, and edges and corners drawn later cover any overshoot.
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

        _UIControls.Draw();

		// Drawn last, without darkening, so it sits above this popup's controls.
		if (_namePopup != null)
			_namePopup.Draw(false);
    }

    public override void ProcessMouse(DIMouse mouse)
    {
		// Input goes to exactly one place: the list and buttons when no name popup is open,
		// otherwise only the name popup.
		if (_namePopup == null)
			_UIControls.ProcessMouse(mouse, false);
		else
			_namePopup.ProcessMouse(mouse);
    }

    public override void ProcessKeyboard(DIKeyboard keyboard)
    {
		if (_namePopup == null)
		{
			_UIControls.ProcessKeyboard(keyboard, false);

			if (keyboard.KeysPressed != null)
			{
				foreach (BufferedData bd in keyboard.KeysPressed)
				{
					// The key check matches the campaign popup's: on any of the three offsets, the
					// current list choice is loaded and OnDismiss is raised.
					if (bd.Data == 0x80)
					{
						if (bd.Offset == 0x01 ||
							bd.Offset == 0x1C ||
							bd.Offset == 0x39)
						{
							_raiseOnDismiss();
						}
					}
				}
			}
		}
		else
		{
			_namePopup.ProcessKeyboard(keyboard);
		}
    }
}
