/*
 * Overlay message area that shows only recent lines and ignores the mouse. Each Draw first
 * discards messages older than 8 seconds from the front of the inherited queue. It then draws a
 * box that grows upward from the bottom edge to fit the remaining lines, with the newest line at
 * the bottom.
 */
using System;
using System.Collections;
using System.Drawing;

public class UIGhostedTextarea : UITextarea
{
	public override void Draw()
	{
		int numLinesToShow = _numLinesToShowAtOnce;
		if (numLinesToShow > _messageHistory.Count)
			numLinesToShow = _messageHistory.Count;

		// The queue holds the oldest message first, so expiry stops at the first message younger
		// than 8000 ms; if the queue empties, nothing is drawn.
		while (true)
		{
			if (_messageHistory.Count == 0)
				return;

			UITextarea.UITextAreaLine firstLine = (UITextarea.UITextAreaLine)_messageHistory.Peek();

			TimeSpan elapsedMilliseconds = DateTime.Now - firstLine.TimeAdded;
			if (elapsedMilliseconds.TotalMilliseconds > 8000)
				_messageHistory.Dequeue();
			else
				break;
		}

		//Create a temporary string array
		object[] tempMessageStrings = _messageHistory.ToArray();

		int yOffset = 1;
		int startingArrayPosition = _topDisplayedLine;
		int endingArrayPosition = _topDisplayedLine + numLinesToShow - 1;
		if (endingArrayPosition > tempMessageStrings.Length - 1)
			endingArrayPosition = tempMessageStrings.Length - 1;

		if (tempMessageStrings.Length != 0)
		{
			int renderedNumOfLines = endingArrayPosition - startingArrayPosition + 1;
			// Half a line of padding is added; e.g. 3 lines at 16 px give 56 px, capped at the box
			// height.
			int renderedHeight = renderedNumOfLines * _lineHeight + _lineHeight / 2;
			if (renderedHeight > _boxHeight)
				renderedHeight = _boxHeight;

			Global.DrawingWrapper.DrawBox(_xLocation, _yLocation + (_boxHeight - renderedHeight), _boxWidth, renderedHeight, _borderColor);
			Global.DrawingWrapper.DrawBox(_xLocation + 1, _yLocation + (_boxHeight - renderedHeight) + 1, _boxWidth - 2, renderedHeight - 2, _backgroundColor);

			Global.DrawingWrapper.FontBegin(_fontHandle);
			// Walks from the last array entry back, so with box height 100 and line height 16 the
			// newest line sits at _yLocation + 79 and the one before it at + 63.
			for (int i = endingArrayPosition; i >= startingArrayPosition; i--)
			{
				UITextarea.UITextAreaLine lineObject = (UITextarea.UITextAreaLine)tempMessageStrings[i];
				Global.DrawingWrapper.DrawText(lineObject.LineText, _xLocation + 10, _yLocation + _boxHeight - ((_lineHeight / 2) + (_lineHeight * yOffset)) + 3, lineObject.Color);

				yOffset++;
			}

			Global.DrawingWrapper.FontEnd();
		}
	}
    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
    }
    /// <summary>
    /// Empties the queue, so the next Draw shows nothing until new lines arrive.
    /// </summary>
    public void PurgeAllMessages()
    {
        while (_messageHistory.Count > 0)
        {
            _messageHistory.Dequeue();
        }
    }
    public override string GetUIControlType()
    {
        return "UIGhostedTextarea";
    }
	public UIGhostedTextarea(UIControlContainer uiControlContainer, int xLocation, int yLocation, int maxLines, int boxWidth, int boxHeight, int lineHeight, string fontHandle, Color backgroundColor, Color borderColor) : base(uiControlContainer, xLocation, yLocation, maxLines, boxWidth, boxHeight, lineHeight, fontHandle, backgroundColor, borderColor)
	{
		_uiControlContainer = uiControlContainer;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_maxLines = maxLines;
		_boxWidth = boxWidth;
		_boxHeight = boxHeight;
		_lineHeight = lineHeight;
        _fontHandle = fontHandle;
		_backgroundColor = backgroundColor;
		_borderColor = borderColor;

		_topDisplayedLine = 0;
		// Leaves 10 px of margin; e.g. height 100 and line height 16 fit 5 lines.
		_numLinesToShowAtOnce = (_boxHeight - 10) / _lineHeight;

		_messageHistory = new Queue();
	}
}
