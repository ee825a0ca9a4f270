using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Globalization;
using System.Drawing;

/// <summary>
/// This class holds static information and properties that will
/// be accessed globally throughout the game.
/// </summary>
public class Global
{
    /*****************************************************
       *                 PUBLIC CONSTANTS
       ******************************************************/

    /// <summary>
    /// 2.00
    /// </summary>
    public static string Version = "v" + BuildNumber;
    public const int StartingMoney = 0;
    public const string ProductName = "Land of Legends";
    public const string DefaultModName = "Default";
    public const string ProductVariationName = "Land of Legends";
    public const bool IsDemo = false;
    public const string BuildNumber = "2.00";

    /// <summary>
    /// The number of seconds to try to connect to the GameServer or the
    /// ActivePlayerList itself before an error is displayed.
    /// </summary>
    public const double ServerConnectTimeout = 15.0;

    // IP address of the online game server
    public const string GameServerAddress = "203.0.113.54";

    /// <summary>
    /// Port for game server.
    /// </summary>
    public const int GameServerPort = 21337;

    /// <summary>
    /// String used by game server to ensure that only it and LOL connect.
    /// This must be in session registry key so this program only likes
    /// connecting to it, not any other program.
    /// </summary>
    public const string GameServerGuid = "{CF102364-2677-4a22-9009-BC86CF368A07}";

    public const int PacketTimoutDuration = 0;

    /// <summary>
    /// Number of milliseconds to wait after connection to game server is lost
    /// to try to reconnect to it.
    /// </summary>
    public const int ReconnectTimeoutLength = 120000;

    // Address the donation nag would open; none is given.
    public const string Donate = "";

    public const int GameWindowWidth = 800;
    public const int GameWindowHeight = 600;

    public const int AbilityIconWidth = 40;
    public const int AbilityIconHeight = 40;
    public const int ActionAbilityIconTop = 140;
    public const int ActionAbilityIconLeft = 13;

    public const int PassiveAbilityIconTop = 140;
    public const int PassiveAbilityIconLeft = 60;

    public const int StatusEffectIconTop = 140;
    public const int StatusEffectIconLeft = 107;

    public const int TerrainAbilityIconLeft = 105;
    public const int TerrainAbilityIconTop = 118;

    public const int TerrainAbilityInfoBoxLeft = 280;
    public const int TerrainAbilityInfoBoxTop = 380;

    public const int AbilityInfoBoxWidth = 320;
    public const int AbilityInfoBoxHeight = 145;
    public const int AbilityInfoActionAbilityExtraHeight = 30;
    public const int AbilityInfoActionAbilityStatusEffectExtraHeight = 100;

    public const int AbilityInfoBoxLeft = 280;
    public const int AbilityInfoBoxTop = 120;
    public const int AbilityInfoBoxStatModifierheight = 50;

    public const int AbilityTargetInfoBoxWidth = 274;
    public const int AbilityTargetInfoBoxHeight = 258;

    public const int NumMapCellsX = 15;
    public const int NumMapCellsY = 15;

    public const bool ShowBattleAnimations = true;

    public const int StatusEffectTileAlpha = 191;

    public const int HPCurrentHPColor = 4521796;
    public const int HPDamagedHPColor = 8912896;
    public const int HPDamagingHPColor = 16711680;
    public const int HPDamagingTextColor = 16711680;
    public const int HPTextColor = 0;

    public const int TextboxTextColor = 16152832;

    public const float IdleAnimationFramesPerSecond = 1.0f;
    public const float DelayBeforeUnitMoveAction = 0.35f;
    public const float UnitWalkingSpeed = 0.1f;
    public const float MainMapScrollSpeed = 0.15f;
    public const float PhaseFadeInDuration = 0.2f;
    public const float BeginTurnLightChangeDuration = 1.0f;
    public const float UnspendAnimationDuration = 0.2f;

    public const float IncomeAnimationDuration = 0.7f;
    public const float HealingAnimationPerHPDuration = 0.2f;
    public const float InfluenceAnimationPerResistanceDuration = 0.05f;

    public const float StatusAreaCardSlideTime = 0.25f;

