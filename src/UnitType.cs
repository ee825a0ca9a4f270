/*
 * Loads unit type definitions from an XML data file into a static table keyed by name, and holds
 * each type's stats, image crop rectangles and click hitboxes. InitializeUnitTypes reads the
 * attributes of each UnitType element, resolves ability names through Ability.Abilities and the
 * race ID through Race.Races, then builds an instance with the constructor and stores it in
 * UnitTypes. Instances expose their values only through getters. GetExpansionEfficiency scores a
 * type using its stats, the race's city terrain entry and the ability-component queries at the end
 * of the class.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;

public class UnitType {
    // Member variable declarations
    private string _name = "";
    private Race _race = null;
    private int _cost = 0;
    private int _maxMovement = 0;
    private int _maxHP = 0;
    private int _skill = 0;
    private int _armor = 0;
    private int _influence = 0;
    private int _unitImageNum = 0;
    /// <summary>
    /// Starts as an empty array, so the loops over Abilities with GetUpperBound(0) (which is -1
    /// here) run zero times and report no component.
    /// </summary>
    private Ability[] _abilities = new Ability[0];
    private string _description = "";
    private Rectangle _face1CropRectangle;
    private int _leftSideOfSpeechForPose1 = 0;
    private Rectangle _face2CropRectangle;
    private int _leftSideOfSpeechForPose2 = 0;
    private Rectangle _hitbox1;
    private Rectangle _hitbox2;
    /// <summary>
    /// Stays null until InitializeUnitTypes runs, and each call to it replaces the table. Keys are
    /// unit type names and values are UnitType instances.
    /// </summary>
    public static Hashtable UnitTypes = null;
    public static int FullUnitImageWidth = 400;
    public static int FullUnitImageHeight = 600;
    public static int TileUnitImageWidth = 40;
    public static int TileUnitImageHeight = 40;
    public static int NumberOfFramesPerUnit = 2;
    public static double _tempval = 0.0;
    private const string _unitTypesFile = "unitTypes.xml";
    /// <summary>
    /// Read in the unit types from the specified xml file.
    /// </summary>
    public static void InitializeUnitTypes() {
        string name = "";
        string raceID = "";
        int cost = 0;
        int maxMovement = 0;
        int maxHP = 0;
        int skill = 0;
        int armor = 0;
        int influence = 0;
        int unitImageNum = 0;
        string delimitedAbilities = "";
        string[] individualAbilities;
        Ability[] abilities = new Ability[0];
        string description = "";
        string[] dimensions;
        Rectangle face1CropRectangle = new Rectangle(0, 0, 0, 0);
        Rectangle face2CropRectangle = new Rectangle(0, 0, 0, 0);
        int leftSideOfSpeechForPose1 = 0;
        int leftSideOfSpeechForPose2 = 0;
        string hitbox1Definition;
        string[] definitionValues;
        Rectangle hitbox1 = new Rectangle(0, 0, 0, 0);
        Rectangle hitbox2 = new Rectangle(0, 0, 0, 0);
        double efficiency = 0;

        // Filled in document order, so a later lookup by name finds whatever the XML file defined.
        UnitTypes = new Hashtable();

        XmlTextReader textReader;

        // Load the unit types file
        textReader = new XmlTextReader(Global.GetWadItem(Global.PathToData + _unitTypesFile));

        // Walks every node in the file; only UnitType elements are used, and they are read from
        // their attributes, so child nodes are skipped. The locals above are not reset per
        // element, so an attribute missing from one element keeps the value read for the previous
        // element.
        while (textReader.Read()) {
            if (textReader.NodeType == XmlNodeType.Element
                && textReader.Name.Equals("UnitType")) {
                // Attribute names not listed in the switch are ignored, and attribute order in the
                // element does not matter.
                while (textReader.MoveToNextAttribute()) {
                    switch (textReader.Name) {
                        case "Name":
                            name = textReader.Value;
                            break;
                        case "Race":
                            raceID = textReader.Value;
                            break;
                        case "Cost":
                            // Numbers are parsed with Global.NumFormatInfo; a value that is not an
                            // integer throws FormatException out of InitializeUnitTypes.
                            cost = int.Parse(textReader.Value, Global.NumFormatInfo);
                            break;
                        case "MaxMovement":
                            maxMovement = int.Parse(textReader.Value, Global.NumFormatInfo);
                            break;
                        case "MaxHP":
                            maxHP = int.Parse(textReader.Value, Global.NumFormatInfo);
                            break;
                        case "Skill":
                            skill = int.Parse(textReader.Value, Global.NumFormatInfo);
                            break;
                        case "UnitImageNum":
                            unitImageNum = int.Parse(textReader.Value, Global.NumFormatInfo);
                            break;
                        case "Armor":
                            armor = int.Parse(textReader.Value, Global.NumFormatInfo);
                            break;
                        case "Influence":
                            influence = int.Parse(textReader.Value, Global.NumFormatInfo);
                            break;
                        case "Abilities":
                            delimitedAbilities = textReader.Value;
                            // Abilities is a ';'-separated list of ability names looked up in
                            // Ability.Abilities, so that table has to be loaded before this method
                            // runs.
                            individualAbilities = delimitedAbilities.Split(';');
                            ArrayList loadedAbilities = new ArrayList();
                            for (int k = 0; k <= individualAbilities.GetUpperBound(0); k++) {
                                // Names are split on ';' and trimmed. A name not in
                                // Ability.Abilities is skipped.
                                Ability loadedAbility = (Ability)Ability.Abilities[individualAbilities[k].Trim()];
                                if (loadedAbility != null) {
                                    loadedAbilities.Add(loadedAbility);
                                }
                            }
                            // Gives a typed array in the order the names were listed, or an empty
                            // array when none resolved.
                            abilities = (Ability[])loadedAbilities.ToArray(typeof(Ability));
                            break;
                        case "Description":
                            description = textReader.Value;
                            break;
                        case "Face1":
                            delimitedAbilities = textReader.Value;
                            dimensions = delimitedAbilities.Split(',');
                            // Face1 needs at least five comma-separated integers: x, y, width,
                            // height of the crop, then the left x of the speech area. For example
                            // "10,20,100,120,300" gives Rectangle(10,20,100,120) and 300; fewer
                            // values throw IndexOutOfRangeException.
                            face1CropRectangle = new Rectangle(int.Parse(dimensions[0], Global.NumFormatInfo),
                                int.Parse(dimensions[1], Global.NumFormatInfo),
                                int.Parse(dimensions[2], Global.NumFormatInfo),
                                int.Parse(dimensions[3], Global.NumFormatInfo));
                            leftSideOfSpeechForPose1 = int.Parse(dimensions[4], Global.NumFormatInfo);
                            break;
                        case "Face2":
                            delimitedAbilities = textReader.Value;
                            dimensions = delimitedAbilities.Split(',');
                            // Same five-value layout as Face1, for the second pose.
                            face2CropRectangle = new Rectangle(int.Parse(dimensions[0], Global.NumFormatInfo),
                                int.Parse(dimensions[1], Global.NumFormatInfo),
                                int.Parse(dimensions[2], Global.NumFormatInfo),
                                int.Parse(dimensions[3], Global.NumFormatInfo));
                            leftSideOfSpeechForPose2 = int.Parse(dimensions[4], Global.NumFormatInfo);
                            break;
                        case "HitBox1":
                            hitbox1Definition = textReader.Value;
                            definitionValues = hitbox1Definition.Split(',');
                            // A hitbox is four comma-separated integers: x, y, width, height.
                            hitbox1 = new Rectangle(int.Parse(definitionValues[0], Global.NumFormatInfo),
                                int.Parse(definitionValues[1], Global.NumFormatInfo),
                                int.Parse(definitionValues[2], Global.NumFormatInfo),
                                int.Parse(definitionValues[3], Global.NumFormatInfo));
                            break;
                        case "HitBox2":
                            hitbox1Definition = textReader.Value;
                            definitionValues = hitbox1Definition.Split(',');
                            // Same four-value layout as HitBox1, for the second pose.
                            hitbox2 = new Rectangle(int.Parse(definitionValues[0], Global.NumFormatInfo),
                                int.Parse(definitionValues[1], Global.NumFormatInfo),
                                int.Parse(definitionValues[2], Global.NumFormatInfo),
                                int.Parse(definitionValues[3], Global.NumFormatInfo));
                            break;
                    }
                }

                // Hashtable.Add throws ArgumentException if two UnitType elements share a name.
                UnitTypes.Add(name, new UnitType(name, raceID, cost, maxMovement, maxHP,
                    skill, armor, influence, unitImageNum, abilities, description,
                    face1CropRectangle, leftSideOfSpeechForPose1,
                    face2CropRectangle, leftSideOfSpeechForPose2,
                    hitbox1, hitbox2));
                if (((Race)Race.Races[raceID]).Playable) {
                    efficiency = ((UnitType)UnitTypes[name]).GetExpansionEfficiency(0);
                    System.Threading.Thread.Sleep(0);
                    efficiency = efficiency + 1;
                }
            }
        }

        // Runs only when the read loop finishes; an exception from a parse above leaves the method
        // before reaching it.
        textReader.Close();
    } // InitializeUnitTypes

    #region Property accessor methods
    public string Name {
        get {
            return _name;
        }
    }

    public Race Race {
        get {
            return _race;
        }
    }

    public int Cost {
        get {
            return _cost;
        }
    }

    public int MaxMovement {
        get {
            return _maxMovement;
        }
    }

    public int MaxHP {
        get {
            return _maxHP;
        }
    }

    public int Skill {
        get {
            return _skill;
        }
    }

    public int Armor {
        get {
            return _armor;
        }
    }

    public int Influence {
        get {
            return _influence;
        }
    }

    public int UnitImageNum {
        get {
            return _unitImageNum;
        }
    }

    public Ability[] Abilities {
        get {
            return _abilities;
        }
    }

    public string Description {
        get {
            return _description;
        }
    }

    public Rectangle Face1CropRectangle {
        get {
            return _face1CropRectangle;
        }
    }

    public int LeftSideOfSpeechForPose1 {
        get {
            return _leftSideOfSpeechForPose1;
        }
    }

    public Rectangle Face2CropRectangle {
        get {
            return _face2CropRectangle;
        }
    }

    public int LeftSideOfSpeechForPose2 {
        get {
            return _leftSideOfSpeechForPose2;
        }
    }

    public Rectangle HitBox1 {
        get {
            return _hitbox1;
        }
    }

    public Rectangle HitBox2 {
        get {
            return _hitbox2;
        }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Copies every argument into its field and resolves the race from Race.Races by ID, so races
    /// must be loaded before any unit type is built. The Abilities array is stored as passed in,
    /// not copied.
    /// </summary>
    public UnitType(string Name,
        string RaceID, // ID of the race this unit belongs to
        int Cost, // cost to place on map
        int MaxMovement, // what it says
        int MaxHP,
        int Skill, // skill of actions like attack
        int Armor, // when attacked, armor helps protect the unit
        int Influence, // how far will the unit have any effect
        int UnitImageNum, // what unit image to use
        Ability[] Abilities, // the special abilities
        string Description, // when you hover over the unit, show this
        Rectangle face1CropRectangle,
        int leftSideOfSpeechForPose1,
        Rectangle face2CropRectangle,
        int leftSideOfSpeechForPose2, // what's the left x of the dialog window that it fits in
        Rectangle hitbox1, // the rectangle that the mouse can click on to select the unit with the left mouse button
        Rectangle hitbox2) // the pose 2 rectangle that the mouse can click on to select the unit
    {
        _name = Name;
        // The Hashtable indexer gives null for an ID it does not hold, so an unknown race ID
        // leaves Race null.
        _race = (Race)Race.Races[RaceID];
        _cost = Cost;
        _maxMovement = MaxMovement;
        _maxHP = MaxHP;
        _skill = Skill;
        _armor = Armor;
        _influence = Influence;
        _unitImageNum = UnitImageNum;
        _abilities = Abilities;
        _description = Description;
        _face1CropRectangle = face1CropRectangle;
        _leftSideOfSpeechForPose1 = leftSideOfSpeechForPose1;
        _face2CropRectangle = face2CropRectangle;
        _leftSideOfSpeechForPose2 = leftSideOfSpeechForPose2;
        _hitbox1 = hitbox1;
        _hitbox2 = hitbox2;
    }
    #endregion

    /// <summary>
    /// Assuming that I'm not at the max number of allowed units, should I put this unit on the map?
    /// Return a number indicating how efficient this addition of this unit type to the sector would be.
    /// </summary>
    /// <param name="startingMoney">Money I'm starting with.</param>
    /// <returns>A number that says how efficient this addition is. The lowest possible value is
    /// 0, which means to never do this. 1 means "only use this if you have to," and bigger numbers
    /// are better.</returns>
    public double GetExpansionEfficiency(int startingMoney) {
        double e = 0; // Use 0 to mean never do this.
        // Income and resistance come from the terrain entry keyed by the race ID plus "City"; if
        // that key is absent the cast yields null and reading Income throws
        // NullReferenceException.
        int moneyPerCity = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[Race.ID + "City"]).Income;
        int resistance = ((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[Race.ID + "City"]).Resistance;
        // Turns of one city's income needed to pay the cost, rounded up and never below 1. For
        // example cost 15 and income 10 gives ceil(1.5) = 2, and a cost of 0 still gives 1, which
        // keeps the division further down from dividing by zero.
        int numberOfTurnsToRecuperateCost = Math.Max(1, (int)Math.Ceiling((float)_cost / (float)moneyPerCity));
        // Share of the income over those turns that the cost does not use. With cost 15, income 10
        // and 2 turns this is (20 - 15) / 20 = 0.25.
        float fractionOfLastTurnSpentOnUnitCreation = ((float)numberOfTurnsToRecuperateCost * (float)moneyPerCity - _cost) / ((float)numberOfTurnsToRecuperateCost * (float)moneyPerCity);
        int defendableCost = _cost;
        int expansionTurns = 0;
        // Don't use this if the cost is more than two cities
        if (_cost > moneyPerCity * 2)
            return 0;
        // Each income ability subtracts its first parameter from the cost; UnownedTerrainIncome
        // scales it by Influence.
        if (HasAbilityComponent("OwnedTerrainFlatIncome")) {
            defendableCost -= int.Parse(GetParameterForAbilityComponent("OwnedTerrainFlatIncome", 1));
        }
        if (HasAbilityComponent("UnownedTerrainIncome")) {
            defendableCost -= int.Parse(GetParameterForAbilityComponent("UnownedTerrainIncome", 1)) * Influence;
        }
        // Float division, so an Influence of 0 gives infinity rather than an exception.
        double testVal = ((float)resistance / (float)Influence);
        // Integer division truncates. Tracing cost 15, income 10, resistance 4, Influence 2,
        // MaxMovement 3 and no abilities: 15 / 2 = 7, then (int)(7 * (1 - 0.125)) = 6, testVal
        // goes 2, 2.4, 3.0, then 3.0 + 1 + 1 = 5.0, and e = 5.0 + 2 = 7.
        expansionTurns = defendableCost / numberOfTurnsToRecuperateCost;
        expansionTurns = (int)(expansionTurns * (1 - fractionOfLastTurnSpentOnUnitCreation / 2));
        testVal = testVal + Math.Pow(testVal, 2) * 0.1f;
        testVal = testVal + (expansionTurns / (float)moneyPerCity);
        // Movement below 5 raises the score and movement above 5 lowers it by half a point per
        // step.
        testVal = testVal + 1 + (5 - MaxMovement) / 2.0f;
        if (HasAbilityComponent("ReduceTerrainCost")) {
            testVal = testVal - int.Parse(GetParameterForAbilityComponent("ReduceTerrainCost", 1)) / 2.0f;
        }
        if (HasAbilityComponent("FlatTerrainCost")) {
            testVal = testVal - 1.5 + int.Parse(GetParameterForAbilityComponent("FlatTerrainCost", 1));
        }
        // Adds the whole number of payback turns to the score.
        e = testVal + numberOfTurnsToRecuperateCost;
        return e;
    } // GetExpansionEfficiency

    /// <summary>
    /// Returns true at the first ability that has a component with this root name; an empty
    /// Abilities array gives false.
    /// </summary>
    public bool HasAbilityComponent(string abilityComponentRootName) {
        // Abilities is never null after construction from the loader, and it holds no null entries.
        for (int i = 0; i <= Abilities.GetUpperBound(0); i++) {
            if (Abilities[i].HasAbilityComponent(abilityComponentRootName)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Like HasAbilityComponent, but the component must also carry the given first parameter.
    /// </summary>
    public bool HasAbilityComponentWith1Parameter(string abilityComponentRootName, string parameter1) {
        for (int i = 0; i <= Abilities.GetUpperBound(0); i++) {
            if (Abilities[i].HasAbilityComponentWith1Parameter(abilityComponentRootName, parameter1)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The first ability, in array order, that has the component supplies the parameter; when none
    /// has it the result is an empty string. Callers above check HasAbilityComponent first, so the
    /// int.Parse calls get the value found by this same search.
    /// </summary>
    public string GetParameterForAbilityComponent(string abilityComponentRootName, int parameterIndex) {
        for (int i = 0; i <= Abilities.GetUpperBound(0); i++) {
            if (Abilities[i].HasAbilityComponent(abilityComponentRootName)) {
                return Abilities[i].GetParameterForAbilityComponent(abilityComponentRootName, parameterIndex);
            }
        }
        return "";
    }

    /// <summary>
    /// Matches the same way as HasAbilityComponentWith1Parameter and takes the parameter from the
    /// first matching ability, or returns an empty string when none matches.
    /// </summary>
    public string GetParameterForAbilityComponentWith1Parameter(string abilityComponentRootName, string parameter1, int parameterIndex) {
        for (int i = 0; i <= Abilities.GetUpperBound(0); i++) {
            if (Abilities[i].HasAbilityComponentWith1Parameter(abilityComponentRootName, parameter1)) {
                return Abilities[i].GetParameterForAbilityComponentWith1Parameter(abilityComponentRootName, parameter1, parameterIndex);
            }
        }
        return "";
    }
} // class UnitType
