/*
 * Shows a bordered, scrollable log of colored text lines, newest at the bottom. Messages are split
 * on CRLF, word-wrapped to the box width and queued as UITextAreaLine entries. The queue is capped
 * at _maxLines by dropping the oldest, and _topDisplayedLine marks the first queued line in view.
 * Draw renders the visible slice bottom-up and then the embedded vertical scrollbar, which each
 * add keeps in step with the line count and top position.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;



public class UITextarea : UIControl, IVertScrollable
{
    protected int _maxLines = 1;
    protected int _boxWidth = 0;
    protected int _boxHeight = 0;
    protected Queue _messageHistory;
    protected string _fontHandle = "";
    protected Color _backgroundColor;
    protected Color _borderColor;
    protected int _numLinesToShowAtOnce = 0;
    protected int _lineHeight = 0;
    protected int _topDisplayedLine = 0;
    protected UIVertScrollbar _vertScrollbar = null;

    /// <summary>
    /// Joins every stored line, each followed by CRLF, while holding a lock on the queue.
    /// </summary>
    public override string Value
    {
        get
        {
            string returnValue = "";
            lock (_messageHistory)
            {
                UITextAreaLine[] lines = new UITextAreaLine[_messageHistory.Count];
                _messageHistory.CopyTo(lines, 0);
                for (int x = 0; x <= lines.GetUpperBound(0); x++)
                {
                    returnValue += lines[x].LineText + "\r\n";
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Keeps the scrollbar flush with the right border whenever the box moves; YLocation aligns its
    /// top the same way.
    /// </summary>
    public override int XLocation
    {
        set
        {
            _xLocation = value;
            _vertScrollbar.XLocation = _xLocation + _boxWidth - (_vertScrollbar.Width + 1);
        }
    }

    public override int YLocation
    {
        set
        {
            _yLocation = value;
            _vertScrollbar.YLocation = _yLocation;
        }
    }

    public Queue MessageHistory
    {
        get { return _messageHistory; }
    }

    public UITextarea(UIControlContainer uiControlContainer, int xLocation, int yLocation, int maxLines, int boxWidth, int boxHeight, int lineHeight, string fontHandle, Color backgroundColor, Color borderColor)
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
        // Lines that fit after 10 pixels of padding: a 200-pixel box with 20-pixel lines shows 9.
        _numLinesToShowAtOnce = (_boxHeight - 10) / _lineHeight;
        _vertScrollbar = new UIVertScrollbar(_uiControlContainer, this, _xLocation + _boxWidth - 22, _yLocation, _boxHeight, 0, _numLinesToShowAtOnce, 0, _backgroundColor, _borderColor);
        _messageHistory = new Queue();
    }

    public void ScrollUpOneItem()
    {
        if (_topDisplayedLine > 0)
        {
            _topDisplayedLine -= 1;
        }
    }

    public void ScrollDownOneItem()
    {
        // The top index can advance up to the total count; Draw clamps the last index to the
        // stored lines.
        if (_topDisplayedLine < _messageHistory.Count)
        {
            _topDisplayedLine += 1;
        }
    }

    public void ScrollToBottom()
    {
        if (_messageHistory.Count <= _numLinesToShowAtOnce)
        {
            _topDisplayedLine = 0;
        }
        else
        {
            _topDisplayedLine = _messageHistory.Count - _numLinesToShowAtOnce;
        }
        _vertScrollbar.TopItemShown = _topDisplayedLine;
    }

    /// <summary>
    /// Sets the top line directly, without clamping.
    /// </summary>
    public void UpdateSelectedItem(int newSelectedItem)
    {
        _topDisplayedLine = newSelectedItem;
    }

    public void AddMessage(string newMessage, Color color)
    {
        if (newMessage == "")
        {
            return;
        }
        Graphics g = LOLMainMenu.ThisMenu.GameForm.CreateGraphics();

        // Counts CRLF separators first so the array has one slot per segment. "a\r\nb" gives "a"
        // and "b", and a trailing CRLF leaves an empty last segment.
        int splitCount = 1;
        int cutOff = 0;
        while (newMessage.IndexOf("\r\n", cutOff) != -1)
        {
            cutOff = newMessage.IndexOf("\r\n", cutOff) + 2;
            splitCount += 1;
        }
        string[] splitLines = new string[splitCount];
        for (int x = 0; x < splitCount - 1; x++)
        {
            splitLines[x] = newMessage.Substring(0, newMessage.IndexOf("\r\n") + 2).Replace("\r\n", "");
            newMessage = newMessage.Substring(newMessage.IndexOf("\r\n") + 2, newMessage.Length - (newMessage.IndexOf("\r\n") + 2));
        }
        splitLines[splitCount - 1] = newMessage;

        for (int x = 0; x < splitCount; x++)
        {
            // Each segment is wrapped to the box width minus the scrollbar and 20 pixels of
            // margin, giving one queue entry per wrapped line.
            object[] lines = Global.BitmapFontHandler[_fontHandle].GetFullWordArrayThatFitsInArea(splitLines[x], _boxWidth - (_vertScrollbar.Width + 20));

            UITextAreaLine lineInfo;
            for (int x2 = 0; x2 <= lines.GetUpperBound(0); x2++)
            {
                lineInfo = new UITextAreaLine((string)lines[x2], color);
                _messageHistory.Enqueue(lineInfo);
                // Scrolls one line for each line added beyond the current view, so the newest text
                // stays visible even when the view was scrolled up.
                if (_messageHistory.Count > (_topDisplayedLine + _numLinesToShowAtOnce))
                {
                    _topDisplayedLine += 1;
                }
            }
        }
        g.Dispose();

        // Dropping the oldest line shifts every index down by one, so the top index drops too to
        // keep the same lines in view; it is clamped to 0 afterwards.
        while (_messageHistory.Count > _maxLines)
        {
            _messageHistory.Dequeue();
            _topDisplayedLine -= 1;
        }
        if (_topDisplayedLine < 0)
        {
            _topDisplayedLine = 0;
        }
        _vertScrollbar.TotalItems = _messageHistory.Count;
        _vertScrollbar.TopItemShown = _topDisplayedLine;
    }

    /// <summary>
    /// Appends lines that were already wrapped, without AddMessage's auto-scroll; every entry must
    /// be a UITextAreaLine or the cast throws.
    /// </summary>
    public void AddMessageQueue(UITextAreaLineHistory messages)
    {
        if (messages == null || messages.MessageHistory.Count == 0)
        {
            return;
        }

        UITextAreaLine lineInfo;
        foreach (object message in messages.MessageHistory)
        {
            lineInfo = (UITextAreaLine)message;
            _messageHistory.Enqueue(lineInfo);
        }
        while (_messageHistory.Count > _maxLines)
        {
            _messageHistory.Dequeue();
            _topDisplayedLine -= 1;
        }
        if (_topDisplayedLine < 0)
        {
            _topDisplayedLine = 0;
        }
        _vertScrollbar.TotalItems = _messageHistory.Count;
        _vertScrollbar.TopItemShown = _topDisplayedLine;
    }

    /// <summary>
    /// Carries a queue of stored lines for AddMessageQueue.
    /// </summary>
    public class UITextAreaLineHistory
    {
        protected Queue _messageHistory;

        public Queue MessageHistory
        {
            get { return _messageHistory; }
        }

        public UITextAreaLineHistory(Queue messageHistory)
        {
            _messageHistory = messageHistory;
        }
    }

    /// <summary>
    /// One wrapped display line with its color and the local time it was created.
    /// </summary>
    protected class UITextAreaLine
    {
        private string _lineText;
        private Color _color;
        private DateTime _timeAdded;

        public string LineText
        {
            get { return _lineText; }
        }

        public Color Color
        {
            get { return _color; }
        }

        public DateTime TimeAdded
        {
            get { return _timeAdded; }
        }

        public UITextAreaLine(string lineText, Color color)
        {
            _lineText = lineText;
            _color = color;
            _timeAdded = DateTime.Now;
        }
    }

    public override void Draw()
    {
        int numLinesToShow = _numLinesToShowAtOnce;
        if (numLinesToShow > _messageHistory.Count)
        {
            numLinesToShow = _messageHistory.Count;
        }
        object[] messages = _messageHistory.ToArray();

        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, 1, _boxHeight, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation, _boxWidth, 1, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation + _boxWidth - 1, _yLocation, 1, _boxHeight, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation, _yLocation + _boxHeight - 1, _boxWidth, 1, _borderColor);
        Global.DrawingWrapper.DrawBox(_xLocation + 1, _yLocation + 1, _boxWidth - 2, _boxHeight - 2, _backgroundColor);
        UITextAreaLine line1;
        int count = 1;

        int startIndex = _topDisplayedLine;
        int endIndex = _topDisplayedLine + _numLinesToShowAtOnce - 1;
        if (endIndex > messages.Length - 1)
        {
            endIndex = messages.Length - 1;
        }

		if(messages.Length > 0)
		{
	        Global.DrawingWrapper.FontBegin(_fontHandle);
	        // Walks from the last visible line back to the first, so count 1 is the newest visible
	        // line at the bottom and older lines stack upward. With a 200-pixel box and 20-pixel
	        // lines, the bottom line's text starts 170 pixels below the top.
	        for (int x = endIndex; x >= startIndex; x--)
	        {
	            line1 = (UITextAreaLine)messages[x];
	            Global.DrawingWrapper.DrawText(line1.LineText, _xLocation + 10, _yLocation + _boxHeight - ((_lineHeight / 2) + _lineHeight * count), line1.Color);
	            count++;
	        }
	        Global.DrawingWrapper.FontEnd();
		}
        _drawScrollbar();
    }

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (this)
        {
            // Mouse input goes only to the scrollbar, and only when no popup covers the control.
            if (!isUnderPopup)
            {
                _vertScrollbar.ProcessMouse(mouse, isUnderPopup);
            }
        }
    }

    public override string GetUIControlType()
    {
        return "UITextarea";
    }

    private void _drawScrollbar()
    {
        _vertScrollbar.Draw();
    }
}
