/*
 * Loads one map or campaign mission from an XML document into a terrain grid and a unit grid, and
 * answers questions about the loaded terrain. Both grids are sized to GameMap's maximum cell
 * counts. All loading happens in the constructor: it reads the name, level and description, fills
 * terrain from Row and Cell elements, then places units from Unit elements. GetTerrainTypeList
 * counts how often each registered terrain type appears in cells 0 to 14 on both axes, and returns
 * every registered type with owned and special squares first. The six static terrain-type
 * properties each hold one value shared by every instance.
 */
using System;
using System.Xml;

namespace IWClient
{
	public class MapInfo
	{
		#region Classes

		/// <summary>
		/// Pairs a terrain type with a mutable tally. GetTerrainTypeList creates one for each
		/// distinct type name and increments Count while scanning the map.
		/// </summary>
		public class TerrainTypeCount
		{
			#region Fields

			private TerrainSquareType _terrainSquareType;
			private int _count = 0;

			#endregion

			#region Properties

			public TerrainSquareType TerrainSquareType
			{
				get { return _terrainSquareType; }
			}

			public int Count
			{
				get { return _count; }
				set { _count = value; }
			}

			#endregion

			#region Constructors

			public TerrainTypeCount(TerrainSquareType terrainSquareType)
			{
				_terrainSquareType = terrainSquareType;
			}

			#endregion
		}

		#endregion

		#region Fields

		/// <summary>
		/// These six settings are static, so every MapInfo and every caller sees the same value.
		/// This class only stores and returns them.
		/// </summary>
		private static TerrainSquareType _player1CapitolType;
		private static TerrainSquareType _player2CapitolType;
		private static TerrainSquareType _player1CityType;
		private static TerrainSquareType _player2CityType;
		private static TerrainSquareType _random1CityType;
		private static TerrainSquareType _random2CityType;

		private string _name = "";
		private string _filename = "";
		private string _description = "";
		private int _level = 0;

		public Unit[,] gameMapUnits;												// Note:  Not the ideal place for for this 2 dim array information

		private TerrainSquare[,] _gameMapTerrainSquares;

		#endregion

		#region Properties

		public static int XCellsPerMap
		{
			get { return GameMap.NumMaxCellsInAnyMapX; }
		}

		public static int YCellsPerMap
		{
			get { return GameMap.NumMaxCellsInAnyMapY; }
		}

		public static TerrainSquareType Player1CapitolType
		{
			get { return _player1CapitolType; }
			set { _player1CapitolType = value; }
		}

		public static TerrainSquareType Player2CapitolType
		{
			get { return _player2CapitolType; }
			set { _player2CapitolType = value; }
		}

		public static TerrainSquareType Player1CityType
		{
			get { return _player1CityType; }
			set { _player1CityType = value; }
		}

		public static TerrainSquareType Player2CityType
		{
			get { return _player2CityType; }
			set { _player2CityType = value; }
		}

		public static TerrainSquareType Random1CityType
		{
			get { return _random1CityType; }
			set { _random1CityType = value; }
		}

