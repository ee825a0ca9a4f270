using System;
using System.Drawing;

/// <summary>
/// Vertical scrollbar with up and down arrows, click-to-page on the track and a draggable elevator.
/// It keeps its own _topItemShown and reports each move to the owning control.
/// </summary>
public class UIVertScrollbar : UIControl
{
	// Owning class that actually manages the items in the scrollbar.
	private IVertScrollable _owningUIControl = null;

	// The amount of time it has been hovered over the up or down arrow, in percent (0 - 1)
	private double _hoverPercentTop = 0;
	private double _hoverPercentBottom = 0;

	// Whole scrollbar region (arrows + elevator area)
	private int _scrollbarHeight = 0;
	private int _arrowWidth = 0;
	private int _arrowHeight = 0;
	private int _scrollUpArrowTop = 0;
	private int _scrollDownArrowTop = 0;

	// Elevator region (only elevator area)
	private int _scrollBarAreaLeft = 0;
	private int _scrollBarAreaTop = 0;
	private int _scrollBarAreaWidth = 0;
	private int _scrollBarAreaHeight = 0;

	// Properties for scrollbar
	private int _totalItems = 0;
	private int _itemsDisplayedAtOnce = 0;
	private int _topItemShown = 0;

	// Properties for elevator
	private int _locationOnElevatorThatClickBegan = 0; // Relative to the top of the elevator
	private bool _isDraggingElevator = false;
	// Colors
	private Color _backgroundColor;
	private Color _borderColor;
	/// <summary>
	/// Moving the control horizontally also moves the elevator track. Note that it uses +1 here,
	/// while the constructor uses +2.
	/// </summary>
	public override int XLocation
	{
		get
		{
			return _xLocation;
		}
		set
		{
			_xLocation = value;
			_scrollBarAreaLeft = _xLocation + 1;
		}
	}
	public override int YLocation
	{
		get
		{
			return _yLocation;
		}
		// Recomputes every y-dependent position. _scrollbarHeight and _arrowHeight have to be set
		// before this runs.
		set
		{
			_yLocation = value;
			// Arrow positions
			_scrollUpArrowTop = _yLocation + 1;
			_scrollDownArrowTop = _yLocation + _scrollbarHeight - (_arrowHeight + 1);
			// Scrollbar rectangle positions
			_scrollBarAreaTop = _yLocation + (_arrowHeight + 4);
		}
	}
	public int TotalItems
	{
		get { return _totalItems; }
		set { _totalItems = value; }
	}
	public int ItemsDisplayedAtOnce
	{
		get { return _itemsDisplayedAtOnce; }
		set { _itemsDisplayedAtOnce = value; }
	}
	public int TopItemShown
	{
		get { return _topItemShown; }
		set { _topItemShown = value; }
	}
	public int Width
	{
		get { return _arrowWidth; }
	}
	public UIVertScrollbar(UIControlContainer uiControlContainer, IVertScrollable owningUIControl, int xLocation, int yLocation, int scrollbarHeight, int totalItems,
		int itemsDisplayedAtOnce, int topItemShown, Color backgroundColor, Color borderColor)
	{
		_owningUIControl = owningUIControl;
		_uiControlContainer = uiControlContainer;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_backgroundColor = backgroundColor;
		_borderColor = borderColor;

		// Initialize borders
		_scrollbarHeight = scrollbarHeight;
		// 20 px arrows: the track starts at y + 24 and is scrollbarHeight − 47 tall. For a 200 px
		// bar the track is 153 px.
		_arrowWidth = 20; // should mirror width of arrow textures
		_arrowHeight = 20; // should mirror height of arrow textures

		// Initialize arrow positions
		_scrollUpArrowTop = _yLocation + 1;
		_scrollDownArrowTop = _yLocation + _scrollbarHeight - (_arrowHeight + 1);

		// Initialize scrollbar rectangle area
		_scrollBarAreaLeft = _xLocation + 2;
		_scrollBarAreaTop = _yLocation + (_arrowHeight + 4);
		_scrollBarAreaWidth = _arrowWidth - 2;
		_scrollBarAreaHeight = _scrollbarHeight - (_arrowHeight * 2 + 7);

		_totalItems = totalItems;
		_itemsDisplayedAtOnce = itemsDisplayedAtOnce;
		_topItemShown = topItemShown;
	}

