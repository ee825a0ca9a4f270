/*
 * Loads race definitions from an XML data file into two static tables keyed by ID: one holds all
 * races and the other only playable ones. It then answers queries against those tables.
 * InitializeRaces must run before the other static methods, since they all read the tables. List
 * builders place each entry by its race's Order value. Random selection skips races already taken,
 * and each race can gather and cost-sort the unit types that refer to it.
 */
using System;
using System.Collections;
using System.Xml;

public class Race {
  public static Hashtable Races;
  public static Hashtable PlayableRaces;
  private const string _raceFile = "races.xml";

  /// <summary>
  /// Collects playable races whose ID matches no entry in races, keeping only demo races when
  /// limitToDemo is set, then picks one uniformly with Global.Random. An empty races array skips
  /// the inner loop, so every playable race qualifies.
  /// </summary>
  public static Race ChooseRandomRaceNotInList(Race[] races, bool limitToDemo) {
    Race randomRace = null;
    ArrayList availableRaces = new ArrayList();
    bool found = false;

    foreach (Race race in PlayableRaces.Values) {
      found = false;
      for (int i = 0; i <= races.GetUpperBound(0); i++) {
        if (races[i].ID == race.ID) {
          found = true;
          break;
        }
      }
      if (found) continue;

      if (limitToDemo && !race._demo) continue;

      availableRaces.Add(race);
    }
    int count = availableRaces.Count;
    int randomNum = 0;
    // With no candidates, the first demo race in table enumeration order is returned, or null when
    // no playable race is a demo race.
    if (count == 0) {
      //we didn't find any races - ignore the players races
      //and just return the first demo race
      foreach (Race race in PlayableRaces.Values) {
        if (race.Demo) return race;
      }
    } else {
      randomNum = Global.Random.Next(count);
      randomRace = (Race)availableRaces[randomNum];
    }

    return randomRace;
  }

