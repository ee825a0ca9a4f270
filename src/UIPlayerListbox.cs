/*
 * Scrollable list of players in which each 40-pixel row shows a name and either a level or "Demo
 * Player", with lobby players in gold and in-game players in grey. The ArrayList _listPlayers is
 * both the data and the lock object for drawing, clicks and every rebuild, and AddPlayer places
 * each new player after the other lobby players and ahead of the in-game ones. Selection is an
 * index into that list. Each rebuild records the selected username, replaces the list contents,
 * finds that username again and moves the scrollbar's top row toward it. A click on a row sets the
 * selection and raises OnChange.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

public class UIPlayerListbox : UIControl, IVertScrollable
{
    #region Variables
    /// <summary>
    /// Fixed row height, used both for drawing and for turning a click's Y position into a row
    /// index.
    /// </summary>
    const int _listItemHeight = 40;

    private int _boxWidth = 0;
    private int _boxHeight = 0;
    /// <summary>
    /// Index of the first visible row; ScrollUpOneItem, ScrollDownOneItem and UpdateSelectedItem
    /// change it, and Draw and click handling start from it.
    /// </summary>
    private int _topDisplayedItem = 0;
    private int _numLinesToShowAtOnce = 0;
    private int _listItemWidth = 0;

    private Color _backgroundColor;
    private Color _borderColor;

    /// <summary>
    /// -1 means nothing is selected; Value, SelectedListItem and _raiseOnChange all test for it
    /// before indexing the list.
    /// </summary>
    private int _selectedItem = -1;

    private ArrayList _listPlayers;
    #endregion
    #region Properties
    public override string Value
    {
        get 
        {
            if (_selectedItem == -1)
                return "";
            else
                return ((UIPlayerListboxItem)_listPlayers[_selectedItem]).Value; 
        }
    }

    public UIPlayerListboxItem SelectedListItem
    {
        get
        {
            if (_selectedItem == -1)
                return null;
            else
                return (UIPlayerListboxItem)_listPlayers[_selectedItem];
        }
    }
    #endregion

    /// <summary>
    /// Read-only record of one player's name and stats; no property exposes the stored user ID or
    /// the owning list.
    /// </summary>
    public class UIPlayerListboxItem
    {
        private UIPlayerListbox _uiListbox;

        #region Variables
        private string _username;
        private int _userID;

        private int _wins = 0;
        private int _losses = 0;
        private int _xp = 0;
        private int _level = 0;

        private bool _isRegisteredUser = false;
        private bool _isInGame = false;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the username, which the list uses as its key for reselection and removal.
        /// </summary>
        public string Value
        {
            get { return _username; }
        }
        public int Wins
        {
            get { return _wins; }
        }
        public int Losses
        {
            get { return _losses; }
        }
        public int XP
        {
            get { return _xp; }
        }
        public int Level
        {
            get { return _level; }
        }
        public bool IsRegisteredUser
        {
            get { return _isRegisteredUser; }
        }
        public bool IsInGame
        {
            get { return _isInGame; }
        }
        #endregion

        public UIPlayerListboxItem(UIPlayerListbox uiListbox, string username, int userID, int wins, int losses, int xp, int level, bool isRegisteredUser, bool isInGame)
        {
            _uiListbox = uiListbox;
            _username = username;
            _userID = userID;
            _wins = wins;
            _losses = losses;
            _xp = xp;
            _level = level;
            _isRegisteredUser = isRegisteredUser;
            _isInGame = isInGame;
        }
    }
    #region Events
    public delegate void ChangeEventHandler(UIPlayerListboxItem changedListItem);
    public event ChangeEventHandler OnChange;
    #endregion

    protected UIVertScrollbar _vertScrollbar = null;

    public UIPlayerListbox(UIControlContainer uiControlContainer, int xLocation, int yLocation, int boxWidth, int boxHeight, Color backgroundColor, Color borderColor)
    {
        _uiControlContainer = uiControlContainer;
        _xLocation = xLocation;
        _yLocation = yLocation;
        _boxWidth = boxWidth;
        _boxHeight = boxHeight;
        _backgroundColor = backgroundColor;
        _borderColor = borderColor;

        _topDisplayedItem = 0;
        // Counts whole rows that fit inside the 1-pixel borders; e.g. a 202-pixel box fits (202 -
        // 2) / 40 = 5 rows.
        _numLinesToShowAtOnce = (_boxHeight - 2) / _listItemHeight;

        _listPlayers = new ArrayList();

        // The scrollbar sits 22 pixels in from the right edge, covers the full box height and is
        // given this list as its IVertScrollable target along with the visible row count.
        _vertScrollbar = new UIVertScrollbar(_uiControlContainer, (IVertScrollable)this,
            _xLocation + _boxWidth - 22, _yLocation, _boxHeight,
            0, _numLinesToShowAtOnce, 0,
            _backgroundColor, _borderColor);

        // Rows stop short of the scrollbar: e.g. a 200-pixel box with a 20-pixel scrollbar gives
        // rows 177 pixels wide.
        _listItemWidth = _boxWidth - (3 + _vertScrollbar.Width);
    }
	public override void Draw()
	{
        // Four 1-pixel edges, then the interior fill inset by one pixel on each side.
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, _boxWidth, 1, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, 1, _boxHeight, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation + (_boxHeight - 1), _boxWidth, 1, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation + (_boxWidth - 1), _yLocation, 1, _boxHeight, _borderColor);

        Global.DrawingWrapper.DrawBox(_xLocation + 1, _yLocation + 1, _boxWidth - 2, _boxHeight - 2, _backgroundColor);

        int yPosition = 0;
        int buffer = 4;

        lock (_listPlayers)
        {
            // Draws no more rows than exist below the top row; e.g. 5 visible, 7 players and top
            // row 4 gives 3 rows.
            int numLinesToDraw = _numLinesToShowAtOnce;
            if (numLinesToDraw > _listPlayers.Count - _topDisplayedItem)
                numLinesToDraw = _listPlayers.Count - _topDisplayedItem;

            for (int i = 0; i < numLinesToDraw; i++)
            {
                yPosition = _yLocation + 1 + (i * _listItemHeight);
                UIPlayerListboxItem listItem = (UIPlayerListboxItem)_listPlayers[i + _topDisplayedItem];

                Color fontColor;
                Color fontColor2;
                // Players in a game get grey text, so lobby players stand out in gold and white.
                if (!listItem.IsInGame)
                {
                    fontColor = Color.Gold;
                    fontColor2 = Color.White;
                }
                else
                {
                    fontColor = Color.LightGray;
                    fontColor2 = Color.Gray;
                }

                //Borders
                Global.DrawingWrapper.DrawBox(_xLocation + 1, yPosition, 1, _listItemHeight, Color.FromArgb(160, Color.White));
                Global.DrawingWrapper.DrawBox(_xLocation + 1, yPosition, _listItemWidth, 1, Color.FromArgb(160, Color.White));
                Global.DrawingWrapper.DrawBox(_xLocation + 1, yPosition + _listItemHeight - 1, _listItemWidth, 1, Color.FromArgb(160, Color.White));
                Global.DrawingWrapper.DrawBox(_xLocation + 1 + _listItemWidth - 1, yPosition, 1, _listItemHeight, Color.FromArgb(160, Color.White));

                //List item box
                if (_selectedItem == i + _topDisplayedItem)
                    Global.DrawingWrapper.DrawBox(_xLocation + 1, yPosition, _listItemWidth, _listItemHeight, Color.FromArgb(160, Color.FromArgb(128, 128, 128)));
                else
                    Global.DrawingWrapper.DrawBox(_xLocation + 1, yPosition, _listItemWidth, _listItemHeight, Color.FromArgb(160, Color.FromArgb(64, 64, 64)));

                Global.DrawingWrapper.FontBegin("GeneralBoldFont");
                Global.DrawingWrapper.DrawText(listItem.Value, _xLocation + buffer, yPosition + buffer, fontColor);
                Global.DrawingWrapper.FontEnd();

                if (listItem.IsRegisteredUser)
                {
                    Global.DrawingWrapper.FontBegin("GeneralFont");
                    Global.DrawingWrapper.DrawText("Level:  " + listItem.Level.ToString(), _xLocation + buffer, yPosition + buffer + 15, fontColor2);
                    Global.DrawingWrapper.FontEnd();
                }
                else
                {
                    Global.DrawingWrapper.FontBegin("GeneralFont");
                    Global.DrawingWrapper.DrawText("Demo Player", _xLocation + buffer, yPosition + buffer + 15, Color.LightGray);
                    Global.DrawingWrapper.FontEnd();
                }
            }
        }

        // The scrollbar is drawn after the rows, outside the list lock.
        _vertScrollbar.Draw();
	}

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (_listPlayers)
        {
            // Row clicks count only between _xLocation + 1 and the right edge of the rows, so
            // clicks on the scrollbar column never change the selection.
            if (mouse.LeftButtonJustPressed && !isUnderPopup && mouse.Location.X > _xLocation && mouse.Location.X <= _xLocation + 1 + _listItemWidth &&
                mouse.Location.Y > _yLocation && mouse.Location.Y <= _yLocation + _boxHeight)
            {
                // Row under the cursor, relative to the first visible row; the check below
                // compares it plus the scroll offset against the total count.
                int whichListItem = (mouse.Location.Y - _yLocation) / _listItemHeight;
                // A click in the empty area below the last player keeps the selection, raises no
                // event and returns before the scrollbar sees the mouse; e.g. with 3 players and
                // top row 0, a click in row 4 ends here.
                if (_topDisplayedItem + whichListItem > _listPlayers.Count - 1)
                    return;
                // OnChange fires even when the clicked row was already selected.
                _selectedItem = _topDisplayedItem + whichListItem;
                _raiseOnChange();
            }
            // Neither row clicks nor the scrollbar are handled under a popup.
            if (!isUnderPopup)
                _vertScrollbar.ProcessMouse(mouse, isUnderPopup);
        }
    }
    public void ScrollUpOneItem()
    {
        if (_topDisplayedItem > 0)
            _topDisplayedItem--;
    }
    public void ScrollDownOneItem()
    {
        // The top row can advance as far as Count itself.
        if (_topDisplayedItem < _listPlayers.Count)
            _topDisplayedItem++;
    }
    public void UpdateSelectedItem(int newSelectedItem)
    {
        // Sets the first visible row, not the selection, to the given index with no range check.
        _topDisplayedItem = newSelectedItem;
    }

    public void AddPlayer(string username, int userID, int wins, int losses, int xp, int level, bool isRegisteredUser)
    {
        // A new player always enters as not in a game.
        UIPlayerListboxItem newPlayer = new UIPlayerListboxItem(this, username, userID, wins, losses, xp, level, isRegisteredUser, false);
        
        lock (_listPlayers)
        {
            string selectedItemString = "";
            bool selectedItemIsInGame = false;

            //Record any existing selection
            if (_selectedItem > -1)
            {
                // Only the username is carried across the rebuild, so the selection follows the
                // name rather than the index.
                selectedItemString = ((UIPlayerListboxItem)_listPlayers[_selectedItem]).Value;
                selectedItemIsInGame = ((UIPlayerListboxItem)_listPlayers[_selectedItem]).IsInGame;
            }

            //Create a temporary new _listPlayers
            ArrayList tempListPlayers = new ArrayList();

            //Add new player after in lobby players
            for (int i = 0; i < _listPlayers.Count; i++)
            {
                // Two passes put the new player after every existing lobby player and before every
                // in-game player, keeping each group's order; e.g. lobby A, B and in-game C with
                // new D give A, B, D, C.
                if (((UIPlayerListboxItem)_listPlayers[i]).IsInGame == false)
                    tempListPlayers.Add(_listPlayers[i]);
            }
            tempListPlayers.Add(newPlayer);
            for (int i = 0; i < _listPlayers.Count; i++)
            {
                if (((UIPlayerListboxItem)_listPlayers[i]).IsInGame == true)
                    tempListPlayers.Add(_listPlayers[i]);
            }

            // Copying into the existing list keeps the lock taken above on the shared instance.
            _listPlayers.Clear();
            _listPlayers.AddRange(tempListPlayers);
            SortPlayers();

            // The scrollbar gets the new count before the selection is restored.
            _vertScrollbar.TotalItems = _listPlayers.Count;

            //Reselect the previously selected player
            _selectedItem = -1;
            // Reselection takes the first row with the recorded name, so with duplicate names the
            // earlier row wins; if nothing was selected, the selection stays at -1.
            if (selectedItemString != "")
            {
                for (int i = 0; i < _listPlayers.Count; i++)
                {
                    if (selectedItemString == ((UIPlayerListboxItem)_listPlayers[i]).Value)
                    {
                        _selectedItem = i;
                        break;
                    }
                }
            }

            if (_selectedItem > -1)
            {
                // Moves the scrollbar's top row only when the selection lies outside it: e.g. top
                // 0, 5 rows shown and selection 7 set the top row to 2; a selection already in
                // range leaves it alone.
                if (_vertScrollbar.TopItemShown > _selectedItem)
                    _vertScrollbar.TopItemShown = _selectedItem;

                if (_vertScrollbar.TopItemShown + _vertScrollbar.ItemsDisplayedAtOnce < _selectedItem)
                    _vertScrollbar.TopItemShown = _selectedItem - _vertScrollbar.ItemsDisplayedAtOnce;
            }
        }
    }
    public void RemovePlayer(string username, bool isInGame)
    {
        lock (_listPlayers)
        {
            for (int i = 0; i < _listPlayers.Count; i++)
            {
                // Both the name and the in-game flag must match, so a name listed in both groups
                // loses only the matching entry; only the first match is removed.
                if (((UIPlayerListboxItem)_listPlayers[i]).Value == username && ((UIPlayerListboxItem)_listPlayers[i]).IsInGame == isInGame)
                {
                    _listPlayers.RemoveAt(i);
                    // Clearing the selection raises OnChange with null; a selection below the
                    // removed row shifts up by one so it keeps pointing at the same player, with
                    // no event.
                    if (_selectedItem == i)
                    {
                        _selectedItem = -1;
                        _raiseOnChange();
                    }
                    if (_selectedItem > i)
                        _selectedItem--;
                    // Pulls the view up one row when the visible window now runs past the end;
                    // e.g. 5 rows shown, top row 3 and 7 players left give top row 2.
                    if (_numLinesToShowAtOnce + _topDisplayedItem > _listPlayers.Count && _topDisplayedItem > 0)
                        _topDisplayedItem--;
                    break;
                }
            }
            // The scrollbar is resynchronised even when no player matched.
            _vertScrollbar.TotalItems = _listPlayers.Count;
            _vertScrollbar.TopItemShown = _topDisplayedItem;
        }
    }
    public void RemoveAllPlayers()
    {
        // Clears without taking the list lock and without raising OnChange.
        _selectedItem = -1;
        _listPlayers.Clear();
        _vertScrollbar.TotalItems = 0;
        _vertScrollbar.TopItemShown = 0;
    }
    public void SortPlayers()
    {
    }

    public void UpdateInLobbyPlayers(ArrayList inLobbyPlayers)
    {
        string selectedItemString = "";
        bool selectedItemIsInGame = false;

        lock (_listPlayers)
        {
            //Record any existing selection
            if (_selectedItem > -1)
            {
                selectedItemString = ((UIPlayerListboxItem)_listPlayers[_selectedItem]).Value;
                selectedItemIsInGame = ((UIPlayerListboxItem)_listPlayers[_selectedItem]).IsInGame;
            }

            //Create a temporary new _listPlayers
            ArrayList tempListPlayers = new ArrayList();
 
            // Supplied elements are cast to UIPlayerListboxItem later, so the list must hold only
            // those; they become the new lobby entries, in the order given.
            for (int i = 0; i < inLobbyPlayers.Count; i++)
            {
                tempListPlayers.Add(inLobbyPlayers[i]);
            }

            //Make sure the current _inGame members are still in the list
            bool matchingPlayerExists = false;
            // Each current in-game entry is kept after the supplied ones, in its current order,
            // unless a supplied item has the same username; current lobby entries not in the
            // supplied list are dropped.
            for (int i = 0; i < _listPlayers.Count; i++)
            {
                matchingPlayerExists = false;

                //We are only keeping _inGame members at this point
                if (((UIPlayerListboxItem)_listPlayers[i]).IsInGame == true)
                {
                    for (int j = 0; j < tempListPlayers.Count; j++)
                    {
                        if (((UIPlayerListboxItem)tempListPlayers[j]).Value == ((UIPlayerListboxItem)_listPlayers[i]).Value)
                        {
                            matchingPlayerExists = true;
                            break;
                        }
                    }
                    if (matchingPlayerExists == false)
                        tempListPlayers.Add(_listPlayers[i]);
                }
            }

            //Copy the new list into the official _listPlayers
            _listPlayers.Clear();
            _listPlayers.AddRange(tempListPlayers);

            // Runs inside the lock, so reselection reads _listPlayers while it is held.
            SortPlayers();
            _vertScrollbar.TotalItems = _listPlayers.Count;

            //Reselect the previously selected player
            _selectedItem = -1;
            // If the previously selected player is gone, the selection ends at -1 without raising
            // OnChange.
            if (selectedItemString != "")
            {
                for (int i = 0; i < _listPlayers.Count; i++)
                {
                    if (selectedItemString == ((UIPlayerListboxItem)_listPlayers[i]).Value)
                    {
                        _selectedItem = i;
                        break;
                    }
                }
            }

            if (_selectedItem > -1)
            {
                if (_vertScrollbar.TopItemShown > _selectedItem)
                    _vertScrollbar.TopItemShown = _selectedItem;

                if (_vertScrollbar.TopItemShown + _vertScrollbar.ItemsDisplayedAtOnce < _selectedItem)
                    _vertScrollbar.TopItemShown = _selectedItem - _vertScrollbar.ItemsDisplayedAtOnce;
            }
        }
    }
    /// <summary>
    /// Current lobby entries are kept in order and every current in-game entry is dropped, then
    /// each supplied in-game item is appended unless its username is already present.
    /// </summary>
    public void UpdateInGamePlayers(ArrayList inGamePlayers)
    {
        string selectedItemString = "";
        bool selectedItemIsInGame = false;

        lock (_listPlayers)
        {
            //Record any existing selection
            if (_selectedItem > -1)
            {
                selectedItemString = ((UIPlayerListboxItem)_listPlayers[_selectedItem]).Value;
                selectedItemIsInGame = ((UIPlayerListboxItem)_listPlayers[_selectedItem]).IsInGame;
            }

            //Create a temporary new _listPlayers
            ArrayList tempListPlayers = new ArrayList();

            //Make sure the current _inLobby members are still in the list
            bool matchingPlayerExists = false;
            for (int i = 0; i < _listPlayers.Count; i++)
            {
                matchingPlayerExists = false;

                //We are only keeping _inLobby members at this point
                if (((UIPlayerListboxItem)_listPlayers[i]).IsInGame == false)
                {
                    tempListPlayers.Add(_listPlayers[i]);
                }
            }


            for (int i = 0; i < inGamePlayers.Count; i++)
            {
                matchingPlayerExists = false;
                // The search also covers supplied items already appended, so a name repeated in
                // inGamePlayers is added once, and a player still in the lobby is not added again
                // as in-game.
                for (int j = 0; j < tempListPlayers.Count; j++)
                {
                    if (((UIPlayerListboxItem)tempListPlayers[j]).Value == ((UIPlayerListboxItem)inGamePlayers[i]).Value)
                    {
                        matchingPlayerExists = true;
                        break;
                    }
                }
                if (matchingPlayerExists == false)
                    tempListPlayers.Add(inGamePlayers[i]);
            }

            //Copy the new list into the official _listPlayers
            _listPlayers.Clear();
            _listPlayers.AddRange(tempListPlayers);

            SortPlayers();
            _vertScrollbar.TotalItems = _listPlayers.Count;

            //Reselect the previously selected player
            _selectedItem = -1;
            // As in the lobby update, a selected player who vanished leaves the selection at -1
            // with no OnChange.
            if (selectedItemString != "")
            {
                for (int i = 0; i < _listPlayers.Count; i++)
                {
                    if (selectedItemString == ((UIPlayerListboxItem)_listPlayers[i]).Value)
                    {
                        _selectedItem = i;
                        break;
                    }
                }
            }

            if (_selectedItem > -1)
            {
                if (_vertScrollbar.TopItemShown > _selectedItem)
                    _vertScrollbar.TopItemShown = _selectedItem;

                if (_vertScrollbar.TopItemShown + _vertScrollbar.ItemsDisplayedAtOnce < _selectedItem)
                    _vertScrollbar.TopItemShown = _selectedItem - _vertScrollbar.ItemsDisplayedAtOnce;
            }
        }
    }

	public override string GetUIControlType()
	{
		return "UIPlayerListbox";
	}

	/// <summary>
	/// Passes the selected item, or null when the selection was cleared; the click sound plays only
	/// when at least one handler is attached.
	/// </summary>
	private void _raiseOnChange()
	{
        UIPlayerListboxItem selectedItem;
        if (_selectedItem == -1)
            selectedItem = null;
        else
            selectedItem = (UIPlayerListboxItem)_listPlayers[_selectedItem];

		if (OnChange != null)
        {
            OnChange(selectedItem);
			Global.SoundWrapper.SoundBegin("Click");
        }
	}
}
