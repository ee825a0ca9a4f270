/*
 * A text label that can swap its text with a fade. ChangeText stores the old and new strings and
 * starts the animation. Draw advances the animation by elapsed time and picks the colour and text
 * to show. The fade lasts TimeToHoverFade, half a second, and _endAnimation resets it when it
 * finishes. Disabled labels skip the animation and use the disabled colour.
 */
using System.Drawing;

public class UIFadingLabel : UIControl
{
	public override double TimeToHoverFade { get { return 0.5; } }
	#region Private Members
	private string _fontKey = "";
	private Color _color;
	private Color _fadeColor;
	private Color _disabledColor;
	private int _width = 0;
	private FontHandler.TextAlign _textAlignment;
	private AnimationType _animationType = AnimationType.None;
	private string _oldValue = "";
	#endregion

	#region Constructor
	public UIFadingLabel(UIControlContainer uiControlContainer,
		string labelValue, string fontKey,
		int xLocation, int yLocation,
		Color color, Color fadeColor, Color disabledColor,
		FontHandler.TextAlign textAlignment, int width)
	{
		_uiControlContainer = uiControlContainer;
		_value = labelValue;
		_fontKey = fontKey;
		_xLocation = xLocation;
		_yLocation = yLocation;
		_color = color;
		_fadeColor = fadeColor;
		_disabledColor = disabledColor;
		_width = width;
		_textAlignment = textAlignment;
	}
	#endregion
	private void _endAnimation()
	{
		// Returns the label to its static state and resets the blend to 0.
		_animationType = AnimationType.None;
		_hoverPercent = 0;
		_oldValue = _value;
	}
	public override void Draw()
	{
		lock (this)
		{
			Color color;
			string textToDraw;
			if (_isEnabled)
			{

				if (_animationType == AnimationType.TextChange)
				{
					// Progress advances only when Draw runs. At 0.5 s per fade, a 50 ms frame adds
					// 0.1, so a change takes about ten frames.
					_hoverPercent += _uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * 1.0 / TimeToHoverFade / 1000.0;
					if (_hoverPercent > 1)
						_endAnimation();
				}

				if (_animationType == AnimationType.TextChange)
				{
					// The colour weight falls from 1 to 0 over the first half while the old text
					// shows, then rises from 0 to 1 with the new text, so both halves meet at the
					// same colour. Blend values of 0.25 and 0.75 both give a weight of 0.5.
					if (_hoverPercent < .5)
					{
						float percentToUse = (float)(1.0 - _hoverPercent * 2);
						color = Global.AverageTwoColorsWithPercent(_color, _fadeColor, percentToUse);
						textToDraw = _oldValue;
					}
					else
					{
						float percentToUse = (float)((_hoverPercent - .5) * 2);
						color = Global.AverageTwoColorsWithPercent(_color, _fadeColor, percentToUse);
						textToDraw = _value;
					}
				}
				else
				{
					color = _color;
					textToDraw = _value;
				}
			}
			else
			{
				color = _disabledColor;
				textToDraw = _value;
			}

			Global.DrawingWrapper.FontBegin(_fontKey);
			// A zero width draws the text at its location with no alignment; any other width
			// aligns the text within that width.
			if (_width == 0)

				Global.DrawingWrapper.DrawText(textToDraw, _xLocation, _yLocation, color);
			else
				Global.DrawingWrapper.DrawText(textToDraw, _xLocation, _yLocation, _width, color, _textAlignment);

			Global.DrawingWrapper.FontEnd();
		}
	}

	public void ChangeText(string newValue, bool ShowAnimation)
	{
		lock (this)
		{
			// The old text is taken before the swap, so an interrupted fade starts again from
			// whatever text was current.
			_oldValue = _value;
			_value = newValue;
			if (ShowAnimation)
			{
				_animationType = AnimationType.TextChange;
				_hoverPercent = 0;
			}
			else
				_endAnimation();
		}
	}

	#region Other Methods
	/// <summary>
	/// Returns type of this instance UIControl
	/// </summary>
	/// <returns>Returns type of this instance UIControl</returns>
	public override string GetUIControlType()
	{
		return "UIFadingLabel";
	}
	#endregion

	private enum AnimationType
	{
		None,
		TextChange
	}
}