  /// <summary>
  /// These locals live outside the element loop, so a Race element missing an attribute inherits
  /// the value read for the previous element, or the initial default for the first one.
  /// </summary>
  public static void InitializeRaces() {
    string name = "";
    int level = 0;
    string description = "";
    string id = "";
    int numUnits = 0;
    int order = 0;
    bool demo = true;
    bool playable = true;

    Races = new Hashtable();
    PlayableRaces = new Hashtable();

    XmlTextReader newReader = new XmlTextReader(Global.GetWadItem(Global.PathToData + _raceFile));

    while (newReader.Read()) {
      if (newReader.NodeType == XmlNodeType.Element && newReader.Name == "Race") {
        while (newReader.MoveToNextAttribute()) {
          switch (newReader.Name) {
          case "Name":
            name = newReader.Value;
            break;
          case "Level":
            level = Int32.Parse(newReader.Value, Global.NumFormatInfo);
            break;
          case "ID":
            id = newReader.Value;
            break;
          case "Order":
            order = Int32.Parse(newReader.Value, Global.NumFormatInfo);
            break;
          case "NumberOfUnits":
            numUnits = Int32.Parse(newReader.Value, Global.NumFormatInfo);
            break;
          case "Description":
            description = newReader.Value;
            break;
          case "Demo":
            demo = Boolean.Parse(newReader.Value);
            break;
          case "Playable":
            playable = Boolean.Parse(newReader.Value);
            break;
          }
        }
        if (playable) {
          PlayableRaces.Add(id, new Race(name, level, description, id, numUnits, order, demo, playable));
        }
        // Playable races get a separate Race object from the one stored here, so the two tables
        // never share an instance for the same ID. A repeated ID makes Hashtable.Add throw.
        Races.Add(id, new Race(name, level, description, id, numUnits, order, demo, playable));
      }
    }
  }
  public static string[] GetAllRaceIDList(bool includeRandom) {
    int num = Races.Count;
    if (includeRandom) {
      num++;
    }
    string[] idList = new string[num];

    foreach (Race r in Races.Values) {
      // Order is used as the array index, so orders must be distinct and lie in 0..Races.Count-1.
      // With three races and includeRandom, the array has four slots and slot 3 holds Random.
      idList[r.Order] = r.ID;
    }
    if (includeRandom) {
      idList[num - 1] = "Random";
    }
    return idList;
  }
  public static string[] GetPlayableRaceNameList(bool includeRandom, bool limitToDemo) {
    return GetPlayableRaceNameList(includeRandom, limitToDemo, -1);
  }
  public static string[] GetPlayableRaceNameList(bool includeRandom, bool limitToDemo, int gameLevel) {
    int num = PlayableRaces.Count;
    int num2 = 0;
    Race r;
    foreach (Race race in PlayableRaces.Values) {
      // A negative gameLevel turns off the level filter. With gameLevel 2, a level-3 race is left
      // out.
      if (gameLevel >= 0 && race.Level > gameLevel) continue;

      if (race._demo || !limitToDemo) num2++;
    }

    if (includeRandom) {
      num2++;
    }

    string[] nameList = new string[num];
    string[] specificNameList = new string[num2];

    foreach (Race race in PlayableRaces.Values) {
      // Only playable races fill nameList, so their orders must cover 0..PlayableRaces.Count-1.
      nameList[race.Order] = race.Name;
    }
    int current = 0;
    for (int i = 0; i < nameList.Length; i++) {
      // Each name is resolved back through Races by case-insensitive name, so the output keeps
      // Order sequence after filtering. Random then takes the final slot reserved by the extra
      // count.
      r = (Race)Races[GetRaceFromName(nameList[i]).ID];
      if (gameLevel < 0 || r.Level <= gameLevel) {
        if (r._demo || !limitToDemo) {
          specificNameList[current] = nameList[i];
          current++;
        }
      }
    }
    if (includeRandom) {
      specificNameList[num2 - 1] = "Random";
    }

    return specificNameList;
  }
  /// <summary>
  /// Linear, case-insensitive search over all races, not only playable ones. It returns the first
  /// match in enumeration order, or null.
  /// </summary>
  public static Race GetRaceFromName(string name) {
    foreach (Race race in Races.Values) {
      if (race._name.ToLower() == name.ToLower()) {
        return race;
      }
    }
    return null;
  }
  public static Race GetRaceFromID(string id) {
    foreach (Race race in Races.Values) {
      if (race._raceID.ToLower() == id.ToLower()) {
        return race;
      }
    }
    return null;
  }
  public string Name { get { return _name; } }
  public int Level { get { return _level; } }
  public string ID { get { return _raceID; } }
  public string Description { get { return _description; } }
  public int NumberOfUnits { get { return _numberOfUnits; } }
  public int Order { get { return _order; } }
  public bool Demo { get { return _demo; } }
  public bool Playable { get { return _playable; } }

  private string _name = "";
  private int _level = 0;
  private string _description = "";
  private string _raceID = "";
  private int _numberOfUnits = 0;
  private int _order = 0;
  private bool _demo = true;
  private bool _playable = true;

  public Race(string name, int level, string description, string raceID, int numberOfUnits,
              int order, bool demo, bool playable) {
    _name = name;
    _level = level;
    _description = description;
    _raceID = raceID;
    _numberOfUnits = numberOfUnits;
    _order = order;
    _demo = demo;
    _playable = playable;
  }
  /// <summary>
  /// The array is sized by NumberOfUnits, so that count must equal the number of unit types whose
  /// Race is this exact instance. Race defines no == operator, so the test compares references.
  /// </summary>
  public UnitType[] GetUnitTypesOfRace() {
    UnitType temp;
    UnitType[] races = new UnitType[_numberOfUnits];
    int current = 0;
    foreach (string name in UnitType.UnitTypes.Keys) {
      temp = (UnitType)UnitType.UnitTypes[name];
      if (temp.Race == this) {
        races[current] = temp;
        current++;
      }
    }
    // Each pass i swaps in any later, cheaper unit, leaving the minimum at i: costs 5,3,4 become
    // 3,5,4 and then 3,4,5. Equal costs are not swapped.
    for (int i = 0; i < races.GetUpperBound(0); i++) {
      for (int j = i; j <= races.GetUpperBound(0); j++) {
        if (races[i].Cost > races[j].Cost) {
          temp = races[i];
          races[i] = races[j];
          races[j] = temp;
        }
      }
    }
    return races;
  }
}