	/// <summary>
	/// Steps run in this order each frame: continue a drag, page on a track click, handle the
	/// arrows, then start a drag. While a drag is active, the method returns early so nothing else
	/// reacts to the same button.
	/// </summary>
	public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
	{
		if (_isDraggingElevator)
		{
			if (mouse.LeftClick)
			{
				int scrollBarElevatorHeight = _determineHeightOfScrollbar();
				int scrollAreaMaxValue = _scrollBarAreaHeight - scrollBarElevatorHeight;
				// Subtracting the grab offset keeps the point where the elevator was grabbed under
				// the cursor instead of snapping its top to the mouse.
				int locationOnElevatorToUpdate = mouse.Location.Y - _scrollBarAreaTop - _locationOnElevatorThatClickBegan;
				if (locationOnElevatorToUpdate > scrollAreaMaxValue)
					locationOnElevatorToUpdate = scrollAreaMaxValue;
				// Find the percent value that the scroll will be
				// Multiply %value by the # of items in the scrollbar to find where the scroll will be shown at
				float locationPercentNumber = (float)locationOnElevatorToUpdate / (float)scrollAreaMaxValue * (float)(_totalItems - _itemsDisplayedAtOnce);
				int locationIndex = (int)Math.Round((double)locationPercentNumber, 0);
				// Dragging above the track gives a negative value, which is clamped to 0 here.
				if (locationIndex < 0)
					locationIndex = 0;
				if (locationIndex >= _totalItems)
					locationIndex = _totalItems - 1;
				_selectItemInOwningUIControl(locationIndex);
				return;
			}
			else
				_isDraggingElevator = false;
		}

		// If we click on the scroll bar, but not the elevator, move the selected item to the correct position
		if (mouse.LeftButtonJustPressed
			&& _pointIsOverScrollBarArea(mouse.Location)
			&& !_pointIsOverElevator(mouse.Location))
		{
			if (mouse.Location.Y - _scrollBarAreaTop < _determineTopOfScrollbar())
				_pageUpOwningUIControl();
			else
				_pageDownOwningUIControl();
		}


		if (_topItemShown != 0)
		{
			if (_pointIsOverUpArrow(mouse.Location) && IsEnabled)
			{
				// Start fading in hover if we haven't already
				_hoverPercentTop += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000;
				if (_hoverPercentTop > 1)
					_hoverPercentTop = 1;
				// Mouse has clicked over it
				if (mouse.LeftButtonJustPressed)
				{
					if (_topItemShown > 0)
					{
						_owningUIControl.ScrollUpOneItem();
						_topItemShown -= 1;
					}
				}
			}
			else
			{
				// If we're no longer hovering over the element, start fading the hover effect
				if (IsEnabled)
				{
					_hoverPercentTop -= _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000;
					if (_hoverPercentTop < 0)
						_hoverPercentTop = 0;
				}
			}
		}

		if (_totalItems > _itemsDisplayedAtOnce)
		{
			// The down arrow only reacts when the last item is not yet visible.
			if (!(_topItemShown + _itemsDisplayedAtOnce == _totalItems))
			{
				if (_pointIsOverDownArrow(mouse.Location) && IsEnabled)
				{
					// Start fading in hover if we haven't already
					_hoverPercentBottom += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000;
					if (_hoverPercentBottom > 1)
						_hoverPercentBottom = 1;
					// Mouse has clicked over it
					if (mouse.LeftButtonJustPressed)
					{
						if (_topItemShown < _totalItems)
						{
							_owningUIControl.ScrollDownOneItem();
							_topItemShown += 1;
						}
					}
				}
				else
				{
					// If we're no longer hovering over the element, start fading the hover effect
					if (IsEnabled)
					{
						_hoverPercentBottom -= _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000;
						if (_hoverPercentBottom < 0)
							_hoverPercentBottom = 0;
					}
				}
			}
		}

		// Check to see if we are pressing the elevator
		if (_totalItems > _itemsDisplayedAtOnce
			&& _pointIsOverElevator(mouse.Location)
			&& mouse.LeftButtonJustPressed
			&& !_isDraggingElevator
			&& IsEnabled)
		{
			_isDraggingElevator = true;
			// Records how far down the elevator was clicked so that later drag frames can keep
			// that offset.
			_locationOnElevatorThatClickBegan = mouse.Location.Y - (_scrollBarAreaTop + _determineTopOfScrollbar());
		}


	}
	public override string GetUIControlType()
	{
		return "UIVertScrollbar";
	}
	public override void Draw()
	{
		// Draw border

		// Left border
		Global.DrawingWrapper.DrawBox(_xLocation,
									  _yLocation + 1,
									  1,
									  _scrollbarHeight - 2,
									  _borderColor);

		// Lower border above scrollbar
		Global.DrawingWrapper.DrawBox(_xLocation,
									  _yLocation + _arrowHeight + 2,
									  _arrowWidth + 2,
									  1,
									  _borderColor);
		// Border over arrow down button
		Global.DrawingWrapper.DrawBox(_xLocation,
									  _yLocation + _scrollbarHeight - (_arrowHeight + 2),
									  _arrowWidth + 2,
									  1,
									  _borderColor);


		Global.DrawingWrapper.SpriteBegin("ScrollbarArrows");

		// Draw either the normal or the "popped" up arrow
		// Popped up arrow requires top of items displayed to be greater than the 0th item (i.e., not 
		//	at the top of the scrollbar).
		if (_topItemShown == 0)
		{
			// Normal up arrow
			Global.DrawingWrapper.DrawSpriteTile(0, 1f, _xLocation, _scrollUpArrowTop);
			// When the list is at the top the arrow is inactive, so its hover is reset and cannot
			// fade in again later from an old value.
			_hoverPercentTop = 0;
		}
		else
		{
			// Draw lowered up arrow
			Global.DrawingWrapper.DrawSpriteTile(2, 1f, _xLocation, _scrollUpArrowTop);
			// Draw white overlay over button
			Global.DrawingWrapper.DrawSpriteTile(4, 1f, _xLocation, _scrollUpArrowTop, Color.White.ToArgb(), (int)(255 * _hoverPercentTop));
		}

		// Draw either the normal or the "popped" down arrow
		// Popped down arrow requires top of items somewhere in scrollbar other than the bottom most item, i.e., the amount
		// 	of items shown plus the amount of items shown before are not equal to the total amount of items.
		if (_totalItems <= _itemsDisplayedAtOnce
			|| _topItemShown + _itemsDisplayedAtOnce == _totalItems)
		{
			// Normal down arrow
			Global.DrawingWrapper.DrawSpriteTile(1, 1f, _xLocation, _scrollDownArrowTop);
			_hoverPercentBottom = 0;
		}
		else
		{
			// Draw lowered down arrow
			Global.DrawingWrapper.DrawSpriteTile(3, 1f, _xLocation, _scrollDownArrowTop);
			// Draw white overlay over button
			Global.DrawingWrapper.DrawSpriteTile(5, 1f, _xLocation, _scrollDownArrowTop, Color.White.ToArgb(), (int)(255 * _hoverPercentBottom));
		}

		// Sprite tiles have to be drawn between SpriteBegin and SpriteEnd; the elevator box is
		// drawn afterwards, outside that sprite batch.
		Global.DrawingWrapper.SpriteEnd();

		// Draw the "elevator" within the bar.
		// The length of the "elevator" is based upon the visible item count compared to the total item count.
		int scrollBarElevatorHeight = _determineHeightOfScrollbar();
		int scrollBarTop = _determineTopOfScrollbar();
		Global.DrawingWrapper.DrawBox(_scrollBarAreaLeft, _scrollBarAreaTop + scrollBarTop, _scrollBarAreaWidth, scrollBarElevatorHeight, _borderColor);
	}

