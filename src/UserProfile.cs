/*
 * Stores per-profile preferences and campaign progress as string values under a registry path, and
 * machine-wide game settings under another. GetUserSettingsFromRegistry reads each profile value
 * and, when one reads empty, picks a default and writes it back so later reads find it;
 * CreateDefaultUserProfile builds a whole profile, saves it and makes it the current and selected
 * one. Campaign progress is a table from campaign name to a table from mission key to bool, loaded
 * and saved by walking the selected mod's campaigns, tabs and missions.
 * GameProfile.LoadCurrentGameProfile builds the single current settings object the same way,
 * falling back to defaults when a value won't parse. Both classes rely on
 * LOLMainMenu.ThisMenu.SelectedModInfo being set.
 */
using System;
using System.Collections;
using System.Drawing;
using LOL.RenderEngine;

public class UserProfile
{
    private string _name = "";
    private string _favoriteColorName = "";
    private string _favoriteColor2Name = "";
    private string _favoriteRaceID = "";
    private bool _showGrid = false;
    private bool _showBattleAnimations = false;
    private string _internetUserName = "";
    private string _internetPassword = "";
    /// <summary>
    /// Campaign name to a Hashtable of mission key (tab name plus 1-based mission index) to bool
    /// completion status.
    /// </summary>
    Hashtable _progressForCampaigns;
    private string _selectedCampaign;
    /// <summary>
    /// Profile in use; set by LoadCurrentUserProfile or CreateDefaultUserProfile, and read by
    /// SaveCurrentUserProfile and by campaign-progress saving.
    /// </summary>
    private static UserProfile _currentUserProfile;

    public static UserProfile CurrentUserProfile
    {
        get { return _currentUserProfile; }
    }

