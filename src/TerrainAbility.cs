/*
 * Loads terrain abilities from an XML data file into a static table keyed by ID, and draws a popup
 * card for one selected ability. InitializeTerrainAbilities must run before the table is read.
 * UpdateTerrainAbilityInfo must set a selection before DrawTerrainAbilityInfo runs, because that
 * method dereferences the selection without a null check.
 */
using System;
using System.Collections;
using System.Drawing;
using static FontHandler;
using System.Xml;

public class TerrainAbility
{
    #region Static Stuff
    /// <summary>
    /// Keys are ID strings and values are TerrainAbility objects.
    /// </summary>
    public static Hashtable TerrainAbilities;
    const string _terrainAbilitiesFile = "TerrainAbilities.xml";
    private static TerrainAbility _selectedTerrainAbility;

    public static void InitializeTerrainAbilities() {
        TerrainAbilities = new Hashtable();
        string id = "";
        string name = "";
        int frameNum = 0;
        string description = "";
        string terrainAbilityComponents = "";
        XmlTextReader reader = new XmlTextReader(Global.GetWadItem(Global.PathToData + _terrainAbilitiesFile));
        // A null resolver stops the reader from resolving external resources that the file
        // references.
        reader.XmlResolver = null;

        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "TerrainAbility") {
                // The locals are not reset for each element, so an attribute missing from one
                // element keeps the previous element's value; a non-integer ImageNum throws.
                while (reader.MoveToNextAttribute()) {
                    switch (reader.Name) {
                        case "Name": name = reader.Value; break;
                        case "ID": id = reader.Value; break;
                        case "ImageNum": frameNum = Int32.Parse(reader.Value, Global.NumFormatInfo); break;
                        case "AbilityComponents": terrainAbilityComponents = reader.Value; break;
                        case "Description": description = reader.Value; break;
                    }
                }
                // Hashtable.Add throws ArgumentException if two elements share an ID.
                TerrainAbilities.Add(id, new TerrainAbility(id, name, frameNum, description, terrainAbilityComponents));
            }
        }
        reader.Close();
    }

    public static void UpdateTerrainAbilityInfo(TerrainAbility selectedTerrainAbility) {
        _selectedTerrainAbility = selectedTerrainAbility;
    }

    public static void DrawTerrainAbilityInfo(int locationX, int locationY) {
        TerrainAbility selectedTerrainAbility = _selectedTerrainAbility;
        
        int topHeight = 115;
        int totalHeight = 45;

        Global.DrawingWrapper.SpriteBegin("AbilityPopupPassiveTop");
        Global.DrawingWrapper.DrawSprite(1f, 0, locationX, locationY);
        Global.DrawingWrapper.SpriteEnd();
        // The middle strip is drawn at height 45 % 60 = 45 and at y + 115 + (45 / 60) * 60 = y +
        // 115, so the bottom cap starts at y + 160, directly below it.
        Global.DrawingWrapper.DrawSectionVertical("AbilityPopupMiddle", 0, 0, totalHeight % 60, locationX, locationY + topHeight + ((totalHeight / 60) * 60));
        Global.DrawingWrapper.SpriteBegin("AbilityPopupBottom");
        Global.DrawingWrapper.DrawSprite(1f, 0, locationX, locationY + topHeight + totalHeight);
        Global.DrawingWrapper.SpriteEnd();

        Global.DrawingWrapper.SpriteBegin("TerrainAbilityIconsLarge");
        Global.DrawingWrapper.DrawSpriteTile(selectedTerrainAbility._frameNum, 1f, locationX + 15, locationY + 16);
        Global.DrawingWrapper.SpriteEnd();
        Global.DrawingWrapper.FontBegin("12ptBoldFont");
        Global.DrawingWrapper.DrawText(selectedTerrainAbility._name, locationX + 103, locationY + 16, Color.Black);
        Global.DrawingWrapper.FontEnd();
        Global.DrawingWrapper.FontBegin("GeneralBoldFont");

        Global.DrawingWrapper.DrawText("(Terrain Ability)", locationX + 103, locationY + 36, Color.Black);
        // The description wraps within 274 pixels, starting 114 pixels below the popup's top.
        Global.DrawingWrapper.DrawText(selectedTerrainAbility._description, locationX + 23, locationY + 114, 274, Color.Black);
        Global.DrawingWrapper.FontEnd();
    }
    #endregion Static Stuff

    private string _id = "";
    private string _name = "";
    private int _frameNum = 0;
    private string _description = "";
    private string _terrainAbilityComponents = "";

    public string ID { get { return _id; } }
    public string Name { get { return _name; } }
    public int FrameNum { get { return _frameNum; } }
    public string Description { get { return _description; } }
    public string TerrainAbilityComponents { get { return _terrainAbilityComponents; } }

    /// <summary>
    /// Only stores the parsed values; nothing is validated.
    /// </summary>
    public TerrainAbility(string id, string name, int frameNum, string description, string terrainAbilityComponents) {
        _id = id;
        _name = name;
        _frameNum = frameNum;
        _description = description;
        _terrainAbilityComponents = terrainAbilityComponents;
    }
}
