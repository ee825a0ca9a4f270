/*
 * Holds a fixed-size array of campaign tabs and tracks which one is selected. Tabs call back into
 * it from Select so that the previous tab gets deselected.
 */
using Microsoft.DirectX.DirectInput;

public class UICampaignTabSet
{
    private UICampaignTab[] _uiCampaignTabs;
    private UICampaignTab _selectedCampaignTab = null;

    public UICampaignTab SelectedCampaignTab
    {
        get { return this._selectedCampaignTab; }
    }

    public UICampaignTab[] UICampaignTabs
    {
        get { return this._uiCampaignTabs; }
    }

    public UICampaignTabSet(int numTabs)
    {
        this._uiCampaignTabs = new UICampaignTab[numTabs];
    }

    /// <summary>
    /// The first tab added becomes the selection without its own selected flag being changed;
    /// adding at an index already in use replaces the stored tab.
    /// </summary>
    public void AddTab(UICampaignTab tabToAdd, int tabNum)
    {
        this._uiCampaignTabs[tabNum] = tabToAdd;
        if (this._selectedCampaignTab == null)
        {
            this._selectedCampaignTab = this._uiCampaignTabs[tabNum];
        }
    }

    public void SelectNewTab(UICampaignTab newSelectedTab, bool userChanged)
    {
        this._selectedCampaignTab.Deselect(userChanged);
        this._selectedCampaignTab = newSelectedTab;
    }

    /// <summary>
    /// Selecting by index goes through the tab's Select, which calls back into the overload above.
    /// </summary>
    public void SelectNewTab(int newSelectedTab, bool userChanged)
    {
        this._uiCampaignTabs[newSelectedTab].Select(userChanged);
    }
}