		public static TerrainSquareType Random2CityType
		{
			get { return _random2CityType; }
			set { _random2CityType = value; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string Filename
		{
			get { return _filename; }
		}

		public string Description
		{
			get { return _description; }
		}

		public int Level
		{
			get { return _level; }
		}

		/// <summary>
		/// The setter swaps the grid that GetTerrainTypeList and the UsesRandom methods read. Those
		/// loops index cells 0 to 14 on both axes, so a replacement grid needs at least that size
		/// with every square set.
		/// </summary>
		public TerrainSquare[,] gameMapTerrainSquares
		{
			get { return _gameMapTerrainSquares; }
			set { _gameMapTerrainSquares = value; }
		}

		#endregion



		#region Constructors

		/// <summary>
		/// All parsing happens during construction. A missing element, a bad number or an unknown
		/// terrain name surfaces as an exception from this constructor, and no instance is
		/// returned.
		/// </summary>
		public MapInfo(string filename, bool isCampaignMission)
		{
			_loadGameMap(filename, isCampaignMission);
		}

		private void _loadGameMap(string filename, bool isCampaignMission)
		{
			_gameMapTerrainSquares = new TerrainSquare[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
			gameMapUnits = new Unit[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];

			_filename = filename;
			string typeXPath = "";
			// Campaign missions use a Mission root and other maps use a Map root. The choice only
			// affects the Name, Level and Description lookups, because Row and Unit elements are
			// found anywhere in the document.
			if (isCampaignMission)
			{
				typeXPath = "/Mission/";
			}
			else
			{
				typeXPath = "/Map/";
			}
			string terrainType = "", unitType = "", unitStatus = "";
			int player = 0;
			string tempName = "";
			string[] tempStatuses;
            string[] tempStatus;
			tempName = _filename;

			System.Xml.XmlDocument tempXmlDocument = new XmlDocument();
			XmlNodeList nodeListRow = null;
			XmlNodeList nodeListCell = null;
			XmlNodeList nodeListUnits = null;
			tempXmlDocument.Load(Global.GetWadItem(tempName));
			// SelectSingleNode returns null when the element is absent, so a document without Name
			// or Description throws here.
			_name = tempXmlDocument.SelectSingleNode(typeXPath + "Name").InnerText;
			// Only non-campaign maps carry a Level; missions always get 0.
			if (!isCampaignMission) _level = int.Parse(tempXmlDocument.SelectSingleNode(typeXPath + "Level").InnerText);
			else _level = 0;
			_description = tempXmlDocument.SelectSingleNode(typeXPath + "Description").InnerText;
			// Rows are taken in document order. A row's position t becomes the Y coordinate and
			// each cell's position within its row becomes X, so the grid is indexed [x, y]. For
			// example, the third Cell of the second Row lands at [2, 1]. More rows or cells than
			// the grid dimensions would index past its bounds and throw.
			nodeListRow = tempXmlDocument.GetElementsByTagName("Row");
			int t = 0;
			while (t < nodeListRow.Count)
			{
				nodeListCell = nodeListRow[t].SelectNodes("Cell");
				for (int index2 = 0; index2 < nodeListCell.Count; index2++)
				{
					terrainType = "";
					player = 0;

					terrainType = nodeListCell[index2].Attributes["TerrainType"].Value;
					// Player is optional; a missing or empty attribute leaves the square at owner
					// 0.
					if (nodeListCell[index2].Attributes["Player"] != null && nodeListCell[index2].Attributes["Player"].Value != "")
					{
						player = int.Parse(nodeListCell[index2].Attributes["Player"].Value, Global.NumFormatInfo);
					}

					// An unknown TerrainType name aborts the whole load with
					// ArgumentNullException.
					if (TerrainSquareType.TerrainSquareTypes.ContainsKey(terrainType) == false)
					{
						throw new ArgumentNullException();
					}

					_gameMapTerrainSquares[index2, t] = new TerrainSquare((TerrainSquareType)TerrainSquareType.TerrainSquareTypes[terrainType], index2, t);
					_gameMapTerrainSquares[index2, t].OwningPlayer = player;
				}
				t++;
			}

			// Initialize all unit references to null
			for (int index1 = 0; index1 < 15; index1++)
			{
				for (int index2 = 0; index2 < 15; index2++)
				{
					gameMapUnits[index1, index2] = null;
				}
			}

			// Unit elements are also found anywhere in the document. Each one needs X, Y,
			// UnitName, Player and Status attributes, since a missing attribute is null and
			// reading its Value throws.
			nodeListUnits = tempXmlDocument.GetElementsByTagName("Unit");

			for(int index1=0; index1< nodeListUnits.Count; index1++)
			{
				int tempX = int.Parse(nodeListUnits[index1].Attributes["X"].Value, Global.NumFormatInfo);
				int tempY = int.Parse(nodeListUnits[index1].Attributes["Y"].Value, Global.NumFormatInfo);			

					unitType = nodeListUnits[index1].Attributes["UnitName"].Value;
					player = int.Parse(nodeListUnits[index1].Attributes["Player"].Value, Global.NumFormatInfo);
					unitStatus = nodeListUnits[index1].Attributes["Status"].Value;
					// Status is a semicolon-separated list of name:number pairs. For example,
					// "A:2;B:5;" splits into "A:2", "B:5" and an empty trailing entry. The empty
					// entry is skipped, and the unit gets effect A with 2 and effect B with 5.
					tempStatuses = unitStatus.Split(';');

					// A later Unit with the same X and Y replaces the earlier one in the grid.
					gameMapUnits[tempX, tempY] = new Unit((UnitType)UnitType.UnitTypes[unitType], tempX, tempY);
					gameMapUnits[tempX, tempY].PlayerNum = player;
					for (int index2 = 0; index2 < tempStatuses.Length; index2++)
					{
						if (tempStatuses[index2] != "")
						{
							tempStatus = tempStatuses[index2].Split(':');
							gameMapUnits[tempX, tempY].AddStatusEffectToUnit(tempStatus[0], int.Parse(tempStatus[1], Global.NumFormatInfo));
						}
					}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns one entry per distinct type name in TerrainSquareTypes, including types with no
		/// squares on the map. The order is: the first Player1Capitol, the first Player2Capitol,
		/// Player1City, Player2City, other ownable types, types whose first ability is non-empty,
		/// other types present, and finally every type whose Count is 0. Each tier except the last
		/// requires Count &gt; 0.
		/// </summary>
		public TerrainTypeCount[] GetTerrainTypeList()
		{
			// Find the distinct terrain types
			int numTerrainTypes = 0;
			int numGroupedCounts = 0;
			bool addTerrainType = false;
			// The first pass only counts distinct names into numGroupedCounts. This array is sized
			// for the case where every registered type has its own name.
			TerrainTypeCount[] newTerrainTypeCount = new TerrainTypeCount[TerrainSquareType.TerrainSquareTypes.Count];
			
			// Make a distinct list of terrain types
			foreach (TerrainSquareType tempTerrainSquareType in TerrainSquareType.TerrainSquareTypes.Values)
			{
				addTerrainType = false;

				for (int index1 = 0; index1 < numGroupedCounts; index1++)
				{
					if (newTerrainTypeCount[index1].TerrainSquareType.Name == tempTerrainSquareType.Name)
					{
						addTerrainType = true;
						break;
					}
				}

				if (addTerrainType)
				{
					// Skip this one
				}
				else
				{
					newTerrainTypeCount[numGroupedCounts] = new TerrainTypeCount(tempTerrainSquareType);
					numGroupedCounts++;
				}
			}

			// Copy valid total value terrain square types to array
			newTerrainTypeCount = new TerrainTypeCount[numGroupedCounts];
			// This second pass repeats the same name-based dedupe over the same values into an
			// array of exactly numGroupedCounts. Both passes therefore agree, and numTerrainTypes
			// ends equal to numGroupedCounts.
			foreach (TerrainSquareType tempTerrainSquareType in TerrainSquareType.TerrainSquareTypes.Values)
			{
				addTerrainType = false;

				
				if (numTerrainTypes > 0)
				{
					for (int index1 = 0; index1 < numTerrainTypes; index1++)
					{
						if (newTerrainTypeCount[index1].TerrainSquareType.Name == tempTerrainSquareType.Name)
						{
							addTerrainType = true;
							break;
						}
					}
				}

				if (addTerrainType)
				{
					// Skip this one
				}
				else
				{
					newTerrainTypeCount[numTerrainTypes] = new TerrainTypeCount(tempTerrainSquareType);
					numTerrainTypes++;
					System.Threading.Thread.Sleep(1);
				}
			}
			System.Threading.Thread.Sleep(1);

			// Count the instances of each terrain square on the map
			for (int index1 = 0; index1 < 15; index1++)
			{
				for (int index2 = 0; index2 < 15; index2++)
				{
					// Matching is by Name and stops at the first hit, so each square adds to at
					// most one entry. Every one of the 225 scanned cells must hold a square.
					for (int index3 = 0; index3 < newTerrainTypeCount.GetUpperBound(0) + 1; index3++)
					{
						if (newTerrainTypeCount[index3].TerrainSquareType.Name == gameMapTerrainSquares[index1,index2].TerrainType.Name)
						{
							newTerrainTypeCount[index3].Count++;
							break;
						}
					}
				}
			}

			// Copy terrain type counts to final array with items that have counts greater than distinctly zero first
			TerrainTypeCount[] terrainTypeCountSorted = new TerrainTypeCount[numGroupedCounts];
			// currentSortedItem is the next free slot. Each tier copies an entry here and nulls it
			// in newTerrainTypeCount, so no entry is placed twice.
			int currentSortedItem = 0;

			//Add player 1 capitol
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				// The break takes only the first Player1Capitol match, and Player2Capitol below
				// works the same way. The city and later tiers take every match.
				if (newTerrainTypeCount[index1] != null && newTerrainTypeCount[index1].TerrainSquareType.ID == "Player1Capitol" && newTerrainTypeCount[index1].Count > 0)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
					break;
				}
			}

			//Add player 2 capitol
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				if (newTerrainTypeCount[index1] != null && newTerrainTypeCount[index1].TerrainSquareType.ID == "Player2Capitol" && newTerrainTypeCount[index1].Count > 0)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
					break;
				}
			}

			//Add player 1 city
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				if (newTerrainTypeCount[index1] != null && newTerrainTypeCount[index1].TerrainSquareType.ID == "Player1City" && newTerrainTypeCount[index1].Count > 0)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
				}
			}

