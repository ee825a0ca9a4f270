/*
 * A scrollable single-selection list of campaign names, drawn as 25-pixel rows beside a vertical
 * scrollbar. AddCampaign appends names and tells the scrollbar the new total. Draw renders the
 * visible slice starting at _topDisplayedItem and highlights the selected row. ProcessMouse maps a
 * left click to a row, stores it as the selection, raises OnChange, then forwards input to the
 * scrollbar. The scroll methods move _topDisplayedItem, and the item list is locked where it is
 * added to or drawn.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX.DirectInput;

public class UICampaignListbox : UIControl, IVertScrollable
{
	/// <summary>
	/// Row height in pixels; the row count, the drawing layout and the click mapping all depend on
	/// it.
	/// </summary>
	private const int _listItemHeight = 25;

	/// <summary>
	/// When raised from a click, the item passed to handlers is never null, because a valid index
	/// is stored first.
	/// </summary>
	public delegate void ChangeEventHandler(UICampaignListbox.UICampaignListboxItem changedListItem);
	public event ChangeEventHandler OnChange;

	/// <summary>
	/// This returns the value of the currently-selected list item
	/// </summary>
	public override string Value
	{
		get
		{
			// -1 means nothing is selected, which is the initial state; the value is then an empty
			// string.
			if (_selectedItem == -1)
				return "";
			else
				return ((UICampaignListboxItem)_listItems[_selectedItem]).Value;
		}
	}

	public UICampaignListbox.UICampaignListboxItem SelectedListItem
	{
		get
		{
			if (_selectedItem == -1)
				return null;
			else
				return (UICampaignListboxItem)_listItems[_selectedItem];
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
	/// Index into _listItems, or -1 for no selection.
	/// </summary>
	private int _selectedItem = -1;
	protected UIVertScrollbar _vertScrollbar = null;
	private ArrayList _listItems;
	#endregion
	#region Constructor
	public UICampaignListbox(UIControlContainer uiControlContainer, int xLocation, int yLocation,
		int boxWidth, int boxHeight, Color backgroundColor, Color borderColor)
	{
		_uiControlContainer = uiControlContainer;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_boxWidth = boxWidth;
		_boxHeight = boxHeight;
		_backgroundColor = backgroundColor;
		_borderColor = borderColor;
		// Counts the rows that fit inside the one-pixel border, rounded down. A 202-pixel-high box
		// shows (202-2)/25 = 8 rows.
		_numLinesToShowAtOnce = (_boxHeight - 2) / _listItemHeight;
		_listItems = new ArrayList();
		// The scrollbar spans the full box height, 22 pixels in from its right edge, and is handed
		// this list so it can act on it.
		_vertScrollbar = new UIVertScrollbar(_uiControlContainer, this, _xLocation + _boxWidth - 22, _yLocation, _boxHeight,
			0, _numLinesToShowAtOnce, 0, _backgroundColor, _borderColor);
		// Rows stop short of the scrollbar. A 300-wide box with a 20-wide scrollbar gives 300-3-20
		// = 277-pixel rows.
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
		// Draws no more rows than there are items from _topDisplayedItem onward, so a short or
		// scrolled list stops early.
		int _numItemsToDraw = _numLinesToShowAtOnce;
		if (_numItemsToDraw > _listItems.Count - _topDisplayedItem)
			_numItemsToDraw = _listItems.Count - _topDisplayedItem;
		lock (_listItems)
			for (int i = 0; i < _numItemsToDraw; i++)
			{
				// Row i starts one pixel below the top border, in 25-pixel steps. The line drawn
				// at locy + 24 is the last pixel of that row.
				locy = _yLocation + 1 + i * _listItemHeight;
				// This row gets a lighter translucent fill when its absolute index equals
				// _selectedItem, otherwise a darker one.
				UICampaignListboxItem li = (UICampaignListboxItem)_listItems[i + _topDisplayedItem];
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
				// Text is drawn 10 pixels in from the box's left edge and 5 pixels down from the
				// row top.
				Global.DrawingWrapper.DrawText(li.Value, _xLocation + _textVertIndent + _textVertIndent, locy + _textVertIndent, Color.Gold);

				Global.DrawingWrapper.FontEnd();
			}

		// The scrollbar is drawn last so it sits over the rows.
		_vertScrollbar.Draw();
	}

	#region mouse stuff
	public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
	{
		lock (this)
		{
			//check if an item was clicked on
			if (mouse.LeftButtonJustPressed && !isUnderPopup &&
				(mouse.Location.X > _xLocation) &&
				(mouse.Location.X <= _xLocation + _listItemWidth + 1) &&
				(mouse.Location.Y > _yLocation) &&
				(mouse.Location.Y <= _yLocation + _boxHeight))
			{
				// Maps the click to a visible row, e.g. a click 60 pixels below the top lands on
				// row 60 / 25 = 2; the bound check compares the row plus _topDisplayedItem
				// against the count.
				int clickedItem = (mouse.Location.Y - _yLocation) / _listItemHeight;
				// A click below the last item returns at once, so the selection stays unchanged
				// and the scrollbar gets no input for that update.
				if (_topDisplayedItem + clickedItem > _listItems.Count - 1)
					return;
				_selectedItem = _topDisplayedItem + clickedItem;
				_raiseOnChange();
			}

			// Neither row clicks nor the scrollbar are handled under a popup.
			if (!isUnderPopup)
				//check scrollbar
				_vertScrollbar.ProcessMouse(mouse, isUnderPopup);
		}
	}

	#endregion

	#region scrolling methods
	public void ScrollUpOneItem()
	{
		// Stops at row 0 so the top index never goes negative.
		if (_topDisplayedItem > 0)
			_topDisplayedItem -= 1;
	}
	public void ScrollDownOneItem()
	{
		if (_topDisplayedItem < _listItems.Count) //this just means that as long as we're not at the last item we can keep increasing
			_topDisplayedItem += 1;
	}
	public void UpdateSelectedItem(int newSelectedItem)
	{
		// Sets the top visible row, not _selectedItem. The index is stored as given, and Draw
		// reads rows from it.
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

	public void SelectListItem(string campaignName)
	{
		// Every item is scanned, so with duplicate names the last match wins. No match leaves the
		// selection unchanged, and OnChange is not raised either way.
		for (int i = 0; i < _listItems.Count; i++)
			if (((UICampaignListboxItem)_listItems[i]).Value == campaignName)
				_selectedItem = i;
	}

	public void AddCampaign(string campaignName)
	{
		// Draw iterates the same list under this lock.
		lock (_listItems)
		{
			_listItems.Add(new UICampaignListboxItem(this, campaignName));
			// Keeps the scrollbar's total and top row in step with the list after each add.
			_vertScrollbar.TotalItems = _listItems.Count;
			_vertScrollbar.TopItemShown = _topDisplayedItem;
		}
	}

	private void _raiseOnChange()
	{
		UICampaignListboxItem changedListItem = null;
		if (_selectedItem != -1)
			changedListItem = (UICampaignListboxItem)_listItems[_selectedItem];

		// The click sound plays only when a handler is attached.
		if (OnChange != null)
		{
			OnChange(changedListItem);
			Global.SoundWrapper.SoundBegin("Click");
		}
	}
	#endregion
	#region ListboxItem class
	/// <summary>
	/// Wraps one campaign name, returned unchanged as Value.
	/// </summary>
	public class UICampaignListboxItem
	{
		private UICampaignListbox _uiListbox;
		private string _campaignName;
		/// <summary>
		/// Gets the actual campaign name of this item
		/// </summary>
		public string Value
		{
			get { return _campaignName; }
		}

		#region Constructor
		public UICampaignListboxItem(UICampaignListbox uiListbox, string campaignName)
		{
			_uiListbox = uiListbox;
			_campaignName = campaignName;
		}
		#endregion
	}
	#endregion
}
