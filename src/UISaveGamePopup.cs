/*
 * Shows a centred save-game dialog that lists existing .sav files, lets the player type or pick a
 * name, and reports the outcome through OnDismiss. Picking a file copies its name into the
 * textbox, and typing clears the list selection; either path can enable the OK button, which
 * starts disabled. OK, or the return key when OK is enabled, sends the folder path plus the name
 * and the .sav extension. Cancel, or the other handled key, sends an empty string. Draw tiles the
 * border sprite as a nine-piece frame and then draws the controls.
 */
using System;
using Microsoft.DirectX.DirectInput;
using System.Drawing;

public class UISaveGamePopup : UIPopup
{
    public event DismissEventHandler OnDismiss;
    public delegate void DismissEventHandler(string result);

    private string _pathToFolder = "";

    public UISaveGamePopup(string borderSpriteName, Size frameSize, string pathToFolder, SavedGameState gameState)
    {
        _pathToFolder = pathToFolder;

        int uiScreenWidth = _screenWidth;
        int uiScreenHeight = _screenHeight;

        this._width = 425;
        this._height = 475;

        this._borderSpriteName = borderSpriteName;
        this._frameSize = frameSize;
        // Centres the box with integer division: on a 1024 by 768 screen, the 425 by 475 box sits
        // at 299, 146.
        this._left = (uiScreenWidth - _width) / 2;
        this._top = (uiScreenHeight - _height) / 2;

        this._UIControls = new UIControlContainer();

        Color mBoxFontColor = Color.FromArgb(64, 64, 64);

        this._UIControls.Add("SaveGameLabel", new UILabel(this._UIControls, "Save Game:", "CardNameFont", this._left + 25, this._top + 20, Color.Black, Color.Black));

        this._UIControls.Add("SaveGameFilename", new UITextbox(this._UIControls, this._left + 25, this._top + 50, 375, 20, "GeneralFont", 25, Color.Black, Color.White, false, 0, ""));
        this._UIControls.Add("SaveGameList", new UIFileListbox(this._UIControls, this._left + 25, this._top + 75, 375, 230, Color.Black, Color.White));
        ((UIFileListbox)this._UIControls["SaveGameList"]).OnChange += new UIFileListbox.ChangeEventHandler(_selectedItem);
        ((UITextbox)this._UIControls["SaveGameFilename"]).OnChange += new UITextbox.ChangeEventHandler(_changedText);
        this._UIControls.Add("SaveGameInfo", new UISaveGameInfoDisplay(this._UIControls, this._left + 10, this._top + 315, gameState));

        // Backslashes in the folder path are turned into the platform's separator before the
        // folder is checked and listed; a missing folder leaves the list empty.
        if (System.IO.Directory.Exists(pathToFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar)))
        {
            string tmpFilename = "";

            string[] tmpPaths = System.IO.Directory.GetFiles(pathToFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar), "*.sav");
            for (int i = 0; i < tmpPaths.Length; i++)
            {
                // Strips the folder and then the extension, so "C:\\saves\\turn12.sav" becomes
                // "turn12"; the name must contain a dot.
                tmpFilename = tmpPaths[i].Substring(tmpPaths[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                tmpFilename = tmpFilename.Substring(0, tmpFilename.LastIndexOf("."));
                ((UIFileListbox)this._UIControls["SaveGameList"]).AddFilename(tmpFilename);
            }
        }

        this._UIControls.Add("PopupCancelButton", new UIButton(this._UIControls, 65, 21, this._left + this._width - 160, this._top + this._height - 48, "CancelButtonSmall"));
        this._UIControls["PopupCancelButton"].OnClick += new UIControl.ClickEventHandler(_raiseCancel);
        this._UIControls.Add("PopupOkayButton", new UIButton(this._UIControls, 65, 21, this._left + this._width - 90, this._top + this._height - 48, "OKButtonSmall"));
        this._UIControls["PopupOkayButton"].OnClick += new UIControl.ClickEventHandler(_raiseOnDismiss);
		// OK stays disabled until a name is typed or a file is picked, so neither the button nor
		// the return key can confirm before a name exists.
		this._UIControls["PopupOkayButton"].IsEnabled = false;

    }

    protected void _changedText(string newValue)
    {
        ((UIFileListbox)this._UIControls["SaveGameList"]).UnselectItem();
        // Every edit first drops the list selection; OK is enabled only while the name is
        // non-empty.
        if (newValue.Length > 0)
            this._UIControls["PopupOkayButton"].IsEnabled = true;
        else
            this._UIControls["PopupOkayButton"].IsEnabled = false;
    }