    /// <summary>
    /// Builds a profile from stored values; it does not set CurrentUserProfile itself, except that
    /// creating a missing profile replaces it as a side effect.
    /// </summary>
    public static UserProfile GetUserSettingsFromRegistry(string name)
    {
        string userProfilePath;
        string userProfileName;
        string favoriteColorName;
        string favoriteColor2Name;
        string favoriteRaceID;
        string showGrid;
        string showBattleAnimations;
        string internetUsername;
        string internetPassword;
        string selectedCampaign;

        Hashtable progressForCampaigns = null;

        // Every key for this profile lives under the profile settings path plus the name and a
        // backslash, e.g. name "P1" gives the key path ending in "P1\Name".
        userProfilePath = Global.RegistryPathToProfileSettings + name + "\\";

        userProfileName = Global.Registry.GetRegistryValue(userProfilePath + "Name");
        // An empty Name means the profile doesn't exist yet, so a default one is written and Name
        // is read again.
        if (userProfileName == "")
        {
            CreateDefaultUserProfile(name);
        }
        userProfileName = Global.Registry.GetRegistryValue(userProfilePath + "Name");

        favoriteColorName = Global.Registry.GetRegistryValue(userProfilePath + "FavoriteColorName");
        // The same pattern repeats for each setting: empty means unset, so a default is chosen and
        // stored before use.
        if (favoriteColorName == "")
        {
            // Default colours are the mod's first two colour names, so the mod needs at least two.
            favoriteColorName = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColorNames[0];
            Global.Registry.SetRegistryValue(userProfilePath + "FavoriteColorName", favoriteColorName);
        }

        favoriteColor2Name = Global.Registry.GetRegistryValue(userProfilePath + "FavoriteColor2Name");
        if (favoriteColor2Name == "")
        {
            favoriteColor2Name = LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColorNames[1];
            Global.Registry.SetRegistryValue(userProfilePath + "FavoriteColor2Name", favoriteColor2Name);
        }

        favoriteRaceID = Global.Registry.GetRegistryValue(userProfilePath + "FavoriteRaceID");
        if (favoriteRaceID == "")
        {
            // Falls back to the ID of the first playable race; a profile made by
            // CreateDefaultUserProfile stores "Random" instead, which is not empty and so is kept.
            string[] raceNames = Race.GetPlayableRaceNameList(false, false);
            favoriteRaceID = Race.GetRaceFromName(raceNames[0]).ID;
            Global.Registry.SetRegistryValue(userProfilePath + "FavoriteRaceID", favoriteRaceID);
        }

        showGrid = Global.Registry.GetRegistryValue(userProfilePath + "ShowGrid");
        if (showGrid == "")
        {
            showGrid = "False";
            Global.Registry.SetRegistryValue(userProfilePath + "ShowGrid", showGrid);
        }

        showBattleAnimations = Global.Registry.GetRegistryValue(userProfilePath + "ShowBattleAnimations");
        if (showBattleAnimations == "")
        {
            showBattleAnimations = "True";
            Global.Registry.SetRegistryValue(userProfilePath + "ShowBattleAnimations", showBattleAnimations);
        }

        internetUsername = Global.Registry.GetRegistryValue(userProfilePath + "InternetUsername");
        // Empty is written back unchanged, which makes the key exist after the first load.
        if (internetUsername == "")
        {
            internetUsername = "";
            Global.Registry.SetRegistryValue(userProfilePath + "InternetUsername", internetUsername);
        }

        internetPassword = Global.Registry.GetRegistryValue(userProfilePath + "InternetPassword");
        if (internetPassword == "")
        {
            internetPassword = "";
            Global.Registry.SetRegistryValue(userProfilePath + "InternetPassword", internetPassword);
        }

        // Loading progress also creates any missing mission keys with the value False.
        progressForCampaigns = UserProfile._loadCampaignProgressForMod(name);

        selectedCampaign = Global.Registry.GetRegistryValue(userProfilePath + "SelectedCampaign");
        if (selectedCampaign == "")
        {
            // Defaults to the mod's first campaign, so the mod needs at least one.
            selectedCampaign = LOLMainMenu.ThisMenu.SelectedModInfo.Campaigns[0].Name;
            Global.Registry.SetRegistryValue(userProfilePath + "SelectedCampaign", selectedCampaign);
        }

        progressForCampaigns = UserProfile._loadCampaignProgressForMod(name);

        // bool.Parse throws FormatException if ShowGrid or ShowBattleAnimations holds anything
        // other than true or false text (case ignored, surrounding whitespace trimmed).
        UserProfile userProfileToReturn = new UserProfile(userProfileName, favoriteColorName, favoriteColor2Name, favoriteRaceID, bool.Parse(showGrid), bool.Parse(showBattleAnimations), progressForCampaigns, selectedCampaign, internetUsername, internetPassword);

        return userProfileToReturn;
    }

    /// <summary>
    /// Creates a profile with race ID "Random", grid off, battle animations on and empty internet
    /// credentials. Existing mission values are loaded first so they are kept. It saves the
    /// profile, then stores its name as the game profile's selected profile, so GameProfile must
    /// already be loaded.
    /// </summary>
    public static void CreateDefaultUserProfile(string name)
    {
        Hashtable progressForMissions = UserProfile._loadCampaignProgressForMod(name);
        _currentUserProfile = new UserProfile(name, LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColorNames[0], LOLMainMenu.ThisMenu.SelectedModInfo.PlayerColorNames[1], "Random", false, true, progressForMissions, LOLMainMenu.ThisMenu.SelectedModInfo.Campaigns[0].Name);
        UserProfile.SaveCurrentUserProfile();

        GameProfile.CurrentGameProfile.SelectedProfile = _currentUserProfile.Name;
        GameProfile.SaveCurrentGameProfile();
    }

    public static void LoadCurrentUserProfile(string name)
    {
        _currentUserProfile = GetUserSettingsFromRegistry(name);
    }

