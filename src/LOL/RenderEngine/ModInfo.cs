/*
 * Loads the active mod's settings from ModInfo.xml in the data package. These are the mod's name,
 * five-shade color sets for the neutral, replacement and each named player color, and the skirmish
 * map list. It then loads the full map list and the campaign list, either from disk or from the
 * package. The constructor runs the global initializers and loaders in a fixed sequence, after
 * which the lookup methods search the loaded color, map and campaign arrays.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;
using IWClient;

namespace LOL.RenderEngine
{
    public class ModInfo
    {
        /// <summary>
        /// Number of shades per color set; XML attributes Color1 through Color5 map to indexes 0
        /// through 4.
        /// </summary>
        private const int NumTeamColors = 5;

        private string[] _playerColorNames;
        private Color[][] _playerColors;
        private Color[]   _replacementColor;
        private Color[] _neutralColor;
        private MapInfo[] _maps;
        private CampaignInfo[] _campaigns;
        private CampaignInfo _currentCampaign = null;

        public MapInfo[] Maps
        {
            get
            {
                return _maps;
            }
        }
        public CampaignInfo[] Campaigns
        {
            get
            {
                return _campaigns;
            }
        }
        public CampaignInfo CurrentCampaign
        {
            get
            {
                return _currentCampaign;
            }
            set
            {
                _currentCampaign = value;
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }
        public string[] PlayerColorNames
        {
            get
            {
                return _playerColorNames;
            }
        }
        public Color[][] PlayerColors
        {
            get
            {
                return _playerColors;
            }
        }
        public Color[] NeutralColor
        {
            get
            {
                return _neutralColor;
            }
        }
        public Color[] ReplacementColor
        {
            get
            {
                return _replacementColor;
            }
        }
        public int ModChecksum
        {
            get
            {
                return _modChecksum;
            }
        }
        private string _name = "";
        private int _modChecksum = 0;

        public ModInfo(string modName)
        {
            // The order is fixed. Terrain data is initialized before _loadModInfo builds the
            // skirmish MapInfo objects, and battle effects, abilities, races and unit types are
            // initialized before _loadMapsForMod builds the full list.
            TerrainAbility.InitializeTerrainAbilities();
            TerrainSquareType.InitializeTerrainTypes();

            _loadModInfo(modName);
            BattleEffect.InitializeBattleEffects();
            Ability.InitializeAbilities();

            Race.InitializeRaces();
            UnitType.InitializeUnitTypes();
            _loadMapsForMod();

            _loadCampaignsForMod();
        }

        private void _loadModInfo(string modName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNodeList xmlNodes = null;
            xmlDoc.Load(Global.GetWadItem(Global.PathToData + "ModInfo.xml"));

            // SelectSingleNode returns null for a missing node, so a file without /ModInfo/Name
            // throws here.
            _name = xmlDoc.SelectSingleNode("/ModInfo/Name").InnerText;

            // Get the player colors
            string hexValue = "";

            _neutralColor = new Color[NumTeamColors];
            for (int shade = 0; shade < NumTeamColors; shade++)
            {
                // Each of Color1 to Color5 must exist on the node, because a missing attribute
                // makes the indexer return null and reading Value throws.
                hexValue = xmlDoc.SelectSingleNode("/ModInfo/PlayerColors/NeutralPlayerColor").Attributes["Color" + (shade + 1).ToString()].Value;
                // Values without a leading '#' are skipped, leaving that shade as the default
                // empty Color.
                if (hexValue.StartsWith("#"))
                {
                    hexValue = hexValue.Substring(1);
                    // The hex is read as a 32-bit ARGB value. '#FF00FF00' becomes opaque green,
                    // while a six-digit '#00FF00' gives alpha 0, a fully transparent green.
                    _neutralColor[shade] = Color.FromArgb(Int32.Parse(hexValue, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo));
                }
            }
            _replacementColor = new Color[NumTeamColors];
            for (int shade = 0; shade < NumTeamColors; shade++)
            {
                hexValue = xmlDoc.SelectSingleNode("/ModInfo/PlayerColors/ReplacementPlayerColor").Attributes["Color" + (shade + 1).ToString()].Value;
                if (hexValue.StartsWith("#"))
                {
                    hexValue = hexValue.Substring(1);
                    _replacementColor[shade] = Color.FromArgb(Int32.Parse(hexValue, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo));
                }
            }
            // GetElementsByTagName searches the whole document, so every PlayerColor element
            // becomes one entry. Its position gives the shared index into _playerColors and
            // _playerColorNames.
            xmlNodes = xmlDoc.GetElementsByTagName("PlayerColor");
            _playerColors = new Color[xmlNodes.Count][];
            _playerColorNames = new string[xmlNodes.Count];
            for (int index = 0; index < xmlNodes.Count; index++)
            {
                _playerColors[index] = new Color[NumTeamColors];
                _playerColorNames[index] = xmlNodes[index].Attributes["Name"].Value;
                for (int shade = 0; shade < NumTeamColors; shade++)
                {
                    hexValue = xmlNodes[index].Attributes["Color" + (shade + 1).ToString()].Value;
                    if (hexValue.StartsWith("#"))
                    {
                        hexValue = hexValue.Substring(1);
                        _playerColors[index][shade] = Color.FromArgb(Int32.Parse(hexValue, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo));
                    }
                }
            }
            // We will load the skirmish maps first - the normal map loader will also load these maps
            xmlNodes = xmlDoc.GetElementsByTagName("SkirmishMap");
            MapInfo[] skirmishMaps = new MapInfo[xmlNodes.Count];
            string mapName = "";
            for (int index = 0; index < xmlNodes.Count; index++)
            {
                mapName = xmlNodes[index].Attributes["File"].Value;
                skirmishMaps[index] = new MapInfo(Global.MainPathToContent + "Data\\Maps\\" + mapName,false);
            }
            _maps = skirmishMaps; // we will replace this list with the full list once all of the maps are loaded.
        }
        private void _loadMapsForMod()
        {
            int numMaps = 0;
            FileInfo[] fileList = null;
            // First we will get the number of maps
            // Identify all of the maps files first.
            if (GameProfile.CurrentGameProfile.UseXML)
            {
                DirectoryInfo searchFolder = new DirectoryInfo(Global.MainPathToContent + "Data\\Maps");
                fileList = searchFolder.GetFiles("*.xml");
                // In name order, as Windows lists them.
                Array.Sort(fileList, (a, b) => string.CompareOrdinal(a.Name, b.Name));
            }
            else
            {
                fileList = Global.GetWadFileList(Global.MainPathToContent + "Data\\Maps", "*.xml");
            }
            numMaps = fileList.Length;
            MapInfo[] maps = new MapInfo[numMaps];
            // GetUpperBound(0) is Length - 1, so this visits each file once; zero files leaves an
            // empty map list.
            for (int index = 0; index <= maps.GetUpperBound(0); index++)
            {
                // Built like the skirmish entries, so a map's Filename has the same form either way.
                maps[index] = new MapInfo(Global.MainPathToContent + "Data\\Maps\\" + fileList[index].Name,false);
            }
            _maps = maps;
        }

        private void _loadCampaignsForMod()
        {
            FileInfo[] fileList = null;

            if (GameProfile.CurrentGameProfile.UseXML)
            {
                DirectoryInfo searchFolder = new DirectoryInfo(Global.PathToCampaign);
                fileList = searchFolder.GetFiles("*.xml");
                // In name order, as Windows lists them; the first campaign is the default one.
                Array.Sort(fileList, (a, b) => string.CompareOrdinal(a.Name, b.Name));
            }
            else
            {
                fileList = Global.GetWadFileList(Global.PathToCampaign, "*.xml");
            }
            int numCampaigns = fileList.Length;
            CampaignInfo[] campaigns = new CampaignInfo[numCampaigns];
            for (int index = 0; index <= campaigns.GetUpperBound(0); index++)
            {
                // Campaigns keep the file's full path, unlike maps, which rebuild theirs from the
                // content root and the bare file name.
                campaigns[index] = new CampaignInfo(fileList[index].FullName);
            }
            _campaigns = campaigns;
            // At least one campaign file must exist, since indexing an empty array throws here.
            _currentCampaign = _campaigns[0];
        }

        /// <summary>
        /// This function will return a random map to the caller based on the level.
        /// </summary>
        public string GetNameOfRandomMapForLevel(int level)
        {
            ArrayList mapList = new ArrayList();
            for (int index = 0; index < _maps.Length; index++)
            {
                // A level of -1 matches every map; otherwise a map qualifies when its level is at
                // or below the given one. With map levels 1, 2 and 3 and a level of 2, the pick is
                // among the first two.
                if (_maps[index].Level <= level || level == -1)
                {
                    mapList.Add(_maps[index]);
                }
            }
            // Needs at least one qualifying map. With none, Next(0) returns 0 and indexing the
            // empty list throws.
            return ((MapInfo)mapList[Global.Random.Next(mapList.Count)]).Name;
        }

        public CampaignInfo GetCampaignInfoFromCampaignName(string name)
        {
            for (int index = 0; index < _campaigns.Length; index++)
            {
                // Exact, case-sensitive match; the first campaign with the name wins, and null
                // means none matched.
                if (_campaigns[index].Name == name)
                {
                    return _campaigns[index];
                }
            }
            return null;
        }

        public string GetColorNameFromColor(Color color, int shade)
        {
            for (int index = 0; index < _playerColors.Length; index++)
            {
                // Compares only the given shade, which must be 0 to 4. The first player color with
                // that shade wins, and "" means no match.
                if (_playerColors[index][shade] == color)
                {
                    return _playerColorNames[index];
                }
            }
            return "";
        }
        public Color[] GetPlayerColorsFromColorName(string colorName)
        {
            for (int index = 0; index < _playerColorNames.Length; index++)
            {
                // Case-insensitive via ToLower on both sides. The stored shade array itself is
                // returned, so changing it changes this instance's colors. An unknown name returns
                // an empty array rather than null.
                if (colorName.ToLower() == _playerColorNames[index].ToLower())
                {
                    return _playerColors[index];
                }
            }
            return new Color[0];
        }
        public Color[] GetShadeOfAllPlayerColors(int shade)
        {
            Color[] colors = new Color[_playerColors.Length];
            for (int index = 0; index < _playerColors.Length; index++)
            {
                // The result follows PlayerColors order, so index i here belongs to
                // PlayerColorNames[i].
                colors[index] = _playerColors[index][shade];
            }
            return colors;
        }
    }
}
