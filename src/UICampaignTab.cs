/*
 * Draws one selectable campaign tab with a row of per-mission status icons, and switches the
 * shared UICampaignTabSet selection when clicked. On a click, ProcessMouse raises OnTabChange with
 * the new and old tab numbers, then calls Select. Select asks the tab set to deselect the previous
 * tab and record this one, then marks this tab selected. Programmatic selection changes snap the
 * hover fraction to 1 or 0, while user clicks leave it to fade.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

public class UICampaignTab : UIControl
{
    public event TabChangeEventHandler OnTabChange;
    /// <summary>
    /// Handlers receive the clicked tab's number first and the previously selected tab's number
    /// second.
    /// </summary>
    public delegate void TabChangeEventHandler(int newTab, int oldTab);

    private int _tabWidth = 0;
    private int _tabHeight = 0;
    private int _tabNumber = 0;
    private string _tabName = "";
    private string _spriteName = "";
    private bool _isSelected = false;
    /// <summary>
    /// Read in parallel with the two arrays below; Draw indexes all three by the positions of this
    /// one, so the others must be at least as long.
    /// </summary>
    private bool[] _missionProgress;
    private bool[] _isMissionUnlocked;
    private bool[] _hasSaveGame;
    private UICampaignTabSet _tabSet = null;

    public int TabNumber
    {
        get { return this._tabNumber; }
    }

    public string TabName
    {
        get { return this._tabName; }
    }

    public bool IsSelected
    {
        get { return this._isSelected; }
    }

    public UICampaignTab(UIControlContainer uiControlContainer, UICampaignTabSet tabSet, int tabWidth, int tabHeight, int tabNumber, 
        int xLocation, int yLocation, string tabName, string spriteName, bool isSelected, bool isEnabled, bool[] missionProgress, 
        bool[] isMissionUnlocked, bool[] hasSaveGame)
    {
        this._uiControlContainer = uiControlContainer;
        this._tabSet = tabSet;
        this._tabWidth = tabWidth;
        this._tabHeight = tabHeight;
        this._tabNumber = tabNumber;
        this._xLocation = xLocation;
        this._yLocation = yLocation;
        this._tabName = tabName;
        this._spriteName = spriteName;
        this._isSelected = isSelected;
        this._isEnabled = isEnabled;
        this._missionProgress = missionProgress;
        this._isMissionUnlocked = isMissionUnlocked;
        this._hasSaveGame = hasSaveGame;
    }

    public override void Draw()
    {
        if (!this._isVisible)
        {
            return;
        }

        // Selected tabs use tile 3 with no hover overlay; unselected ones use tile 0 with tile 1
        // faded in by the hover fraction.
        int curSpriteTile = 0;

        if (this._isSelected)
        {
            curSpriteTile = 3;
        }

        Global.DrawingWrapper.SpriteBegin(this._spriteName);
        Global.DrawingWrapper.DrawSpriteTile(curSpriteTile, 1.00F, this._xLocation, this._yLocation);

        if (curSpriteTile == 0)
            Global.DrawingWrapper.DrawSpriteTile(1, 1.00F, this._xLocation, this._yLocation, Color.White.ToArgb(), (int)(this._hoverPercent * 255.0));

        Global.DrawingWrapper.SpriteEnd();

        Color tmpColor = Color.Black;
        // Disabled tabs draw their name in dark grey instead of black.
        if (!this._isEnabled)
            tmpColor = Color.FromArgb(60, 60, 60);

        Global.DrawingWrapper.FontBegin("12ptBoldFont");
        Global.DrawingWrapper.DrawText(this._tabName, this._xLocation, this._yLocation + 5, this._tabWidth, tmpColor, FontHandler.TextAlign.Center);
        Global.DrawingWrapper.FontEnd();

		int spriteNum = 0;
		int checkWidth = 18;
		int checkVertMidPoint = _yLocation + 24;
		// Centres a row of 18-pixel icons on the tab when there are four. With x 0 and width 200,
		// icons start at 64, 82, 100 and 118 and end at 136. Other counts keep the same left edge.
		int leftMostCheck = _xLocation + _tabWidth / 2 - checkWidth * 2;

		Global.DrawingWrapper.SpriteBegin("CampaignCheckmarks");
		for (int i = 0; i < this._missionProgress.Length; i++)
		{
			// Icon priority for each mission is completed (1), then locked (2), then has a save
			// (3), otherwise tile 0.
			if (this._missionProgress[i])
				spriteNum = 1;
			else if (!_isMissionUnlocked[i])
				spriteNum = 2;
			else if (_hasSaveGame[i])
				spriteNum = 3;
			else
				spriteNum = 0;

			Global.DrawingWrapper.DrawSpriteTile(spriteNum, 1, leftMostCheck + i * checkWidth, checkVertMidPoint);
		}

		Global.DrawingWrapper.SpriteEnd();
    }

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        bool tmpOver = this.PointIsOverControl(mouse.Location);

        if (!isUnderPopup && this._isVisible)
        {
            if (tmpOver && IsEnabled)
            {
                this._hoverPercent += this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000.0;
                if (this._hoverPercent > 1)
                    this._hoverPercent = 1;

                // Clicking the tab that is already selected does nothing. Reading
                // SelectedCampaignTab here requires the tab set to hold a selection already, which
                // AddTab sets when the first tab is added.
                if (mouse.LeftButtonJustPressed && !this._uiControlContainer.IsClickBubbleCancelled && !object.ReferenceEquals(_tabSet.SelectedCampaignTab, this))
                {
					// The event goes out before Select, because Select replaces the tab set's
					// selection, and after that the old tab number can no longer be read there.
					this._raiseOnTabChange(this._tabNumber, this._tabSet.SelectedCampaignTab.TabNumber);
                    this.Select(true);
                    this._uiControlContainer.IsClickBubbleCancelled = true;

                    // Reset so the highlight starts at zero if this tab is later deselected by a
                    // user click, since that path leaves the hover value alone.
                    this._hoverPercent = 0;
                }
            }
            else
            {
                this._hoverPercent -= this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000.0;
                if (this._hoverPercent < 0)
                    this._hoverPercent = 0;
            }
        }
        else
        {
            this._hoverPercent -= this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000.0;
            if (this._hoverPercent < 0)
                this._hoverPercent = 0;
        }
    }

    public override bool PointIsOverControl(Point pointToCheck)
    {
        if (pointToCheck.X > this._xLocation && pointToCheck.X < this._xLocation + this._tabWidth &&
            pointToCheck.Y > this._yLocation && pointToCheck.Y < this._yLocation + this._tabHeight)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override string GetUIControlType()
    {
        return "UICampaignTab";
    }

    public void Deselect(bool userChanged)
    {
        this._isSelected = false;

		// A programmatic deselection clears the highlight at once; a user-driven one keeps the
		// current value, so it fades out through ProcessMouse.
		if (!userChanged)
			this._hoverPercent = 0;
    }

    public void Select(bool userChanged)
    {
        // The tab set must be told first. It deselects its current tab, which may be this very
        // tab, before this tab sets its own flag back to true.
        this._tabSet.SelectNewTab(this, userChanged);
        this._isSelected = true;

		// A programmatic selection shows the full highlight at once.
		if (!userChanged)
			this._hoverPercent = 1;
    }

    protected void _raiseOnTabChange(int newTab, int oldTab)
    {
        // The click sound plays only when a handler is attached.
        if (OnTabChange != null)
        {
            OnTabChange(newTab, oldTab);
            Global.SoundWrapper.SoundBegin("Click");
        }
    }
}