    /// <summary>
    /// Writes every field under the profile's own name. Mission states are read from
    /// CurrentUserProfile, not from the profile passed in, so _currentUserProfile must be set
    /// before this is called.
    /// </summary>
    public static void SaveUserProfile(UserProfile userProfile)
    {
        string userProfilePath = Global.RegistryPathToProfileSettings + userProfile.Name + "\\";

        Global.Registry.SetRegistryValue(userProfilePath + "Name", userProfile.Name);
        Global.Registry.SetRegistryValue(userProfilePath + "FavoriteColorName", userProfile.FavoriteColorName);
        Global.Registry.SetRegistryValue(userProfilePath + "FavoriteColor2Name", userProfile.FavoriteColor2Name);
        Global.Registry.SetRegistryValue(userProfilePath + "FavoriteRaceID", userProfile.FavoriteRaceID);
        Global.Registry.SetRegistryValue(userProfilePath + "ShowGrid", userProfile.ShowGrid.ToString());
        Global.Registry.SetRegistryValue(userProfilePath + "ShowBattleAnimations", userProfile.ShowBattleAnimations.ToString());
        Global.Registry.SetRegistryValue(userProfilePath + "InternetUsername", userProfile._internetUserName);
        Global.Registry.SetRegistryValue(userProfilePath + "InternetPassword", userProfile._internetPassword);
        Global.Registry.SetRegistryValue(userProfilePath + "SelectedCampaign", userProfile._selectedCampaign);
        UserProfile._saveCampaignProgressForMod(userProfile.Name);
    }

    public static void SaveCurrentUserProfile()
    {
        SaveUserProfile(_currentUserProfile);
    }

    /// <summary>
    /// Returns a new all-false array of a fixed length set in this method.
    /// </summary>
    public static bool[] GetDefaultCampaignProgress()
    {
        int numberOfCampaigns = 36;

        bool[] campaignProgressToReturn = new bool[numberOfCampaigns];

        for (int i = 0; i < numberOfCampaigns; i++)
        {
            campaignProgressToReturn[i] = false;
        }

        return campaignProgressToReturn;
    }

    /// <summary>
    /// One character per entry, e.g. {true, false, true} gives "101"; an empty array gives an empty
    /// string.
    /// </summary>
    public static string CreateStringFromCampaignProgress(bool[] campaignProgress)
    {
        string campaignProgressToReturn = "";

        for (int i = 0; i < campaignProgress.Length; i++)
        {
            if (campaignProgress[i] == true)
            {
                campaignProgressToReturn += "1";
            }
            else
            {
                campaignProgressToReturn += "0";
            }
        }

        return campaignProgressToReturn;
    }

    /// <summary>
    /// Inverse of CreateStringFromCampaignProgress: only "1" is true and any other character false,
    /// e.g. "1x0" gives {true, false, false}; the result's length equals the string's.
    /// </summary>
    public static bool[] GetCampaignProgressFromString(string campaignProgressString)
    {
        bool[] campaignProgressToReturn = new bool[campaignProgressString.Length];

        for (int i = 0; i < campaignProgressString.Length; i++)
        {
            if (campaignProgressString.Substring(i, 1) == "1")
            {
                campaignProgressToReturn[i] = true;
            }
            else
            {
                campaignProgressToReturn[i] = false;
            }
        }

        return campaignProgressToReturn;
    }

    public static string[] GetUserProfileList()
    {
        return new string[0];
    }

