/*
 * Holds one saved game (general info, races, players, status effects, units, ownables, per-turn
 * player stats and script counters) and converts it to and from a delimited text form.
 * ReadGameState checks a leading checksum and turns group and line breaks into '\n' and '\t'. It
 * then loads the race and status lookup tables first and fills each array through the Add methods.
 * GetGameState walks the arrays the other way and rebuilds the text. Races and status abilities
 * are stored in the text as small integer indices, so both directions share the two-way Hashtables
 * that map names to indices, and LoadGameFromFile and SaveGameToFile wrap this with file reading
 * and writing.
 */
using System;
using System.Collections;
using System.IO;
using IWClient;

public class SavedGameState
{
    /// <summary>
    /// Serialized as the first group: Version, then ModName:MapFileName as one pair, then IsRated
    /// as 1 or 0, then TurnNumber and PlayerTurn, all separated by commas.
    /// </summary>
    public struct GameInfo
    {
        public string Version;
        public string ModName;
        public string MapFileName;
        public bool IsRated;
        public int TurnNumber;
        public int PlayerTurn;
    }

    /// <summary>
    /// Written and read as the pair "X:Y"; for example X = 3 and Y = 7 becomes "3:7".
    /// </summary>
    public struct Location
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// One line of the ownables group has exactly five fields; CityRace is not part of that line
    /// and is set to an empty string on read.
    /// </summary>
    public struct OwnableInfo
    {
        public int Owner;
        public string TerrainType;
        public Location Location;
        public int CurrentResistance;
        public int PlayerInfluencing;
        public string CityRace;
    }

    /// <summary>
    /// One line of the players group; Race is stored as its race index, and TimePlayedMilliseconds
    /// and PlayerType are the optional eighth and ninth fields.
    /// </summary>
    public struct PlayerInfo
    {
        public int Number;
        public string Name;
        public string Username;
        public int Role;
        public string Race;
        public int Money;
        public int TeamColorIndex;
        public double TimePlayedMilliseconds;
        public int PlayerType;

    }

    /// <summary>
    /// Eleven comma-separated fields per line, in declaration order; PlayerNumber 1 or 2 decides
    /// which of the two stat arrays a line is read into.
    /// </summary>
    public struct PlayerStatsForTurn
    {
        public int NumberOfUnits;
        public int UnitsBuilt;
        public int UnitsLost;
        public int ValueOfUnits;
        public int CitiesOwned;
        public int MoneyEarned;
        public int MoneySpent;
        public int DamageDealt;
        public int DamageHealed;
        public int TurnNumber;
        public int PlayerNumber;
    }

    /// <summary>
    /// Written as "abilityIndex:Duration", with the ability name looked up through the status
    /// tables.
    /// </summary>
    public struct StatusEffect
    {
        public string Ability;
        public int Duration;
    }

    /// <summary>
    /// One line of the units group has exactly seven fields, the last holding the status effects
    /// joined by ';'.
    /// </summary>
    public struct UnitInfo
    {
        public int Owner;
        public string Race;
        public int UnitIndex;
        public Location Location;
        public int CurrentHP;
        public bool IsSpent;
        //0..many
        public StatusEffect[] StatusEffects;
    }

    /// <summary>
    /// Groups are separated by a blank line, lines by CRLF, fields by ',', several pairs inside one
    /// field by ';' and the two halves of a pair by ':'.
    /// </summary>
    const string _delimGroup = "\r\n\r\n";
    const string _delimLine = "\r\n";
    const char _delimWord = ',';
    const char _delimPairs = ';';
    const char _delimPair = ':';

    /// <summary>
    /// Static, so it chooses the write mode of SaveGameToFile for every instance at once.
    /// </summary>
    public static bool IsBinaryFormat = true;

    /// <summary>
    /// Set from the checksum prefix when the game line is read, and recomputed by each GetGameState
    /// call.
    /// </summary>
    public uint _checksum = 0;
    public uint Checksum
    {
        get { return _checksum; }
        set { _checksum = value; }
    }

    private GameInfo _game;
    public GameInfo Game
    {
        get { return _game; }
    }

    /// <summary>
    /// Next free slot in _players; the Add methods write there and advance it, and ClearGameState
    /// resets it, as with _unitIndex and _ownableIndex.
    /// </summary>
    private int _playerIndex = 0;
    private PlayerInfo[] _players;
    public PlayerInfo[] Players
    {
        get { return _players; }
    }

    private int _unitIndex = 0;
    private UnitInfo[] _units;
    public UnitInfo[] Units
    {
        get { return _units; }
    }

    private int _ownableIndex = 0;
    private OwnableInfo[] _ownables;
    public OwnableInfo[] Ownables
    {
        get { return _ownables; }
    }

    private PlayerStatsForTurn[] _player1TurnStats;
    public PlayerStatsForTurn[] Player1TurnStats
    {
        get { return _player1TurnStats; }
    }

    private PlayerStatsForTurn[] _player2TurnStats;
    public PlayerStatsForTurn[] Player2TurnStats
    {
        get { return _player2TurnStats; }
    }

    private int[] _scriptCounters;
    public int[] ScriptCounters
    {
        get { return _scriptCounters; }
        set { _scriptCounters = value; }
    }

