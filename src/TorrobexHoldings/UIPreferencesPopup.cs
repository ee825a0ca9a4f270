/*
 * Edits, in one dialog, the current user profile's race, colours and display toggles and the game
 * profile's sound, music and full-screen settings. The constructor copies each stored value into a
 * picker or checkbox. _raiseOnDismiss copies them all back, saves both profiles, applies the sound
 * settings and then raises OnDismiss. There is no cancel path: the OK button and the Escape,
 * Enter, Space and O keys all run the same commit. The two colour pickers' change handlers keep
 * the favourite and second favourite from landing on the same colour. When canChangePlayerPrefs is
 * false, the race and colour controls are shown disabled.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.DirectX.DirectSound;

namespace TorrobexHoldings
{
	/// <summary>
	/// A popup for editing the player's options and the game options
	/// </summary>
	public class UIPreferencesPopup : UIPopup 
	{
        #region Events

        /// <summary>
        /// Carries nothing. By the time it fires, every setting has already been saved.
        /// </summary>
        public delegate void DismissEventHandler();
        public event DismissEventHandler OnDismiss;

        #endregion Events

		/// <summary>
		/// Constructor using some border info
		/// </summary>
		/// <param name="borderSpriteName"></param>
		/// <param name="frameSize"></param>
		/// <param name="canChangePlayerPrefs"></param>
		public UIPreferencesPopup(string borderSpriteName, Size frameSize, bool canChangePlayerPrefs) 
		{
            int screenW = _screenWidth, screenH = _screenHeight;

			// Fixed 340x400 box. All controls below are placed as offsets from _left and _top, in
			// rows 30 pixels apart.
			_width = 340;
			_height = 400;

			_borderSpriteName = borderSpriteName;
			_frameSize = frameSize;

			_left = (screenW - _width)/2;
			_top = (screenH - _height)/2;

			_UIControls = new UIControlContainer();

            // Reads the current user profile directly, so a profile must be loaded before this
            // popup is built.
            _UIControls.Add("PlayerOptionsLabel", new UILabel(_UIControls, UserProfile.CurrentUserProfile.Name + "'s Options", "CardNameFont", _left + 25, _top + 20, Color.Black, Color.Black));
            _UIControls.Add("PlayerOptionsLabel1", new UILabel(_UIControls, "Favorite Race:", "GeneralBoldFont", _left + 50, _top + 50, Color.Black, Color.Black));
			string[] playableRaces = Race.GetPlayableRaceNameList(true, false);
			// s holds the text to preselect. It is the literal "Random" when that is what is
			// stored, otherwise the race's display name, because the picker is filled with names
			// and is chosen by name, not by ID.
			string s = "";
			if (UserProfile.CurrentUserProfile.FavoriteRaceID == "Random")
				s = "Random";
			else
				s = Race.GetRaceFromID(UserProfile.CurrentUserProfile.FavoriteRaceID).Name;
			_UIControls.Add("ProfileRacePicker", new UIStringPicker(_UIControls, _left + 180, _top + 50 - 2, 90, "GeneralBoldFont", System.Drawing.Color.Black, System.Drawing.Color.Black, playableRaces, 0));
			((UIStringPicker)_UIControls["ProfileRacePicker"]).ChooseItem(s, false);
			// Shade index 2 is used in three places: for the colours offered here, for the stored
			// colours preselected below, and for the name lookup in _raiseOnDismiss. Changing it
			// in one place would stop the saved and shown colours from matching.
			Color[] colors = LOLMainMenu.ThisMenu.SelectedModInfo.GetShadeOfAllPlayerColors(2); 

            _UIControls.Add("PlayerOptionsLabel2", new UILabel(_UIControls, "Favorite Color:", "GeneralBoldFont", _left + 50, _top + 80, Color.Black, Color.Black));
            _UIControls.Add("ColorPickerFav", new UIColorPicker(_UIControls, _left + 180, _top + 80, 90, colors, 0));
			((UIColorPicker)_UIControls["ColorPickerFav"]).ChooseItem(UserProfile.CurrentUserProfile.FavoriteColors[2], false);
			((UIColorPicker)_UIControls["ColorPickerFav"]).OnChange += new UIColorPicker.ChangeEventHandler(_changeFavoriteColor);
            _UIControls.Add("PlayerOptionsLabel3", new UILabel(_UIControls, "2nd Fav. Color:", "GeneralBoldFont", _left + 50, _top + 110, Color.Black, Color.Black));
            _UIControls.Add("ColorPicker2ndFav", new UIColorPicker(_UIControls, _left + 180, _top + 110, 90, colors, 1));
			((UIColorPicker)_UIControls["ColorPicker2ndFav"]).ChooseItem(UserProfile.CurrentUserProfile.FavoriteColors2[2], false);
			((UIColorPicker)_UIControls["ColorPicker2ndFav"]).OnChange += new UIColorPicker.ChangeEventHandler(_change2ndFavoriteColor);

			// One flag is reused for every checkbox, so each block sets it both ways before its
			// checkbox is added.
			bool isChecked = false;

			if (UserProfile.CurrentUserProfile.ShowBattleAnimations)
				isChecked = true;
			else
				isChecked = false;
			_UIControls.Add("ShowBattleAnimationsLabel", new UILabel(_UIControls, "Show Battle Animations?", "GeneralBoldFont", _left + 50, _top + 140, Color.Black, Color.Black));
			_UIControls.Add("ShowBattleAnimationsCheckbox", new UICheckbox(_UIControls, _left + 240, _top + 140, isChecked));
			
			if (UserProfile.CurrentUserProfile.ShowGrid)
				isChecked = true;
			else
				isChecked = false;
			_UIControls.Add("ShowGridLabel", new UILabel(_UIControls, "Show Grid on Map?", "GeneralBoldFont", _left + 50, _top + 170, Color.Black, Color.Black));
			_UIControls.Add("ShowGridCheckbox", new UICheckbox(_UIControls, _left + 240, _top + 170, isChecked));

            // Only the race and colour controls are disabled; the grid and battle-animation
            // checkboxes stay editable. _raiseOnDismiss still reads and saves the disabled
            // pickers' values.
            if (!canChangePlayerPrefs)
            {
                _UIControls["PlayerOptionsLabel1"].IsEnabled = false;
				_UIControls["PlayerOptionsLabel2"].IsEnabled = false;
				_UIControls["PlayerOptionsLabel3"].IsEnabled = false;
                _UIControls["ProfileRacePicker"].IsEnabled = false;
                _UIControls["ColorPickerFav"].IsEnabled = false;
                _UIControls["ColorPicker2ndFav"].IsEnabled = false;
            }

            _UIControls.Add("GameOptionsLabel", new UILabel(_UIControls, "Game Options", "CardNameFont", _left + 25, _top + 210, Color.Black, Color.Black));
            if (GameProfile.CurrentGameProfile.IsFullScreen)
                isChecked = true;
            else
                isChecked = false;
            _UIControls.Add("GameOptionsLabel1", new UILabel(_UIControls, "Full Screen?", "GeneralBoldFont", _left + 50, _top + 240, Color.Black, Color.Black));
            _UIControls.Add("FullScreenCheckbox", new UICheckbox(_UIControls, _left + 240, _top + 240, isChecked));
            // Always disabled, so the user cannot change full-screen mode from this dialog; the
            // checkbox shows the value loaded from the game profile.
            _UIControls["FullScreenCheckbox"].IsEnabled = false;
            if (GameProfile.CurrentGameProfile.PlaySound)
                isChecked = true;
            else
                isChecked = false;
            _UIControls.Add("GameOptionsLabel2", new UILabel(_UIControls, "Play Sound?", "GeneralBoldFont", _left + 50, _top + 270, Color.Black, Color.Black));
            _UIControls.Add("PlaySoundCheckbox", new UICheckbox(_UIControls, _left + 240, _top + 270, isChecked));
            if (GameProfile.CurrentGameProfile.PlayMusic)
                isChecked = true;
            else
                isChecked = false;
            _UIControls.Add("GameOptionsLabel3", new UILabel(_UIControls, "Play Music?", "GeneralBoldFont", _left + 50, _top + 300, Color.Black, Color.Black));
            _UIControls.Add("PlayMusicCheckbox", new UICheckbox(_UIControls, _left + 240, _top + 300, isChecked));

            // Centred on the screen rather than within the box. The two coincide because the box
            // is centred as well.
            _UIControls.Add("PopupOkayButton", new UIButton(_UIControls, 153, 26, (screenW - 153) / 2, _top + _height - 50, "OKButton"));
            _UIControls["PopupOkayButton"].OnClick += new UIButton.ClickEventHandler(_raiseOnDismiss);
		}

        protected void _raiseOnDismiss()
        {
            // This comparison must come before IsFullScreen is overwritten below. After that point
            // the two values would always be equal and the mode would never switch.
            if (((UICheckbox)_UIControls["FullScreenCheckbox"]).IsChecked != GameProfile.CurrentGameProfile.IsFullScreen)
                Global.DrawingWrapper.SetFullScreen(((UICheckbox)_UIControls["FullScreenCheckbox"]).IsChecked);

            // Mirrors the constructor: "Random" is stored literally, and any other choice is
            // turned back from its display name into a race ID.
            if (_UIControls["ProfileRacePicker"].Value == "Random")
            {
                UserProfile.CurrentUserProfile.FavoriteRaceID = "Random";
            }
            else
            {
                Race race = Race.GetRaceFromName(_UIControls["ProfileRacePicker"].Value);
                UserProfile.CurrentUserProfile.FavoriteRaceID = race.ID;
            }
            // Colours are saved as names looked up at shade 2, the same shade the pickers were
            // filled with.
            UserProfile.CurrentUserProfile.FavoriteColorName = LOLMainMenu.ThisMenu.SelectedModInfo.GetColorNameFromColor(((UIColorPicker)_UIControls["ColorPickerFav"]).ChosenColor, 2);
			UserProfile.CurrentUserProfile.FavoriteColor2Name = LOLMainMenu.ThisMenu.SelectedModInfo.GetColorNameFromColor(((UIColorPicker)_UIControls["ColorPicker2ndFav"]).ChosenColor, 2);
            UserProfile.CurrentUserProfile.ShowGrid = ((UICheckbox)_UIControls["ShowGridCheckbox"]).IsChecked;
            UserProfile.CurrentUserProfile.ShowBattleAnimations = ((UICheckbox)_UIControls["ShowBattleAnimationsCheckbox"]).IsChecked;
            // The user profile is saved here, before the game profile settings are copied. Each
            // profile has its own save call.
            UserProfile.SaveCurrentUserProfile();

            GameProfile.CurrentGameProfile.IsFullScreen = ((UICheckbox)_UIControls["FullScreenCheckbox"]).IsChecked;
            GameProfile.CurrentGameProfile.PlaySound = ((UICheckbox)_UIControls["PlaySoundCheckbox"]).IsChecked;
            GameProfile.CurrentGameProfile.PlayMusic = ((UICheckbox)_UIControls["PlayMusicCheckbox"]).IsChecked;
            GameProfile.SaveCurrentGameProfile();
            // The sound wrapper is updated from the just-saved profile, so the new music and
            // effects settings are in force before OnDismiss fires.
            Global.SoundWrapper.IsMusicTurnedOn = GameProfile.CurrentGameProfile.PlayMusic;
            Global.SoundWrapper.IsSoundFXTurnedOn = GameProfile.CurrentGameProfile.PlaySound;
            if (OnDismiss != null)
                OnDismiss();
        }

		/// <summary>
		/// Runs after the favourite picker changes. If it now equals the second favourite, it steps
		/// once more in the same direction. For example, with colours A, B and C, favourite A and
		/// second favourite B, pressing next on the favourite lands on B, matches, and moves on to
		/// C.
		/// </summary>
		protected void _changeFavoriteColor(bool selectedNextItem)
		{
			if (((UIColorPicker)_UIControls["ColorPickerFav"]).ChosenColor.Equals(((UIColorPicker)_UIControls["ColorPicker2ndFav"]).ChosenColor)) //shifts one over
			{
				if (selectedNextItem)
					((UIColorPicker)_UIControls["ColorPickerFav"]).ChooseNextItem();
				else
					((UIColorPicker)_UIControls["ColorPickerFav"]).ChoosePreviousItem();
			}
		}
		/// <summary>
		/// Same rule for the second picker, compared against the favourite.
		/// </summary>
		protected void _change2ndFavoriteColor(bool selectedNextItem)
		{
			if (((UIColorPicker)_UIControls["ColorPicker2ndFav"]).ChosenColor.Equals(((UIColorPicker)_UIControls["ColorPickerFav"]).ChosenColor)) //shifts one over
			{
				if (selectedNextItem)
					((UIColorPicker)_UIControls["ColorPicker2ndFav"]).ChooseNextItem();
				else
					((UIColorPicker)_UIControls["ColorPicker2ndFav"]).ChoosePreviousItem();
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
			// Same nine-tile frame as the other bordered popups. For example, with height 400 and
			// a 40-pixel frame, the side loops run y = 1 to 8 and fill up to 360, and this corner
			// row sits exactly at _top + 360 with no overlap.
			Global.DrawingWrapper.DrawSpriteTile(6, 1, _left, _top + _height - _frameSize.Height);
			Global.DrawingWrapper.DrawSpriteTile(2, 1, _left + _width - _frameSize.Width, _top);

			//draw each box
			for (x = 1; (x+1)*_frameSize.Width < _width; x++)
				for (y = 1; (y+1)*_frameSize.Height < _height; y++)
					Global.DrawingWrapper.DrawSpriteTile(4, 1, _left + x*_frameSize.Width, _top + y*_frameSize.Height);

			//right side, bottom side and lower right
			for (y = 1; (y+1)*_frameSize.Height < _height; y++)
				Global.DrawingWrapper.DrawSpriteTile(5, 1, _left + _width - _frameSize.Width, _top + y*_frameSize.Height);
			// The right and bottom edges are drawn after the centre fill so they land over it
			// where tiles overlap.
			for (x = 1; (x+1)*_frameSize.Width < _width; x++)
				Global.DrawingWrapper.DrawSpriteTile(7, 1, _left + x*_frameSize.Width, _top + _height - _frameSize.Height);
			Global.DrawingWrapper.DrawSpriteTile(8, 1, _left + _width - _frameSize.Width, _top + _height - _frameSize.Height);

			Global.DrawingWrapper.SpriteEnd();

			// This popup has no message text; all of its content is in the controls.
			_UIControls.Draw();
		}

		/// <summary>
		/// Process the keyboard
		/// </summary>
		/// <param name="keyboard"></param>
		public override void ProcessKeyboard( DIKeyboard keyboard )
		{
			// The controls see the keys first, in the same call, before the dismiss check below.
			_UIControls.ProcessKeyboard(keyboard, false);

			if (keyboard.KeysPressed != null)
			{
				foreach (Microsoft.DirectX.DirectInput.BufferedData data in keyboard.KeysPressed)
				{
					if (data.Data == 128)
					{
						// Escape commits exactly as OK does, so there is no way to leave this
						// dialog without saving the current control values.
						if (data.Offset == 1 || data.Offset == 28 || data.Offset == 57 || data.Offset == 24) //user hit escape or enter or space or 'o'
							_raiseOnDismiss();
					}
				}
			}
		}
	}
}
