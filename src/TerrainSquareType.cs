/*
 * Loads every terrain kind from the terrain XML into shared hashtables and answers questions about
 * a single kind. InitializeTerrainTypes must run before any static table is read, since they start
 * null. It adds one entry per TerrainType element and a single Road, Water and Bridge entry, puts
 * the tile variants of those three into their own subtype tables, and finally adds six fixed city
 * and capitol entries. Each instance keeps its abilities as IDs into
 * TerrainAbility.TerrainAbilities, and the query methods split each ability's component string on
 * ';' and then '_' to find a root name and its parameters.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;

public class TerrainSquareType {
	public static int TerrainSquareWidth = 40;
	public static int TerrainSquareHeight = 40;

	private const string _terrainTypesFile = "TerrainTypes.xml";

	// Road, Water and Bridge are the fixed entries' IDs; the tile variants are keyed by these plus
	// the sides they join, and the IDs below name the variants that have no side letters.
	public const string RoadID = "Road";
	public const string WaterID = "Water";
	public const string BridgeID = "Bridge";
	public const string BridgeHID = "BridgeH";
	public const string BridgeVID = "BridgeV";
	public const string WaterCornerNEID = "WaterCornerNE";
	public const string WaterCornerESID = "WaterCornerES";
	public const string WaterCornerSWID = "WaterCornerSW";
	public const string WaterCornerNWID = "WaterCornerNW";
	public const string WaterNoLandID = "WaterNoLand";

	/// <summary>
	/// Keyed by ID and filled only by InitializeTerrainTypes, which replaces all four tables on
	/// each call.
	/// </summary>
	public static Hashtable TerrainSquareTypes = null;
	public static Hashtable RoadSubtypes = null;
	public static Hashtable WaterSubtypes = null;
	public static Hashtable BridgeSubtypes = null;

	// instance fields
	private string _id = "";
	private string _name = "";
	private int _frameNum = 0;
	private int _numFrames = 0;
	private int _movementCost = 0;
	private int _defenseValue = 0;
	private int _resistance = 0;
	private int _miniMapColor = 0;
	private bool _canBeOwned = false;
	private int _income = 0;
	/// <summary>
	/// Ability IDs from the semicolon-separated Special attribute; for entries built in
	/// InitializeTerrainTypes an empty attribute gives an empty array, never null.
	/// </summary>
	private string[] _terrainAbilities;
	private string _moveType = "";
	/// <summary>
	/// Semicolon-separated list of base types, checked by TerrainHasSubType.
	/// </summary>
	private string _baseType = "";
	private string _description = "";

	/// <summary>
	/// Tests whether location falls on one of the card's two ability icons, each 40 by 40 pixels,
	/// at offsets (105,118) and (146,118) from the card corner, with inclusive bounds. E.g. corner
	/// (0,0) and location (150,120) hit the second icon. Slots beyond the square's ability count
	/// are skipped, so null comes back when nothing is hit.
	/// </summary>
	public static TerrainAbility CheckCardForTerrainAbilityHover(TerrainSquare selectedSquare, Point location, Point cardUpperLeftCorner) {		
		TerrainAbility hoveredTerrainAbility = null;

		for (int i=0; i <= 1; i++) {
			if ((selectedSquare.TerrainType._terrainAbilities.Length > i) &&
				(location.X >= (cardUpperLeftCorner.X+ 105+(41*i))) &&
				(location.X <= (cardUpperLeftCorner.X + 105+(41*i) + 40)) &&
				(location.Y >= cardUpperLeftCorner.Y + 118) &&
				(location.Y <= (cardUpperLeftCorner.Y + 118 + 40))) { //+40 is because of the height of the icon square
					// The Hashtable indexer yields null for an ID not present in
					// TerrainAbility.TerrainAbilities.
					hoveredTerrainAbility = (TerrainAbility)TerrainAbility.TerrainAbilities[selectedSquare.TerrainType._terrainAbilities[i]];
			}  
		}
		return hoveredTerrainAbility;
	}

	public static void InitializeTerrainTypes() {
		TerrainSquareTypes = new Hashtable();
		RoadSubtypes = new Hashtable();
		WaterSubtypes = new Hashtable();
		BridgeSubtypes = new Hashtable();

		// These locals are shared by every element read below and are not reset between elements,
		// so an attribute that an element omits keeps the value from the element read before it.
		string id = "";
		string name = "";
		int frameNum = 0;
		int numFrames = 0;
		int movementCost = 0;
		int defenseValue = 0;
		int resistance = 0;
		int minimapColor = 0;
		bool canBeOwned = false;
		int income = 0;
		string terrainAbilityString = "";
		string[] terrainAbilities = new string[0];
		string baseTerrain = "";
		string description = "";
		string colorString = "";

		// Elements are matched by exact, case-sensitive name, and any other element is passed
		// over.
		XmlTextReader xmlReader = new XmlTextReader(Global.GetWadItem(Global.PathToData + _terrainTypesFile));
		
		while (xmlReader.Read()) {
			//Base Terrain Types
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "TerrainType") {
				// Attributes may come in any order, and names not listed fall through and are
				// ignored. int.Parse and bool.Parse throw on malformed values, which ends the
				// whole load.
				while(xmlReader.MoveToNextAttribute()) {
					switch (xmlReader.Name) {
						case "ID": 
							id = xmlReader.Value;
							break;
						case "Name":
							name = xmlReader.Value;
							break;
						case "FrameNum":
							frameNum = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "NumFrames":
							numFrames = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "MovementCost":
							movementCost = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "Defense":
							defenseValue = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "Resistance":
							resistance = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "MiniMapColor":
							// A leading '#' is stripped and the rest is read as hexadecimal, e.g.
							// "#00FF00" becomes 65280; an empty value gives 0.
							if (xmlReader.Value != "") {
								if (xmlReader.Value.StartsWith("#")) {
									colorString = xmlReader.Value.Substring(1);
								} else {
									colorString = xmlReader.Value;
								}
								minimapColor = int.Parse(colorString, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo);
							} else {
								minimapColor = 0;
							}
							break;
						case "CanBeOwned":
							canBeOwned = bool.Parse(xmlReader.Value);
							break;
						case "Income":
							income = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "Special":
							terrainAbilityString = xmlReader.Value;
							if (terrainAbilityString != "") {
								// E.g. "A;B" gives two ability IDs; only the first two can be hit
								// through CheckCardForTerrainAbilityHover.
								terrainAbilities = terrainAbilityString.Split(';');
							} else {
								terrainAbilities = new string[0];
							}
							break;
						case "BaseTerrain":
							baseTerrain = xmlReader.Value;
							break;
						case "Description":
							description = xmlReader.Value;
							break;
						default:
							break;
					}
				}
				// Hashtable.Add throws on a duplicate ID, so each TerrainType ID must be unique
				// and must not be Road, Water, Bridge or one of the six fixed IDs added after the
				// loop.
				TerrainSquareTypes.Add(id, new TerrainSquareType(name, id, frameNum, numFrames, movementCost, defenseValue, resistance, minimapColor, canBeOwned, income, terrainAbilities, baseTerrain, description));
			}
			//Road Types
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Road") {
				while(xmlReader.MoveToNextAttribute()) {
					switch (xmlReader.Name) {
						case "MovementCost":
							movementCost = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "Defense":
							defenseValue = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "MiniMapColor":
							if (xmlReader.Value != "") {
								if (xmlReader.Value.StartsWith("#")) {
									colorString = xmlReader.Value.Substring(1);
								} else {
									colorString = xmlReader.Value;
								}
								minimapColor = int.Parse(colorString, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo);
							} else {
								minimapColor = 0;
							}
							break;
						case "Special":
							terrainAbilityString = xmlReader.Value;
							if (terrainAbilityString != "") {
								terrainAbilities = terrainAbilityString.Split(';');
							} else {
								terrainAbilities = new string[0];
							}
							break;
						case "Description":
							description = xmlReader.Value;
							break;
					}
				}
				// Road gets a fixed ID and name, frame -1, one frame, and no resistance,
				// ownership, income or base type; only cost, defense, colour, abilities and
				// description come from the element.
				TerrainSquareTypes.Add("Road", new TerrainSquareType("Road", "Road", -1, 1, movementCost, defenseValue, 0, minimapColor, false, 0, terrainAbilities, "", description));
			}
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "RoadTile") {
				while(xmlReader.MoveToNextAttribute()) {
					switch (xmlReader.Name) {
						case "ID": 
							id = xmlReader.Value;
							break;
						case "FrameNum":
							frameNum = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
					}
				}
				// Tile variants store only the ID and frame number; an omitted ID or FrameNum
				// reuses the previous element's value, and a reused ID collides with an existing
				// key.
				RoadSubtypes.Add(id, new TerrainSquareSubtype(frameNum, id));
			}

			//Water Types
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Water") {
				while(xmlReader.MoveToNextAttribute()) {
					switch (xmlReader.Name) {
						case "MovementCost":
							movementCost = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "Defense":
							defenseValue = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "MiniMapColor":
							if (xmlReader.Value != "") {
								if (xmlReader.Value.StartsWith("#")) {
									colorString = xmlReader.Value.Substring(1);
								} else {
									colorString = xmlReader.Value;
								}
								minimapColor = int.Parse(colorString, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo);
							} else {
								minimapColor = 0;
							}
							break;
						case "Special":
							terrainAbilityString = xmlReader.Value;
							if (terrainAbilityString != "") {
								terrainAbilities = terrainAbilityString.Split(';');
							} else {
								terrainAbilities = new string[0];
							}
							break;
						case "Description":
							description = xmlReader.Value;
							break;
					}
				}
				// Built with the same fixed values as Road.
				TerrainSquareTypes.Add("Water", new TerrainSquareType("Water", "Water", -1, 1, movementCost, defenseValue, 0, minimapColor, false, 0, terrainAbilities, "", description));
			}
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "WaterTile") {
				while(xmlReader.MoveToNextAttribute()) {
					switch (xmlReader.Name) {
						case "ID": 
							id = xmlReader.Value;
							break;
						case "FrameNum":
							frameNum = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
					}
				}
				WaterSubtypes.Add(id, new TerrainSquareSubtype(frameNum, id));
			}

			//Bridge Types
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Bridge") {
				while(xmlReader.MoveToNextAttribute()) {
					switch (xmlReader.Name) {
						case "MovementCost":
							movementCost = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "Defense":
							defenseValue = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
						case "MiniMapColor":
							if (xmlReader.Value != "") {
								if (xmlReader.Value.StartsWith("#")) {
									colorString = xmlReader.Value.Substring(1);
								} else {
									colorString = xmlReader.Value;
								}
								minimapColor = int.Parse(colorString, System.Globalization.NumberStyles.HexNumber, Global.NumFormatInfo);
							} else {
								minimapColor = 0;
							}
							break;
						case "Special":
							terrainAbilityString = xmlReader.Value;
							if (terrainAbilityString != "") {
								terrainAbilities = terrainAbilityString.Split(';');
							} else {
								terrainAbilities = new string[0];
							}
							break;
						case "Description":
							description = xmlReader.Value;
							break;
					}
				}
				//just in case someone tries to place roads on bridge squares, the function TerrainHasSubType would return true
				//when looking for "Road"
				TerrainSquareTypes.Add("Bridge", new TerrainSquareType("Bridge", "Bridge", -1, 1, movementCost, defenseValue, 0, minimapColor, false, 0, terrainAbilities, "Water;Road", description));
			}
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "BridgeTile") {
				while(xmlReader.MoveToNextAttribute()) {
					switch (xmlReader.Name) {
						case "ID": 
							id = xmlReader.Value;
							break;
						case "FrameNum":
							frameNum = int.Parse(xmlReader.Value,Global.NumFormatInfo);
							break;
					}
				}
				// Bridge tiles go into BridgeSubtypes the same way road and water tiles go into
				// theirs.
				BridgeSubtypes.Add(id, new TerrainSquareSubtype(frameNum, id));
			}
		}
		xmlReader.Close();

		//Dummy terrain type for during the game.
		TerrainSquareTypes.Add("Player1Capitol", new TerrainSquareType("Player 1 Capitol", "Player1Capitol", 0, 1, 1, 0, 1, 0, true, 0, new string[] {}, "", "This should never be visible to a player."));
		TerrainSquareTypes.Add("Player1City", new TerrainSquareType("Player 1 City", "Player1City", 0, 1, 1, 0, 1, 0, true, 0, new string[] {}, "", "This should never be visible to a player."));
		TerrainSquareTypes.Add("Player2Capitol", new TerrainSquareType("Player 2 Capitol", "Player2Capitol", 0, 1, 1, 0, 1, 0, true, 0, new string[] {}, "", "This should never be visible to a player."));
		TerrainSquareTypes.Add("Player2City", new TerrainSquareType("Player 2 City", "Player2City", 0, 1, 1, 0, 1, 0, true, 0, new string[] {}, "", "This should never be visible to a player."));
		TerrainSquareTypes.Add("Random1City", new TerrainSquareType("Random 1 City", "Random1City", 0, 1, 1, 0, 1, 0, true, 0, new string[] {}, "", "This should never be visible to a player."));
		TerrainSquareTypes.Add("Random2City", new TerrainSquareType("Random 2 City", "Random2City", 0, 1, 1, 0, 1, 0, true, 0, new string[] {}, "", "This should never be visible to a player."));
	}
	public string ID { get { return _id; } }
	public string Name { get { return _name; } }
	public int FrameNum { get { return _frameNum; } }
	public int NumFrames { get { return _numFrames; } }
	public int MovementCost { get { return _movementCost; } }
	public int DefenseValue { get { return _defenseValue; } }
	public int Resistance { get { return _resistance; } }
	public int MiniMapColor { get { return _miniMapColor; } }
	public bool CanBeOwned { get { return _canBeOwned; } }
	public int Income { get { return _income; } }
	public string[] TerrainAbilities { get { return _terrainAbilities; } }
	public string BaseType { get { return _baseType; } }
	public string Description { get { return _description; } }

	

	/// <summary>
	/// Parameter order is name before ID, and every call in InitializeTerrainTypes follows it. The
	/// ability array reference is stored as given, without a copy.
	/// </summary>
	public TerrainSquareType(string Name, string ID, int FrameNum, int NumFrames, int MovementCost, 
		int Defense, int Resistance, int MiniMapColor, bool CanBeOwned, int Income, string[] TerrainAbilities, string baseType, string Description	) {
		_name = Name;
		_id = ID;
		_frameNum = FrameNum;
		_numFrames = NumFrames;
		_movementCost = MovementCost;
		_defenseValue = Defense;
		_resistance = Resistance;
		_miniMapColor = MiniMapColor;
		_canBeOwned = CanBeOwned;
		_income = Income;
		_terrainAbilities = TerrainAbilities;
		_baseType = baseType;
		_description = Description;
	}

	/// <summary>
	/// Exact, case-sensitive match against each ';'-separated part of the base type; e.g. Bridge's
	/// "Water;Road" matches both "Water" and "Road". The empty-argument check matters because an
	/// empty base type splits into one empty part, which "" would otherwise match.
	/// </summary>
	public bool TerrainHasSubType(string terrainSubType) {
		if (terrainSubType == "") {
			return false;
		} else {
			bool isSubtype = false;
			string[] component = _baseType.Split(';');
			for (int i = 0; i <= component.GetUpperBound(0); i++) {
				if (component[i] == terrainSubType) {
					isSubtype = true;
				}
			}
			return isSubtype;
		}
	}

	/// <summary>
	/// Each non-empty ability ID must exist in TerrainAbility.TerrainAbilities, since the looked-up
	/// entry is dereferenced. A component such as "Name_10" has root "Name". Every ability is
	/// searched, and the result is true if any component root equals the argument exactly.
	/// </summary>
	public bool TerrainHasAbilityComponent(string abilityRootName) {
		bool hasAbility = false;
	
		for (int i = 0; i <= _terrainAbilities.GetUpperBound(0); i++) {
			if (_terrainAbilities[i] != "") {
				string[] abilityComponents = ((TerrainAbility)TerrainAbility.TerrainAbilities[_terrainAbilities[i]]).TerrainAbilityComponents.Split(';');
				for (int j = 0; j <= abilityComponents.GetUpperBound(0); j++) {
					string[] componentNameAndParameters = abilityComponents[j].Split('_');
					if (componentNameAndParameters[0] == abilityRootName) {
						hasAbility = true;
					}
				}
			}
		}
		return hasAbility;
	}

	/// <summary>
	/// Returns the part at parameterIndex of the first component whose root matches, searching
	/// abilities in order; e.g. component "Name_10" gives "10" at index 1 and the root itself at
	/// index 0. An index past the last part throws, and "" comes back when no component matches.
	/// </summary>
	public string GetParameterForTerrainAbility(string abilityRootName, int parameterIndex) {
		for (int i = 0; i <= _terrainAbilities.GetUpperBound(0); i++) {
			if (_terrainAbilities[i] != "") {
				string[] abilityComponents = ((TerrainAbility)TerrainAbility.TerrainAbilities[_terrainAbilities[i]]).TerrainAbilityComponents.Split(';');				
				for (int j = 0; j <= abilityComponents.GetUpperBound(0); j++) {
					string[] componentNameAndParameters = abilityComponents[j].Split('_');
					if (componentNameAndParameters[0] == abilityRootName) {
						return componentNameAndParameters[parameterIndex];
					}
				}
			}
		}
		return "";
	}

}