    protected void _selectedItem(UIFileListbox.UIFileListboxItem changedListItem)
    {
        // The picked file's name, already without folder and extension, goes into the textbox, and
        // OK is enabled.
        string tmpStr = changedListItem.Value;
        ((UITextbox)this._UIControls["SaveGameFilename"]).Value = tmpStr;
        this._UIControls["PopupOkayButton"].IsEnabled = true;
        string tmp = LOLMainMenu.GetGameStateStringFromSaveFile(this._pathToFolder + tmpStr + ".sav");
    }

    protected void _raiseOnDismiss()
    {
        // The result is plain concatenation, so the folder path needs its trailing separator: a
        // folder of saves\ and a name of turn12 give saves\turn12.sav.
        if (OnDismiss != null)
            OnDismiss(this._pathToFolder + this._UIControls["SaveGameFilename"].Value + ".sav");
    }

    protected void _raiseCancel()
    {
        // An empty result lets listeners tell cancellation apart, since a confirmed result always
        // ends in .sav.
        if (OnDismiss != null)
            OnDismiss("");
    }

    public override void Draw(bool darkenBackground)
    {
        int curHorizTile = 0;
        int curVertTile = 0;

        if (darkenBackground)
        {
            // Half-transparent black over the whole screen dims everything behind the popup.
            Global.DrawingWrapper.DrawBox(0, 0, _screenWidth, _screenHeight, Color.Black.ToArgb(), 127);
        }

        /// draw the popup border
        Global.DrawingWrapper.SpriteBegin(this._borderSpriteName);

        // top left corner
        Global.DrawingWrapper.DrawSpriteTile(0, 1.0F, this._left, this._top);
        // left mid
        for (curHorizTile = 1; (curHorizTile + 1) * _frameSize.Height < this._height; curHorizTile++)
            Global.DrawingWrapper.DrawSpriteTile(3, 1.0F, this._left, this._top + (curHorizTile * (this._frameSize.Height)));

        // top mid
        for (curVertTile = 1; (curVertTile + 1) * this._frameSize.Width < this._width; curVertTile++)
            Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, this._left + (curVertTile * this._frameSize.Width), this._top);

        // bottom left corner
        Global.DrawingWrapper.DrawSpriteTile(6, 1.0F, this._left, (this._top + this._height) - this._frameSize.Height);

        // top right corner
        Global.DrawingWrapper.DrawSpriteTile(2, 1.0F, this._left + (this._width - this._frameSize.Width), this._top);

        // mid mid
        for (curVertTile = 1; (curVertTile + 1) * this._frameSize.Width < this._width; curVertTile++)
        {
            // Middle tiles run while the next tile would still start before the far edge. With a
            // 25-pixel frame and a height of 475, rows 1 to 17 are drawn at 25 to 425, and the
            // bottom row starts at 450. Edges are drawn after the centre, so they cover it where
            // sizes are not whole multiples of the frame.
            for (curHorizTile = 1; (curHorizTile + 1) * this._frameSize.Height < this._height; curHorizTile++)
            {
                Global.DrawingWrapper.DrawSpriteTile(4, 1.0F, this._left + (curVertTile * this._frameSize.Width), this._top + (curHorizTile) * this._frameSize.Height);
            }
        }

        // right mid
        for (curHorizTile = 1; (curHorizTile + 1) * this._frameSize.Height < this._height; curHorizTile++)
            Global.DrawingWrapper.DrawSpriteTile(5, 1.0F, this._left + (this._width - this._frameSize.Width), this._top + (curHorizTile * this._frameSize.Height));

        // bottom mid
        for (curVertTile = 1; (curVertTile + 1) * this._frameSize.Width < this._width; curVertTile++)
            Global.DrawingWrapper.DrawSpriteTile(7, 1.0F, this._left + (curVertTile * this._frameSize.Width), (this._top + this._height) - this._frameSize.Height);

        // bottom right corner
        Global.DrawingWrapper.DrawSpriteTile(8, 1.0F, this._left + (this._width - this._frameSize.Width), this._top + (this._height - this._frameSize.Height));
        Global.DrawingWrapper.SpriteEnd();

        /// draw the controls
        this._UIControls.Draw();
    }

    public override void ProcessMouse(DIMouse mouse)
    {
        this._UIControls.ProcessMouse(mouse, false);
    }

    public override void ProcessKeyboard(DIKeyboard keyboard)
    {
        // Controls get the keys first, so the textbox sees the same presses that this popup then
        // checks.
        this._UIControls.ProcessKeyboard(keyboard, false);

        if (keyboard.KeysPressed != null)
        {
            foreach (BufferedData key in keyboard.KeysPressed)
            {
                // Only buffered entries whose data value is 128 are acted on; offset 28 confirms
                // and offset 1 cancels.
                if (key.Data == 128)
                {
                    if (key.Offset == 28)
                    {
                        //// RETURN
                        if (this._UIControls["PopupOkayButton"].IsEnabled)
                            this._raiseOnDismiss();
                    }
                    else if (key.Offset == 1)
                    {
                        this._raiseCancel();
                    }
                }
            }
        }
    }
}