    /// <summary>
    /// Race name to index and index to name; _loadRaces and _addRace update both so lookups work in
    /// either direction.
    /// </summary>
    private Hashtable _hashRaces = new Hashtable();
    private Hashtable _hashRaceIndex = new Hashtable();
    /// <summary>
    /// Status ability name to index and index to name; _loadStatus fills both, _addStatus only the
    /// name-to-index table, which is the one _getStatus writes out.
    /// </summary>
    private Hashtable _hashStatus = new Hashtable();
    private Hashtable _hashStatusIndex = new Hashtable();

    /// <summary>
    /// True only after ReadGameState has parsed every group; ClearGameState resets it.
    /// </summary>
    private bool _isLoaded = false;
    public bool IsLoaded
    {
        get { return _isLoaded; }
    }

    /// <summary>
    /// Returns the race names ordered by their numeric index, not by name; for example entries
    /// Orc:2 and Human:1 give { "Human", "Orc" }.
    /// </summary>
    public string[] Races
    {
        get
        {
            string[] list = new string[_hashRaceIndex.Count];
            Array values = Array.CreateInstance(typeof(int), _hashRaceIndex.Count);
            _hashRaceIndex.Keys.CopyTo(values, 0);
            Array.Sort(values);
            for (int ia = 0; ia < values.Length; ia++)
            {
                list[ia] = (string)_hashRaceIndex[values.GetValue(ia)];
            }
            return list;
        }
    }

    /// <summary>
    /// An empty string marks the value as not yet computed, so the first read of either property
    /// runs _findRandomRaces and later reads return the cached result.
    /// </summary>
    string _random1Race = "";
    public string Random1Race
    {
        get
        {
            if (_random1Race == "") _findRandomRaces();
            return _random1Race;
        }
    }
    string _random2Race = "";
    public string Random2Race
    {
        get
        {
            if (_random2Race == "") _findRandomRaces();
            return _random2Race;
        }
    }

    #region "Constructors"
    public SavedGameState()
    {
        ClearGameState();
    }

    /// <summary>
    /// ReadGameState runs ClearGameState only after the checksum passes, so on an early failure the
    /// arrays would still be null; clearing here leaves an empty state with IsLoaded false instead.
    /// </summary>
    public SavedGameState(string gameState)
    {
        if (!ReadGameState(gameState)) ClearGameState();
    }

    /// <summary>
    /// Players, Units and Ownables become empty arrays while the stats and script counters become
    /// null; the Add methods can then grow the arrays from zero.
    /// </summary>
    public void ClearGameState()
    {
        _game = new GameInfo();
        _players = new PlayerInfo[0];
        _units = new UnitInfo[0];
        _ownables = new OwnableInfo[0];
        _player1TurnStats = null;
        _player2TurnStats = null;
        _scriptCounters = null;

        _playerIndex = 0;
        _unitIndex = 0;
        _ownableIndex = 0;

        _hashRaces = new Hashtable();
        _hashRaceIndex = new Hashtable();
        _hashStatus = new Hashtable();
        _hashStatusIndex = new Hashtable();
        _isLoaded = false;
    }

    /// <summary>
    /// An unreadable or empty file yields an empty state; otherwise the returned object's IsLoaded
    /// tells whether the checksum and parsing succeeded.
    /// </summary>
    public static SavedGameState LoadGameFromFile(string pathToFile)
    {
        string gameState = GetGameStateStringFromSaveFile(pathToFile);

        if (gameState == null || gameState == "")
        {
            return new SavedGameState();
        }

        SavedGameState state = new SavedGameState(gameState);

        return state;
    }

    /// <summary>
    /// Any exception while opening or reading is swallowed and the empty string is returned, which
    /// LoadGameFromFile treats as no game.
    /// </summary>
    public static string GetGameStateStringFromSaveFile(string pathToFile)
    {
        string gameState = "";
        try
        {
            FileStream fs = File.OpenRead(pathToFile);
            BinaryReader r = new BinaryReader(fs);

            // ReadChars decodes with the reader's default UTF-8 encoding and stops at the end of
            // the stream, so asking for the byte length returns every character even when some
            // take several bytes.
            char[] gameStateChars = r.ReadChars((int)fs.Length);
            for (int i = 0; i < gameStateChars.Length; i++)
                gameState += gameStateChars[i].ToString();

            r.Close();
        }
        catch (Exception ex)
        {
            string x = ex.Message;
        }
        return gameState;
    }