	private bool _pointIsOverUpArrow(Point point)
	{
		if (point.X > _xLocation && point.X <= _xLocation + _arrowWidth &&
			point.Y >= _scrollUpArrowTop && point.Y <= _scrollUpArrowTop + _arrowHeight)
			return true;
		else
			return false;
	}

	private bool _pointIsOverDownArrow(Point point)
	{
		if (point.X > _xLocation && point.X <= _xLocation + _arrowWidth &&
			point.Y >= _scrollDownArrowTop && point.Y <= _scrollDownArrowTop + _arrowHeight)
			return true;
		else
			return false;
	}

	private bool _pointIsOverElevator(Point point)
	{
		// Determine important points about the scroll bar
		int scrollTop = _determineTopOfScrollbar();
		int scrollHeight = _determineHeightOfScrollbar();
		if (point.X > _scrollBarAreaLeft && point.X <= _scrollBarAreaLeft + _scrollBarAreaWidth &&
			point.Y >= _scrollBarAreaTop + scrollTop && point.Y <= _scrollBarAreaTop + scrollTop + scrollHeight)
			return true;
		else
			return false;
	}

	private bool _pointIsOverScrollBarArea(Point point)
	{
		if (point.X > _scrollBarAreaLeft && point.X <= _scrollBarAreaLeft + _scrollBarAreaWidth &&
			point.Y >= _scrollBarAreaTop && point.Y <= _scrollBarAreaTop + _scrollBarAreaHeight)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Elevator height is proportional to the visible share of the list, is capped at the full
	/// track and never drops below 5 px. With 10 of 40 items on a 153 px track the height is 38.
	/// </summary>
	private int _determineHeightOfScrollbar()
	{
		// Some special rules:
		//		1) The elevator cannot drag below a certain point due to aesthetics
		int minHeight = 5;
		//		2) The size of the elevator should be determined on how the percent of current item size compared
		//			with the entire list of items
		double percentageOfItemsDisplayed = ((double)_itemsDisplayedAtOnce / (double)_totalItems);
		if (percentageOfItemsDisplayed > 1)
			percentageOfItemsDisplayed = 1;
		int height = (int)((percentageOfItemsDisplayed) * (double)_scrollBarAreaHeight);
		if (height < minHeight)
			height = minHeight;
		return height;
	}

	private int _determineTopOfScrollbar()
	{
		// The top of the elevator is determined by some percentage against the entire length of the scroll bar
		//		(index of top shown / total items) * length of scroll bar
		int scrollBarElevatorHeight = _determineHeightOfScrollbar();
		double percentageOfScrollBarTopPosition = ((double)_topItemShown / (double)_totalItems);
		// The cast truncates. The two checks below keep the elevator inside the track and pin it
		// to the bottom once the last item is shown.
		int scrollBarElevatorTop = (int)(percentageOfScrollBarTopPosition * _scrollBarAreaHeight); // round automatically happens
		// Scroll bar bottom should fit in the scroll bar area exactly
		if (scrollBarElevatorTop > _scrollBarAreaHeight - scrollBarElevatorHeight)
			scrollBarElevatorTop = _scrollBarAreaHeight - scrollBarElevatorHeight;
		// If the last item is being shown, then make sure that the elevator sits at the bottom of the bar.
		if (_totalItems >= _itemsDisplayedAtOnce && _itemsDisplayedAtOnce + _topItemShown == _totalItems)
			scrollBarElevatorTop = _scrollBarAreaHeight - scrollBarElevatorHeight;
		return scrollBarElevatorTop;
	}

	private void _pageUpOwningUIControl()
	{
		// Paging moves by one screenful and is clamped to 0 at the top.
		int locationIndex = _topItemShown - _itemsDisplayedAtOnce;
		if (locationIndex < 0)
			locationIndex = 0;
		_selectItemInOwningUIControl(locationIndex);
	}

	private void _pageDownOwningUIControl()
	{
		int locationIndex = _topItemShown + _itemsDisplayedAtOnce;
		// The clamp keeps the last page full. It can go negative if there are fewer items than the
		// view holds.
		if (locationIndex > _totalItems - _itemsDisplayedAtOnce)
			locationIndex = _totalItems - _itemsDisplayedAtOnce;
		_selectItemInOwningUIControl(locationIndex);
	}

	/// <summary>
	/// The owner is notified first and then the local top index is updated, so both stay in step.
	/// </summary>
	private void _selectItemInOwningUIControl(int newIndex)
	{
		_owningUIControl.UpdateSelectedItem(newIndex);
		_topItemShown = newIndex;
	}
}
