/*
 * A scrollable list of file names for picking one entry. It uses fixed 25-pixel rows, a vertical
 * scrollbar on the right and an index-based selection. AddFilename appends entries and updates the
 * scrollbar totals. Draw shows rows from _topDisplayedItem onward with the selected one
 * highlighted. ProcessMouse turns a left click into a selection and raises OnChange before passing
 * the mouse to the scrollbar. UnselectItem clears the selection without raising the event.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX.DirectInput;

public class UIFileListbox : UIControl, IVertScrollable
{
	private const int _listItemHeight = 25;

	public delegate void ChangeEventHandler(UIFileListboxItem changedListItem);
	public event ChangeEventHandler OnChange;

	/// <summary>
	/// This returns the value of the currently-selected list item
	/// </summary>
	public override string Value
	{
		get
		{
			// With no selection (-1) the value is an empty string, and SelectedListItem returns
			// null.
			if (_selectedItem == -1)
				return "";
			else
				return ((UIFileListboxItem)_listItems[_selectedItem]).Value;
		}
	}

	public UIFileListbox.UIFileListboxItem SelectedListItem
	{
		get
		{
			if (_selectedItem == -1)
				return null;
			else
				return (UIFileListboxItem)_listItems[_selectedItem];
		}
	}
	#region Private Fields
	private int _boxWidth = 0;
	private int _boxHeight = 0;
	private Color _backgroundColor;
	private Color _borderColor;
	private int _topDisplayedItem = 0;
	private int _numLinesToShowAtOnce = 0;
	private int _listItemWidth = 0;
	/// <summary>
	/// Stays -1 until a row is clicked or SelectListItem finds a match.
	/// </summary>
	private int _selectedItem = -1;
	protected UIVertScrollbar _vertScrollbar = null;
	private ArrayList _listItems;
	#endregion
	#region Constructor
	public UIFileListbox(UIControlContainer uiControlContainer, int xLocation, int yLocation,
		int boxWidth, int boxHeight, Color backgroundColor, Color borderColor)
	{
		_uiControlContainer = uiControlContainer;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_boxWidth = boxWidth;
		_boxHeight = boxHeight;
		_backgroundColor = backgroundColor;
		_borderColor = borderColor;
		// Visible rows inside the border; a 277-pixel-high box gives 275/25 = 11 rows.
		_numLinesToShowAtOnce = (_boxHeight - 2) / _listItemHeight;
		_listItems = new ArrayList();
		_vertScrollbar = new UIVertScrollbar(_uiControlContainer, this, _xLocation + _boxWidth - 22, _yLocation, _boxHeight,
			0, _numLinesToShowAtOnce, 0, _backgroundColor, _borderColor);
		// Leaves 3 pixels plus the scrollbar's width. A 400-wide box with a 20-wide scrollbar
		// gives 377-pixel rows.
		_listItemWidth = _boxWidth - 3 - _vertScrollbar.Width;
	}
	#endregion
	public override void Draw()
	{
		//border
		Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, _boxWidth, 1, _borderColor);
		Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, 1, _boxHeight, _borderColor);
		Global.DrawingWrapper.DrawBox(_xLocation, _yLocation + _boxHeight - 1, _boxWidth, 1, _borderColor);
		Global.DrawingWrapper.DrawBox(_xLocation + _boxWidth - 1, _yLocation, 1, _boxHeight, _borderColor);
		//box
		Global.DrawingWrapper.DrawBox(_xLocation + 1, _yLocation + 1, _boxWidth - 2, _boxHeight - 2, _backgroundColor);
		int locy = 0;
		int _textVertIndent = 5;
		// The row count drawn is capped at the total number of items.
		int _numItemsToDraw = _numLinesToShowAtOnce;
		if (_numItemsToDraw > _listItems.Count)
			_numItemsToDraw = _listItems.Count;
		lock (_listItems)
			for (int i = 0; i < _numItemsToDraw; i++)
			{
				// Rows start one pixel below the top border and step by 25, so row 2 begins at y +
				// 51.
				locy = _yLocation + 1 + i * _listItemHeight;
				UIFileListboxItem li = (UIFileListboxItem)_listItems[i + _topDisplayedItem];
				//four lines
				Global.DrawingWrapper.DrawBox(_xLocation + 1, locy, 1, _listItemHeight, Color.FromArgb(160, Color.White));
				Global.DrawingWrapper.DrawBox(_xLocation + 1, locy, _listItemWidth, 1, Color.FromArgb(160, Color.White));
				Global.DrawingWrapper.DrawBox(_xLocation + 1, locy + 24, _listItemWidth, 1, Color.FromArgb(160, Color.White));
				Global.DrawingWrapper.DrawBox(_xLocation + 1 + _listItemWidth - 1, locy, 1, _listItemHeight, Color.FromArgb(160, Color.White));
				//fill
				if (_selectedItem == i + _topDisplayedItem)
					Global.DrawingWrapper.DrawBox(_xLocation + 1, locy, _listItemWidth, _listItemHeight, Color.FromArgb(160, Color.FromArgb(128, 128, 128)));
				else
					Global.DrawingWrapper.DrawBox(_xLocation + 1, locy, _listItemWidth, _listItemHeight, Color.FromArgb(160, Color.FromArgb(64, 64, 64)));
				//text

				Global.DrawingWrapper.FontBegin("GeneralBoldFont");
				// Each name is drawn in gold, 10 pixels in from the left and 5 pixels down from
				// the row top.
				Global.DrawingWrapper.DrawText(li.Value, _xLocation + _textVertIndent + _textVertIndent, locy + _textVertIndent, Color.Gold);

				Global.DrawingWrapper.FontEnd();
			}

		_vertScrollbar.Draw();
	}

	#region mouse stuff
	public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
	{
		lock (this)
		{
			//check if an item was clicked on
			if (mouse.LeftButtonJustPressed &&
				(mouse.Location.X > _xLocation) &&
				(mouse.Location.X <= _xLocation + _listItemWidth + 1) &&
				(mouse.Location.Y > _yLocation) &&
				(mouse.Location.Y <= _yLocation + _boxHeight))
			{
				// A click 60 pixels down gives row 2; the range check adds _topDisplayedItem.
				int clickedItem = (mouse.Location.Y - _yLocation) / _listItemHeight;
				// A click below the last item returns early, so the selection stays as it was and
				// the scrollbar skips this update.
				if (_topDisplayedItem + clickedItem > _listItems.Count - 1)
					return;
				_selectedItem = _topDisplayedItem + clickedItem;
				_raiseOnChange();
			}

			if (!isUnderPopup)
				//check scrollbar
				_vertScrollbar.ProcessMouse(mouse, isUnderPopup);
		}
	}

	#endregion

	#region scrolling methods
	public void ScrollUpOneItem()
	{
		// Never scrolls above the first row.
		if (_topDisplayedItem > 0)
			_topDisplayedItem -= 1;
	}
	public void ScrollDownOneItem()
	{
		// Lets the top row reach Count minus the visible rows, so the last page stays full.
		if (_topDisplayedItem < _listItems.Count - _numLinesToShowAtOnce) //this just means that as long as we're not at the last item we can keep increasing
			_topDisplayedItem += 1;
	}
	public void UnselectItem()
	{
		// Clears the selection without raising OnChange; Value then returns an empty string.
		_selectedItem = -1;
	}
	public void UpdateSelectedItem(int newSelectedItem)
	{
		// Sets the top visible row to the given index as is.
		_topDisplayedItem = newSelectedItem;
	}
	#endregion

	#region Other Methods
	/// <summary>
	/// Returns type of this instance UIControl
	/// </summary>
	/// <returns>Returns type of this instance UIControl</returns>
	public override string GetUIControlType()
	{
		return "UICampaignListbox";
	}

	public void SelectListItem(string filename)
	{
		// The last matching name wins; a name with no match leaves the selection unchanged.
		for (int i = 0; i < _listItems.Count; i++)
			if (((UIFileListboxItem)_listItems[i]).Value == filename)
				_selectedItem = i;
	}

	public void AddFilename(string filename)
	{
		// Draw reads the list under this same lock.
		lock (_listItems)
		{
			_listItems.Add(new UIFileListboxItem(this, filename));
			_vertScrollbar.TotalItems = _listItems.Count;
			_vertScrollbar.TopItemShown = _topDisplayedItem;
		}
	}

	private void _raiseOnChange()
	{
		UIFileListboxItem changedListItem = null;
		if (_selectedItem != -1)
			changedListItem = (UIFileListboxItem)_listItems[_selectedItem];

		// Both OnChange and the click sound require at least one subscriber.
		if (OnChange != null)
		{
			OnChange(changedListItem);
			Global.SoundWrapper.SoundBegin("Click");
		}
	}
	#endregion
	#region ListboxItem class
	/// <summary>
	/// Pairs a file name, returned as Value, with a display form.
	/// </summary>
	public class UIFileListboxItem
	{
		private UIFileListbox _uiListbox;
		private string _filename;
		/// <summary>
		/// Gets the filename of this item
		/// </summary>
		public string Value
		{
			get { return _filename; }
		}
		private string _displayedName;

		#region Constructor
		public UIFileListboxItem(UIFileListbox uiListbox, string filename)
		{
			_uiListbox = uiListbox;
			_filename = filename;
			// Replace drops every ".sav" occurrence, so "game1.sav" becomes "game1".
			_displayedName = filename.Replace(".sav", "");
		}
		#endregion
	}
	#endregion
}
