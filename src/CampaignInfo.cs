/*
 * Loads a campaign definition from an XML resource fetched through Global.GetWadItem. The result
 * is a name, an ID and an array of tabs, and each tab holds the CampaignMission objects built from
 * its Mission elements. Lookups walk the tabs and then their missions in document order and return
 * the first mission whose ID matches. The unlock check compares a mission's prerequisite IDs
 * against the current user profile's completion records.
 */
using System;

using System.Xml;

using System.IO;
using IWClient;

public class CampaignInfo
{
    private string _name = "";
    private string _id = "";
    private CampaignTab[] _campaignTabs;

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public string ID
    {
        get
        {
            return _id;
        }
    }

    public CampaignTab[] CampaignTabs
    {
        get
        {
            return _campaignTabs;
        }
    }

    /// <summary>
    /// Immutable grouping of missions under one named tab; the disabled flag comes straight from
    /// the tab's Disabled attribute.
    /// </summary>
    public class CampaignTab
    {
        private string _name = "";
        private CampaignMission[] _campaignMissions;
        private bool _isDisabled = false;

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public CampaignMission[] CampaignMissions
        {
            get
            {
                return _campaignMissions;
            }
        }

        public bool IsDisabled
        {
            get
            {
                return _isDisabled;
            }
        }

        public CampaignTab(string name, CampaignMission[] campaignMissions, bool isDisabled)
        {
            _name = name;
            _campaignMissions = campaignMissions;
            _isDisabled = isDisabled;
        }
    }

    /// <summary>
    /// Every Tab needs Name and Disabled attributes, and every Mission needs ID, File,
    /// Prerequisites and Demo, because .Value is read from each. bool.Parse accepts only true or
    /// false text, ignoring case.
    /// </summary>
    public CampaignInfo(string filename)
    {
        XmlDocument campaignDocument = new XmlDocument();
        campaignDocument.Load(Global.GetWadItem(filename));
        _name = campaignDocument.SelectSingleNode("Campaign/Name").InnerText;
        _id = campaignDocument.SelectSingleNode("Campaign/ID").InnerText;

        XmlNodeList tabNodes = null;
        XmlNodeList missionNodes = null;

        string tabName = "";
        bool isDisabled = false;
        string missionID = "";
        string missionFileLocation = "";

        string prerequisitesConcat = "";
        string[] prerequisites;

        CampaignMission[] missions;

        bool enabledInDemo = false;

        // GetElementsByTagName finds Tab elements at any depth, while missions come only from the
        // direct Mission children of each tab.
        tabNodes = campaignDocument.GetElementsByTagName("Tab");

        _campaignTabs = new CampaignTab[tabNodes.Count];

        for (int i = 0; i < tabNodes.Count; i++)
        {
            tabName = tabNodes[i].Attributes["Name"].Value;
            isDisabled = bool.Parse(tabNodes[i].Attributes["Disabled"].Value);

            missionNodes = tabNodes[i].SelectNodes("Mission");

            missions = new CampaignMission[missionNodes.Count];

            for (int j = 0; j < missionNodes.Count; j++)
            {
                missionID = missionNodes[j].Attributes["ID"].Value;
                missionFileLocation = missionNodes[j].Attributes["File"].Value;
                prerequisitesConcat = missionNodes[j].Attributes["Prerequisites"].Value;
                // An empty attribute gives an empty array instead of Split's single empty string,
                // so a mission without prerequisites counts as unlocked; "M1;M2" gives two IDs.
                if (prerequisitesConcat != "")
                {
                    prerequisites = prerequisitesConcat.Split(';');
                }
                else
                {
                    prerequisites = new string[0];
                }

                enabledInDemo = bool.Parse(missionNodes[j].Attributes["Demo"].Value);

                // Mission files sit under the campaign's own folder: with ID "Main" and File
                // "m1.xml" the path is Global.PathToCampaign + "Main\m1.xml".
                missions[j] = new CampaignMission(Global.PathToCampaign + _id + @"\" + missionFileLocation, missionID, prerequisites, enabledInDemo);
            }

            _campaignTabs[i] = new CampaignTab(tabName, missions, isDisabled);
        }
    }

    /// <summary>
    /// Returns the first mission, in tab then mission order, whose ID equals mapName exactly, or
    /// null when none does.
    /// </summary>
    public CampaignMission GetCampaignMissionFromMissionName(string mapName)
    {
        for (int i = 0; i < CampaignTabs.Length; i++)
        {
            for (int j = 0; j < CampaignTabs[i].CampaignMissions.Length; j++)
            {
                if (CampaignTabs[i].CampaignMissions[j].ID == mapName)
                {
                    return CampaignTabs[i].CampaignMissions[j];
                }
            }
        }

        return null;
    }

    public MapInfo GetMapInfoFromMissionName(string mapName)
    {
        for (int i = 0; i < CampaignTabs.Length; i++)
        {
            for (int j = 0; j < CampaignTabs[i].CampaignMissions.Length; j++)
            {
                if (CampaignTabs[i].CampaignMissions[j].ID == mapName)
                {
                    return CampaignTabs[i].CampaignMissions[j].MapInfo;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Expects mapName to name a mission in this campaign. Completion is looked up under the name
    /// of the selected mod's current campaign, not this instance's name. One unfinished
    /// prerequisite returns false, and a mission with no prerequisites returns true.
    /// </summary>
    public bool IsMissionUnlocked(string mapName)
    {
        CampaignMission thisMission = GetCampaignMissionFromMissionName(mapName);

        for (int i = 0; i < thisMission.Prerequisites.Length; i++)
        {
            string prerequisite = thisMission.Prerequisites[i];

            if (!UserProfile.CurrentUserProfile.IsMissionCompleted(LOLMainMenu.ThisMenu.SelectedModInfo.CurrentCampaign.Name, prerequisite))
            {
                return false;
            }
        }

        return true;
    }
}