    public const float BattleAnimationUnitScrollSpeed = 0.5f;
    public const float BattleAnimationVsScrollSpeed = 0.5f;
    public const float BattleAnimationShakeSpeed = 0.75f;
    public const float BattleAnimationPreAttackPoseSpeed = 0.2f;
    public const float BattleAnimationAttackPoseSpeed = 0.2f;
    public const float BattleAnimationUnitScrollOutSpeed = 0.75f;

    public const float UnitAnimationDuration = 3f;

    public const float CharacterSpeechSlideInSpeed = 0.5f;
    public const float CharacterSpeechSlideOutSpeed = 0.5f;
    public const float CharacterSpeechLetterScrollRate = 0.015f;

    public const float MenuSkyBackgroundScroll = 60;
    public const float MenuFlagFrameRate = 1.0f;

    public const float InternetChatWidgetScrollSpeed = 0.35f;

    public const float ObjectivesWidgetScrollSpeed = 0.35f;
    public const float InternetChatGhostedLineLifetime = 8.0f;

    public const float UndoFlashTime = 0.6f;
    public const float ActivePlayerNameFlashTime = 1.0f;
    public const float IconPulseTime = 1.0f;

    public const float AIActionDelay = 0.75f;

    /*****************************************************
     *                 PUBLIC PROPERTIES/FIELDS
     ******************************************************/

    public static SI_BitmapFontHandler BitmapFontHandler;
    public static SI_3DWrapper DrawingWrapper;
    public static SI_Sound SoundWrapper;
    public static Random Random;

    /// <summary>
    /// Dictionary of all files in WAD.  Key is folder\file, value is byte[].
    /// </summary>
    private static ResourceReader _Wad;
    private static IDictionaryEnumerator _WadDictionary;
    public static IDictionaryEnumerator WadDictionary
    {
        get
        {
            // Opens the archive lazily on first use. After CloseWad both fields are null, so the
            // next access reopens the file and recomputes the checksum.
            if (_Wad == null || _WadDictionary == null)
            {
                OpenWad();
            }
            return _WadDictionary;
        }
    }

