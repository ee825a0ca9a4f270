/*
 * Scrollable single-column list of profile names in 25-pixel rows, selected by a click on a row or
 * by name through SelectListItem. The ArrayList _listItems holds the entries in insertion order
 * and is locked while rows are drawn and while entries are added or removed. A UIVertScrollbar
 * beside the rows gets this list as its IVertScrollable target and is resynchronised after each
 * change. Removing the selected entry clears the selection and raises OnChange with null.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

public class UIProfileListbox : UIControl, IVertScrollable
{
    #region Variables
    /// <summary>
    /// Row height used for layout and for mapping a click's Y offset to a row.
    /// </summary>
    const int _listItemHeight = 25;

    private int _boxWidth = 0;
    private int _boxHeight = 0;
    private int _topDisplayedItem = 0;
    private int _numLinesToShowAtOnce = 0;
    private int _listItemWidth = 0;

    private Color _backgroundColor;
    private Color _borderColor;

    private int _selectedItem = -1;

    private ArrayList _listItems;
    #endregion
    #region Properties
    public override string Value
    {
        get
        {
            if (_selectedItem == -1)
                return "";
            else
                return ((UIProfileListboxItem)_listItems[_selectedItem]).Value;
        }
    }

    public UIProfileListboxItem SelectedListItem
    {
        get
        {
            if (_selectedItem == -1)
                return null;
            else
                return (UIProfileListboxItem)_listItems[_selectedItem];
        }
    }
    #endregion

    public class UIProfileListboxItem
    {
        private UIProfileListbox _uiListbox;

        #region Variables
        private string _username;
        #endregion

        #region Properties
        public string Value
        {
            get { return _username; }
        }
        #endregion

        public UIProfileListboxItem(UIProfileListbox uiListbox, string username)
        {
            _uiListbox = uiListbox;
            _username = username;
        }
    }
    #region Events
    public delegate void ChangeEventHandler(UIProfileListboxItem changedListItem);
    public event ChangeEventHandler OnChange;
    #endregion

    protected UIVertScrollbar _vertScrollbar = null;

    public UIProfileListbox(UIControlContainer uiControlContainer, int xLocation, int yLocation, int boxWidth, int boxHeight, Color backgroundColor, Color borderColor)
    {
        _uiControlContainer = uiControlContainer;
        _xLocation = xLocation;
        _yLocation = yLocation;
        _boxWidth = boxWidth;
        _boxHeight = boxHeight;
        _backgroundColor = backgroundColor;
        _borderColor = borderColor;

        _topDisplayedItem = 0;
        // E.g. a 127-pixel box fits (127 - 2) / 25 = 5 rows.
        _numLinesToShowAtOnce = (_boxHeight - 2) / _listItemHeight;

        _listItems = new ArrayList();

        _vertScrollbar = new UIVertScrollbar(_uiControlContainer, (IVertScrollable)this,
            _xLocation + _boxWidth - 22, _yLocation, _boxHeight,
            0, _numLinesToShowAtOnce, 0,
            _backgroundColor, _borderColor);

        // Row width leaves room for the scrollbar and the borders.
        _listItemWidth = _boxWidth - (3 + _vertScrollbar.Width);
    }
    public override void Draw()
    {
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, _boxWidth, 1, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, 1, _boxHeight, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation + (_boxHeight - 1), _boxWidth, 1, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation + (_boxWidth - 1), _yLocation, 1, _boxHeight, _borderColor);

        Global.DrawingWrapper.DrawBox(_xLocation + 1, _yLocation + 1, _boxWidth - 2, _boxHeight - 2, _backgroundColor);

        int yPosition = 0;
        int buffer = 5;

        // Clamped to the rows left below the top row; with 4 items and top row 2, only 2 rows are
        // drawn.
        int numLinesToDraw = _numLinesToShowAtOnce;
        if (numLinesToDraw > _listItems.Count - _topDisplayedItem)
            numLinesToDraw = _listItems.Count - _topDisplayedItem;

        lock (_listItems)
        {
            for (int i = 0; i < numLinesToDraw; i++)
            {
                yPosition = _yLocation + 1 + (i * _listItemHeight);
                UIProfileListboxItem listItem = (UIProfileListboxItem)_listItems[i + _topDisplayedItem];

                Color fontColor = Color.Gold;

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
                // Name text is indented 10 pixels and placed 5 pixels below the row top.
                Global.DrawingWrapper.DrawText(listItem.Value, _xLocation + buffer + 5, yPosition + buffer, fontColor);
                Global.DrawingWrapper.FontEnd();
            }
        }

        _vertScrollbar.Draw();
    }

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        // Locks the control itself, not _listItems; row clicks are taken even when isUnderPopup is
        // true, while the scrollbar is skipped under a popup.
        lock (this)
        {
            if (mouse.LeftButtonJustPressed && mouse.Location.X > _xLocation && mouse.Location.X <= _xLocation + 1 + _listItemWidth &&
                mouse.Location.Y > _yLocation && mouse.Location.Y <= _yLocation + _boxHeight)
            {
                // Row under the cursor relative to the first visible row; offset by the top row
                // before comparing against the total count.
                int whichListItem = (mouse.Location.Y - _yLocation) / _listItemHeight;
                // Clicks below the last entry return before the scrollbar sees the mouse.
                if (_topDisplayedItem + whichListItem > _listItems.Count - 1)
                    return;
                _selectedItem = _topDisplayedItem + whichListItem;
                _raiseOnChange();
            }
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
        if (_topDisplayedItem < _listItems.Count)
            _topDisplayedItem++;
    }
    public void UpdateSelectedItem(int newSelectedItem)
    {
        // Moves the first visible row rather than the selection.
        _topDisplayedItem = newSelectedItem;
    }

    public void AddPlayer(string username)
    {
        lock (_listItems)
        {
            // Appends at the end with no ordering or duplicate check, then gives the scrollbar the
            // count and the current top row.
            _listItems.Add(new UIProfileListboxItem(this, username));
            _vertScrollbar.TotalItems = _listItems.Count;
            _vertScrollbar.TopItemShown = _topDisplayedItem;
        }
    }
    public void RemovePlayer(string username)
    {
        lock (_listItems)
        {
            for (int i = 0; i < _listItems.Count; i++)
            {
                // Only the first entry with this name is removed.
                if (((UIProfileListboxItem)_listItems[i]).Value == username)
                {
                    _listItems.RemoveAt(i);
                    if (_selectedItem == i)
                    {
                        _selectedItem = -1;
                        // OnChange reports null here; a selection further down shifts up by one
                        // with no event.
                        _raiseOnChange();
                    }
                    if (_selectedItem > i)
                        _selectedItem--;
                    // Scrolls up one row when the window now runs past the list; e.g. 5 rows
                    // shown, top row 1 and 5 items left give top row 0.
                    if (_numLinesToShowAtOnce + _topDisplayedItem > _listItems.Count && _topDisplayedItem > 0)
                        _topDisplayedItem--;
                    break;
                }
            }
            _vertScrollbar.TotalItems = _listItems.Count;
            _vertScrollbar.TopItemShown = _topDisplayedItem;
        }
    }
    public void RemoveAllPlayers()
    {
        _selectedItem = -1;
        // Unlike removing a single entry, this also resets the view to the top, and it raises no
        // OnChange.
        _topDisplayedItem = 0;
        lock (_listItems)
        {
            _listItems.Clear();
        }
        _vertScrollbar.TotalItems = 0;
        _vertScrollbar.TopItemShown = 0;
    }

	public override string GetUIControlType()
	{
		return "UIProfileListbox";
	}

    public void SelectListItem(string profileName)
    {
        // With no break the last matching entry wins; no event is raised, the view is not
        // scrolled, and an unknown name leaves the previous selection in place.
        for (int i = 0; i < _listItems.Count; i++)
        {
            if (((UIProfileListboxItem)_listItems[i]).Value == profileName)
            {
                _selectedItem = i;
            }
        }
    }

    private void _raiseOnChange()
    {
        UIProfileListboxItem selectedItem;
        if (_selectedItem == -1)
            selectedItem = null;
        else
            selectedItem = (UIProfileListboxItem)_listItems[_selectedItem];

        // The click sound plays only when a handler is attached.
        if (OnChange != null)
        {
            OnChange(selectedItem);
            Global.SoundWrapper.SoundBegin("Click");
        }
    }
}