    /// <summary>
    /// Builds the text with GetGameState, which also updates Checksum, then writes it; a failure
    /// while creating or writing the file returns false.
    /// </summary>
    public bool SaveGameToFile(string pathToFile)
    {
        string gameState = GetGameState();

        // Need to see if the directory doesn't exist
        string subDirectory = pathToFile.Substring(0, pathToFile.LastIndexOf("\\"));
        // The directory is the text before the last backslash; backslashes are swapped for the
        // platform separator only when creating it.
        if (!Directory.Exists(subDirectory))
        {
            Directory.CreateDirectory(subDirectory.Replace('\\', Path.DirectorySeparatorChar));
        }

        try
        {
            if (IsBinaryFormat)
            {
                FileStream fs = File.Create(pathToFile);
                BinaryWriter w = new BinaryWriter(fs);

                // Write(char[]) encodes the characters with no length prefix, so the file holds
                // only the text, just as in the StreamWriter branch, and reads back the same way.
                w.Write(gameState.ToCharArray());

                w.Close();
            }
            else
            {
                StreamWriter fs = File.CreateText(pathToFile);

                fs.Write(gameState);

                fs.Close();
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    #endregion

    #region "Readers"

    /// <summary>
    /// Removes surrounding whitespace and every CR before hashing, so the same state saved with
    /// CRLF or LF line ends, or with trailing empty groups, gives the same value. The empty finally
    /// block leaves exceptions from the generator to the caller.
    /// </summary>
    private static uint FormatedCheckSum(string gameState)
    {
        uint checksum = 0;

        try
        {
            string formatted = gameState.Trim().Replace("\r", "");          //Take out CRs
            checksum = Global.ChecksumGenerator.GetCrc32(formatted);
        }
        finally { }

        return checksum;
    }

    /// <summary>
    /// Returns true only when the checksum matches and every group parses; if the checksum test
    /// fails the previous contents are kept, otherwise they are cleared before parsing starts.
    /// </summary>
    public bool ReadGameState(string gameState)
    {
        // Check to make sure this save file has the correct checksum.
        if (gameState.IndexOf("|") > 0)
        {
            // Only the first '|' splits: for "123|1.0,..." the stored value is 123 and the CRC
            // covers everything after the bar. The prefix stays in gameState, so AddGameInfo later
            // sees "123|1.0" as its first field.
            string[] str = gameState.Split(new char[] { '|' }, 2);

            uint checksum = Convert.ToUInt32(str[0]);
            if (checksum != FormatedCheckSum(str[1]))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        // Text with no CR at all, as in a copy with LF line ends, gets CRLF line ends so the
        // delimiters below match.
        if (gameState.IndexOf("\r") < 0)
        {
            gameState = gameState.Replace("\n", _delimLine);
        }

        // Order matters: double CRLFs become '\n' first, then the remaining single CRLFs become
        // '\t', so groups split on '\n' and lines within a group split on '\t'.
        gameState = gameState.Replace(_delimGroup, "\n");
        gameState = gameState.Replace(_delimLine, "\t");

        // Clearing here gives the index counters and lookup tables a fresh start for the Add calls
        // below.
        ClearGameState();

        try
        {
            string[] groupsArray = gameState.Split('\n');

            // Six groups are required; with fewer, the indexing throws and the catch reports a
            // failed load. The stats and script counter groups are optional.
            string GameInfoLine = groupsArray[0];
            string RacesListLine = groupsArray[1];
            string PlayersListLine = groupsArray[2];
            string StatusListLine = groupsArray[3];
            string UnitsListLine = groupsArray[4];
            string OwnablesListLine = groupsArray[5];
            string PlayerTurnStatsLine = null;
            string ScriptCountersLine = null;

            if (groupsArray.Length > 6)
            {
                PlayerTurnStatsLine = groupsArray[6];
            }

            if (groupsArray.Length > 7)
            {
                ScriptCountersLine = groupsArray[7];
            }

            AddGameInfo(GameInfoLine);

            // Races must load before players and units, whose race fields hold indices looked up
            // in _hashRaceIndex; an index not in the table yields a null race.
            _loadRaces(RacesListLine);

            // The array is sized to the count of non-empty lines, and AddPlayer writes into it at
            // _playerIndex without growing it.
            string[] pLinesArray = _stripEmptyValues(PlayersListLine.Split('\t'));
            _players = new PlayerInfo[pLinesArray.Length];
            for (int i = 0; i < pLinesArray.Length; i++)
            {
                string playerLine = pLinesArray[i];
                AddPlayer(playerLine);
            }

            // Status names load before units so _getStatusPair can turn each ability index back
            // into a name.
            _loadStatus(StatusListLine);

            string[] unitsArray = _stripEmptyValues(UnitsListLine.Split('\t'));
            _units = new UnitInfo[unitsArray.Length];
            for (int i = 0; i < unitsArray.Length; i++)
            {
                string unitLine = unitsArray[i];
                AddUnit(unitLine);
            }

            string[] ownablesArray = _stripEmptyValues(OwnablesListLine.Split('\t'));
            _ownables = new OwnableInfo[ownablesArray.Length];
            for (int i = 0; i < ownablesArray.Length; i++)
            {
                string ownableLine = ownablesArray[i];
                AddOwnable(ownableLine);
            }

            if (PlayerTurnStatsLine != null && PlayerTurnStatsLine.Length > 0)
            {
                string[] statsArray = _stripEmptyValues(PlayerTurnStatsLine.Split('\t'));
                int index = 0;

                ArrayList listPlayer1 = new ArrayList();
                ArrayList listPlayer2 = new ArrayList();

                // Each line needs eleven fields or the indexing throws and fails the load; lines
                // whose PlayerNumber is neither 1 nor 2 are dropped.
                for (int i = 0; i < statsArray.Length; i++)
                {
                    string[] lineList = statsArray[i].Split(_delimWord);
                    PlayerStatsForTurn stat;

                    stat = new PlayerStatsForTurn();
                    stat.NumberOfUnits = _stringToInt(lineList[0]);
                    stat.UnitsBuilt = _stringToInt(lineList[1]);
                    stat.UnitsLost = _stringToInt(lineList[2]);
                    stat.ValueOfUnits = _stringToInt(lineList[3]);
                    stat.CitiesOwned = _stringToInt(lineList[4]);
                    stat.MoneyEarned = _stringToInt(lineList[5]);
                    stat.MoneySpent = _stringToInt(lineList[6]);
                    stat.DamageDealt = _stringToInt(lineList[7]);
                    stat.DamageHealed = _stringToInt(lineList[8]);
                    stat.TurnNumber = _stringToInt(lineList[9]);
                    stat.PlayerNumber = _stringToInt(lineList[10]);
                    if (stat.PlayerNumber == 1)
                    {
                        listPlayer1.Add(stat);
                    }
                    else if (stat.PlayerNumber == 2)
                    {
                        listPlayer2.Add(stat);
                    }
                }

                // When the group exists but no line belongs to a player, that player's array is
                // empty rather than null.
                _player1TurnStats = (PlayerStatsForTurn[])listPlayer1.ToArray(typeof(PlayerStatsForTurn));
                _player2TurnStats = (PlayerStatsForTurn[])listPlayer2.ToArray(typeof(PlayerStatsForTurn));
            }

            // Counters are parsed with Convert.ToInt32 rather than _stringToInt, so a non-numeric
            // entry throws and fails the whole load instead of becoming 0.
            if (ScriptCountersLine != null && ScriptCountersLine.Trim().Length > 0)
            {
                string[] lineList = ScriptCountersLine.Split(_delimWord);
                _scriptCounters = new int[lineList.Length];
                for (int i = 0; i < _scriptCounters.Length; i++)
                {
                    _scriptCounters[i] = Convert.ToInt32(lineList[i]);
                }
            }

            _isLoaded = true;
        }
        catch (Exception ex)
        {
            // After a parse error the arrays may be partly filled, but IsLoaded is false.
            string x = ex.Message;
            _isLoaded = false;
        }

        return _isLoaded;
    }

    /// <summary>
    /// Expects at least five comma fields, and the first may carry the checksum prefix:
    /// "123|1.0,Mod:map1,1,5,2" sets Checksum 123, Version "1.0", ModName "Mod", MapFileName
    /// "map1", IsRated true, TurnNumber 5 and PlayerTurn 2.
    /// </summary>
    public int AddGameInfo(string gameLine)
    {
        string[] lineList = gameLine.Split(_delimWord);
        string[] versionModName = _getValuePair(lineList[1]);

        // Maintain backward compatibility
        if (lineList[0].IndexOf("|") < 0)
        {
            Checksum = 0;
            _game.Version = lineList[0];
        }
        else
        {
            string[] checksumAndVersion = lineList[0].Split(new char[] { '|' });
            Checksum = Convert.ToUInt32(checksumAndVersion[0]);
            _game.Version = checksumAndVersion[1];
        }

        _game.ModName = versionModName[0];
        _game.MapFileName = versionModName[1];
        _game.IsRated = _stringToBool(lineList[2]);
        _game.TurnNumber = _stringToInt(lineList[3]);
        _game.PlayerTurn = _stringToInt(lineList[4]);

        return 0;
    }

    public int AddGameInfo(GameInfo game)
    {
        _game = game;
        return 0;
    }
    /// <summary>
    /// Fills the pre-sized _players slot at _playerIndex, so the array must already be allocated.
    /// An eighth field sets TimePlayedMilliseconds and a ninth sets PlayerType. A line with fewer
    /// than seven fields returns 0 without advancing the index, which leaves a default entry at the
    /// end of the array.
    /// </summary>
    public int AddPlayer(string __playerLine)
    {
        string[] lineList = __playerLine.Split(_delimWord);
        int i = _playerIndex;

        if (lineList.Length > 7)
        {
            // Parsed with Global.NumFormatInfo, the same format _getPlayers uses to write it.
            _players[i].TimePlayedMilliseconds = Convert.ToDouble(lineList[7], Global.NumFormatInfo);
            if (lineList.Length > 8) _players[i].PlayerType = Convert.ToInt32(lineList[8]);
        }
        else if (lineList.Length != 7)
        {
            return 0;
        }

        _players[i].Number = _stringToInt(lineList[0]);
        _players[i].Name = lineList[1];
        _players[i].Username = lineList[2];
        _players[i].Role = _stringToInt(lineList[3]);
        _players[i].Race = (string)_hashRaceIndex[_stringToInt(lineList[4])];
        _players[i].Money = _stringToInt(lineList[5]);
        _players[i].TeamColorIndex = _stringToInt(lineList[6]);

        _playerIndex++;

        return i;
    }
    /// <summary>
    /// Grows the array by exactly one slot when the next index is past its end, so each call beyond
    /// the allocated size copies the whole array.
    /// </summary>
    public int AddPlayer(PlayerInfo player)
    {
        int i = _playerIndex;
        if (i == _players.Length)
        {
            PlayerInfo[] newArray = new PlayerInfo[_players.Length + 1];
            for (int ii = 0; ii < _players.Length; ii++)
            {
                newArray[ii] = _players[ii];
            }
            _players = newArray;
        }
        _players[i] = player;

        _playerIndex++;

        return i;
    }
    /// <summary>
    /// Returns the slot index used. An empty effects array is replaced by a one-element array.
    /// Otherwise the first entry whose Ability is null or empty is overwritten in place, and only
    /// when none is free is the effect appended to a copy one slot longer. With effects A and an
    /// empty entry, a new effect lands at index 1; with A and B it lands at index 2.
    /// </summary>
    public int AddUnitStatusEffect(int unitIndex, StatusEffect effect)
    {
        if (_units[unitIndex].StatusEffects.Length == 0)
        {
            _units[unitIndex].StatusEffects = new StatusEffect[] { effect };
            return 0;
        }
        else
        {
            int i = _units[unitIndex].StatusEffects.Length;
            StatusEffect[] newEffectArray = new StatusEffect[i + 1];
            for (int ii = 0; ii < i; ii++)
            {
                StatusEffect lastEffect = _units[unitIndex].StatusEffects[ii];
                if (lastEffect.Ability == null || lastEffect.Ability == "")
                {
                    _units[unitIndex].StatusEffects[ii] = effect;
                    return ii;
                }
                else
                {
                    newEffectArray[ii] = lastEffect;
                }
            }

            _units[unitIndex].StatusEffects = newEffectArray;
            _units[unitIndex].StatusEffects[i] = effect;
            return i;
        }
    }
    /// <summary>
    /// Needs exactly seven fields, otherwise returns 0 without adding; the race and status fields
    /// hold indices, so _loadRaces and _loadStatus must already have run.
    /// </summary>
    public int AddUnit(string unitLine)
    {
        string[] lineList = unitLine.Split(_delimWord);
        if (lineList.Length != 7)
        {
            return 0;
        }

        UnitInfo unit = new UnitInfo();
        unit.Owner = _stringToInt(lineList[0]);
        unit.Race = (string)_hashRaceIndex[_stringToInt(lineList[1])];
        unit.UnitIndex = _stringToInt(lineList[2]);
        unit.Location = _getLocationPair(lineList[3]);
        unit.CurrentHP = _stringToInt(lineList[4]);
        unit.IsSpent = _stringToBool(lineList[5]);

        return AddUnit(unit, _getStatusEffects(lineList[6]));
    }
    /// <summary>
    /// Starts the unit with an empty status effect array.
    /// </summary>
    public int AddUnit(UnitInfo unit)
    {
        return AddUnit(unit, new StatusEffect[] { });
    }
    /// <summary>
    /// The effects array replaces whatever StatusEffects the passed unit held; the units array
    /// grows by one slot when full, as in AddPlayer(PlayerInfo).
    /// </summary>
    public int AddUnit(UnitInfo unit, StatusEffect[] effects)
    {
        int i = _unitIndex;
        if (i == _units.Length)
        {
            UnitInfo[] newArray = new UnitInfo[_units.Length + 1];
            for (int ii = 0; ii < _units.Length; ii++)
            {
                newArray[ii] = _units[ii];
            }
            _units = newArray;
        }
        _units[i] = unit;
        _units[i].StatusEffects = effects;

        _unitIndex++;

        return i;
    }

    /// <summary>
    /// Null or empty terrain text is ignored; anything else goes to _addCityRace.
    /// </summary>
    public void AddCityRace(string terrainType)
    {
        if (terrainType != null && terrainType.Length > 0)
        {
            _addCityRace(terrainType);
        }
    }

    /// <summary>
    /// Takes the text before the last "city" or, failing that, before the last "capitol", matched
    /// case-insensitively. "HumanCity" registers "Human". "City" alone matches at position 0 and
    /// registers nothing, because the prefix would be empty.
    /// </summary>
    private void _addCityRace(string terrainType)
    {
        int i = terrainType.ToLower().LastIndexOf("city");
        string raceName = "";

        if (i > 0)
        {
            raceName = terrainType.Substring(0, i);
        }
        else
        {
            i = terrainType.ToLower().LastIndexOf("capitol");

            if (i > 0)
            {
                raceName = terrainType.Substring(0, i);
            }
        }

        if (raceName != "")
        {
            _addRace(raceName);
        }
    }

    /// <summary>
    /// Needs exactly five fields, otherwise returns 0 without adding; the terrain type stays as
    /// text rather than an index.
    /// </summary>
    public int AddOwnable(string ownableLine)
    {
        string[] lineList = ownableLine.Split(_delimWord);
        if (lineList.Length != 5)
        {
            return 0;
        }

        OwnableInfo ownable = new OwnableInfo();
        ownable.Owner = _stringToInt(lineList[0]);
        ownable.TerrainType = lineList[1];
        ownable.Location = _getLocationPair(lineList[2]);
        ownable.CurrentResistance = _stringToInt(lineList[3]);
        ownable.PlayerInfluencing = _stringToInt(lineList[4]);
        ownable.CityRace = "";

        return AddOwnable(ownable);
    }
    public int AddOwnable(OwnableInfo ownable)
    {
        int i = _ownableIndex;
        if (i == _ownables.Length)
        {
            OwnableInfo[] newArray = new OwnableInfo[_ownables.Length + 1];
            for (int ii = 0; ii < _ownables.Length; ii++)
            {
                newArray[ii] = _ownables[ii];
            }
            _ownables = newArray;
        }
        _ownables[i] = ownable;

        _ownableIndex++;

        return i;
    }

    /// <summary>
    /// Only the first element's PlayerNumber picks which array is replaced, and numbers other than
    /// 1 or 2 are ignored. The clone copies the struct values, so later changes to the caller's
    /// array do not reach this state.
    /// </summary>
    public void AddPlayerStats(PlayerStatsForTurn[] playerStats)
    {
        if (playerStats == null || playerStats.Length == 0) return;

        if (playerStats[0].PlayerNumber == 1)
        {
            _player1TurnStats = (PlayerStatsForTurn[])playerStats.Clone();
        }
        else if (playerStats[0].PlayerNumber == 2)
        {
            _player2TurnStats = (PlayerStatsForTurn[])playerStats.Clone();
        }
    }
    #endregion

    #region "Getters"

    /// <summary>
    /// The race and status lists are built last because _getPlayers and _getUnits call _addRace and
    /// _addStatus, which register names not yet in the tables; built earlier, those lists could
    /// miss names used by players or units.
    /// </summary>
    public string GetGameState()
    {
        string gameLine = _getGameInfo();
        string playersListLine = _getPlayers();
        string unitsListLine = _getUnits();
        string ownablesListLine = _getOwnables();
        string playerTurnStatsLine = _getPlayerStats();
        string scriptCountersLine = _getScriptCounters();

        string racesListLine = _getRaces();
        string statusListLine = _getStatus();

        string checksumSig = "";

        string output = gameLine + _delimGroup +
                   racesListLine + _delimGroup +
                   playersListLine + _delimGroup +
                   statusListLine + _delimGroup +
                   unitsListLine + _delimGroup +
                   ownablesListLine + _delimGroup +
                   playerTurnStatsLine + _delimGroup +
                   scriptCountersLine;

        // Sets Checksum as a side effect; a zero CRC leaves the text without the "checksum|"
        // prefix.
        Checksum = FormatedCheckSum(output);
        if (Checksum != 0)
        {
            checksumSig = Checksum.ToString() + "|";
        }

        return checksumSig + output;
    }

    private string _getGameInfo()
    {
        string line = _game.Version + _delimWord +
                      _makePair(_game.ModName, _game.MapFileName) + _delimWord +
                      _boolToString(_game.IsRated) + _delimWord +
                      _game.TurnNumber.ToString() + _delimWord +
                      _game.PlayerTurn.ToString();
        return line;
    }

    /// <summary>
    /// Writes "name:index" pairs in ascending index order, for example "Human:1,Orc:2", the form
    /// _loadRaces reads back.
    /// </summary>
    private string _getRaces()
    {
        string r = "";
        Array values = Array.CreateInstance(typeof(int), _hashRaceIndex.Count);
        _hashRaceIndex.Keys.CopyTo(values, 0);
        Array.Sort(values);
        for (int i = 0; i < values.Length; i++)
        {
            int idx = (int)values.GetValue(i);
            string raceName = (string)_hashRaceIndex[idx];
            if (r != "") r += _delimWord;
            r += _makePair(raceName, idx);
        }

        return r;
    }

    /// <summary>
    /// Each player's race becomes its index via _addRace, which registers names it has not seen.
    /// All nine fields are written, so reading a file produced here takes the optional-field branch
    /// of AddPlayer.
    /// </summary>
    private string _getPlayers()
    {
        string line = "";
        for (int i = 0; i < _players.Length; i++)
        {
            if (i > 0) line += _delimLine;
            PlayerInfo player = _players[i];
            line += player.Number.ToString() + _delimWord +
                player.Name + _delimWord +
                player.Username + _delimWord +
                player.Role.ToString() + _delimWord +
                _addRace(player.Race).ToString() + _delimWord +
                player.Money.ToString() + _delimWord +
                player.TeamColorIndex.ToString() + _delimWord +
                player.TimePlayedMilliseconds.ToString(Global.NumFormatInfo) + _delimWord +
                player.PlayerType.ToString();
        }
        return line;
    }

    /// <summary>
    /// Pairs are sorted by ability name rather than by index, for example "Haste:2,Poison:1";
    /// _loadStatus does not depend on this order.
    /// </summary>
    private string _getStatus()
    {
        string r = "";
        Array values = Array.CreateInstance(typeof(string), _hashStatus.Count);
        _hashStatus.Keys.CopyTo(values, 0);
        Array.Sort(values);
        for (int i = 0; i < values.Length; i++)
        {
            string strStatus = (string)values.GetValue(i);
            if (r != "") r += _delimWord;
            r += _makePair(strStatus, _hashStatus[strStatus]);
        }
        return r;
    }

    /// <summary>
    /// Splits "index:duration" pairs on ';'. An index missing from _hashStatusIndex gives an effect
    /// with a null Ability, which AddUnitStatusEffect later treats as a free slot.
    /// </summary>
    private StatusEffect[] _getStatusEffects(string effectsLine)
    {
        if (effectsLine == null || effectsLine == "") return new StatusEffect[] { };
        string[] effectsList = effectsLine.Split(_delimPairs);
        StatusEffect[] effects = new StatusEffect[effectsList.Length];
        int ii = 0;
        for (int i = 0; i < effectsList.Length; i++)
        {
            string statusLine = effectsList[i];
            effects[ii] = _getStatusPair(statusLine);
            ii++;
        }
        return effects;
    }

    /// <summary>
    /// Each ability becomes its index via _addStatus, so new names are numbered as they are
    /// written; Poison at 1 with duration 3 and Haste at 2 with duration 1 give "1:3;2:1".
    /// </summary>
    private string _getStatusEffects(StatusEffect[] effects)
    {
        string line = "";
        for (int i = 0; i < effects.Length; i++)
        {
            if (i > 0) line += _delimPairs;
            StatusEffect effect = effects[i];
            line += _makePair(_addStatus(effect.Ability), effect.Duration);
        }
        return line;
    }

    private string _getUnits()
    {
        string line = "";
        for (int i = 0; i < _units.Length; i++)
        {
            if (i > 0) line += _delimLine;
            UnitInfo unit = _units[i];
            line += unit.Owner.ToString() + _delimWord +
                _addRace(unit.Race).ToString() + _delimWord +
                unit.UnitIndex.ToString() + _delimWord +
                _makePair(unit.Location.X, unit.Location.Y) + _delimWord +
                unit.CurrentHP.ToString() + _delimWord +
                _boolToString(unit.IsSpent) + _delimWord +
                _getStatusEffects(unit.StatusEffects);
        }
        return line;
    }

    private string _getOwnables()
    {
        string line = "";
        for (int i = 0; i < _ownables.Length; i++)
        {
            if (i > 0) line += _delimLine;
            OwnableInfo ownable = _ownables[i];
            line += ownable.Owner.ToString() + _delimWord +
                ownable.TerrainType + _delimWord +
                _makePair(ownable.Location.X, ownable.Location.Y) + _delimWord +
                ownable.CurrentResistance.ToString() + _delimWord +
                ownable.PlayerInfluencing.ToString();
        }
        return line;
    }

    /// <summary>
    /// Player 1's rows come before player 2's in one group. Each row ends with its PlayerNumber,
    /// which is how ReadGameState separates them again. A null array is skipped, and if both are
    /// null the group is empty.
    /// </summary>
    private string _getPlayerStats()
    {
        string line = "";
        for (int ii = 1; ii <= 2; ii++)
        {
            PlayerStatsForTurn[] stats = null;
            if (ii == 1)
            {
                stats = _player1TurnStats;
            }
            else
            {
                stats = _player2TurnStats;
            }
            if (stats == null) continue;

            if (line != "") line += _delimLine;
            for (int i = 0; i < stats.Length; i++)
            {
                if (i > 0) line += _delimLine;
                line += stats[i].NumberOfUnits.ToString() + _delimWord +
                    stats[i].UnitsBuilt.ToString() + _delimWord +
                    stats[i].UnitsLost.ToString() + _delimWord +
                    stats[i].ValueOfUnits.ToString() + _delimWord +
                    stats[i].CitiesOwned.ToString() + _delimWord +
                    stats[i].MoneyEarned.ToString() + _delimWord +
                    stats[i].MoneySpent.ToString() + _delimWord +
                    stats[i].DamageDealt.ToString() + _delimWord +
                    stats[i].DamageHealed.ToString() + _delimWord +
                    stats[i].TurnNumber.ToString() + _delimWord +
                    stats[i].PlayerNumber.ToString();
            }
        }
        return line;
    }

    /// <summary>
    /// Null counters give an empty group, which ReadGameState then leaves as null.
    /// </summary>
    private string _getScriptCounters()
    {
        if (_scriptCounters == null) return "";
        string line = "";
        for (int i = 0; i < _scriptCounters.Length; i++)
        {
            if (i > 0) line += _delimWord;
            line += _scriptCounters[i].ToString();
        }

        return line;
    }
    #endregion


    #region "Helpers"
    /// <summary>
    /// Parses with Global.NumFormatInfo and turns any failure, including empty or null text, into
    /// 0, so a bad number never stops a load.
    /// </summary>
    private static int _stringToInt(string sValue)
    {
        try
        {
            return Int32.Parse(sValue, Global.NumFormatInfo);
        }
        catch
        {
            return 0;
        }
    }

    private static string _boolToString(bool bValue)
    {
        if (bValue)
        {
            return "1";
        }
        else
        {
            return "0";
        }
    }

    /// <summary>
    /// Only "" and "0" are false; any other text, even "false", reads as true.
    /// </summary>
    private static bool _stringToBool(string bValue)
    {
        if (bValue == "" || bValue == "0")
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    private static string _makePair(object lVal, object rVal)
    {
        return lVal.ToString() + _delimPair + rVal.ToString();
    }

    /// <summary>
    /// Splits on the first ':' only and returns the left side as a string and the right side as an
    /// int; text with no ':' throws when s[1] is read.
    /// </summary>
    private static object[] _getKeyValPair(string pair)
    {
        string[] s = pair.Split(new char[] { _delimPair }, 2);
        return new object[] { s[0], _stringToInt(s[1]) };
    }

    private static string[] _getValuePair(string pair)
    {
        string[] s = pair.Split(new char[] { _delimPair }, 2);
        return new string[] { s[0], s[1] };
    }

    private static Location _getLocationPair(string pair)
    {
        string[] s = pair.Split(new char[] { _delimPair }, 2);
        return new Location() { X = _stringToInt(s[0]), Y = _stringToInt(s[1]) };
    }

    /// <summary>
    /// Two passes (one to count, one to copy) drop nulls and empty strings while keeping order, so
    /// { "a", "", "b" } becomes { "a", "b" }.
    /// </summary>
    private static string[] _stripEmptyValues(string[] list)
    {
        int count = 0;
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] != null && list[i] != "")
            {
                count += 1;
            }
        }

        string[] newList = new string[count];

        count = 0;
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] != null && list[i] != "")
            {
                newList[count] = list[i];
                count += 1;
            }
        }
        return newList;
    }

    private StatusEffect _getStatusPair(string pair)
    {
        string[] s = pair.Split(new char[] { _delimPair }, 2);
        return new StatusEffect() { Ability = (string)_hashStatusIndex[_stringToInt(s[0])], Duration = _stringToInt(s[1]) };
    }

    /// <summary>
    /// Hashtable.Add throws on a repeated name or index, which the catch in ReadGameState turns
    /// into a failed load; _loadStatus behaves the same way.
    /// </summary>
    private void _loadRaces(string raceLine)
    {
        if (raceLine == null || raceLine == "") return;

        string[] racesList = raceLine.Split(_delimWord);
        for (int i = 0; i < racesList.Length; i++)
        {
            string racePair = racesList[i];
            if (racePair != "")
            {
                object[] race = _getKeyValPair(racePair);

                _hashRaces.Add((string)race[0], (int)race[1]);
                _hashRaceIndex.Add((int)race[1], (string)race[0]);
            }
        }
    }

    private void _loadStatus(string statusLine)
    {
        if (statusLine == null || statusLine == "") return;

        string[] statusList = statusLine.Split(_delimWord);
        for (int i = 0; i < statusList.Length; i++)
        {
            string statusPair = statusList[i];
            if (statusPair != "")
            {
                object[] status = _getKeyValPair(statusPair);

                _hashStatus.Add((string)status[0], (int)status[1]);
                _hashStatusIndex.Add((int)status[1], (string)status[0]);
            }
        }
    }
    /// <summary>
    /// Returns the index of a name, adding it with Count + 1 when it is new, so names added to an
    /// empty table are numbered 1, 2, 3 in order of first use; both directions of the table are
    /// updated.
    /// </summary>
    private int _addRace(string raceID)
    {
        if (_hashRaces.ContainsKey(raceID))
        {
            return (int)_hashRaces[raceID];
        }
        else
        {
            _hashRaces.Add(raceID, _hashRaces.Count + 1);
            _hashRaceIndex.Add(_hashRaces.Count, raceID);
            return _hashRaces.Count;
        }
    }

    /// <summary>
    /// Numbers a new name the same way as _addRace but updates only the name-to-index table.
    /// </summary>
    private int _addStatus(string statusID)
    {
        if (_hashStatus.ContainsKey(statusID))
        {
            return (int)_hashStatus[statusID];
        }
        else
        {
            _hashStatus.Add(statusID, _hashStatus.Count + 1);
            return _hashStatus.Count;
        }
    }

    /// <summary>
    /// Uses the players numbered 1 and 2 and picks the first two races, in index order, that
    /// neither of them uses. With races Human:1, Orc:2, Elf:3 and Dwarf:4 and players on Human and
    /// Elf, the results are Orc and Dwarf. A slot left with no spare race falls back to that
    /// player's own race.
    /// </summary>
    private void _findRandomRaces()
    {
        PlayerInfo p1 = new PlayerInfo();
        PlayerInfo p2 = new PlayerInfo();
        for (int i = 0; i < Players.Length; i++)
        {
            PlayerInfo player = Players[i];
            if (player.Number == 1)
            {
                p1 = player;
            }
            else if (player.Number == 2)
            {
                p2 = player;
            }
        }

        for (int i = 0; i < Races.Length; i++)
        {
            string raceName = Races[i];
            if (raceName != p1.Race && raceName != p2.Race)
            {
                if (_random1Race == "")
                {
                    _random1Race = raceName;
                }
                else if (_random2Race == "")
                {
                    _random2Race = raceName;
                }
                else
                {
                    break;
                }
            }
        }

        if (_random1Race == "") _random1Race = p1.Race;
        if (_random2Race == "") _random2Race = p2.Race;
    }

    /// <summary>
    /// Only a path containing a backslash is reduced: "maps\valley.map" gives "valley", while
    /// "valley.map" is returned unchanged. A dot at position 0 of the file name is kept, so
    /// "maps\.map" gives ".map".
    /// </summary>
    public static string NameOfFile(string filePath)
    {
        string strOut = filePath;
        int j = strOut.LastIndexOf("\\");
        if (j >= 0)
        {
            // return the file name not direcotry
            strOut = strOut.Substring(j + 1);

            // Strip out the extension
            j = strOut.LastIndexOf(".");
            if (j > 0)
            {
                strOut = strOut.Substring(0, j);
            }
        }

        return strOut;
    }

    /// <summary>
    /// Returns the first entry whose Filename, reduced by NameOfFile, equals mapFileName, or null
    /// when none does.
    /// </summary>
    public static MapInfo GetMapName(MapInfo[] maps, string mapFileName)
    {
        foreach (MapInfo map in maps)
        {
            if (NameOfFile(map.Filename) == mapFileName)
            {
                return map;
            }
        }

        return null;
    }

    #endregion

}