			//Add player 2 city
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				if (newTerrainTypeCount[index1] != null && newTerrainTypeCount[index1].TerrainSquareType.ID == "Player2City" && newTerrainTypeCount[index1].Count > 0)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
				}
			}

			//Add other city
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				// Tiers run in sequence, so this one only sees ownable types not already moved as
				// player capitols or cities.
				if (newTerrainTypeCount[index1] != null && newTerrainTypeCount[index1].TerrainSquareType.CanBeOwned && newTerrainTypeCount[index1].Count > 0)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
				}
			}

			//Add other terrain square types with terrain abilities
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				// This tier needs at least one ability and a non-empty first one. A type whose
				// abilities hold only an empty string falls through to the next tier.
				if (newTerrainTypeCount[index1] != null && newTerrainTypeCount[index1].TerrainSquareType.TerrainAbilities.Length > 0  && newTerrainTypeCount[index1].TerrainSquareType.TerrainAbilities[0] != "" && newTerrainTypeCount[index1].Count > 0)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
				}
			}


			// Add all other terrain square types
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				if (newTerrainTypeCount[index1] != null && newTerrainTypeCount[index1].Count > 0)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
				}
			}

			// Add all other terrain square types
			for (int index1 = 0; index1 <= newTerrainTypeCount.GetUpperBound(0); index1++)
			{
				// Everything left here has Count 0 and is appended in list order, so every slot of
				// the result is filled.
				if (newTerrainTypeCount[index1] != null)
				{
					terrainTypeCountSorted[currentSortedItem++] = newTerrainTypeCount[index1];
					newTerrainTypeCount[index1] = null;
				}
			}

			return terrainTypeCountSorted;
		}

		/// <summary>
		/// Scans cells 0 to 14 on both axes for a square whose TerrainTypeSource ID is Random1City.
		/// The break leaves only the inner loop, but the flag never goes back to false, so the
		/// result is whether any such square exists.
		/// </summary>
		public bool UsesRandom1Race()
		{
			bool usesRandom1Race = false;
			
			for (int index1 = 0; index1 < 15; index1++)
			{
				for (int index2 = 0; index2 < 15; index2++)
				{
					if (_gameMapTerrainSquares[index1, index2].TerrainTypeSource.ID == "Random1City")
					{
						usesRandom1Race = true;
						break;
					}
				}
			}

			return usesRandom1Race;
		}

		/// <summary>
		/// Runs the same scan as UsesRandom1Race, but looks for a Random2City source ID.
		/// </summary>
		public bool UsesRandom2Race()
		{
			// Make a list of terrain types used on the map
			TerrainTypeCount[] terrainTypeCount = GetTerrainTypeList();
			bool usesRandom2Race = false;

			for (int index1 = 0; index1 < 15; index1++)
			{
				for (int index2 = 0; index2 < 15; index2++)
				{
					if (_gameMapTerrainSquares[index1, index2].TerrainTypeSource.ID == "Random2City")
					{
						usesRandom2Race = true;
						break;
					}
				}
			}

			return usesRandom2Race;
		}
		#endregion

	}
}