    public static bool UserProfileDoesExist(string name)
    {
        // Does user profile already exist?
        string[] existingNames = Global.Registry.GetSubKeysInKey(Global.RegistryPathToProfileSettings);
        // Matches against the subkey names under the profile settings path, ignoring case via
        // ToLower.
        foreach (string existingName in existingNames)
        {
            if (existingName.ToLower() == name.ToLower())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each campaign's values live at profile settings path, profile name, mod name and campaign
    /// name. Mission keys join tab name and 1-based index, e.g. the second mission of tab "Intro"
    /// is "Intro2". Hashtable.Add throws on a repeated key: tab "A1" mission 1 and tab "A" mission
    /// 11 both give "A11", and two campaigns with one name also collide.
    /// </summary>
    private static Hashtable _loadCampaignProgressForMod(string profileName)
    {
        string value = "";
        bool missionStatus = false;
        string missionKey;
        string campaignPath = "";

        Hashtable returnTable = new Hashtable();

        Hashtable progressForMissions;
        ModInfo m = LOLMainMenu.ThisMenu.SelectedModInfo;
        CampaignInfo c;
        for (int j = 0; j < m.Campaigns.Length; j++)
        {
            progressForMissions = new Hashtable();
            c = m.Campaigns[j];
            campaignPath = string.Format("{0}{1}\\{2}\\{3}\\",
                Global.RegistryPathToProfileSettings,
                profileName,
                m.Name,
                c.Name);

            for (int i = 0; i < c.CampaignTabs.Length; i++)
            {
                for (int k = 0; k < c.CampaignTabs[i].CampaignMissions.Length; k++)
                {
                    missionKey = c.CampaignTabs[i].Name + (k + 1).ToString();
                    value = Global.Registry.GetRegistryValue(campaignPath + missionKey);
                    // An unset mission is stored as "False" so the key exists from then on.
                    if (value == "")
                    {
                        missionStatus = false;
                        value = missionStatus.ToString();

                        Global.Registry.SetRegistryValue(campaignPath + missionKey, value);
                    }
                    else
                    {
                        // bool.Parse throws FormatException if a stored mission value is not true
                        // or false text.
                        missionStatus = bool.Parse(value);
                    }

                    progressForMissions.Add(missionKey, missionStatus);
                }
            }
            returnTable.Add(c.Name, progressForMissions);
        }

        return returnTable;
    }

    /// <summary>
    /// Walks the same campaigns, tabs and missions as the loader and rewrites each value.
    /// IsMissionCompleted throws NullReferenceException when the current profile's table lacks a
    /// campaign or mission, e.g. when the selected mod changed after loading.
    /// </summary>
    private static void _saveCampaignProgressForMod(string profileName)
    {
        bool missionStatus = false;
        string missionKey = "";
        string campaignPath = "";

        CampaignInfo c;
        ModInfo m = LOLMainMenu.ThisMenu.SelectedModInfo;
        for (int j = 0; j < m.Campaigns.Length; j++)
        {
            c = m.Campaigns[j];
            campaignPath = string.Format("{0}{1}\\{2}\\{3}\\",
                Global.RegistryPathToProfileSettings,
                profileName,
                m.Name,
                c.Name);

            for (int i = 0; i < c.CampaignTabs.Length; i++)
            {
                for (int k = 0; k < c.CampaignTabs[i].CampaignMissions.Length; k++)
                {
                    missionKey = c.CampaignTabs[i].Name + (k + 1).ToString();

                    missionStatus = UserProfile.CurrentUserProfile.IsMissionCompleted(c.Name, missionKey);
                    Global.Registry.SetRegistryValue(campaignPath + missionKey, missionStatus.ToString());
                }
            }
        }
    }

    /// <summary>
    /// This form sets both internet credentials to empty strings; the ten-argument form takes them
    /// as given.
    /// </summary>
    public UserProfile(string name, string favoriteColorName, string favoriteColor2Name, string favoriteRaceID, bool showGrid, bool showBattleAnimations, Hashtable progressForCampaigns, string selectedCampaign)
    {
        _name = name;
        _favoriteColorName = favoriteColorName;
        _favoriteColor2Name = favoriteColor2Name;
        _favoriteRaceID = favoriteRaceID;
        _showGrid = showGrid;
        _showBattleAnimations = showBattleAnimations;
        _internetUserName = "";
        _internetPassword = "";
        _progressForCampaigns = progressForCampaigns;
        _selectedCampaign = selectedCampaign;
    }

    public UserProfile(string name, string favoriteColorName, string favoriteColor2Name, string favoriteRaceID, bool showGrid, bool showBattleAnimations, Hashtable progressForCampaigns, string selectedCampaign, string internetUsername, string internetPassword)
    {
        _name = name;
        _favoriteColorName = favoriteColorName;
        _favoriteColor2Name = favoriteColor2Name;
        _favoriteRaceID = favoriteRaceID;
        _showGrid = showGrid;
        _showBattleAnimations = showBattleAnimations;
        _internetUserName = internetUsername;
        _internetPassword = internetPassword;
        _progressForCampaigns = progressForCampaigns;
        _selectedCampaign = selectedCampaign;
    }

    public string Name
    {
        get { return _name; }
    }

    public string FavoriteColorName
    {
        get { return _favoriteColorName; }
        set { _favoriteColorName = value; }
    }

    /// <summary>
    /// Looked up through the selected mod on every read, so the result follows the stored colour
    /// name rather than a cached array.
    /// </summary>
    public Color[] FavoriteColors
    {
        get
        {
            return LOLMainMenu.ThisMenu.SelectedModInfo.GetPlayerColorsFromColorName(_favoriteColorName);
        }
    }

    public string FavoriteColor2Name
    {
        get { return _favoriteColor2Name; }
        set { _favoriteColor2Name = value; }
    }

    public Color[] FavoriteColors2
    {
        get
        {
            return LOLMainMenu.ThisMenu.SelectedModInfo.GetPlayerColorsFromColorName(_favoriteColor2Name);
        }
    }

    public string FavoriteRaceID
    {
        get { return _favoriteRaceID; }
        set { _favoriteRaceID = value; }
    }

    public bool ShowGrid
    {
        get { return _showGrid; }
        set { _showGrid = value; }
    }

    public bool ShowBattleAnimations
    {
        get { return _showBattleAnimations; }
        set { _showBattleAnimations = value; }
    }

    public string InternetUserName
    {
        get { return _internetUserName; }
        set { _internetUserName = value; }
    }

    public string InternetPassword
    {
        get { return _internetPassword; }
        set { _internetPassword = value; }
    }

    public Hashtable ProgressForCampaigns
    {
        get { return _progressForCampaigns; }
        set { _progressForCampaigns = value; }
    }

    public string SelectedCampaign
    {
        get { return _selectedCampaign; }
        set { _selectedCampaign = value; }
    }

    public bool IsMissionCompleted(string campaignName, string missionKey)
    {
        // Throws NullReferenceException if the campaign is absent (null table) or the mission key
        // is absent (null unboxed to bool).
        return (bool)((Hashtable)_progressForCampaigns[campaignName])[missionKey];
    }

    /// <summary>
    /// The indexer adds the mission key if absent but the campaign must exist; the change stays in
    /// memory until SaveUserProfile writes it.
    /// </summary>
    public void ChangeMissionCompletedStatus(string campaignName, string missionKey, bool newStatus)
    {
        Hashtable c = (Hashtable)_progressForCampaigns[campaignName];
        c[missionKey] = newStatus;
    }
}

public class GameProfile
{
    private static GameProfile _currentGameProfile;

    public static GameProfile CurrentGameProfile
    {
        get { return _currentGameProfile; }
    }

    /// <summary>
    /// Boolean settings are read inside try blocks: bool.Parse throws on empty or non-boolean text,
    /// and the catch picks a default. The catch writes the default back for the first four settings
    /// but not for IsDev or UseXML.
    /// </summary>
    public static void LoadCurrentGameProfile()
    {
        bool isFullScreen = false;
        bool playMusic = true;
        bool playSound = true;
        bool showFPS = false;
        bool isDev = false;
        bool useXML = false;
        string lobbyServerAddress = "";
        string gameServerAddress = "";
        string selectedProfile = "";
        GameProfile gameProfileToReturn = null;

        try
        {
            isFullScreen = bool.Parse(Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "IsFullScreen"));
        }
        catch
        {
            isFullScreen = false;
            Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "IsFullScreen", isFullScreen.ToString());
        }

        try
        {
            playMusic = bool.Parse(Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "PlayMusic"));
        }
        catch
        {
            playMusic = true;
            Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "PlayMusic", playMusic.ToString());
        }

        try
        {
            playSound = bool.Parse(Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "PlaySound"));
        }
        catch
        {
            playSound = true;
            Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "PlaySound", playSound.ToString());
        }

        try
        {
            showFPS = bool.Parse(Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "ShowFPS"));
        }
        catch
        {
            showFPS = false;
            Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "ShowFPS", showFPS.ToString());
        }

        try
        {
            isDev = bool.Parse(Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "IsDev"));
        }
        catch
        {
            isDev = false;
        }

        try
        {
            useXML = bool.Parse(Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "UseXML"));
        }
        catch
        {
            useXML = false;
        }
        useXML = true;

        lobbyServerAddress = Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "LobbyServerAddress");
        // An empty server address falls back to a fixed default, which is also stored.
        if (lobbyServerAddress == "")
        {
            lobbyServerAddress = "203.0.113.10";
            Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "LobbyServerAddress", lobbyServerAddress);
        }

        gameServerAddress = Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "GameServerAddress");
        if (gameServerAddress == "")
        {
            gameServerAddress = "203.0.113.10";
            Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "GameServerAddress", gameServerAddress);
        }

        selectedProfile = Global.Registry.GetRegistryValue(Global.RegistryPathToGameSettings + "SelectedProfile");
        // An empty selected profile stays empty and is written back so the key exists.
        if (selectedProfile == "")
        {
            selectedProfile = "";
            Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "SelectedProfile", selectedProfile);
        }

        // Argument order differs from field order: isFullScreen comes third, and isDev and useXML
        // come last.
        gameProfileToReturn = new GameProfile(playMusic, playSound, isFullScreen, showFPS, lobbyServerAddress, gameServerAddress, selectedProfile, isDev, useXML);
        _currentGameProfile = gameProfileToReturn;
    }

    /// <summary>
    /// Writes seven settings; IsDev and UseXML are never written here, so only direct registry
    /// edits change them.
    /// </summary>
    public static void SaveCurrentGameProfile()
    {
        Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "IsFullScreen", _currentGameProfile.IsFullScreen.ToString());
        Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "PlayMusic", _currentGameProfile.PlayMusic.ToString());
        Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "PlaySound", _currentGameProfile.PlaySound.ToString());
        Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "ShowFPS", _currentGameProfile.ShowFPS.ToString());
        Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "LobbyServerAddress", _currentGameProfile.LobbyServerAddress);
        Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "GameServerAddress", _currentGameProfile.GameServerAddress);
        Global.Registry.SetRegistryValue(Global.RegistryPathToGameSettings + "SelectedProfile", _currentGameProfile.SelectedProfile);
    }

    private bool _playMusic = true;
    private bool _playSound = true;
    private bool _isFullScreen = false;
    private bool _showFPS = false;
    private bool _isDev = false;
    private bool _useXML = false;
    private string _lobbyServerAddress = "";
    private string _gameServerAddress = "";
    private string _selectedProfile = "";

    public bool PlayMusic
    {
        get { return _playMusic; }
        set { _playMusic = value; }
    }

    public bool PlaySound
    {
        get { return _playSound; }
        set { _playSound = value; }
    }

    public bool IsFullScreen
    {
        get { return _isFullScreen; }
        set { _isFullScreen = value; }
    }

    public bool ShowFPS
    {
        get { return _showFPS; }
        set { _showFPS = value; }
    }

    public bool IsDev
    {
        get { return _isDev; }
        set { _isDev = value; }
    }

    public bool UseXML
    {
        get { return _useXML; }
        set { _useXML = value; }
    }

    public string LobbyServerAddress
    {
        get { return _lobbyServerAddress; }
        set { _lobbyServerAddress = value; }
    }

    public string GameServerAddress
    {
        get { return _gameServerAddress; }
        set { _gameServerAddress = value; }
    }

    public string SelectedProfile
    {
        get { return _selectedProfile; }
        set { _selectedProfile = value; }
    }

    public GameProfile(bool playMusic, bool playSound, bool isFullScreen, bool showFPS, string lobbyServerAddress, string gameServerAddress, string selectedProfile, bool isDev, bool useXML)
    {
        _playMusic = playMusic;
        _playSound = playSound;
        _isFullScreen = isFullScreen;
        _showFPS = showFPS;
        _lobbyServerAddress = lobbyServerAddress;
        _gameServerAddress = gameServerAddress;
        _selectedProfile = selectedProfile;
        _isDev = isDev;
        _useXML = useXML;
    }
}
