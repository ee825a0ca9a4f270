/*
 * Keeps radio buttons keyed by name and draws them from one shared texture at a fixed 20-pixel
 * size. SelectButton unselects the previous button before selecting the new one, so selection
 * moves rather than accumulates. Buttons add themselves from their constructors, and the first one
 * added becomes selected.
 */
using System.Drawing;
using Microsoft.DirectX;

/// <summary>
/// A group of radiobuttons that work in tandem
/// </summary>
public class UIRadioButtonGroup
{

    #region "Public Methods"
    /// <summary>
    /// A group of radio buttons that work in tandem
    /// </summary>
    /// <param name="textureName"></param>
    public UIRadioButtonGroup(string textureName)
    {
        this._buttonWidth = 20;
        this._buttonHeight = 20;
        // Keys are button names; Hashtable.Add throws on a duplicate key.
        this._radioButtons = new System.Collections.Hashtable();
        this._textureName = textureName;
    }
    #endregion
    #region "Private Variables"
    private System.Collections.Hashtable _radioButtons;
    private UIRadioButton _selectedUIRadioButton = null;
    private int _buttonWidth = 0;
    private int _buttonHeight = 0;
    private string _textureName = "";
    #endregion

    public UIRadioButton SelectedUIRadioButton
    {
        get
        {
            return _selectedUIRadioButton;
        }
        // Assigning here does not call Select or Unselect, so the buttons' own selected flags are
        // left unchanged.
        set
        {
            _selectedUIRadioButton = value;
        }
    }

    public int ButtonWidth { get { return _buttonWidth; } }

    public int ButtonHeight { get { return _buttonHeight; } }

    #region private methods
    /// <summary>
    /// Calling it for the already selected button unselects and then reselects that same button.
    /// </summary>
    public void SelectButton(UIRadioButton button, bool showAnimation)
    {
        if (this.SelectedUIRadioButton != null)
            this.SelectedUIRadioButton.Unselect(showAnimation);

        this.SelectedUIRadioButton = button;
        this.SelectedUIRadioButton.Select(showAnimation);
    }
    /// <summary>
    /// The first button is selected without animation before it is stored, so it stays selected
    /// even if Add then throws on a duplicate key.
    /// </summary>
    public void Add(string key, UIRadioButton uiRadioButton)
    {
        if (_selectedUIRadioButton == null)
        {
            SelectButton(uiRadioButton, false);
        }
        this._radioButtons.Add(key, uiRadioButton);
    }
    public void DisableButtons()
    {
        foreach (UIRadioButton b in this._radioButtons.Values)
        {
            b.IsEnabled = false;
        }
    }
    public void EnableButtons()
    {
        foreach (UIRadioButton b in this._radioButtons.Values)
        {
            b.IsEnabled = true;
        }
    }
    /// <summary>
    /// Locks the button itself, the same object the button locks in Draw and ProcessMouse; Monitor
    /// locks are re-entrant, so the nested lock taken via Draw does not block. The unselected tile
    /// (0, or 4 when disabled) is drawn opaque, and the selected tile (1 or 5) is drawn on top with
    /// alpha hoverPercent × 255.
    /// </summary>
    public void DrawButton(UIRadioButton buttonToDraw, double hoverPercent)
    {
        lock (buttonToDraw)
        {
            int stateNotSelected = 0;
            int stateSelected = 1;

            if (buttonToDraw.IsEnabled == false)
            {
                stateNotSelected = 4;
                stateSelected = 5;
            }

            Global.DrawingWrapper.SpriteBegin(this._textureName);
            Global.DrawingWrapper.DrawSpriteTile(stateNotSelected, 1.0f, buttonToDraw.XLocation, buttonToDraw.YLocation);
            Global.DrawingWrapper.SpriteEnd();

            Global.DrawingWrapper.SpriteBegin(this._textureName);
            Global.DrawingWrapper.DrawSpriteTile(stateSelected, 1.0f, buttonToDraw.XLocation, buttonToDraw.YLocation,
                Color.White.ToArgb(), (int)(hoverPercent * 255));
            Global.DrawingWrapper.SpriteEnd();
        }
    }
    #endregion

}
