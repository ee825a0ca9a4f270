/*
 * Shows a centred, fixed 340-by-340 popup with a campaign list and an OK button. On OK, or on one
 * of three keys, it writes the chosen campaign into the main menu's selected mod and then raises
 * OnDismiss. The constructor fills the list from the given campaigns and preselects one by name.
 * Draw tiles a framed background from the border sprite and then draws the controls. The input
 * handlers pass events to the control container, and both the button click and the key check lead
 * to _raiseOnDismiss.
 */
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;

public class UIChangeCampaignPopup : UIPopup
{
	#region Declaration Section

		public event DismissEventHandler OnDismiss;
		public delegate void DismissEventHandler();

	#endregion

	public UIChangeCampaignPopup(string borderSpriteName, Size frameSize, CampaignInfo[] campaigns, string selectedCampaignName)
    {
        int screenWidth = _screenWidth;
        int screenHeight = _screenHeight;
       _width = 340;
       _height = 340;
	   _borderSpriteName = borderSpriteName;
    	_frameSize = frameSize;
	   // Centres the popup with integer division: on a 1024 by 768 screen, _left is (1024 - 340) /
	   // 2 = 342 and _top is (768 - 340) / 2 = 214.
	   _left = (screenWidth - _width) / 2;
    	_top = (screenHeight - _height) / 2;

		_UIControls = new UIControlContainer();

		_UIControls.Add("ChangeCampaignLabel", new UILabel(_UIControls, "Select Campaign:", "CardNameFont", _left + 25, _top + 20, System.Drawing.Color.Black, System.Drawing.Color.Black));
		_UIControls.Add("ChangeCampaignList", new UICampaignListbox(_UIControls, _left + 25, _top + 50, 290, 230, System.Drawing.Color.Black, System.Drawing.Color.White));

		for (int i = 0; i < campaigns.Length; i++)
		{
			((UICampaignListbox)_UIControls["ChangeCampaignList"]).AddCampaign(campaigns[i].Name);
        }

		((UICampaignListbox)_UIControls["ChangeCampaignList"]).SelectListItem(selectedCampaignName);

        UIButton button = new UIButton(_UIControls, 65, 21, 480, (_top + _height) - 48, "OKButtonSmall");
       	button.OnClick += new UIButton.ClickEventHandler(_raiseOnDismiss);
       	_UIControls.Add("PopupOkayButton", button);
    }

    protected void _raiseOnDismiss()
    {
		CampaignInfo selectedCampaign = LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign; // in case we don't find one

		// The list's Value is matched against the mod's campaigns, not against the array given to
		// the constructor; the first campaign whose Name equals it wins, and with no match the
		// current campaign stays.
		for (int i = 0; i < LOLMainMenu.ThisMenu.SelectedModInfo.Campaigns.Length; i++)
		{
			if (((UICampaignListbox)_UIControls["ChangeCampaignList"]).Value == LOLMainMenu.ThisMenu.SelectedModInfo.Campaigns[i].Name)
			{
				selectedCampaign = LOLMainMenu.ThisMenu.SelectedModInfo.Campaigns[i];
				break;
			}
		}

		LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign = selectedCampaign;

        if (OnDismiss != null)
        {
            OnDismiss();
        }
    }

    public override void Draw(bool darkenBackground)
    {
        int lEnd = 0;
        int tEnd = 0;

        // The full-screen box is drawn first, so the frame and controls lie over it.
        if (darkenBackground == true)
            Global.DrawingWrapper.DrawBox(0, 0,
                                          _screenWidth, _screenHeight,
                                          Color.Black.ToArgb(), 127);

        Global.DrawingWrapper.SpriteBegin(_borderSpriteName);

        // Draw the Top-Left Corner
        Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, _left, _top);

        // Draw the Left Side
        tEnd = 1;
        // Each edge and fill loop starts one tile in from the corner and keeps going while the
        // next tile would still start inside the size: with a 40-pixel frame and a height of 340,
        // tEnd runs 1 to 7, so the last tile ends at 320, past the bottom corner's top at 300.
        while (((tEnd + 1) * _frameSize.Height) < (_height))
        {
            Global.DrawingWrapper.DrawSpriteTile(3, 1.0f, _left,
                                                _top + (tEnd * _frameSize.Height));
            tEnd++;
        }

        // Draw the Top Side
        lEnd = 1;
        // Frame width and height must be positive: with zero the product stays 0, the condition
        // stays true and the loop never ends.
        while (((lEnd + 1) * _frameSize.Width) < (_width))
        {
            Global.DrawingWrapper.DrawSpriteTile(1, 1.0f, _left + (lEnd * _frameSize.Width), _top);
            lEnd++;
        }

        // Draw the Bottom-Left Corner
        Global.DrawingWrapper.DrawSpriteTile(6, 1.0f, _left, _top + _height - _frameSize.Height);

        // Draw the Top-Right Corner
        Global.DrawingWrapper.DrawSpriteTile(2, 1.0f, _left + _width - _frameSize.Width, _top);

        // Draw the Fill
        lEnd = 1;
        // The drawing order lets later tiles cover that overshoot: the bottom-left and top-right
        // corners come after the side loops they overlap, and the right side, bottom edge and
        // bottom-right corner all come after the fill.
        while (((lEnd + 1) * _frameSize.Width) < (_width))
        {
            tEnd = 1;
            while (((tEnd + 1) * _frameSize.Height) < (_height))
            {
                Global.DrawingWrapper.DrawSpriteTile(4, 1.0f, _left + (lEnd * _frameSize.Width), _top + (tEnd * _frameSize.Height));

                tEnd++;
            }
            lEnd++;
        }
        // Draw the right Side
        tEnd = 1;
        while (((tEnd + 1) * _frameSize.Height) < (_height))
        {
            Global.DrawingWrapper.DrawSpriteTile(5, 1.0f, _left + _width - _frameSize.Width,
                                              _top + (tEnd * _frameSize.Height));
            tEnd++;
        }
        // Draw the bottom edge
        lEnd = 1;
        while (((lEnd + 1) * _frameSize.Width) < (_width))
        {
            Global.DrawingWrapper.DrawSpriteTile(7, 1.0f, _left + (lEnd * _frameSize.Width),
                                              _top + _height - _frameSize.Height);
            lEnd++;
        }
        // Draw the bottom right corner
        Global.DrawingWrapper.DrawSpriteTile(8, 1.0f, _left + _width - _frameSize.Width,
                                          _top + _height - _frameSize.Height);

        Global.DrawingWrapper.SpriteEnd();

        // Controls are drawn after SpriteEnd so they lie on top of the frame.
        _UIControls.Draw();
    }

    public override void ProcessMouse(DIMouse mouse)
    {
			_UIControls.ProcessMouse(mouse, false);
    }

    public override void ProcessKeyboard(DIKeyboard keyboard)
    {
			_UIControls.ProcessKeyboard(keyboard, false);

			if (keyboard.KeysPressed != null)
			{
				foreach (BufferedData bd in keyboard.KeysPressed)
				{
					// Only buffered entries whose Data is 0x80 are acted on; of those, the three
					// offsets that UILoadGamePopup labels Escape, Enter and Space Bar all confirm
					// here, Escape included.
					if (bd.Data == 0x80)
					{
						if (bd.Offset == 0x01 ||
							bd.Offset == 0x1C ||
							bd.Offset == 0x39)
						{
							// Each matching entry calls this, so two such keys in one buffer set
							// the campaign and raise OnDismiss twice.
							_raiseOnDismiss();
						}
					}
				}
			}
    }
}