    /// <summary>
    /// Holds the executable's folder with its trailing backslash, so every path below can be built
    /// by plain concatenation. Static field initializers run in text order, so each path here must
    /// come after the ones it is built from.
    /// </summary>
    public static string MainPathToApplicationRoot = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf("\\") + 1); //root
    public static string MainPathToContent = MainPathToApplicationRoot + "mods\\Default\\";
    public static string PathToData = MainPathToContent + "data\\"; // /BIN/MODS/DEFAULT/DATA/
    public static string PathToImages = MainPathToContent + "images\\"; // /BIN/MODS/DEFAULT/IMAGES/
    public static string PathToCampaign = MainPathToContent + "data\\campaign\\";
    public static string PathToUIImages = PathToImages + "UI\\";
    public static string PathToBattleEffects = PathToImages + "Battle\\";
    public static string PathToMaps = PathToData + "Maps\\";
    public static string PathToSounds = MainPathToContent + "sounds\\";
    public static string SavedGameFile = MainPathToApplicationRoot + "gamestate.txt";
    public static string AIDebugFile = MainPathToApplicationRoot + "AIDebug.txt";
    public static string PathToFonts = MainPathToContent + "fonts\\";
    public static string PathToCampaignSaves = MainPathToApplicationRoot + "SaveGames\\Campaign\\";
    public static string PathToSkirmishSaves = MainPathToApplicationRoot + "SaveGames\\Skirmish\\";

    /// <summary>
    /// Lower-cased because the WAD lookups compare lower-cased file paths against it. A path is
    /// served from the WAD only if its lower-cased form contains this prefix.
    /// </summary>
    public static string PathToWadRoot = PathToData.ToLower(); // /\BIN/\MODS/\DEFAULT/\DATA/
    public static string PathToWad = PathToWadRoot + "lol.wad"; // /\BIN/\MODS/\DEFAULT/\DATA\LOL.WAD
    public static string RegistryPathToGameSettings = "GameSettings\\";
    public static string RegistryPathToProfileSettings = "Profiles\\";

    public static int TutorialHoverWidth = 120;
    public static int TutorialHoverHeight = 80;
    public static int TutorialHoverSideBuffer = 14;

    public static SI_Registry Registry = new SI_Registry(SI_Registry.PathToRegistry);
    public static bool ShowFPS = false;
    public static CultureInfo CultureInfo = null;
    public static NumberFormatInfo NumFormatInfo = null;

    public static CRC32 ChecksumGenerator = null;
    public static uint CurrentModChecksum = 0;

    /*****************************************************
     *                 PUBLIC METHODS
     ******************************************************/

    /// <summary>
    /// This method takes a Control (probably Main Menu) and creates the drawing device
    /// using the game window size and the profile's full screen setting.
    /// </summary>
    /// <param name="gameWindowForm"></param>
    public static void Initialize3DDrawingDevice(Control gameWindowForm)
    {
        Global.DrawingWrapper = new SI_3DWrapper(gameWindowForm, Global.GameWindowWidth, Global.GameWindowHeight, GameProfile.CurrentGameProfile.IsFullScreen, false);
    }

    /// <summary>
    /// This method initializes the sound wrapper, allowing for music and sound effects
    /// to be used in the game.
    /// </summary>
    /// <param name="gameWindowForm"></param>
    public static void InitializeSoundDevice(Control gameWindowForm)
    {
        Global.SoundWrapper = new SI_Sound(gameWindowForm);
        Global.SoundWrapper.IsMusicTurnedOn = GameProfile.CurrentGameProfile.PlayMusic;
        Global.SoundWrapper.IsSoundFXTurnedOn = GameProfile.CurrentGameProfile.PlaySound;
    }

    /// <summary>
    /// This method returns an Point that represents the top left corner of where the hoverBox should
    /// appear based where the user clicked and the game window size.
    /// </summary>
    /// <param name="mouseLocation"></param>
    /// <param name="sizeOfBox"></param>
    /// <param name="abilityToShow">Pass null if you want to use the default hover box size.</param>
    /// <returns></returns>
    public static Point GetLocationForHoverBoxAtCursor(Point mouseLocation, System.Drawing.Size sizeOfBox, Ability abilityToShow)
    {
        int x = mouseLocation.X;
        int y = mouseLocation.Y;

        // Uses a fixed base height instead of sizeOfBox.Height. Only the width of sizeOfBox is
        // used. Example: an action ability with a status effect gives 115 + (45 + 27 + 100) + 25 =
        // 312 pixels.
        int height = 115;

        int extraHeight = 45;
        if (abilityToShow != null)
        {
            if (abilityToShow.IsActionAbility)
            {
                extraHeight += 27;
                Ability statusEffect = abilityToShow.GetStatusEffectFromAbility();
                if (statusEffect != null)
                {
                    extraHeight += Global.AbilityInfoActionAbilityStatusEffectExtraHeight;
                }
            }
        }

        int totalBoxHeight = height + extraHeight + 25; // Need more pixels because bar is cut off

        // Flips the box to the left or above the cursor when it would overflow the 800x600 window.
        // Nothing stops a flipped box from going to a negative coordinate near the top-left.
        if (x + sizeOfBox.Width > Global.GameWindowWidth)
            x -= sizeOfBox.Width;

        if (y + totalBoxHeight > Global.GameWindowHeight)
            y -= totalBoxHeight;

        return new Point(x, y);
    }

    /// <summary>
    /// This method will load the parameters that will remain static 
    /// throughout the course of the game.
    /// </summary>
    public static void LoadGameOptions()
    {
        System.Xml.XmlDocument gameOptionsXML = new System.Xml.XmlDocument();
        gameOptionsXML.Load(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf("\\") + 1) + "GameOptions.xml");
        // Runs before ShowFPS is parsed, so the paths are reset even if the option node is missing
        // and the parse throws.
        _updatePathInfo();

        Global.ShowFPS = bool.Parse(gameOptionsXML.SelectSingleNode("/GameOptions/ShowFPS").InnerText);
    }

    /// <summary>
    /// This method will initialize all of the game sounds and buffers based on values loaded from xml.
    /// </summary>
    public static void InitializeSoundBuffers()
    {
    }

    /// <summary>
    /// This method will turn a byte into a 2-digit base16 number.
    /// </summary>
    /// <param name="byteToConvert"></param>
    /// <returns></returns>
    public static string TurnByteIntoHex(byte byteToConvert)
    {
        byte lowBits, highBits;
        char firstPart = '0';
        char secondPart = '0';

        // Divisor 16 splits the byte into its two hex digits. Example: 200 gives high 12 and low
        // 8, so "C8".
        byte hexBase = 16;

        highBits = (byte)(byteToConvert / hexBase);
        lowBits = (byte)(byteToConvert % hexBase);

        if (highBits < 10)
        {
            firstPart = highBits.ToString().ToCharArray()[0];
        }
        else
        {
            switch (highBits)
            {
                case 10:
                    firstPart = 'A';
                    break;
                case 11:
                    firstPart = 'B';
                    break;
                case 12:
                    firstPart = 'C';
                    break;
                case 13:
                    firstPart = 'D';
                    break;
                case 14:
                    firstPart = 'E';
                    break;
                case 15:
                    firstPart = 'F';
                    break;
            }
        }

        if (lowBits < 10)
        {
            secondPart = lowBits.ToString().ToCharArray()[0];
        }
        else
        {
            switch (lowBits)
            {
                case 10:
                    secondPart = 'A';
                    break;
                case 11:
                    secondPart = 'B';
                    break;
                case 12:
                    secondPart = 'C';
                    break;
                case 13:
                    secondPart = 'D';
                    break;
                case 14:
                    secondPart = 'E';
                    break;
                case 15:
                    secondPart = 'F';
                    break;
            }
        }

        string returnString = "";
        returnString = firstPart.ToString() + secondPart.ToString();
        return returnString;
    }

    /// <summary>
    /// Always prefixes "FF" as the alpha byte and ignores color.A. Example: pure red gives
    /// "FFFF0000".
    /// </summary>
    public static string TurnColorIntoHexString(Color color)
    {
        string stringToReturn = "FF";
        stringToReturn += TurnByteIntoHex(color.R);
        stringToReturn += TurnByteIntoHex(color.G);
        stringToReturn += TurnByteIntoHex(color.B);

        return stringToReturn;
    }

    public static Color AverageTwoColors(Color color1, Color color2)
    {
        int r = 0, g = 0, b = 0;
        // Integer division truncates the average. Example: 255 and 0 give 127.
        r = (color1.R + color2.R) / 2;
        g = (color1.G + color2.G) / 2;
        b = (color1.B + color2.B) / 2;

        Color returnColor = Color.FromArgb(r, g, b);
        return returnColor;
    }

    /// <summary>
    /// percectOfColor1 must lie between 0 and 1. Outside that range a channel can leave 0..255 and
    /// Color.FromArgb throws. Example: 0.25 with R 200 and 0 gives 50.
    /// </summary>
    public static Color AverageTwoColorsWithPercent(Color color1, Color color2, float percectOfColor1)
    {
        int r = 0, g = 0, b = 0;
        r = (int)(percectOfColor1 * (float)color1.R + (1f - percectOfColor1) * (float)color2.R);
        g = (int)(percectOfColor1 * (float)color1.G + (1f - percectOfColor1) * (float)color2.G);
        b = (int)(percectOfColor1 * (float)color1.B + (1f - percectOfColor1) * (float)color2.B);

        Color returnColor = Color.FromArgb(r, g, b);
        return returnColor;
    }

    /// <summary>
    /// This method will initilze the ability fonts and any other fonts that
    /// we plan to use in the game.
    /// </summary>
    public static void InitializeFonts()
    {
        BitmapFontHandler = new SI_BitmapFontHandler();
    }

    /// <summary>
    /// Appends a message to a log file.
    /// </summary>
    /// <param name="message"></param>
    public static void AppendMessageToAIDebugFile(string message)
    {
        _appendMessageToLogFile(message, Global.AIDebugFile);
    }

    /// <summary>
    /// This method breaks a string into parts based on a string seperator.
    /// For instance, you may seperate the string "hello out there!" by a space, and it will give you
    /// the string array { "hello", "out", "there!" }.
    /// </summary>
    /// <param name="stringToSplit"></param>
    /// <param name="seperationString"></param>
    /// <returns></returns>
    public static string[] SplitString(string stringToSplit, string seperationString)
    {
        return SplitString(stringToSplit, seperationString, false);
    }
    public static string[] SplitString(string stringToSplit, string seperationString, bool trimString)
    {
        string stringToParse = stringToSplit;
        string partOfString = "";
        Queue stringQueue = new Queue();

        // Empty pieces between adjacent separators are dropped. Example: "a,,b" split by "," gives
        // { "a", "b" }, and an empty input gives an empty array. An empty separator is always
        // found at index 0 and never shortens the string, so this loop never ends on it.
        while (stringToParse.Length > 0 && stringToParse.IndexOf(seperationString) > -1)
        {
            partOfString = stringToParse.Substring(0, stringToParse.IndexOf(seperationString));
            if (partOfString.Length > 0)
                stringQueue.Enqueue(partOfString);
            stringToParse = stringToParse.Substring(partOfString.Length + seperationString.Length);
        }
        if (stringToParse.Length > 0)
            stringQueue.Enqueue(stringToParse);

        int numParts = stringQueue.Count;
        string[] returnStringArray = new string[numParts];

        for (int i = 0; i < numParts; ++i)
        {
            returnStringArray[i] = (string)stringQueue.Dequeue();
            if (trimString)
                returnStringArray[i] = returnStringArray[i].Trim();
        }

        return returnStringArray;
    }

    /// <summary>
    /// This method will return a short string (for instance, 4 hr 12 min or 40 min)
    /// represent how much time has elapsed during the passed in timespan.
    /// </summary>
    /// <param name="__timeSpan"></param>
    /// <returns></returns>
    public static string MakeStringFromTimeSpan(TimeSpan __timeSpan)
    {
        string stringToReturn = "";

        if (__timeSpan.TotalMinutes < 1)
        {
            stringToReturn = __timeSpan.Seconds.ToString() + " sec";
            return stringToReturn;
        }

        // The test is strictly greater than one hour, so exactly 60 minutes prints "0 min". Hours
        // uses the Hours component, so days are not shown: 25 hours prints "1 hr".
        if (__timeSpan.TotalHours > 1)
        {
            stringToReturn = stringToReturn + __timeSpan.Hours.ToString() + " hr ";
        }
        stringToReturn = stringToReturn + __timeSpan.Minutes.ToString() + " min";

        return stringToReturn;
    }

    public static void MakeWindowFlashAndBeepIfNotActive()
    {
    }

    /// <summary>
    /// Updates path variables.  For when ModSettings was loaded.
    /// </summary>
    private static void _updatePathInfo()
    {
        // Resets the paths to the Default mod folder. PathToCampaign and the WAD paths are not
        // rebuilt here and keep their startup values.
        MainPathToContent = MainPathToApplicationRoot + "mods\\Default\\";
        PathToData = MainPathToContent + "data\\";
        PathToImages = MainPathToContent + "images\\";
        PathToUIImages = PathToImages + "UI\\";
        PathToMaps = PathToData + "Maps\\";
        PathToSounds = MainPathToContent + "sounds\\";

        SavedGameFile = MainPathToApplicationRoot + "gamestate.txt";
    }

    /// <summary>
    /// Appends a message to a log file.
    /// </summary>
    /// <param name="message"></param>
    private static void _appendMessageToLogFile(string message, string filename)
    {
        // Logging failures are swallowed so that writing debug output never stops the game. If
        // Write throws, the writer is left unclosed.
        try
        {
            StreamWriter logFile = File.AppendText(filename);
            logFile.Write("Date/Time:  " + DateTime.Now.ToString() + System.Environment.NewLine + System.Environment.NewLine);
            logFile.Write(message);
            logFile.Write(System.Environment.NewLine + System.Environment.NewLine + "---------------------------------------------------------------------" + System.Environment.NewLine + System.Environment.NewLine);
            logFile.Close();
        }
        catch { }
    }

    public static void OpenWad()
    {
        if (_Wad == null)
        {
            _Wad = new ResourceReader(PathToWad);
        }
        if (_WadDictionary == null)
        {
            _WadDictionary = _Wad.GetEnumerator(); // returns lowercase folder\filename, as bytes
        }

        // ChecksumGenerator must be assigned before the WAD is first opened, or this call throws.
        // The CRC covers the whole archive file, so any edit to the WAD changes
        // CurrentModChecksum.
        Stream s = File.OpenRead(PathToWad);
        CurrentModChecksum = ChecksumGenerator.GetCrc32(s);
        s.Close();
    }

    /// <summary>
    /// Closes the resource file which "unlocks" it, so that the
    /// designers can save changes to the file.
    /// </summary>
    public static void CloseWad()
    {
        // Releases the file handle. Clearing both fields makes the next WadDictionary access
        // reopen the archive.
        if (_Wad != null)
        {
            _Wad.Close();
        }
        _Wad = null;
        _WadDictionary = null;
    }
    public class IFileInfoSort : IComparer
    {
        public int Compare(object x, object y)
        {
            FileInfo f1 = (FileInfo)x;
            FileInfo f2 = (FileInfo)y;
            return f1.FullName.CompareTo(f2.FullName);
        }
    }

    /// <summary>
    /// Gets a list of files from the WAD file based on dirPath.
    /// The files in the returned file list will have a prepended
    /// dirPath.
    /// 
    /// NOTE:  This method is case insensitive.
    /// </summary>
    /// <param name="dirPath">the base directory (if not in main data directory, you need to specify the extra directories and file name in front of the dirPath</param>
    /// <param name="filePattern">the file pattern to use (ex:  *.anim)</param>
    /// <returns></returns>
    public static FileInfo[] GetWadFileList(string dirPath, string filePattern)
    {
        ArrayList returnList = new ArrayList();
        // Keys are stored relative to the application root with a leading backslash. Swapping the
        // root for "\\" gives the same form as a key.
        string testPath = dirPath.Replace(Global.MainPathToApplicationRoot, "\\").ToLower();
        int strLenTestPath = testPath.Length;
        bool allFilesMatched = false;
        string mainPath = MainPathToApplicationRoot;
        // Trailing backslashes are stripped because the keys already begin with one. Adding them
        // back gives a full path with a single separator.
        while (mainPath.EndsWith("\\"))
        {
            mainPath = mainPath.Substring(0, mainPath.Length - 1);
        }
        // A leading "*" switches to suffix matching, so "*.anim" matches any key ending in
        // ".anim". Any other pattern must equal the whole file name after a "\".
        if (filePattern.StartsWith("*"))
        {
            allFilesMatched = true;
            filePattern = filePattern.Replace("*", "");
        }
        filePattern = filePattern.ToLower();

        WadDictionary.Reset();
        while (WadDictionary.MoveNext())
        {
            //Probably better ways to do this if uses regular expressions.
            //Match checks to see if matches a full path.  Not trying to match a filename.
            string filePath = ((string)WadDictionary.Key).ToLower();
            // Takes only keys under testPath that have no further backslash past it, so files in
            // subfolders are not listed.
            if (filePath.IndexOf(testPath) == 0 && filePath.IndexOf("\\", strLenTestPath + 1) < 0)
            {
                bool isMatch = false;
                if (allFilesMatched)
                {
                    isMatch = filePath.EndsWith(filePattern);
                }
                else
                {
                    isMatch = filePath.EndsWith("\\" + filePattern);
                }
                if (isMatch)
                {
                    string path = mainPath + ((string)WadDictionary.Key);
                    returnList.Add(new FileInfo(path));
                }
            }
        }

        // sorts by full path
        IFileInfoSort comparer = new IFileInfoSort();
        // Sorts by full path so the order of the result does not depend on the order of entries in
        // the resource file.
        returnList.Sort(comparer);

        return (FileInfo[])returnList.ToArray(typeof(FileInfo));
    }

    /// <summary>
    /// If file is in LOL.WAD it extracts it to current directory and
    /// returns name which may be same.  If file is not in LOL.WAD the
    /// same filePath is returned.  May return null.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static string ExtractWadItem(string filePath)
    {
        // In XML mode, or for paths outside the WAD root, the loose file on disk is used directly.
        if (GameProfile.CurrentGameProfile.UseXML || filePath.ToLower().IndexOf(PathToWadRoot) < 0)
        {
            //returns path without any compiled extraction for XML
            return filePath;
        }
        else
        {
            string name = filePath.Substring(filePath.LastIndexOf("\\") + 1);
            // Extracts into the current working directory under the bare file name. An existing
            // file with that name is reused without being compared, so two WAD entries with the
            // same name share one extracted file.
            if (!File.Exists(name))
            {
                byte[] itemByteArray = GetWadItemByteArray(filePath);
                if (itemByteArray == null)
                {
                    return filePath;
                }
                Stream extracted;
                extracted = File.Create(name);
                extracted.Write(itemByteArray, 0, itemByteArray.Length);
                extracted.Close();
            }
            return name;
        }
    }

    /// <summary>
    /// Gets an item from the WAD file based on filePath.  returns null
    /// if it doesn't exist.
    /// </summary>
    /// <param name="filePath">the file path to read</param>
    /// <returns>byte[] of file, null if it doesn't exist</returns>
    public static byte[] GetWadItemByteArray(string filePath)
    {
        // Collapses doubled separators so the key matches the stored form.
        filePath = filePath.Replace("\\\\", "\\");
        if (filePath.ToLower().IndexOf(PathToWadRoot) == 0)
        {
            string key = filePath.Replace(Global.MainPathToApplicationRoot, "\\").ToLower();

            //Since this is a small directory, it is faster to iterate through
            //the dictionary as opposed to using a faster seach algorithm
            //that is more complex.  I don't think iterating through it
            //will stop all of the distraction of having to load the wad file
            //off the disk though...  Oh well...
            WadDictionary.Reset();
            while (WadDictionary.MoveNext())
            {
                if (((string)WadDictionary.Key).ToLower() == key)
                {
                    byte[] returnStream = (byte[])WadDictionary.Value;
                    return returnStream;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Gets an item from the WAD file based on filePath.
    /// </summary>
    /// <param name="filePath">the file path to read</param>
    /// <returns>FileStream of file</returns>
    public static Stream GetWadItem(string filePath)
    {
        filePath = filePath.Replace("\\\\", "\\");
        FileStream stream;
        if (GameProfile.CurrentGameProfile.UseXML || filePath.ToLower().IndexOf(PathToWadRoot) < 0)
        {
            stream = File.OpenRead(filePath);
            if (stream.IsAsync)
            {
                stream.Flush();
            }
            return stream;
        }
        else
        {
            string key = filePath.Replace(Global.MainPathToApplicationRoot, "\\").ToLower();

            //Since this is a small directory, it is faster to iterate through
            //the dictionary as opposed to using a faster seach algorithm
            //that is more complex.  I don't think iterating through it
            //will stop all of the distraction of having to load the wad file
            //off the disk though...  Oh well...
            WadDictionary.Reset();
            while (WadDictionary.MoveNext())
            {
                if (((string)WadDictionary.Key).ToLower() == key)
                {
                    Stream returnStream = new MemoryStream((byte[])WadDictionary.Value);
                    return returnStream;
                }
            }
            // A WAD path with no matching entry falls back to the disk, and throws if no such file
            // exists there.
            return File.OpenRead(filePath);
        }
    }
}

/// <summary>
/// Table-driven CRC-32 using the reflected polynomial 0xEDB88320. The start value is all ones and
/// the result is inverted, as in the common zip and Ethernet CRC-32.
/// </summary>
public class CRC32
{
    #region Private members
    private uint[] _crc32Table;
    private const int BUFFER_SIZE = 1024;
    #endregion
    #region Public methods
    public uint GetCrc32(Stream stream)
    {
        uint crc32Result = 0xFFFFFFFF;
        byte[] buffer = new byte[BUFFER_SIZE];
        int bufferSize = BUFFER_SIZE;
        int count = stream.Read(buffer, 0, bufferSize);
        while (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                // Processes one byte at a time. The low byte of the running CRC combined with the
                // input byte selects the table entry.
                crc32Result = ((crc32Result) >> 8) ^ _crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
            }
            count = stream.Read(buffer, 0, bufferSize);
        }
        // Final inversion. An empty stream therefore yields 0.
        return ~(crc32Result);
    }
    public uint GetCrc32(string stringToCheck)
    {
        // Encoding.Default depends on the machine's ANSI code page, so non-ASCII strings can give
        // different checksums on different systems.
        Stream stream = new MemoryStream(Encoding.Default.GetBytes(stringToCheck));
        return GetCrc32(stream);
    }
    #endregion
    #region Constructors and Destructors
    public CRC32()
    {
        uint dwPolynomial = 0xEDB88320;
        this._crc32Table = new uint[256];
        uint dwCrc;
        // Precomputes the remainder for each of the 256 byte values, eight shift-and-xor steps
        // each.
        for (uint i = 0; i < 256; i++)
        {
            dwCrc = i;
            for (uint j = 8; j > 0; j--)
            {
                if ((dwCrc & 1) == 1)
                {
                    dwCrc = (dwCrc >> 1) ^ dwPolynomial;
                }
                else
                {
                    dwCrc >>= 1;
                }
            }
            this._crc32Table[i] = dwCrc;
        }
    }
    #endregion
}
