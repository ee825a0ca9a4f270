/*
 * Draws one clickable campaign mission card and reports clicks on it. Each update, ProcessMouse
 * moves a hover fraction toward 1 or toward 0 and raises the click event for playable missions.
 * Draw then uses that fraction to fade in the card's highlight tile. A mission counts as playable
 * when it is completed, unlocked, or the current game profile is a developer one. That same test
 * decides whether the card shows its description and mini map, or a locked message and a
 * placeholder sprite. The status flags are set at construction, and nothing here changes them.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

public class UICampaignMissionSummary : UIControl
{
    private int _missionNumber = 0;
    /// <summary>
    /// Sprite sheet for the card, where tile 0 is the plain card and tile 1 is the highlight drawn
    /// over it with hover alpha.
    /// </summary>
    private string _spriteName = "";
    private CampaignMission _campaignMission = null;
    private int _width = 0;
    private int _height = 0;
    private bool _isUnlocked = false;
    private bool _isCompleted = false;
    private bool _hasSaveGame = false;

    /// <summary>
    /// Only stores its arguments; width and height are used for hit testing, while Draw places
    /// everything by fixed offsets and never reads them.
    /// </summary>
    public UICampaignMissionSummary(UIControlContainer uiControlContainer, CampaignMission campaignMission, int missionNumber,
        int xLocation, int yLocation, int width, int height, bool isUnlocked, bool isCompleted, bool hasSaveGame)
    {
        this._uiControlContainer = uiControlContainer;
        this._campaignMission = campaignMission;
        this._missionNumber = missionNumber;
        this._xLocation = xLocation;
        this._yLocation = yLocation;
        this._width = width;
        this._height = height;
        this._isUnlocked = isUnlocked;
        this._isCompleted = isCompleted;
        this._hasSaveGame = hasSaveGame;
        this._spriteName = "CampaignMissionCard";
    }

    public override bool PointIsOverControl(Point pointToCheck)
    {
        // Strict comparisons leave the border out: with x 100 and width 700, only X from 101 to
        // 799 counts as over the card.
        if (pointToCheck.X > this._xLocation && pointToCheck.X < this._xLocation + this._width &&
            pointToCheck.Y > this._yLocation && pointToCheck.Y < this._yLocation + this._height)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void ProcessMouse(DIMouse mouse, bool isUnderPopup)
    {
        bool tmpOver = this.PointIsOverControl(mouse.Location);

        // Locked cards and cards covered by a popup never react to clicks, and their highlight
        // only fades out.
        if (!isUnderPopup && this._isVisible && (this._isCompleted || this._isUnlocked || GameProfile.CurrentGameProfile.IsDev))
        {
            if (tmpOver && IsEnabled)
            {
                // Advances the fade by elapsed time divided by the fade time. With a fade time of
                // 0.25 seconds, a 50 ms frame adds 0.2, so a full fade takes five such frames. The
                // clamp keeps the value within 0 to 1 for the alpha used in Draw.
                this._hoverPercent += this._uiControlContainer.TimeSinceLastUpdate.TotalMilliseconds * (1 / TimeToHoverFade) / 1000.0;
                if (this._hoverPercent > 1)
                    this._hoverPercent = 1;

                // Checking and then setting the container's bubble flag lets only the first
                // control that handles this press act on it.
                if (mouse.LeftButtonJustPressed && !this._uiControlContainer.IsClickBubbleCancelled)
                {
                    this._raiseOnClick();
                    this._uiControlContainer.IsClickBubbleCancelled = true;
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

    public override void Draw()
    {
        Color cardFontColor = Color.Black;

        if (this._isVisible)
        {
            Global.DrawingWrapper.SpriteBegin(this._spriteName);
            Global.DrawingWrapper.DrawSpriteTile(0, 1.00F, this._xLocation, this._yLocation);
            Global.DrawingWrapper.SpriteEnd();

            if (this._hoverPercent > 0.00)
            {
                Global.DrawingWrapper.SpriteBegin(this._spriteName);
                // Alpha is the hover fraction scaled to 0..255, so a fraction of 0.5 draws the
                // highlight at 127.
                Global.DrawingWrapper.DrawSpriteTile(1, 1.00F, this._xLocation, this._yLocation, Color.White.ToArgb(), (int)(255 * this._hoverPercent));
                Global.DrawingWrapper.SpriteEnd();
            }

            Global.DrawingWrapper.FontBegin("CardNameFont");
            Global.DrawingWrapper.DrawText(_campaignMission.Name, _xLocation + 100, _yLocation + 8);
            Global.DrawingWrapper.FontEnd();

            // The description is replaced by a locked message under the same playable test that
            // ProcessMouse uses.
            string tmpStr = this._campaignMission.Description;

            if (!this._isCompleted && !this._isUnlocked && !GameProfile.CurrentGameProfile.IsDev)
            {
                tmpStr = "(Mission is locked)";
            }

            Global.DrawingWrapper.FontBegin("GeneralFont");
            // The text starts 100 pixels in, to the right of the mini map drawn 14 pixels in, and
            // is given 620 pixels of width.
            Global.DrawingWrapper.DrawText(tmpStr, _xLocation + 100, _yLocation + 34, 620, cardFontColor, FontHandler.TextAlign.Left);
            Global.DrawingWrapper.FontEnd();

            // Exactly one status label is drawn, chosen in the order completed, locked, saved. The
            // Locked label follows the flags alone and ignores the developer profile. Checkmark
            // tile 1 marks completed, 2 marks locked and 3 marks a save.
            if (this._isCompleted)
            {
                Global.DrawingWrapper.FontBegin("CardNameFont");
                Global.DrawingWrapper.DrawText("Completed", _xLocation + 630, _yLocation + 8);
                Global.DrawingWrapper.FontEnd();
                Global.DrawingWrapper.SpriteBegin("CampaignCheckmarks");
                Global.DrawingWrapper.DrawSpriteTile(1, 1, this._xLocation + 611, this._yLocation + 12);
                Global.DrawingWrapper.SpriteEnd();

                // When another status takes the label, a save shows as an extra icon to the left
                // of the main status icon.
                if (this._hasSaveGame)
                {
                    Global.DrawingWrapper.SpriteBegin("CampaignCheckmarks");
                    Global.DrawingWrapper.DrawSpriteTile(3, 1, this._xLocation + 590, this._yLocation + 12);
                    Global.DrawingWrapper.SpriteEnd();
                }
            }
            else if (!this._isUnlocked)
            {
                Global.DrawingWrapper.FontBegin("CardNameFont");
                Global.DrawingWrapper.DrawText("Locked", _xLocation + 630, _yLocation + 8);
                Global.DrawingWrapper.FontEnd();
                Global.DrawingWrapper.SpriteBegin("CampaignCheckmarks");
                Global.DrawingWrapper.DrawSpriteTile(2, 1, this._xLocation + 609, this._yLocation + 12);
                Global.DrawingWrapper.SpriteEnd();

                if (this._hasSaveGame)
                {
                    Global.DrawingWrapper.SpriteBegin("CampaignCheckmarks");
                    Global.DrawingWrapper.DrawSpriteTile(3, 1, this._xLocation + 590, this._yLocation + 12);
                    Global.DrawingWrapper.SpriteEnd();
                }
            }
            else if (this._hasSaveGame)
            {
                Global.DrawingWrapper.FontBegin("CardNameFont");
                Global.DrawingWrapper.DrawText("Saved", _xLocation + 630, _yLocation + 8);
                Global.DrawingWrapper.FontEnd();
                Global.DrawingWrapper.SpriteBegin("CampaignCheckmarks");
                Global.DrawingWrapper.DrawSpriteTile(3, 1, this._xLocation + 607, this._yLocation + 12);
                Global.DrawingWrapper.SpriteEnd();
            }

            // Playable missions preview their map; the others get a generic placeholder sprite
            // instead of the mission's map.
            if(this._isCompleted || this._isUnlocked || GameProfile.CurrentGameProfile.IsDev)
                UIMiniMap.DrawMiniMapAtLocation(_xLocation + 14, _yLocation + 12, _campaignMission.MapInfo, 5, 255);
            else
            {
                Global.DrawingWrapper.SpriteBegin("RandomMapSmall");
                Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, _xLocation + 14, _yLocation + 12);
                Global.DrawingWrapper.SpriteEnd();
            }
        }
    }

    public override string GetUIControlType()
    {
        return "UICampaignMissionSummary";
    }
}
