/*
 * Renders an end-of-game line chart of per-turn statistics, one colored series per UIStatDataLine,
 * inside a boxed grid with y-axis labels, turn numbers and a two-column legend. The constructor
 * derives the grid rectangle from the control's size and rounds the largest data value up to a
 * tidy axis maximum. Draw maps each value against that maximum and each turn across the grid
 * width. Turn count comes from the game stats reached through the GameOverInfo, and Draw reads
 * each series at indexes 1 through that count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;

/// <summary>
/// Holds one plotted series: its legend text, its per-turn values and the color used for its
/// points, connecting lines and legend swatch.
/// </summary>
public class UIStatDataLine
{
    private string _statName = "";

    public string StatName
    {
        get { return _statName; }
    }

    private int[] _dataPoints;

    public int[] DataPoints
    {
        get { return _dataPoints; }
    }

    private Color _dataColor;

    public Color DataColor
    {
        get { return _dataColor; }
    }

    public UIStatDataLine(string statName, int[] dataPoints, Color dataColor)
    {
        _statName = statName;
        _dataPoints = dataPoints;
        _dataColor = dataColor;
    }
}

public class UIStatGraph : UIControl
{
    private GameOverInfo _gameOverInfo;

    private UIStatDataLine[] _dataLines;

    private int _numTurns;
    private int _maxYValue;

    private int _width = 0;
    private int _height = 0;

    private int _gridWidth = 0;
    private int _gridHeight = 0;

    private int _gridLeft = 0;
    private int _gridTop = 0;

    private string _graphLabel = "";

    private string _xLabel = "";
    private string _yLabel = "";

    private bool _showDollarOnYAxis = false;

    /// <summary>
    /// Pixels of padding between the grid border and the first and last turn; the constructor also
    /// uses 20 as the coarse rounding step for the axis maximum.
    /// </summary>
    private const int XBUFFER = 20;
    private const int POINTWIDTH = 7;

    public UIStatGraph(UIControlContainer uiContainer, int xLocation, int yLocation, int width, int height, GameOverInfo gameOverInfo, string graphLabel, string xLabel, string yLabel, bool showDollarOnYAxis, UIStatDataLine[] dataLines)
    {
        _uiControlContainer = uiContainer;
        _xLocation = xLocation;
        _yLocation = yLocation;
        _width = width;
        _height = height;
        _gameOverInfo = gameOverInfo;

        // The grid starts 50 pixels in for the y labels and 65 down for the title and legend,
        // leaving 30 pixels on the right and 50 below for turn numbers and the x label.
        _gridWidth = _width - 80;
        _gridHeight = _height - 115;

        _gridLeft = _xLocation + 50;
        _gridTop = _yLocation + 65;

        _graphLabel = graphLabel;

        _xLabel = xLabel;
        _yLabel = yLabel;
        _showDollarOnYAxis = showDollarOnYAxis;

        _dataLines = dataLines;

        _numTurns = _gameOverInfo.Game.GameStats.NumTurns;
        _maxYValue = 0;
        for (int x = 0; x < dataLines.Length; x++)
        {
            for (int x2 = 0; x2 < dataLines[x].DataPoints.Length; x2++)
            {
                if (dataLines[x].DataPoints[x2] > _maxYValue)
                {
                    _maxYValue = dataLines[x].DataPoints[x2];
                }
            }
        }
        // Rounds the maximum up so the axis splits evenly into four labelled steps. Values above
        // 100 are divided by ten until at most 100 remain, counting the shifts in maxPlace.
        // Results of 40 or more round up to a multiple of 20, smaller ones to a multiple of 4,
        // then scale back. Example: 1234 becomes 12 with maxPlace 2; 12/4 = 3, plus 1 because 1234
        // % 400 is 34, giving 4*4*100 = 1600. A maximum of 75 gives 80, and 0 stays 0.
        int maxPlace = 0;
        int tempMaxYValue = _maxYValue;
        int maxYValueBuffer = 0;
        while (tempMaxYValue > 100)
        {
            tempMaxYValue /= 10;
            maxPlace += 1;
        }
        if (tempMaxYValue >= (4 * 10))
        {
            maxYValueBuffer = tempMaxYValue / XBUFFER;
            if ((_maxYValue % (XBUFFER * (int)Math.Pow(10, maxPlace))) > 0)
            {
                maxYValueBuffer += 1;
            }
            maxYValueBuffer *= XBUFFER;
            maxYValueBuffer *= (int)Math.Pow(10, maxPlace);
        }
        else
        {
            maxYValueBuffer = tempMaxYValue / 4;
            if ((_maxYValue % (4 * (int)Math.Pow(10, maxPlace))) > 0)
            {
                maxYValueBuffer += 1;
            }
            maxYValueBuffer *= 4;
            maxYValueBuffer *= (int)Math.Pow(10, maxPlace);
        }
        _maxYValue = maxYValueBuffer;
    }

    public override void Draw()
    {
        int distanceFromBottom;
        string label;

        int spaceBetweenPointsWidth = 0;
        int spaceBetweenPointsHeight = 0;

        Global.DrawingWrapper.FontBegin("StatIconValueFont");
        Global.DrawingWrapper.DrawText(_graphLabel, _xLocation + 25, _yLocation + 15, Color.Gold);
        Global.DrawingWrapper.FontEnd();

        Global.DrawingWrapper.DrawBox(_gridLeft + 1, _gridTop + 1, _gridWidth - 2, _gridHeight - 2, Color.Black.ToArgb(), 127);

        Global.DrawingWrapper.DrawBox(_gridLeft, _gridTop, 1, _gridHeight, Color.White);
        Global.DrawingWrapper.DrawBox(_gridLeft - 2, _gridTop, _gridWidth + 2, 1, Color.White);
        Global.DrawingWrapper.DrawBox(_gridLeft + _gridWidth - 1, _gridTop, 1, _gridHeight, Color.White);
        Global.DrawingWrapper.DrawBox(_gridLeft - 2, _gridTop + _gridHeight - 1, _gridWidth + 2, 1, Color.White);

        Global.DrawingWrapper.FontBegin("GeneralBoldFont");
        for (int x = 0; x <= 4; x++)
        {
            // The rounded maximum is a multiple of 4, so the quarter steps divide exactly; labels
            // are right-aligned in a 100-pixel box ending 5 pixels left of the grid.
            label = (x * (_maxYValue / 4)).ToString();
            if (_showDollarOnYAxis)
            {
                label = "$" + label;
            }
            distanceFromBottom = (int)(_gridHeight * (x / 4f));
            Global.DrawingWrapper.DrawText(label.ToString(), _gridLeft - 105, _gridTop + _gridHeight - 8 - distanceFromBottom, 100, Color.Gold, FontHandler.TextAlign.Right);
        }
        Global.DrawingWrapper.FontEnd();

        // Seven interior lines at eighths of the height: odd eighths are faint (alpha 63) and stay
        // inside the grid, while even eighths are brighter and reach 2 pixels left as ticks.
        for (int x = 1; x < 8; x++)
        {
            distanceFromBottom = (int)(_gridHeight * (x / 8f));
            if (x % 2 != 0)
            {
                Global.DrawingWrapper.DrawBox(_gridLeft, _gridTop + distanceFromBottom, _gridWidth, 1, Color.White.ToArgb(), 63);
            }
            else
            {
                Global.DrawingWrapper.DrawBox(_gridLeft - 2, _gridTop + distanceFromBottom, _gridWidth + 2, 1, Color.White.ToArgb(), 127);
            }
        }

        spaceBetweenPointsWidth = 0;

        Global.DrawingWrapper.FontBegin("GeneralBoldFont");
        // Turn x sits at (x - 1)/(NumTurns - 1) of the width left after padding both sides. Turn 1
        // keeps offset 0, so a single turn never divides by zero. Example: with a 520-pixel grid
        // and 5 turns the span is 480, and turn 3 lands 240 pixels past the padding.
        for (int x = 1; x <= _gameOverInfo.Game.GameStats.NumTurns; x++)
        {
            if (x > 1)
            {
                spaceBetweenPointsWidth = (int)((_gridWidth - (XBUFFER * 2)) * ((float)(x - 1) / (float)(_gameOverInfo.Game.GameStats.NumTurns - 1)));
            }
            Global.DrawingWrapper.DrawText(x.ToString(), _gridLeft + XBUFFER + spaceBetweenPointsWidth - 14, _gridTop + _gridHeight + 2, 30, Color.Gold, FontHandler.TextAlign.Center);
        }
        Global.DrawingWrapper.FontEnd();

        spaceBetweenPointsWidth = 0;
        for (int x = 1; x <= _gameOverInfo.Game.GameStats.NumTurns; x++)
        {
            if (x > 1)
            {
                spaceBetweenPointsWidth = (int)((_gridWidth - (XBUFFER * 2)) * ((float)(x - 1) / (float)(_gameOverInfo.Game.GameStats.NumTurns - 1)));
            }
            Global.DrawingWrapper.DrawBox(_gridLeft + XBUFFER + spaceBetweenPointsWidth - 1, _gridTop + _gridHeight - 2, 1, 6, Color.White);
        }

        spaceBetweenPointsWidth = 0;
        int[] lastX = new int[_dataLines.Length];
        int[] lastY = new int[_dataLines.Length];
        for (int x = 1; x <= _gameOverInfo.Game.GameStats.NumTurns; x++)
        {
            for (int x2 = 0; x2 < _dataLines.Length; x2++)
            {
                // Scales the value to the grid height; a 0 maximum keeps every point on the bottom
                // line instead of dividing by zero.
                distanceFromBottom = _maxYValue == 0 ? 0 : (int)(_gridHeight * ((float)_dataLines[x2].DataPoints[x] / (float)_maxYValue));
                if (x > 1)
                {
                    spaceBetweenPointsWidth = (int)((_gridWidth - (XBUFFER * 2)) * ((float)(x - 1) / (float)(_gameOverInfo.Game.GameStats.NumTurns - 1)));
                }
                int drawX = _gridLeft + XBUFFER + spaceBetweenPointsWidth - 3;
                int drawY = _gridTop + _gridHeight - distanceFromBottom - 3;

                // lastX and lastY start at 0, so no line precedes a series' first point. The added
                // 3 makes each line join the centers of two 7-pixel squares.
                if (lastX[x2] > 0 && lastY[x2] > 0)
                {
                    Global.DrawingWrapper.DrawLine(lastX[x2] + 3, lastY[x2] + 3, drawX + 3, drawY + 3, _dataLines[x2].DataColor, 3);
                }

                Global.DrawingWrapper.DrawBox(drawX, drawY, POINTWIDTH, POINTWIDTH, _dataLines[x2].DataColor);
                lastX[x2] = drawX;
                lastY[x2] = drawY;
            }
        }

        Global.DrawingWrapper.FontBegin("GeneralBoldFont");
        Global.DrawingWrapper.DrawText(_xLabel, _gridLeft + _gridWidth / 2 - 100, _gridTop + _gridHeight + XBUFFER, 200, Color.White, FontHandler.TextAlign.Center);
        Global.DrawingWrapper.FontEnd();

        for (int x = 0; x < _dataLines.Length; x++)
        {
            // Even-indexed series go in the right legend column and odd ones 190 pixels further
            // left. Each pair starts a new row 25 pixels lower.
            Global.DrawingWrapper.DrawBox(_gridLeft + _gridWidth - 168 - ((x % 2) * 190), _yLocation + 18 + ((x / 2) * 25), 7, 7, _dataLines[x].DataColor);

            Global.DrawingWrapper.FontBegin("GeneralBoldFont");
            Global.DrawingWrapper.DrawText(_dataLines[x].StatName, _gridLeft + _gridWidth - 155 - ((x % 2) * 190), _yLocation + 14 + ((x / 2) * 25), _dataLines[x].DataColor);
            Global.DrawingWrapper.FontEnd();
        }
    }

    public override string GetUIControlType()
    {
        return "UIStatGraph";
    }

    public override void Dispose()
    {
        _gameOverInfo = null;
    }
}
