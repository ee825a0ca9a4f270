/*
 * Draws a row of equal-width tabs, with the selected one at full opacity and the rest at half. A
 * left click on another tab switches the selection and raises OnChange with the new index.
 */
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.Direct3D;

public class UITabs : UIControl
{
    /// <summary>
    /// Handlers receive the zero-based index of the newly selected tab.
    /// </summary>
    public delegate void ChangeEventHandler(int newSelectedTab);

    public event ChangeEventHandler OnChange;

    private string[] _tabNames;
    private int _selectedTab = 0;
    private int _tabWidth;
    private int _tabHeight;

    public UITabs(UIControlContainer uiContainer, string[] tabNames, int xLocation, int yLocation, int tabWidth, int tabHeight)
    {
        _uiControlContainer = uiContainer;
        _tabNames = tabNames;
        _xLocation = xLocation;
        _yLocation = yLocation;
        _tabWidth = tabWidth;
        _tabHeight = tabHeight;
        _selectedTab = 0;
    }

    /// <summary>
    /// All tab backgrounds go in one sprite batch before all labels in one font batch, so the text
    /// lands on top of the backgrounds.
    /// </summary>
    public override void Draw()
    {
        Global.DrawingWrapper.SpriteBegin("StatsTab");

        for (int x = 0; x < _tabNames.Length; x++)
        {
            if (x == _selectedTab)
            {
                Global.DrawingWrapper.DrawSpriteTile(0, 1, _xLocation + _tabWidth * x, _yLocation, Color.White.ToArgb(), 255);
            }
            else
            {
                Global.DrawingWrapper.DrawSpriteTile(0, 1, _xLocation + _tabWidth * x, _yLocation, Color.White.ToArgb(), 127);
            }
        }
        Global.DrawingWrapper.SpriteEnd();

        Global.DrawingWrapper.FontBegin("12ptBoldFont");
        for (int x = 0; x < _tabNames.Length; x++)
        {
            if (x == _selectedTab)
            {
                Global.DrawingWrapper.DrawText(_tabNames[x], _xLocation + _tabWidth * x, _yLocation + 1, _tabWidth, Color.FromArgb(255, Color.Gold), FontHandler.TextAlign.Center);
            }
            else
            {
                Global.DrawingWrapper.DrawText(_tabNames[x], _xLocation + _tabWidth * x, _yLocation + 1, _tabWidth, Color.FromArgb(127, Color.Gold), FontHandler.TextAlign.Center);
            }
        }
        Global.DrawingWrapper.FontEnd();
    }

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        lock (this)
        {
            // Strict comparisons exclude the outer edges. The click's offset from the left divided
            // by the tab width picks the tab: an offset of 250 with 100-pixel tabs selects tab 2.
            if (!isUnderPopup && mouse.Location.X > _xLocation && mouse.Location.X < _xLocation + _tabWidth * _tabNames.Length && mouse.Location.Y > _yLocation && mouse.Location.Y < _yLocation + _tabHeight)
            {
                int xLocation = mouse.Location.X - _xLocation;
                int yLocation = mouse.Location.Y - _yLocation;

                int selectedTab = xLocation / _tabWidth;

                // Only a fresh press on a different tab changes the selection, so holding the
                // button or clicking the current tab raises nothing.
                if (mouse.LeftButtonJustPressed)
                {
                    if (selectedTab != _selectedTab)
                    {
                        _selectedTab = selectedTab;
                        _raiseOnChange(selectedTab);
                    }
                }
            }
        }
    }

    public override string GetUIControlType()
    {
        return "UITabs";
    }

    private void _raiseOnChange(int newSelectedTab)
    {
        // The click sound plays only when a handler is subscribed, after the handlers return.
        if (OnChange != null)
        {
            OnChange(newSelectedTab);
            Global.SoundWrapper.SoundBegin("Click");
        }
    }
}
