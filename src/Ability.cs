/*
 * Loads every ability from an XML data file into a static table keyed by ID, and implements how an
 * ability is previewed, animated and resolved in combat. InitializeAbilities fills Abilities once.
 * Status effects named in an ability's semicolon-separated component string are cloned from that
 * same table. Healing and damage come from the acting unit's skill times the ability's multiplier,
 * less the target's armor and terrain defense, and the preview popup and the real attack share
 * those calculations, the popup working on a cloned target. StartBattleAnimation stores the
 * combatants in static fields and sets the action queue's waiting flag; DrawBattleAnimation then
 * runs once per frame through a timed phase machine, and when the last phase ends ApplyAbility
 * commits the result and clears the flag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using IWClient;
using LOL;

public class Ability
{	
	/// <summary>
	/// Every loaded ability keyed by its ID string, plus the built-in "None" and "Cancel" entries.
	/// Status effects are also looked up here, by the name embedded in a "Status_" component, so
	/// that name must be an ID in this table.
	/// </summary>
	public static Hashtable Abilities;
	/// <summary>
	/// Resolved against Global.PathToData and read through Global.GetWadItem.
	/// </summary>
	public const string _abilitiesFile = "Abilities.xml";

	/// <summary>
	/// Corner of the screen chosen for the target preview popup by
	/// _determineQuadrantForAbilityTargetInfo and read straight back by DrawAbilityTargetInfo.
	/// </summary>
	private static int _quadrantForAbilityTargetDisplay;
	/// <summary>
	/// Ability and owning unit stored by UpdateAbilityInfo for the parameterless DrawAbilityInfo
	/// overload.
	/// </summary>
	private static Ability _abilityToShow;
	private static Unit _unitAbilityBelongsTo;
	/// <summary>
	/// Battle state set by StartBattleAnimation and read every frame by DrawBattleAnimation and
	/// _buildBattleAnimationSurface. Because all of it is static, only one battle animation can run
	/// at a time.
	/// </summary>
	private static Unit _battleAnimationAttackingUnit;
	private static Unit _battleAnimationTargetUnit;
	private static Ability _battleAnimationAttackingAbility;
	private static Ability _battleAnimationTargetAbility;
	/// <summary>
	/// Current step of the battle sequence: 0 zoom-in, 2 still units, 3 attacker acting, 4 attacker
	/// effects, 5 retaliation pose, 6 retaliation effects, 10 zoom-out, 11 finished. Phases 1 and 7
	/// are passed straight through.
	/// </summary>
	private static int _battleAnimationPhase;
	/// <summary>
	/// Decided once at the start. False makes phase 5 jump straight to the zoom-out.
	/// </summary>
	private static bool _battleAnimationRetalliate;
	/// <summary>
	/// Time spent in the current phase, measured from _battleAnimationStartTime. The start time is
	/// reset to the frame time whenever the phase changes.
	/// </summary>
	private static TimeSpan _timespan;
	private static DateTime _battleAnimationStartTime;
	private static DateTime _nowTime;
	/// <summary>
	/// Frames shown last, reused by the zoom-out in phase 10 so each unit leaves in the pose it
	/// last had.
	/// </summary>
	private static int _lastShownAttackerFrameNum;
	private static int _lastShownTargetFrameNum;
	/// <summary>
	/// Pixel offsets inside the preview popup, relative to its top-left corner. TargetUnitLeft and
	/// AttackingUnitTop are also used as offsets along the other axis when the popup lays out its
	/// figures.
	/// </summary>
	const int TargetUnitLeft = 119;
	const int TargetUnitTop = 20;
	const int ActionAbility1Left = 14;
	const int ActionAbility1Top = 20;
	const int AttackingUnitLeft = 77;
	const int AttackingUnitTop = 138;
	const int ActionAbility2Left = 181;
	const int ActionAbility2Top = 139;

	/// <summary>
	/// Final top-left positions of the "vs" and "helps" banners in the battle overlay, which covers
	/// an 800 by 600 screen.
	/// </summary>
	const int _vsDestinationLeft = 280;
	const int _vsDestinationTop = 420;
	const int _helpsDestinationLeft = 269;
	const int _helpsDestinationTop = 440;
	const int _vsWidth = 241;
	const int _vsHeight = 100;
	const int _helpsWidth = 200;
	const int _helpsHeight = 81;

	private string _name = "";
	private string _ID = "";
	private int _imageNum = 0;
	private int _minRange = 0;
	private int _maxRange = 0;
	/// <summary>
	/// -1 unless set. The info panel shows -1 as infinite, and the icon badge shows "--" for it.
	/// </summary>
	private int _duration = -1;
	private float _skillMultiplier = 0;
	private string _actionAnimation = "";
	private string _effectType = "";
	/// <summary>
	/// Compared case-insensitively against "enemies", "allies" and "both".
	/// </summary>
	private string _targets = "";
	private string _description = "";
	private bool _isActionAbility = false;
	/// <summary>
	/// Semicolon-separated components, each an underscore-separated root followed by parameters,
	/// e.g. "RetaliateDamage_2". A status component has the form Status_Name:Duration.
	/// </summary>
	private string _abilityComponents = "";
	private string _sound = "";
	/// <summary>
	/// Seconds that phase 4 or 6 of the battle animation lasts when this ability plays there.
	/// </summary>
	private float _battleEffectDuration = 0;
	private BattleEffect[] _battleEffects;


	/// <summary>
	/// Reads the data file in one forward pass. The attributes of each ActionAbility or
	/// PassiveAbility element are read into locals and turned into an Ability added under its ID. A
	/// duplicate ID makes Hashtable.Add throw ArgumentException. Numeric attributes are parsed with
	/// Global.NumFormatInfo, so a malformed number throws FormatException.
	/// </summary>
	public static void InitializeAbilities()
	{
		string name = "";
		string description = "";
		string ID = "";
		string abilityComponents = "";
		string sound = "";
		int img = 0;
		int minRange = 0;
		int maxRange = 0;
		float skillMult = 0;
		string actionAnimation = "";
		string effectType = "";
		string targets = "";
		string battleEffect = "";
		// Defaults for an action ability with no BattleEffect attribute: no effects and a 1-second
		// duration.
		BattleEffect[] battleEffects = new BattleEffect[0];
		float duration = 1.0F;

		// Replaces the whole table, so calling this again discards earlier entries.
		Abilities = new Hashtable();

		XmlTextReader reader = new XmlTextReader(Global.GetWadItem(Global.PathToData + _abilitiesFile));
		// A null resolver keeps the XmlTextReader from fetching external resources, such as a DTD
		// the file refers to.
		reader.XmlResolver = null;

		while ( reader.Read() )
		{
			if ( reader.NodeType == XmlNodeType.Element && reader.Name == "ActionAbility")
			{	
				// Walks the element's attributes in document order. Attribute names not listed
				// below are ignored.
				while ( reader.MoveToNextAttribute() )
				{
					switch ( reader.Name )
					{
						case "Name":
							name = reader.Value;
							break;
						case "ID":
							ID = reader.Value;
							break;
						case "ImageNum":
							img = int.Parse(reader.Value, Global.NumFormatInfo);
							break;
						case "MinRange":
							minRange = int.Parse(reader.Value, Global.NumFormatInfo);
							break;
						case "MaxRange":
							maxRange = int.Parse(reader.Value, Global.NumFormatInfo);
							break;
						case "SkillMultiplier":
							skillMult = float.Parse(reader.Value, Global.NumFormatInfo);
							break;
						case "ActionAnimation":
							actionAnimation = reader.Value;
							break;
						case "EffectType":
							effectType = reader.Value;
							break;
						case "Targets":
							targets = reader.Value;
							break;
						case "Description":
							description = reader.Value;
							break;
						case "AbilityComponents":
							abilityComponents = reader.Value;
							break;
						case "Sound":
							sound = reader.Value;
							break;
						// The effect list and its total run time both come from this one attribute
						// string.
						case "BattleEffect":
							battleEffect = reader.Value;
							battleEffects = BattleEffect.ParseBattleEffectStringIntoList(battleEffect);
							duration = BattleEffect.ComputeDurectionFromBattleEffectList(battleEffects);
							break;
					}
				}
				// The action constructor marks the entry as an action ability.
				Abilities.Add(ID, new Ability(name, ID, img, description, minRange, maxRange, skillMult, actionAnimation, effectType, targets, abilityComponents, sound, battleEffects, duration));

			}
			// A passive element reads only name, ID, image, description and components.
			if ( reader.NodeType == XmlNodeType.Element && reader.Name == "PassiveAbility")
			{		
				while ( reader.MoveToNextAttribute() )
				{
					switch ( reader.Name )
					{
						case "Name":
							name = reader.Value;
							break;
						case "ID":
							ID = reader.Value;
							break;
						case "ImageNum":
							img = int.Parse(reader.Value, Global.NumFormatInfo);
							break;
						case "Description":
							description = reader.Value;
							break;
						case "AbilityComponents":
							abilityComponents = reader.Value;
							break;
					}
				}
				// Passive abilities keep zero ranges and multiplier, no battle effects and a
				// duration of -1.
				Abilities.Add(ID, new Ability(name, ID, img, description, abilityComponents));
			}
		}
		reader.Close();
		// Built-in choices added after the file: "None" waits in place and "Cancel" backs out.
		// Both do nothing, target allies and have no effects. DrawAbilityTargetInfo tells them
		// apart by their names, "Do Nothing" and "Cancel".
		Abilities.Add("None", new Ability("Do Nothing", "None", 0, "Do not use an Action Ability this turn", 0, 0, 0, "", "", "Allies", "", "", new BattleEffect[0], 0));
		Abilities.Add("Cancel", new Ability("Cancel", "Cancel", 20, "Cancel this move (returns to this location)", 0, 0, 0, "", "", "Allies", "", "", new BattleEffect[0], 0));
	}


	/// <summary>
	/// Draws the preview popup for using abilityToShow on targetUnit: the predicted HP change and
	/// HP bars, any status effect, and the retaliation the target would answer with. With no
	/// target, the attacker stands in as its own target.
	/// </summary>
	public static void DrawAbilityTargetInfo(Ability abilityToShow, Unit attackingUnit, Unit targetUnit)
	{
		int locationX = 0;
		int locationY = 0;

		Unit drawingUnit = targetUnit;
		if ( drawingUnit == null )
		{
			drawingUnit = attackingUnit;
		}
		// modifyingUnit keeps the real unit for the raw figures further down. drawingUnit becomes
		// a clone that the preview may change freely.
		Unit modifyingUnit = drawingUnit;
		drawingUnit = drawingUnit.Clone();

		// I. determine upper-left corner of graphic
		_determineQuadrantForAbilityTargetInfo(attackingUnit, drawingUnit);
		switch (_quadrantForAbilityTargetDisplay)
		{
			case 0:
				locationX = 0;
				locationY = 0;
				break;
			case 1:
				// The popup is 274 pixels wide and 258 tall, so the right and bottom corners
				// subtract those sizes from the visible map size in pixels.
				locationX = GameMap.NumSquaresToDisplayX * TerrainSquare.TerrainSquareWidth - 274;
				locationY = 0;
				break;
			case 2:
				locationX = 0;
				locationY = GameMap.NumSquaresToDisplayY * TerrainSquare.TerrainSquareHeight - 258;
				break;
			case 3:
				locationX = GameMap.NumSquaresToDisplayX * TerrainSquare.TerrainSquareWidth - 274;
				locationY = GameMap.NumSquaresToDisplayY * TerrainSquare.TerrainSquareHeight - 258;
				break;
		}

		// II. draw all elements in graphic
		// a. initialize variables
		int idleFrame = GameInProgress.ThisGame.IdleFrame;
		int abilityImageNum = abilityToShow.ImageNum;

		int targetBeforeHP = drawingUnit.CurrentHP;
		int targetMaxHP = drawingUnit.MaxHP;
		int targetDamageTaken = 0;
		int attackerBeforeHP = attackingUnit.CurrentHP;
		int attackerMaxHP = attackingUnit.MaxHP;
		int attackerDamageTaken = 0;
		int firstClaw = 0;
		int secondClaw = 0;

		int targetAfterHP = 0;
		int attackerAfterHP = 0;

		Ability tempStatus = null;
		int status1Duration = 0;
		Ability attackerStatus = null;

		// b. draw target unit
		drawingUnit.GetTerrainSquare().DrawDoubleSizeTerrainTile(locationX + TargetUnitLeft, locationY + TargetUnitTop);
		Global.DrawingWrapper.SpriteBegin("UnitTilesLarge_" + drawingUnit.UnitType.Race.ID + "_Player" + drawingUnit.PlayerNum.ToString());
		Global.DrawingWrapper.DrawSpriteTile((drawingUnit.UnitType.UnitImageNum * 2) + idleFrame , 1.0F, locationX + TargetUnitLeft, locationY + TargetUnitTop);
		Global.DrawingWrapper.SpriteEnd();

		// c. draw target HP status
		// i. update stats
		targetDamageTaken = abilityToShow.CalculateDamageToTarget(attackingUnit, drawingUnit, true);
		targetAfterHP = drawingUnit.CurrentHP - targetDamageTaken;
		// Clamped at 0, e.g. 5 HP taking 8 damage shows 0 and the defeated overlay.
		if ( (drawingUnit.CurrentHP - targetDamageTaken) < 0 )
		{
			targetAfterHP = 0;
		}

		// A defeated target is dimmed by a black box at alpha 128 and overlaid with MiscGraphics
		// tile 0 at double size. No status icon is shown for it.
		if ( targetAfterHP == 0 )
		{
			Global.DrawingWrapper.DrawBox(locationX + TargetUnitLeft, locationY + TargetUnitTop, (2 * TerrainSquare.TerrainSquareWidth), (2 * TerrainSquare.TerrainSquareHeight), Color.Black.ToArgb(), 128);
			Global.DrawingWrapper.SpriteBegin("MiscGraphics");
			Global.DrawingWrapper.DrawSpriteTile(0, 2.0F, locationX + TargetUnitLeft, locationY + TargetUnitTop);
			Global.DrawingWrapper.SpriteEnd();
		}
		else
		{
			// ii. determine if there's an ability icon to draw
			tempStatus = abilityToShow.GetStatusEffectFromAbility();
			// Icon shown only when the ability carries a status effect and the target lacks
			// NoStatusEffects. The status clone gets its duration set so that its badge shows the
			// number.
			if ( tempStatus != null && ! drawingUnit.HasAbilityComponent("NoStatusEffects") )
			{
				status1Duration = abilityToShow.GetStatusEffectDurationFromAbility();
				tempStatus.Duration = status1Duration;
				tempStatus.DrawAbilityIcon(locationX + TargetUnitLeft + 40, locationY + TargetUnitTop + 30, drawingUnit);
				Global.DrawingWrapper.SpriteBegin("MiscGraphics");
				Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, locationX + TargetUnitLeft + 34, locationY + TargetUnitTop + 42);
				Global.DrawingWrapper.SpriteEnd();
			}
		}

		// Applies the ability to the clone with forReal false, so no gold is paid and no sound
		// plays. The clone is left in its post-hit state for the retaliation check.
		abilityToShow.ApplyActionAbilityToTarget(attackingUnit, drawingUnit, true, false, Player.Players[attackingUnit.PlayerNum]);

		// e. draw attacking unit
		if ( targetAfterHP > 0 )
		{
			attackerStatus = drawingUnit.CheckForRetaliation(attackingUnit, abilityToShow, true);
		}
		if ( attackerStatus != null && targetAfterHP > 0 )
		{
			// Retaliation runs the other way, from the clone to the attacker, with
			// actingUnitIsAttackingUnit false so the retaliation-only skill rules apply.
			attackerDamageTaken = attackerStatus.CalculateDamageToTarget(drawingUnit, attackingUnit, false);
			attackerAfterHP = attackingUnit.CurrentHP - attackerDamageTaken;
			if ( (attackingUnit.CurrentHP - attackerDamageTaken) < 0 )
			{
				attackerAfterHP = 0;
			}
			// The attacker is drawn only when a retaliation block will be shown.
			attackingUnit.GetTerrainSquare().DrawDoubleSizeTerrainTile(locationX + AttackingUnitLeft, locationY + AttackingUnitTop);
			Global.DrawingWrapper.SpriteBegin("UnitTilesLarge_" + attackingUnit.UnitType.Race.ID + "_Player" + attackingUnit.PlayerNum.ToString());
			Global.DrawingWrapper.DrawSpriteTile((attackingUnit.UnitType.UnitImageNum * 2) + idleFrame , 1.0F, locationX + AttackingUnitLeft, locationY + AttackingUnitTop);
			Global.DrawingWrapper.SpriteEnd();

			// Same defeated overlay, for an attacker the retaliation would kill.
			if ( attackerAfterHP == 0 )
			{
				Global.DrawingWrapper.DrawBox(locationX + AttackingUnitLeft, locationY + AttackingUnitTop, (2 * TerrainSquare.TerrainSquareWidth), (2 * TerrainSquare.TerrainSquareHeight), Color.Black.ToArgb(), 128);
				Global.DrawingWrapper.SpriteBegin("MiscGraphics");
				Global.DrawingWrapper.DrawSpriteTile(0, 2.0F, locationX + AttackingUnitLeft, locationY + AttackingUnitTop);
				Global.DrawingWrapper.SpriteEnd();
			}
		}

		// f. draw popup with ability info
		Global.DrawingWrapper.SpriteBegin("AttackPopupTop");
		Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, locationX, locationY);
		Global.DrawingWrapper.SpriteEnd();

		if ( attackerStatus != null && targetAfterHP > 0 )
		{
			Global.DrawingWrapper.SpriteBegin("AttackPopupBottomRetal");
			Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, locationX, locationY + 129);
			Global.DrawingWrapper.SpriteEnd();
		}
		else
		{
			Global.DrawingWrapper.SpriteBegin("AttackPopupBottomNoRetal");
			Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, locationX, locationY + 129);
			Global.DrawingWrapper.SpriteEnd();
		}

		// Right-hand column of figures, 274 - AttackingUnitTop = 136 pixels from the popup's left
		// edge. Its rows give raw strength, armor, defense and the final HP change.
		Global.DrawingWrapper.FontBegin("CardNameFont");
		// Measured on the unmodified target, so values such as a full heal use HP from before the
		// preview application. The sign is dropped because heals come back negative.
		firstClaw = abilityToShow.CalculateAbilityDamageWithoutArmorOrDefense(attackingUnit, modifyingUnit, true, GameInProgress.ThisGame.MyGameMap.ActingUnitHasChangedLocation);
		if ( firstClaw < 0 )
		{
			Global.DrawingWrapper.DrawText((0 - firstClaw).ToString(), locationX + 274 - AttackingUnitTop, locationY + 18, 100, Color.Black, FontHandler.TextAlign.Right);
		}
		else
		{
			Global.DrawingWrapper.DrawText(firstClaw.ToString(), locationX + 274 - AttackingUnitTop, locationY + 18, 100, Color.Black, FontHandler.TextAlign.Right);
		}
		
		// A result of -1 means armor is bypassed for this attack; like 0, it is shown as "0". A
		// positive value is shown as a subtraction.
		firstClaw = abilityToShow.CalculateTotalArmorForAttack(attackingUnit, modifyingUnit, true, GameInProgress.ThisGame.MyGameMap.ActingUnitHasChangedLocation);
		secondClaw = firstClaw;

		if ( firstClaw > 0 )
		{
			Global.DrawingWrapper.DrawText("-" + secondClaw.ToString(), locationX + 274 - AttackingUnitTop, locationY + 40, 100, Color.Black, FontHandler.TextAlign.Right);
		}
		else
		{
			Global.DrawingWrapper.DrawText("0", locationX + 274 - AttackingUnitTop, locationY + 40, 100, Color.Black, FontHandler.TextAlign.Right);
		}

		firstClaw = abilityToShow.CalculateTotalDefenseForAttack(attackingUnit, modifyingUnit, true, GameInProgress.ThisGame.MyGameMap.ActingUnitHasChangedLocation);
		secondClaw = firstClaw;

		if ( firstClaw > 0 )
		{
			Global.DrawingWrapper.DrawText("-" + secondClaw.ToString(), locationX + 274 - AttackingUnitTop, locationY + 62, 100, Color.Black, FontHandler.TextAlign.Right);
		}
		else
		{
			Global.DrawingWrapper.DrawText("0", locationX + 274 - AttackingUnitTop, locationY + 62, 100, Color.Black, FontHandler.TextAlign.Right);
		}

		// Final change: negative is healing, shown green with a plus sign. Positive is damage,
		// shown red. Zero shows N/A.
		if ( targetDamageTaken < 0 )
		{
			Global.DrawingWrapper.DrawText("+" + (0 - targetDamageTaken).ToString(), locationX + 274 - AttackingUnitTop, locationY + 91, 100, Color.Green, FontHandler.TextAlign.Right);
			Global.DrawingWrapper.DrawText("HP", locationX + 274 - 63, locationY + 91, 50, Color.Green, FontHandler.TextAlign.Right);
		}
		else if ( targetDamageTaken > 0 )
		{
			Global.DrawingWrapper.DrawText(targetDamageTaken.ToString(), locationX + 274 - AttackingUnitTop, locationY + 91, 100, Color.Red, FontHandler.TextAlign.Right);
			Global.DrawingWrapper.DrawText("HP", locationX + 274 - 63, locationY + 91, 50, Color.Red, FontHandler.TextAlign.Right);
		}
		else
		{
			Global.DrawingWrapper.DrawText("N/A", locationX + 274 - 163, locationY + 91, 150, Color.Black, FontHandler.TextAlign.Right);
		}
		Global.DrawingWrapper.FontEnd();

		// Icons beside the three rows of figures: the ability's small icon, StatIcons tile 1, and
		// the target's terrain in a framed half-size tile.
		Global.DrawingWrapper.SpriteBegin("AbilityIconsSmall");
		Global.DrawingWrapper.DrawSpriteTile(abilityToShow._imageNum, 1.0F, locationX + 274 - 31, locationY + 18);
		Global.DrawingWrapper.SpriteEnd();

		Global.DrawingWrapper.SpriteBegin("StatIcons");
		Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, locationX + 274 - 32, locationY + 40);
		Global.DrawingWrapper.SpriteEnd();

		drawingUnit.GetTerrainSquare().DrawHalfSizeTerrainTile(locationX + 274 - 31, locationY + 62);
		Global.DrawingWrapper.DrawBox(locationX + 274 - 31, locationY + 62, 1, 20, Color.Black); // left-side line
		Global.DrawingWrapper.DrawBox(locationX + 274 - 31, locationY + 62, 20, 1, Color.Black); // top line
		Global.DrawingWrapper.DrawBox(locationX + 274 - 31 + 19, locationY + 62, 1, 20, Color.Black); // right line
		Global.DrawingWrapper.DrawBox(locationX + 274 - 31, locationY + 62 + 19, 20, 1, Color.Black); // bottom line

		// The target's HP bar gets its max HP, its HP before the hit and the predicted change.
		Unit.DrawDoubleSizeRoundHPBarWithDamage(locationX + TargetUnitLeft - 10, locationY + TargetUnitTop + (2 * TerrainSquareType.TerrainSquareHeight) - 9, targetMaxHP, targetBeforeHP, targetDamageTaken);

		Global.DrawingWrapper.SpriteBegin("AbilityIconsLarge");
		Global.DrawingWrapper.DrawSpriteTile(abilityToShow.ImageNum, 1.0F, locationX + ActionAbility1Left, locationY + ActionAbility1Top);
		Global.DrawingWrapper.SpriteEnd();

		// The retaliation block mirrors the right-hand column on the left, 35 pixels wide and
		// TargetUnitLeft (119) pixels lower. Its figures are computed with the clone acting and
		// both flags false.
		if ( attackerStatus != null && targetAfterHP > 0 )
		{
			Global.DrawingWrapper.FontBegin("CardNameFont");
			firstClaw = attackerStatus.CalculateAbilityDamageWithoutArmorOrDefense(drawingUnit, attackingUnit, false, false);
			if ( firstClaw < 0 )
			{
				Global.DrawingWrapper.DrawText((0 - firstClaw).ToString(), locationX, locationY + 18 + TargetUnitLeft, 35, Color.Black, FontHandler.TextAlign.Right);
			}
			else
			{
				Global.DrawingWrapper.DrawText(firstClaw.ToString(), locationX, locationY + 18 + TargetUnitLeft, 35, Color.Black, FontHandler.TextAlign.Right);
			}

			firstClaw = attackerStatus.CalculateTotalArmorForAttack(drawingUnit, attackingUnit, false, false);
			secondClaw = firstClaw;

			if ( firstClaw > 0 )
			{
				Global.DrawingWrapper.DrawText("-" + secondClaw.ToString(), locationX, locationY + 40 + TargetUnitLeft, 35, Color.Black, FontHandler.TextAlign.Right);
			}
			else
			{
				Global.DrawingWrapper.DrawText("0", locationX, locationY + 40 + TargetUnitLeft, 35, Color.Black, FontHandler.TextAlign.Right);
			}

			firstClaw = attackerStatus.CalculateTotalDefenseForAttack(drawingUnit, attackingUnit, false, false);
			secondClaw = firstClaw;

			if ( firstClaw > 0 )
			{
				Global.DrawingWrapper.DrawText("-" + secondClaw.ToString(), locationX, locationY + 62 + TargetUnitLeft, 35, Color.Black, FontHandler.TextAlign.Right);
			}
			else
			{
				Global.DrawingWrapper.DrawText("0", locationX, locationY + 62 + TargetUnitLeft, 35, Color.Black, FontHandler.TextAlign.Right);
			}

			if ( attackerDamageTaken < 0 )
			{
				Global.DrawingWrapper.DrawText("+" + (0 - attackerDamageTaken).ToString(), locationX, locationY + 91 + TargetUnitLeft, 35, Color.Green, FontHandler.TextAlign.Right);
				Global.DrawingWrapper.DrawText("HP", locationX + 15, locationY + 91 + TargetUnitLeft, 45, Color.Green, FontHandler.TextAlign.Right);
			}
			else if ( attackerDamageTaken > 0 )
			{
				Global.DrawingWrapper.DrawText(attackerDamageTaken.ToString(), locationX, locationY + 91 + TargetUnitLeft, 35, Color.Red, FontHandler.TextAlign.Right);
				Global.DrawingWrapper.DrawText("HP", locationX + 15, locationY + 91 + TargetUnitLeft, 45, Color.Red, FontHandler.TextAlign.Right);
			}
			else
			{
				Global.DrawingWrapper.DrawText("N/A", locationX + 15, locationY + 91 + TargetUnitLeft, 45, Color.Black, FontHandler.TextAlign.Right);
			}
			Global.DrawingWrapper.FontEnd();

			Global.DrawingWrapper.SpriteBegin("AbilityIconsSmall");
			Global.DrawingWrapper.DrawSpriteTile(attackerStatus._imageNum, 1.0F, locationX + 42, locationY + 18 + TargetUnitLeft);
			Global.DrawingWrapper.SpriteEnd();

			Global.DrawingWrapper.SpriteBegin("StatIcons");
			Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, locationX + 41, locationY + 40 + TargetUnitLeft);
			Global.DrawingWrapper.SpriteEnd();

			Global.DrawingWrapper.DrawBox(locationX + 42 - 1, locationY + 62 + TargetUnitLeft - 1, 22, 22, Color.Black);
			attackingUnit.GetTerrainSquare().DrawHalfSizeTerrainTile(locationX + 42, locationY + 62 + TargetUnitLeft);

			Unit.DrawDoubleSizeRoundHPBarWithDamage(locationX + AttackingUnitLeft - 11, locationY + AttackingUnitTop + (2 * TerrainSquareType.TerrainSquareHeight) - 8, attackerMaxHP, attackerBeforeHP, attackerDamageTaken);

			Global.DrawingWrapper.SpriteBegin("AbilityIconsLarge");
			Global.DrawingWrapper.DrawSpriteTile(attackerStatus.ImageNum, 1.0F, locationX + ActionAbility2Left, locationY + ActionAbility2Top);
			Global.DrawingWrapper.SpriteEnd();

			// The attacker's incoming status icon is drawn only if the attacker would survive the
			// retaliation.
			if ( attackerAfterHP > 0 )
			{
				tempStatus = attackerStatus.GetStatusEffectFromAbility();
				if ( tempStatus != null && ! attackingUnit.HasAbilityComponent("NoStatusEffects") )
				{
					status1Duration = attackerStatus.GetStatusEffectDurationFromAbility();
					tempStatus.Duration = status1Duration;
					tempStatus.DrawAbilityIcon(locationX + AttackingUnitLeft, locationY + AttackingUnitTop + 30, attackingUnit);
				    Global.DrawingWrapper.SpriteBegin("MiscGraphics");
                    Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, locationX + AttackingUnitLeft - 6, locationY + AttackingUnitTop + 42);
					Global.DrawingWrapper.SpriteEnd();
				}
			}
		}
		else
		{
			// Without a retaliation block, including when the target would die, the bottom half
			// shows a label instead. "Cancel" reads undo or cancel depending on whether the
			// attacker has a destination apart from where it stands, "Do Nothing" reads waiting,
			// and anything else reads no retaliation.
			string borders = "";
			if ( abilityToShow.Name == "Cancel" )
			{
				if ( attackingUnit.XLocation != attackingUnit.DestinationXLocation || attackingUnit.YLocation != attackingUnit.DestinationYLocation )
				{
					borders = "Undo Movement";
				}
				else
				{
					borders = "Cancel Action";
				}
			}
			else if ( abilityToShow.Name == "Do Nothing" )
			{
				borders = "Wait at New Location";
			}
			else
			{
				borders = "No Retaliation";
			}
			Global.DrawingWrapper.FontBegin("GeneralBoldFont");
			Global.DrawingWrapper.DrawText(borders, locationX, locationY + AttackingUnitTop + TerrainSquareType.TerrainSquareHeight, 274, Color.Black, FontHandler.TextAlign.Center);
			Global.DrawingWrapper.FontEnd();
		}
		drawingUnit = null;
	}


	/// <summary>
	/// Only stores the ability and unit for DrawAbilityInfo(int, int); nothing is drawn here.
	/// </summary>
	public static void UpdateAbilityInfo(Ability abilityToShow, Unit unitAbilityBelongsTo)
	{
		int tempImgNum = abilityToShow.ImageNum;

		_abilityToShow = abilityToShow;
		_unitAbilityBelongsTo = unitAbilityBelongsTo;
	}


	/// <summary>
	/// Draws an info card in three parts: a fixed 115-pixel header, a middle that grows with the
	/// content, and a bottom edge. Action abilities add targets, range and base effect, plus a
	/// status block when they apply one. Passive abilities show either a passive label or, when the
	/// unit type does not list them, a status-effect label with its duration.
	/// </summary>
	public static void DrawAbilityInfo(Ability abilityToShow, Unit unitAbilityBelongsTo, int locationX, int locationY)
	{
		int tempImgNum = abilityToShow.ImageNum;
		Ability tempStatus = null;
		int firstSectionHeight = 115;
		int secondSection = 45;
		int abilityInfoBoxBuffer = 25;

		if ( abilityToShow.IsActionAbility )
		{
			// Middle heights: 45 for every card, 27 more for an action ability's base-effect line
			// and 100 more for a status block, giving 45, 72 or 172.
			secondSection += 27;
			tempStatus = abilityToShow.GetStatusEffectFromAbility();
			if ( tempStatus != null )
			{
				secondSection += 100;
			}
		}
		int totalHeight = firstSectionHeight + secondSection + abilityInfoBoxBuffer;

		// Draw Top Edge
		if ( abilityToShow.IsActionAbility )
		{
			Global.DrawingWrapper.SpriteBegin("AbilityPopupActionTop");
			Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, locationX, locationY);
			Global.DrawingWrapper.SpriteEnd();
		}
		else
		{
			Global.DrawingWrapper.SpriteBegin("AbilityPopupPassiveTop");
			Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, locationX, locationY);
			Global.DrawingWrapper.SpriteEnd();
		}

		// Draw Middle, Repeating As Necessary
		Global.DrawingWrapper.SpriteBegin("AbilityPopupMiddle");
		// The middle is drawn as whole 60-pixel tiles, then a slice for the remainder. For 172
		// that means tiles at 0 and 60, then a 52-pixel slice at 120. For 45 there is no whole
		// tile, only a 45-pixel slice at 0.
		for (int j = 0; (j + 1) * 60 < secondSection; j++)
		{
			Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, locationX, locationY + firstSectionHeight + j * 60);
		}
		Global.DrawingWrapper.SpriteEnd();
		Global.DrawingWrapper.DrawSectionVertical("AbilityPopupMiddle", 0, 0, secondSection % 60, locationX, locationY + firstSectionHeight + (secondSection / 60) * 60);
		
		// Draw Bottom Edge
		Global.DrawingWrapper.SpriteBegin("AbilityPopupBottom");
		Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, locationX, locationY + firstSectionHeight + secondSection);
		Global.DrawingWrapper.SpriteEnd();

		// Draw Ability Image
		Global.DrawingWrapper.SpriteBegin("AbilityIconsLarge");
		Global.DrawingWrapper.DrawSpriteTile(tempImgNum, 1.0F, locationX + 15, locationY + 16);
		Global.DrawingWrapper.SpriteEnd();

		// Draw Ability Name
		Global.DrawingWrapper.FontBegin("12ptBoldFont");
		Global.DrawingWrapper.DrawText(abilityToShow.Name, locationX + 103, locationY + 16, Color.Black);
		Global.DrawingWrapper.FontEnd();

		// Draw Ability Type
		string description = abilityToShow.Description;
		Global.DrawingWrapper.FontBegin("GeneralBoldFont");
		if ( abilityToShow.IsActionAbility )
		{
			Global.DrawingWrapper.DrawText("(Action Ability)", locationX + 103, locationY + 36, Color.Black);
			// Range shows as one number, or as "min -- max" when the maximum is larger, e.g. "1 --
			// 3".
			string tempRange = abilityToShow._minRange.ToString();
			// Enemies plus allies reads Any Unit. The final else covers every target string that
			// does not include enemies.
			if ( abilityToShow.TargetsEnemies )
			{
				if ( abilityToShow.TargetsAllies )
				{
					Global.DrawingWrapper.DrawText("Targets:  Any Unit", locationX + 113, locationY + 64, Color.Black);
				}
				else
				{
					Global.DrawingWrapper.DrawText("Targets:  Enemies", locationX + 113, locationY + 64, Color.Black);
				}
			}
			else
			{
				Global.DrawingWrapper.DrawText("Targets:  Allies", locationX + 113, locationY + 64, Color.Black);
			}
			if ( abilityToShow._maxRange > abilityToShow._minRange )
			{
				tempRange = tempRange + " -- " + abilityToShow._maxRange.ToString();
			}
			Global.DrawingWrapper.DrawText("Range: " + tempRange, locationX + 113, locationY + 84, Color.Black);
		}
		else
		{
			// An ability that the unit type does not list among its own abilities is shown as a
			// status effect on this unit.
			if ( ! abilityToShow.IsAbilityAStatusEffect(unitAbilityBelongsTo.UnitType) )
			{
				Global.DrawingWrapper.DrawText("(Passive Ability)", locationX + 103, locationY + 36, Color.Black);
			}
			else
			{
				Global.DrawingWrapper.DrawText("(Status Effect)", locationX + 103, locationY + 36, locationY + 25, Color.Black);
				string tempText = abilityToShow.Duration.ToString();
				if ( abilityToShow.Duration == -1 )
				{
					tempText = "Infinite";
				}
				Global.DrawingWrapper.DrawText("Duration: " + tempText, locationX + 103, locationY + 54, locationY + 25, Color.Black);
			}
		}

		// Draw Description
		Global.DrawingWrapper.DrawText(description, locationX + 23, locationY + 114, 274, Color.Black);
		Global.DrawingWrapper.FontEnd();

		if ( abilityToShow.IsActionAbility )
		{
			Global.DrawingWrapper.DrawBox(locationX + 23, locationY + 167, 274, 1, Color.Black);
			int damage = 0;
			Global.DrawingWrapper.FontBegin("12ptBoldFont");
			// Base amount is ceil(Skill × SkillMultiplier), before halving rules, armor or
			// defense; e.g. skill 7 with multiplier 1.5 gives 10.5, shown as 11.
			if ( abilityToShow._effectType == "Heal" )
			{
				damage = (int)System.Math.Ceiling((double)unitAbilityBelongsTo.Skill * (double)abilityToShow.SkillMultiplier);
				Global.DrawingWrapper.DrawText("Base Heal: " + damage.ToString() + " HP", locationX + 23, locationY + 172, Color.Black);
			}
			else if ( abilityToShow._effectType == "Damage" )
			{
				damage = (int)System.Math.Ceiling((double)unitAbilityBelongsTo.Skill * (double)abilityToShow.SkillMultiplier);
				Global.DrawingWrapper.DrawText("Base Damage: " + damage.ToString() + " HP", locationX + 23, locationY + 172, Color.Black);
			}
			else
			{
				Global.DrawingWrapper.DrawText("(No healing or damage to target)", locationX + 23, locationY + 172, Color.Black);
			}
			Global.DrawingWrapper.FontEnd();

			// Status block below a rule at y+195: the status icon with its duration badge, then
			// its name, its duration (-1 shown as infinite) and its description.
			if ( tempStatus != null )
			{
				Global.DrawingWrapper.DrawBox(locationX + 23, locationY + 195, 274, 1, Color.Black);
				int statusEffectDuration = abilityToShow.GetStatusEffectDurationFromAbility();
				tempStatus.Duration = statusEffectDuration;
				tempStatus.DrawAbilityIcon(locationX + 23, locationY + 203, unitAbilityBelongsTo);
				Global.DrawingWrapper.SpriteBegin("MiscGraphics");
				Global.DrawingWrapper.DrawSpriteTile(1, 1.0F, locationX + 18, locationY + 203 + 15);
				Global.DrawingWrapper.SpriteEnd();

				Global.DrawingWrapper.FontBegin("12ptBoldFont");
				Global.DrawingWrapper.DrawText(tempStatus.Name, locationX + 68, locationY + 203, 310, Color.Black);
				Global.DrawingWrapper.FontEnd();
				Global.DrawingWrapper.FontBegin("GeneralBoldFont");
				int tempDuration = abilityToShow.GetStatusEffectDurationFromAbility();
				string tempText = "";
				if ( tempDuration == -1 )
				{
					tempText = "(Infinite)";
				}
				else
				{
					tempText = tempDuration.ToString();
				}
				Global.DrawingWrapper.DrawText("Duration:  " + tempText, locationX + 68, locationY + 203 + 22, 310, Color.Black);
				Global.DrawingWrapper.DrawText(tempStatus.Description, locationX + 23, locationY + 245, 274, Color.Black);
				Global.DrawingWrapper.FontEnd();
			}
		}
	}

	/// <summary>
	/// Redraws what UpdateAbilityInfo last stored, so UpdateAbilityInfo has to run first.
	/// </summary>
	public static void DrawAbilityInfo(int locationX, int locationY)
	{
		DrawAbilityInfo(_abilityToShow, _unitAbilityBelongsTo, locationX, locationY);
	}

	/// <summary>
	/// Begins the full-screen battle sequence. It sets the action queue's waiting flag, which
	/// ApplyAbility clears at the end, stores the combatants, and decides once whether retaliation
	/// will play. The target ability is used only in phase 6, which is reached only when
	/// retaliation was found here.
	/// </summary>
	public static void StartBattleAnimation(Unit battleAnimationAttackingUnit, Unit battleAnimationTargetUnit, Ability battleAnimationAttackingAbility, Ability battleAnimationTargetAbility)
	{
		GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = true;

		_battleAnimationAttackingUnit = battleAnimationAttackingUnit;
		_battleAnimationTargetUnit = battleAnimationTargetUnit;
		_battleAnimationAttackingAbility = battleAnimationAttackingAbility;
		_battleAnimationTargetAbility = battleAnimationTargetAbility;
		if ( _battleAnimationTargetUnit.CheckForRetaliation(_battleAnimationAttackingUnit, _battleAnimationAttackingAbility, false) == null )
		{
			_battleAnimationRetalliate = false;
		}
		else
		{
			_battleAnimationRetalliate = true;
		}
		
		_battleAnimationPhase = 0;

		int actingFrame1 = _battleAnimationAttackingUnit.UnitType.UnitImageNum * 2;
		int actingFrame2 = (_battleAnimationAttackingUnit.UnitType.UnitImageNum * 2) + 1;
		int targetFrame1 = _battleAnimationTargetUnit.UnitType.UnitImageNum * 2;
		int targetFrame2 = (_battleAnimationTargetUnit.UnitType.UnitImageNum * 2) + 1;

		_battleAnimationStartTime = DateTime.Now;
	}
	/// <summary>
	/// Runs once per frame. It moves to the next phase when time is up, lets a click or
	/// Space/Escape jump to the zoom-out, draws the frame, and applies the ability once the
	/// zoom-out is over. Phase 0 lasts 0.5 s; phases 2, 3 and 5 last 0.2 s; phases 4 and 6 last
	/// their ability's effect duration; phase 10 lasts 0.75 s; all others last zero.
	/// </summary>
	public static void DrawBattleAnimation()
	{
		_nowTime = DateTime.Now;
		_timespan = new TimeSpan( _nowTime.Ticks - _battleAnimationStartTime.Ticks );

		bool endAnimation = false;
		float phaseDuration = 0;

		switch ( _battleAnimationPhase )
		{
			case 0:
				phaseDuration = 0.5F;
				break;
			case 2:
				phaseDuration = 0.2F;
				break;
			case 3:
				phaseDuration = 0.2F;
				break;
			case 4:
				phaseDuration = _battleAnimationAttackingAbility.BattleEffectDuration;
				break;
			case 5:
				phaseDuration = 0.2F;
				break;
			case 6:
				phaseDuration = _battleAnimationTargetAbility.BattleEffectDuration;
				break;
			case 10:
				phaseDuration = 0.75F;
				break;
		}

		// Trace with retaliation: 0 → 1 → 2 → 3 (attacker sound) → 4 → 5 (target sound) → 6 → 7 →
		// 10 → 11. Without retaliation, 5 goes straight to 10. Phases 1 and 7 are passed in the
		// same frame they are reached.
		if ( _timespan.TotalSeconds >= phaseDuration )
		{
			_battleAnimationPhase++;
			_battleAnimationStartTime = _nowTime;
			_timespan = new TimeSpan(0);
			// Called on every phase change and on every skip, before the next phase draws any
			// effects.
			BattleEffect.CleanUpBattleEffects();

			if ( _battleAnimationPhase == 3 )
			{
				_playBattleActionSound(_battleAnimationAttackingUnit, _battleAnimationAttackingAbility);
			}

			// On entering phase 5 the retaliation flag decides: without retaliation the sequence
			// goes straight to the zoom-out, otherwise the target's sound starts.
			if ( _battleAnimationPhase == 5 && _battleAnimationStartTime == _nowTime )
			{
				if ( ! _battleAnimationRetalliate )
				{
					_battleAnimationPhase = 10;
				}
				else
				{
					_playBattleActionSound(_battleAnimationTargetUnit, _battleAnimationTargetAbility);
				}
			}

			// Phase 1 has no length of its own and is passed in the same frame it is reached.
			if ( _battleAnimationPhase == 1 )
			{
				_battleAnimationPhase = 2;
			}

			// After the retaliation effects, phases 7 to 9 are passed and the zoom-out begins.
			if ( _battleAnimationPhase == 7 )
			{
				_battleAnimationPhase = 10;
			}

			// Passing 10 means the zoom-out is over. ApplyAbility runs after this last frame is
			// drawn.
			if ( _battleAnimationPhase > 10 )
			{
				endAnimation = true;
			}
		}
		
		// A left click during phases 2 to 9 skips to the zoom-out. The result is still applied
		// when phase 10 ends.
		if ( _battleAnimationPhase > 1 && _battleAnimationPhase < 10 )
		{
			if ( GameInProgress.ThisGame.Mouse.LeftButtonJustPressed )
			{
				_battleAnimationPhase = 10;
				_battleAnimationStartTime = _nowTime;
				_timespan = new TimeSpan(0);
				BattleEffect.CleanUpBattleEffects();
			}
		}
		
		if ( _battleAnimationPhase > 1 && _battleAnimationPhase < 10 )
		{
			if ( GameInProgress.ThisGame.Keyboard.KeysPressed != null )
			{
				foreach ( BufferedData key in GameInProgress.ThisGame.Keyboard.KeysPressed )
				{
					// In DirectInput buffered data, the high bit (128) of Data marks a key going
					// down, so key releases are ignored.
					if ( key.Data == 128 && ( key.Offset == 57 || key.Offset == 01) ) // space key and escape key
					{
						_battleAnimationPhase = 10;
						_battleAnimationStartTime = _nowTime;
						_timespan = new TimeSpan(0);
						BattleEffect.CleanUpBattleEffects();
					}

				}
			}
		}
		// Drawn on the final frame too, in phase 11, when the backdrop alpha is 0.
		_buildBattleAnimationSurface(phaseDuration);

		if ( endAnimation )
		{
			ApplyAbility(_battleAnimationAttackingUnit, _battleAnimationTargetUnit, _battleAnimationAttackingAbility);
		}
	}

	/// <summary>
	/// Commits the attack. It applies the ability for real, lets the target retaliate, queues the
	/// attack and targeted map animations, and kills any unit left at 0 HP or less. It then ends
	/// the unit's action, fills the undo buffer, advances the internet game state and clears the
	/// waiting flag.
	/// </summary>
	public static void ApplyAbility(Unit battleAnimationAttackingUnit, Unit battleAnimationTargetUnit, Ability battleAnimationAttackingAbility)
	{
		battleAnimationAttackingAbility.ApplyActionAbilityToTarget(battleAnimationAttackingUnit, battleAnimationTargetUnit, true, true, Player.Players[battleAnimationAttackingUnit.PlayerNum]);
		battleAnimationTargetUnit.CheckForAndHandleRetaliation(battleAnimationAttackingUnit, battleAnimationAttackingAbility, true);
		// The attack animation plays at the attacker's destination square and the targeted one at
		// the target's square.
		UnitAnimation.AddNewUnitAnimation(new UnitAttackAnimation(battleAnimationAttackingUnit.DestinationXLocation, battleAnimationAttackingUnit.DestinationYLocation));
		UnitAnimation.AddNewUnitAnimation(new UnitTargettedAnimation(battleAnimationTargetUnit.XLocation, battleAnimationTargetUnit.YLocation));
		// The target is checked first. The attacker can only have fallen to retaliation, so the
		// ability that killed it is looked up again from the target.
		if ( battleAnimationTargetUnit.CurrentHP <= 0 )
		{
			battleAnimationTargetUnit.Kill(battleAnimationAttackingAbility, battleAnimationAttackingUnit.PlayerNum, GameInProgress.ThisGame.MyGameMap.gameMapUnits);
			Unit.HandleUnitDeathForGameInProgress(battleAnimationTargetUnit, GameInProgress.ThisGame);
		}
		if ( battleAnimationAttackingUnit.CurrentHP <= 0 )
		{
			battleAnimationAttackingUnit.Kill(battleAnimationTargetUnit.CheckForRetaliation(battleAnimationAttackingUnit, battleAnimationAttackingAbility, true), battleAnimationTargetUnit.PlayerNum, GameInProgress.ThisGame.MyGameMap.gameMapUnits);
			Unit.HandleUnitDeathForGameInProgress(battleAnimationAttackingUnit, GameInProgress.ThisGame);
		}
		GameInProgress.ThisGame.MyGameMap.EndUnitAction();
		GameInProgress.ThisGame.PopulateUndoBuffer();
		InternetGameSettings.UpdateGameStateForNextAction();
		GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
	}


	private static void _playBattleActionSound(Unit actingUnit, Ability abilityBeingUsed)
	{
		Global.SoundWrapper.SoundBegin(abilityBeingUsed.Sound);
	}
	/// <summary>
	/// Renders one frame of the battle overlay from the phase and time in the static fields. It
	/// draws a dim backdrop, the vs or helps banner, the attacker on the left, the target at x=400
	/// with a negated scale, and the battle effects that are active.
	/// </summary>
	private static void _buildBattleAnimationSurface(float phaseDuration)
	{
		// Progress through the phase, from 0 to 1 and clamped; e.g. 0.25 s into the 0.5 s phase 0
		// gives 0.5.
		float phaseCompletion = (float)_timespan.TotalSeconds / phaseDuration;
		if ( phaseCompletion > 1 )
		{
			phaseCompletion = 1;
		}

		// Each unit type has two frames in the full image sheets: 2×UnitImageNum, used before the
		// unit acts, and the next frame, used from its action on.
		int actingFrame1 = _battleAnimationAttackingUnit.UnitType.UnitImageNum * 2;
		int actingFrame2 = (_battleAnimationAttackingUnit.UnitType.UnitImageNum * 2) + 1;
		int targetFrame1 = _battleAnimationTargetUnit.UnitType.UnitImageNum * 2;
		int targetFrame2 = (_battleAnimationTargetUnit.UnitType.UnitImageNum * 2) + 1;

		int fromLeft = 0;
		int topDistance = 0;
		int currentLeft = 0;
		int currentTop = 0;
		int currentAdded = 0;
		float currentImageScale = 0;
		Color currentColor;

		float backgroundAlpha = 1.0F;
		float bckgdPct = 0.2F;

		// The backdrop fades in over the first 0.2 s of phase 0 and out over the last 0.2 s of
		// phase 10, up to alpha 127; e.g. 0.1 s into phase 0 gives 0.5 × 127 = 63.
		if ( _battleAnimationPhase == 0 && _timespan.TotalSeconds < bckgdPct )
		{
			backgroundAlpha = (float)(_timespan.TotalSeconds / bckgdPct);
		}
		else if ( _battleAnimationPhase == 10 && ( phaseDuration - _timespan.TotalSeconds ) < bckgdPct )
		{
			backgroundAlpha = (float)((phaseDuration - _timespan.TotalSeconds) / bckgdPct);
		}
		else if ( _battleAnimationPhase == 11 )
		{
			backgroundAlpha = 0;
		}
		Global.DrawingWrapper.DrawBox(0, 0, 800, 600, Color.Black.ToArgb(), (int)(backgroundAlpha * 127));

		// 1. draw vs image
		if ( _battleAnimationAttackingUnit.PlayerNum != _battleAnimationTargetUnit.PlayerNum )
		{
			Global.DrawingWrapper.SpriteBegin("vsImage");
			if ( _battleAnimationPhase == 0 )
			{
				// top-left destination should be (280, 420)
				// 280 if from left
				// 600 is from top
				fromLeft = (int)(600 - (phaseCompletion * (600 - _vsDestinationTop)));
				topDistance = 600 - fromLeft;
				if ( topDistance > 0 )
				{
					Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, _vsDestinationLeft, fromLeft, Color.FromArgb((int)(phaseCompletion * 255), Color.White));
				}
			}

			if ( _battleAnimationPhase > 1 && _battleAnimationPhase < 10 )
			{
				Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, _vsDestinationLeft, _vsDestinationTop, Color.White);
			}

			if ( _battleAnimationPhase == 10 )
			{
				// Phase 10 runs the slide and fade in reverse.
				fromLeft = (int)(_vsDestinationTop + (phaseCompletion * (600 - _vsDestinationTop)));
				topDistance = 600 - fromLeft;
				if ( topDistance > 0 )
				{
					Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, _vsDestinationLeft, fromLeft, Color.FromArgb((int)((1 - phaseCompletion) * 255), Color.White));
				}
			}
			Global.DrawingWrapper.SpriteEnd();
		}
		else
		{
			Global.DrawingWrapper.SpriteBegin("helpsImage");
			if ( _battleAnimationPhase == 0 )
			{
				// top-left destination should be (269, 440)
				// 269 if from left
				// 600 is from top
				fromLeft = (int)(600 - (phaseCompletion * (600 - _helpsDestinationTop)));
				topDistance = 600 - fromLeft;
				if ( topDistance > 0 )
				{
					Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, _helpsDestinationLeft, fromLeft, Color.FromArgb((int)(phaseCompletion * 255), Color.White));
				}
			}

			if ( _battleAnimationPhase > 1 && _battleAnimationPhase < 10 )
			{
				Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, _helpsDestinationLeft, _helpsDestinationTop, Color.White);
			}

			if ( _battleAnimationPhase == 10 )
			{
				fromLeft = (int)(_helpsDestinationTop + (phaseCompletion * (600 - _helpsDestinationTop)));
				topDistance = 600 - fromLeft;
				if ( topDistance > 0 )
				{
					Global.DrawingWrapper.DrawSprite(1.0F, 0.0F, _helpsDestinationLeft, fromLeft, Color.FromArgb((int)((1 - phaseCompletion) * 255), Color.White));
				}
			}
			Global.DrawingWrapper.SpriteEnd();
		}

		// 2. draw attacking unit
		Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + _battleAnimationAttackingUnit.UnitType.Race.ID + "_Player" + _battleAnimationAttackingUnit.PlayerNum.ToString());
		if ( _battleAnimationPhase == 0 )
		{
			// The attacker grows from its destination's map square to full size at (0,0). Its
			// scale goes from TerrainSquareHeight/600 to 1 while its tint is blended by the
			// progress.
			currentLeft = _battleAnimationAttackingUnit.DestinationXLocation * TerrainSquare.TerrainSquareWidth;
			currentTop = _battleAnimationAttackingUnit.DestinationYLocation * TerrainSquare.TerrainSquareHeight;
			fromLeft = (int)(currentLeft - ( phaseCompletion * currentLeft));
			topDistance = (int)(currentTop - (phaseCompletion * currentTop));
			currentImageScale = (float)((TerrainSquare.TerrainSquareHeight + (phaseCompletion * (600 - TerrainSquare.TerrainSquareHeight))) / 600 );
			currentColor = Global.AverageTwoColorsWithPercent(Color.White, Color.Black, phaseCompletion);
			Global.DrawingWrapper.DrawSpriteTile(actingFrame1, currentImageScale, fromLeft, topDistance, currentColor);
			_lastShownAttackerFrameNum = actingFrame1;
			_lastShownTargetFrameNum = targetFrame1;
		}

		// Phases 1–2 show the first frame and phases 3–5 the second. The attacker is not drawn in
		// phase 6.
		if ( _battleAnimationPhase > 0 && _battleAnimationPhase < 3 )
		{
			Global.DrawingWrapper.DrawSpriteTile(actingFrame1, 1.0F, 0, 0);
			_lastShownAttackerFrameNum = actingFrame1;
		}

		if ( _battleAnimationPhase >= 3 && _battleAnimationPhase < 6 )
		{
			Global.DrawingWrapper.DrawSpriteTile(actingFrame2, 1.0F, 0, 0);
			_lastShownAttackerFrameNum = actingFrame2;
		}

		// The zoom-out shrinks the last frame shown back onto the attacker's destination square.
		if ( _battleAnimationPhase == 10 )
		{
			currentLeft = _battleAnimationAttackingUnit.DestinationXLocation * TerrainSquare.TerrainSquareWidth;
			currentTop = _battleAnimationAttackingUnit.DestinationYLocation * TerrainSquare.TerrainSquareHeight;
			fromLeft = (int)(currentLeft - ( (1 - phaseCompletion) * currentLeft));
			topDistance = (int)(currentTop - ((1 - phaseCompletion) * currentTop));
			currentImageScale = (float)((TerrainSquare.TerrainSquareHeight + ((1 - phaseCompletion) * (600 - TerrainSquare.TerrainSquareHeight))) / 600 );
			currentColor = Global.AverageTwoColorsWithPercent(Color.White, Color.Black, 1.0F - phaseCompletion);
			Global.DrawingWrapper.DrawSpriteTile(_lastShownAttackerFrameNum, currentImageScale, fromLeft, topDistance, currentColor);
		}
		Global.DrawingWrapper.SpriteEnd();

		// 3. draw target unit's retaliation skill
		if ( _battleAnimationPhase == 6 )
		{
			Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + _battleAnimationTargetUnit.UnitType.Race.ID + "_Player" + _battleAnimationTargetUnit.PlayerNum.ToString());
			Global.DrawingWrapper.DrawSpriteTile(targetFrame2, -1, 400, 0);
			Global.DrawingWrapper.SpriteEnd();
			for (int h = 0; h < _battleAnimationTargetAbility._battleEffects.Length; h++)
			{
				// An effect runs from Delay to Delay + TimeToRun seconds into the phase and
				// receives the time since its own start. For example, Delay 0.3 and TimeToRun 0.5
				// run from 300 to 800 ms, and at 500 ms animTime is 0.2.
				if ( _timespan.TotalMilliseconds >= (_battleAnimationTargetAbility._battleEffects[h].Delay * 1000) && _timespan.TotalMilliseconds < ((_battleAnimationTargetAbility._battleEffects[h].TimeToRun + _battleAnimationTargetAbility._battleEffects[h].Delay) * 1000) )
				{
					float animTime = (float)_timespan.TotalSeconds - _battleAnimationTargetAbility._battleEffects[h].Delay;

					// true marks a retaliation effect. The attacker is passed as the unit it lands
					// on.
					_battleAnimationTargetAbility._battleEffects[h].DrawAnimation(animTime, true, _battleAnimationAttackingUnit, _battleAnimationTargetAbility);
				}
			}
		}

		// 4. draw target unit
		Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + _battleAnimationTargetUnit.UnitType.Race.ID + "_Player" + _battleAnimationTargetUnit.PlayerNum.ToString());
		if ( _battleAnimationPhase == 0 )
		{
			currentLeft = _battleAnimationTargetUnit.XLocation * TerrainSquare.TerrainSquareWidth;
			currentTop = _battleAnimationTargetUnit.YLocation * TerrainSquare.TerrainSquareHeight;
			// The target's path ends 400 pixels from the left. Every target draw negates the
			// scale, which the attacker's draws do not.
			fromLeft = (int)(currentLeft - ( phaseCompletion * currentLeft)) + (int)(400 * phaseCompletion);
			topDistance = (int)(currentTop - (phaseCompletion * currentTop));
			currentImageScale = (float)((TerrainSquare.TerrainSquareHeight + (phaseCompletion * (600 - TerrainSquare.TerrainSquareHeight))) / 600 );
			currentColor = Global.AverageTwoColorsWithPercent(Color.White, Color.Black, phaseCompletion);
			Global.DrawingWrapper.DrawSpriteTile(targetFrame1, 0 - currentImageScale, fromLeft, topDistance, currentColor);
		}

		// First frame up to phase 4, second frame from phase 5 on; phase 6 is drawn above.
		if ( _battleAnimationPhase >= 2 && _battleAnimationPhase <= 4 )
		{
			Global.DrawingWrapper.DrawSpriteTile(targetFrame1, -1, 400, 0);
			_lastShownTargetFrameNum = targetFrame1;
		}

		if ( ( _battleAnimationPhase > 4 && _battleAnimationPhase <= 5 ) || ( _battleAnimationPhase >= 7 && _battleAnimationPhase < 10 ) )
		{
			Global.DrawingWrapper.DrawSpriteTile(targetFrame2, -1, 400, 0);
			_lastShownTargetFrameNum = targetFrame2;
		}

		if ( _battleAnimationPhase == 10 )
		{
			currentLeft = _battleAnimationTargetUnit.XLocation * TerrainSquare.TerrainSquareWidth;
			currentTop = _battleAnimationTargetUnit.YLocation * TerrainSquare.TerrainSquareHeight;
			fromLeft = (int)(currentLeft - ( (1 - phaseCompletion) * currentLeft)) + (int)(400 * (1 - phaseCompletion));
			topDistance = (int)(currentTop - ((1 - phaseCompletion) * currentTop));
			currentImageScale = (float)((TerrainSquare.TerrainSquareHeight + ((1 - phaseCompletion) * (600 - TerrainSquare.TerrainSquareHeight))) / 600 );
			currentColor = Global.AverageTwoColorsWithPercent(Color.White, Color.Black, 1.0F - phaseCompletion);
			Global.DrawingWrapper.DrawSpriteTile(_lastShownTargetFrameNum, 0 - currentImageScale, fromLeft, topDistance, currentColor);
		}
		Global.DrawingWrapper.SpriteEnd();

		// 5. draw attacker's skill
		if ( _battleAnimationPhase == 4 )
		{
			for (int h = 0; h < _battleAnimationAttackingAbility._battleEffects.Length; h++)
			{
				if ( _timespan.TotalMilliseconds >= (_battleAnimationAttackingAbility._battleEffects[h].Delay * 1000) && _timespan.TotalMilliseconds < ((_battleAnimationAttackingAbility._battleEffects[h].TimeToRun + _battleAnimationAttackingAbility._battleEffects[h].Delay) * 1000) )
				{
					float animTime = (float)_timespan.TotalSeconds - _battleAnimationAttackingAbility._battleEffects[h].Delay;

					_battleAnimationAttackingAbility._battleEffects[h].DrawAnimation(animTime, false, _battleAnimationTargetUnit, _battleAnimationAttackingAbility);
				}
			}
		}
	}

	/// <summary>
	/// Marks each quadrant of the visible map, split at the middle of the view, that holds the
	/// attacker's current square, its destination or the target. Three points can fill at most
	/// three of the four quadrants, so a free one is always found. For example, a view 16 squares
	/// wide starting at LeftmostDisplayedRow 10 puts x &lt; 18 on the left.
	/// </summary>
	private static void _determineQuadrantForAbilityTargetInfo(Unit attackingUnit, Unit targetUnit)
	{
		bool quad0HasNoUnits = true;
		bool quad1HasNoUnits = true;
		bool quad2HasNoUnits = true;
		bool quad3HasNoUnits = true;
		if ( (float)attackingUnit.XLocation < (float)(GameInProgress.ThisGame.MyGameMap.LeftmostDisplayedRow + ((float)GameMap.NumSquaresToDisplayX * 0.5)) )
		{
			if ( (float)attackingUnit.YLocation < (float)(GameInProgress.ThisGame.MyGameMap.TopmostDisplayedCol + ((float)GameMap.NumSquaresToDisplayY * 0.5)) )
			{
				quad0HasNoUnits = false;
			}
			else
			{
				quad2HasNoUnits = false;
			}
		}
		else
		{
			if ( (float)attackingUnit.YLocation < (float)(GameInProgress.ThisGame.MyGameMap.TopmostDisplayedCol + ((float)GameMap.NumSquaresToDisplayY * 0.5)) )
			{
				quad1HasNoUnits = false;
			}
			else
			{
				quad3HasNoUnits = false;
			}
		}
		if ( (float)attackingUnit.DestinationXLocation < (float)(GameInProgress.ThisGame.MyGameMap.LeftmostDisplayedRow + ((float)GameMap.NumSquaresToDisplayX * 0.5)) )
		{
			if ( (float)attackingUnit.DestinationYLocation < (float)(GameInProgress.ThisGame.MyGameMap.TopmostDisplayedCol + ((float)GameMap.NumSquaresToDisplayY * 0.5)) )
			{
				quad0HasNoUnits = false;
			}
			else
			{
				quad2HasNoUnits = false;
			}
		}
		else
		{
			if ( (float)attackingUnit.DestinationYLocation < (float)(GameInProgress.ThisGame.MyGameMap.TopmostDisplayedCol + ((float)GameMap.NumSquaresToDisplayY * 0.5)) )
			{
				quad1HasNoUnits = false;
			}
			else
			{
				quad3HasNoUnits = false;
			}
		}
		if ( (float)targetUnit.XLocation < (float)(GameInProgress.ThisGame.MyGameMap.LeftmostDisplayedRow + ((float)GameMap.NumSquaresToDisplayX * 0.5)) )
		{
			if ( (float)targetUnit.YLocation < (float)(GameInProgress.ThisGame.MyGameMap.TopmostDisplayedCol + ((float)GameMap.NumSquaresToDisplayY * 0.5)) )
			{
				quad0HasNoUnits = false;
			}
			else
			{
				quad2HasNoUnits = false;
			}
		}
		else
		{
			if ( (float)targetUnit.YLocation < (float)(GameInProgress.ThisGame.MyGameMap.TopmostDisplayedCol + ((float)GameMap.NumSquaresToDisplayY * 0.5)) )
			{
				quad1HasNoUnits = false;
			}
			else
			{
				quad3HasNoUnits = false;
			}
		}
		// Free quadrants are tried in the order 0 (top-left), 1 (top-right), 2 (bottom-left), 3
		// (bottom-right).
		if ( quad0HasNoUnits )
		{
			_quadrantForAbilityTargetDisplay = 0;
		}
		else
		{
			if ( quad1HasNoUnits )
			{
				_quadrantForAbilityTargetDisplay = 1;
			}
			else
			{
				if ( quad2HasNoUnits )
				{
					_quadrantForAbilityTargetDisplay = 2;
				}
				else
				{
					if ( quad3HasNoUnits )
					{
						_quadrantForAbilityTargetDisplay = 3;
					}
				}
			}
		}
	}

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
			return _ID;
		}
	}
	public int ImageNum
	{
		get
		{
			return _imageNum;
		}
	}
	public int MinRange
	{
		get
		{
			return _minRange;
		}
	}
	public int MaxRange
	{
		get
		{
			return _maxRange;
		}
	}
	/// <summary>
	/// Writable so that a cloned status effect can carry the duration taken from its source
	/// ability's component. -1 is shown as infinite.
	/// </summary>
	public int Duration
	{
		get
		{
			return _duration;
		}
		set
		{
			_duration = value;
		}
	}
	public float SkillMultiplier
	{
		get
		{
			return _skillMultiplier;
		}
	}
	public string ActionAnimation
	{
		get
		{
			return _actionAnimation;
		}
	}
	public string EffectType
	{
		get
		{
			return _effectType;
		}
	}
	/// <summary>
	/// Case-insensitive. "both" counts for both TargetsEnemies and TargetsAllies. An empty string,
	/// which passive abilities have, counts for neither.
	/// </summary>
	public bool TargetsEnemies
	{
		get
		{
			if ( _targets.ToLower() == "enemies" || _targets.ToLower() == "both" )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
	public bool TargetsAllies
	{
		get
		{
			if ( _targets.ToLower() == "allies" || _targets.ToLower() == "both" )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
	public string Description
	{
		get
		{
			return _description;
		}
	}
	public bool IsActionAbility
	{
		get
		{
			return _isActionAbility;
		}
	}
	public string Sound
	{
		get
		{
			return _sound;
		}
	}
	public BattleEffect[] BattleEffects
	{
		get
		{
			return _battleEffects;
		}
	}
	public float BattleEffectDuration
	{
		get
		{
			return _battleEffectDuration;
		}
	}

	/// <summary>
	/// Copy constructor behind Clone. Each field is copied and each battle effect is cloned into a
	/// new array, so changing the copy's effects or Duration leaves the table entry untouched.
	/// </summary>
	private Ability(Ability abilityToClone)
	{
		_name = abilityToClone._name;
		_ID = abilityToClone._ID;
		_imageNum = abilityToClone._imageNum;
		_minRange = abilityToClone._minRange;
		_maxRange = abilityToClone._maxRange;
		_duration = abilityToClone._duration;
		_skillMultiplier = abilityToClone._skillMultiplier;
		_actionAnimation = abilityToClone._actionAnimation;
		_effectType = abilityToClone._effectType;
		_targets = abilityToClone._targets;
		_description = abilityToClone._description;
		_isActionAbility = abilityToClone._isActionAbility;
		_abilityComponents = abilityToClone._abilityComponents;
		_sound = abilityToClone._sound;

		_battleEffects = new BattleEffect[abilityToClone._battleEffects.Length];
		for ( int i = 0; i < abilityToClone._battleEffects.Length; i++ )
		{
			_battleEffects[i] = abilityToClone._battleEffects[i].Clone();
		}
		_battleEffectDuration = abilityToClone._battleEffectDuration;
	}
	/// <summary>
	/// Passive ability: duration stays -1, and ranges, multiplier and targets stay at their
	/// defaults.
	/// </summary>
	public Ability(string name, string ID, int imageNum, string description, string abilityComponents)
	{
		_name = name;
		_ID = ID;
		_imageNum = imageNum;
		_description = description;
		_abilityComponents = abilityComponents;
		_isActionAbility = false;
		_battleEffects = new BattleEffect[0];
	}
	/// <summary>
	/// Passive ability or status effect with an explicit duration.
	/// </summary>
	public Ability(string name, string ID, int imageNum, string description, string abilityComponents, int duration)
	{
		_name = name;
		_ID = ID;
		_imageNum = imageNum;
		_description = description;
		_abilityComponents = abilityComponents;
		_duration = duration;
		_isActionAbility = false;
		_battleEffects = new BattleEffect[0];
	}
	/// <summary>
	/// Marks the ability as an action ability; _duration keeps its default of -1.
	/// </summary>
	public Ability(string name, string ID, int imageNum, string description, int minRange, int maxRange, float skillMultiplier, string actionAnimation, string effectType, string targets, string abilityComponents, string sound, BattleEffect[] battleEffects, float battleEffectDuration)
	{
		_name = name;
		_ID = ID;
		_imageNum = imageNum;
		_description = description;
		_minRange = minRange;
		_maxRange = maxRange;
		_skillMultiplier = skillMultiplier;
		_actionAnimation = actionAnimation;
		_effectType = effectType;
		_targets = targets;
		_description = description;
		_abilityComponents = abilityComponents;
		_sound = sound;
		_battleEffectDuration = battleEffectDuration;
		_battleEffects = battleEffects;
		_isActionAbility = true;
	}

	/// <summary>
	/// Used whenever a table entry is handed out to be changed, such as a status effect that gets
	/// its own Duration.
	/// </summary>
	public Ability Clone()
	{
		Ability newAbility = new Ability(this);
		return newAbility;
	}

	/// <summary>
	/// Fills in whether the acting unit moved from the map's current state.
	/// </summary>
	public void ApplyActionAbilityToTarget(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit, bool forReal, Player actingUnitsOwner)
	{
		ApplyActionAbilityToTarget(actingUnit, targetUnit, actingUnitIsAttackingUnit, forReal, actingUnitsOwner, GameInProgress.ThisGame.MyGameMap.ActingUnitHasChangedLocation);
	}
	/// <summary>
	/// Applies the ability to targetUnit: the HP change for Damage and Heal types, optional gold,
	/// status removal, a new status, and spend or unspend. With forReal false no gold is paid and
	/// no sounds play, but the target is still changed, which is why the preview passes a clone.
	/// </summary>
	public void ApplyActionAbilityToTarget(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit, bool forReal, Player actingUnitsOwner, bool actingUnitHasChangedLocation)
	{
		int damage = 0;
		switch ( _effectType )
		{
			case "Damage":
				damage = CalculateDamageToTarget(actingUnit, targetUnit, actingUnitIsAttackingUnit, actingUnitHasChangedLocation);
				targetUnit.DealDamage(damage);
				// Pays the owner the component's first parameter per point of damage, e.g.
				// AttackerGoldForDamage_2 with 5 damage gives 10. Nothing is paid when the
				// campaign mission sets NoIncome for the acting player.
				if ( HasAbilityComponent("AttackerGoldForDamage") && damage > 0 && forReal && ( GameInProgress.ThisGame.MyCampaignMission == null || ( GameInProgress.ThisGame.MyCampaignMission != null && ! GameInProgress.ThisGame.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoIncome", actingUnit.PlayerNum) ) ) )
				{
					actingUnitsOwner.GivePlayerMoney(int.Parse(GetParameterForAbilityComponent("AttackerGoldForDamage", 1), Global.NumFormatInfo) * damage, forReal);
				}
				break;
			case "Heal":
				// Heal amounts come back negative from the calculation and go through the same
				// DealDamage call.
				damage = CalculateDamageToTarget(actingUnit, targetUnit, actingUnitIsAttackingUnit, actingUnitHasChangedLocation);
				targetUnit.DealDamage(damage);
				break;
		}
		// Existing status effects are removed before the new one is added, so a single use can
		// clear old effects and apply a new one.
		if ( HasAbilityComponent("RemoveAllStatusEffects") )
		{
			targetUnit.RemoveAllStatusEffects();
		}
		ApplyStatusEffectsFromAbilityToTarget(actingUnit, targetUnit, actingUnitIsAttackingUnit);

		Ability tempStatus = GetStatusEffectFromAbility();

		if ( forReal && tempStatus != null )
		{
			Global.SoundWrapper.SoundBegin("AddStatusEffect");
		}

		if ( HasAbilityComponent("SpendTarget") )
		{
			targetUnit.Spend();
		}
		if ( HasAbilityComponent("UnspendTarget") )
		{
			targetUnit.Unspend();

			if ( forReal && tempStatus != null )
			{
				Global.SoundWrapper.SoundBegin("Unspend");
			}
		}
	}

	/// <summary>
	/// Reads the duration from the first "Status_" component; e.g. "Status_Poison:3" gives 3.
	/// Returns -2 when there is no such component or it has no colon. A non-numeric duration makes
	/// int.Parse throw FormatException.
	/// </summary>
	public int GetStatusEffectDurationFromAbility()
	{
		string[] components = this._abilityComponents.Split(";".ToCharArray());
		if ( _abilityComponents != "" )
		{
			string[] params1;
			string firstParams;
			int i = 0;
			for (; i <= components.GetUpperBound(0); i++)
			{
				if ( components[i] != null )
				{
					firstParams = components[i];
					params1 = firstParams.Split("_".ToCharArray());
					if ( params1[0] == "Status" )
					{
						// Drops the 7-character prefix, leaving "Name:Duration".
						firstParams = firstParams.Substring(7);
						if ( firstParams.IndexOf(":") > -1 && firstParams.IndexOf(":") < firstParams.Length )
						{
							string status = firstParams.Substring( firstParams.IndexOf(":") + 1 );
							int statusDuration = int.Parse(status, Global.NumFormatInfo);
							return statusDuration;
						}
						else
						{
							return -2;
						}
					}
				}				
			}
		}
		return -2;
	}

	/// <summary>
	/// Returns a clone of the status named by the first "Status_" or "status_" component; e.g.
	/// "Status_Poison:3" looks up "Poison" in Abilities. The parsed duration is not stored on the
	/// clone, so callers set Duration themselves. Returns null when there is no status component or
	/// it has no colon.
	/// </summary>
	public Ability GetStatusEffectFromAbility()
	{
		string[] components = this._abilityComponents.Split(";".ToCharArray());
		if ( _abilityComponents != "" )
		{
			string[] params1;
			string firstParams;
			int i = 0;
			for (; i <= components.GetUpperBound(0); i++)
			{
				if ( components[i] != null )
				{
					firstParams = components[i];
					params1 = firstParams.Split("_".ToCharArray());
					if ( params1[0] == "Status" || params1[0] == "status" )
					{
						firstParams = firstParams.Substring(7);
						if ( firstParams.IndexOf(":") > -1 && firstParams.IndexOf(":") < firstParams.Length )
						{
							string status = firstParams.Substring( firstParams.IndexOf(":") + 1 );
							int statusDuration = int.Parse(status, Global.NumFormatInfo);
							firstParams = firstParams.Substring(0, firstParams.IndexOf(":"));
							// An unknown name makes the Hashtable indexer return null, and the
							// Clone call then throws NullReferenceException.
							Ability ability = (Ability)Abilities[firstParams];
							return ability.Clone();
						}
						else
						{
							return null;
						}
					}
				}				
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the status with its parsed duration unless the target has NoStatusEffects.
	/// </summary>
	public void ApplyStatusEffectsFromAbilityToTarget(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit)
	{
		Ability status = this.GetStatusEffectFromAbility();
		if ( status != null )
		{
			if ( ! targetUnit.HasAbilityComponent("NoStatusEffects") )
			{
				int statusDur = GetStatusEffectDurationFromAbility();
				targetUnit.AddStatusEffectToUnit(status, statusDur);
			}
		}
	}

	/// <summary>
	/// Raw strength before armor and defense: ceil(skill × SkillMultiplier) after the halving
	/// rules, then the Damage or Heal adjustments. Heals are returned negative, and every caller
	/// reads a negative value as healing.
	/// </summary>
	public int CalculateAbilityDamageWithoutArmorOrDefense(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit, bool actingUnitHasChangedLocation)
	{
		int damage = 0;
		int trueSkill = actingUnit.Skill;
		int skillUsedForCalc = trueSkill;
		// Each halving rounds up and starts from the true skill, so halvings never stack: skill 7
		// becomes 4. HalfSkillIfNoMove halves an attacker that did not move and always halves a
		// retaliation; HalfSkillIfMove halves an attacker that moved.
		if ( HasAbilityComponent("HalfSkillIfNoMove") )
		{
			if ( actingUnitIsAttackingUnit && ! actingUnitHasChangedLocation )
			{
				skillUsedForCalc = (int)System.Math.Ceiling(((double)trueSkill / 2));
			}
		}
		if ( HasAbilityComponent("HalfSkillIfNoMove") && ! actingUnitIsAttackingUnit )
		{
			skillUsedForCalc = (int)System.Math.Ceiling(((double)trueSkill / 2));
		}
		if ( HasAbilityComponent("HalfSkillIfMove") && actingUnitIsAttackingUnit == true && actingUnitHasChangedLocation )
		{
			skillUsedForCalc = (int)System.Math.Ceiling(((double)trueSkill / 2));
		}

		// e.g. skill 4 with multiplier 1.25 gives exactly 5, and with 1.3 gives 5.2, rounded up to
		// 6.
		damage = (int)System.Math.Ceiling((double)skillUsedForCalc * (double)_skillMultiplier);

        switch (_effectType)
		{
			case "Damage":

				// The retaliation bonus and the spent-unit rule come from the acting unit's own
				// components, not the ability's. Both apply only when the unit is retaliating.
				if ( actingUnit.HasAbilityComponent("RetaliateDamage") && ! actingUnitIsAttackingUnit )
				{
					damage = damage + int.Parse(actingUnit.GetParameterForAbilityComponent("RetaliateDamage", 1), Global.NumFormatInfo);
				}

				if ( actingUnit.HasAbilityComponent("RetaliateNoDamageWhenSpent") && actingUnit.IsSpent && ! actingUnitIsAttackingUnit )
				{
					damage = 0;
				}

				break;
			case "Heal":

				// AllHP heals exactly the target's missing HP, ignoring skill; e.g. 4 of 10 HP
				// gives 6.
				if ( HasAbilityComponent("AllHP") )
				{
					damage = ( targetUnit.MaxHP - targetUnit.CurrentHP );
				}
				damage = 0 - damage;

				break;
		}
		return damage;
	}

	/// <summary>
	/// Armor counts only against Damage abilities. -1 means armor is bypassed, because the target
	/// has NoArmorBonus or the ability has NoArmorForTarget; callers treat -1 as 0.
	/// </summary>
	public int CalculateTotalArmorForAttack(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit, bool actingUnitHasChangedLocation)
	{
		int armor = 0;

		switch (_effectType)
		{
			case "Damage":
				if ( targetUnit.HasAbilityComponent("NoArmorBonus") || HasAbilityComponent("NoArmorForTarget") )
				{
					return -1;
				}

				armor = targetUnit.Armor;

				break;
		}
		return armor;
	}

	/// <summary>
	/// Defense is the terrain value of the target's square. It follows the same Damage-only rule
	/// and uses the same -1 bypass marker.
	/// </summary>
	public int CalculateTotalDefenseForAttack(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit, bool actingUnitHasChangedLocation)
	{
		int defense = 0;

		switch (_effectType)
		{
			case "Damage":
				if ( targetUnit.HasAbilityComponent("NoDefenseBonus") || HasAbilityComponent("NoDefenseForTarget") )
				{
					return -1;
				}

				defense = targetUnit.GetTerrainSquare().TerrainType.DefenseValue;

				break;
		}
		return defense;
	}

	public int CalculateDamageToTarget(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit)
	{
		return CalculateDamageToTarget(actingUnit, targetUnit, actingUnitIsAttackingUnit, GameInProgress.ThisGame.MyGameMap.ActingUnitHasChangedLocation);
	}

	/// <summary>
	/// Final HP change: raw strength minus armor minus defense, with -1 markers counted as 0. A
	/// damaging hit with any raw strength does at least 1, e.g. raw 5, armor 3 and defense 4 give
	/// -2, raised to 1. Heals pass through unchanged, since armor and defense are 0 for them.
	/// </summary>
	public int CalculateDamageToTarget(Unit actingUnit, Unit targetUnit, bool actingUnitIsAttackingUnit, bool actingUnitHasChangedLocation)
	{
		int damage = CalculateAbilityDamageWithoutArmorOrDefense(actingUnit, targetUnit, actingUnitIsAttackingUnit, actingUnitHasChangedLocation);
		int finalDamage = damage;
		int armor = CalculateTotalArmorForAttack(actingUnit, targetUnit, actingUnitIsAttackingUnit, actingUnitHasChangedLocation);
		if ( armor < 0 )
		{
			armor = 0;
		}
		int def = CalculateTotalDefenseForAttack(actingUnit, targetUnit, actingUnitIsAttackingUnit, actingUnitHasChangedLocation);
		if ( def < 0 )
		{
			def = 0;
		}
		finalDamage -= armor;
		finalDamage -= def;

		switch (_effectType)
		{
			case "Damage":
				if ( finalDamage < 1 && damage > 0 )
				{
					finalDamage = 1;
				}
				else if ( finalDamage < 0 )
				{
					finalDamage = 0;
				}
				break;
			case "Heal":
				break;
		}
		return finalDamage;
	}

	/// <summary>
	/// True if any component's root, the text before its first underscore, equals the name exactly,
	/// case included; e.g. "RetaliateDamage_2" matches "RetaliateDamage". An empty component string
	/// splits into one empty component, which matches only an empty name.
	/// </summary>
	public bool HasAbilityComponent(string abilityComponentRootName)
	{
		bool abilityComponentFound = false;
		string[] components = this._abilityComponents.Split(";".ToCharArray());
		string[] parameters;
		int i = 0;
		for (; i <= components.GetUpperBound(0); i++)
		{
			parameters = components[i].Split("_".ToCharArray());
			if ( parameters[0] == abilityComponentRootName)
			{
				abilityComponentFound = true;
			}
		}
		return abilityComponentFound;
	}

	/// <summary>
	/// Like HasAbilityComponent, but the first parameter must match too. A component with the right
	/// root needs at least one parameter, because parameters[1] is read.
	/// </summary>
	public bool HasAbilityComponentWith1Parameter(string abilityComponentRootName, string parameter1)
	{
		bool abilityComponentFound = false;
		string[] components = this._abilityComponents.Split(";".ToCharArray());
		string[] parameters;
		int i = 0;
		for (; i <= components.GetUpperBound(0); i++)
		{
			parameters = components[i].Split("_".ToCharArray());
			if ( parameters[0] == abilityComponentRootName && parameters[1] == parameter1)
			{
				abilityComponentFound = true;
			}
		}
		return abilityComponentFound;
	}

	/// <summary>
	/// Returns the parameter at parameterIndex of the first component with that root. Index 0 is
	/// the root itself and 1 is the first value, so "RetaliateDamage_2" with index 1 gives "2".
	/// Returns "" when no component matches. An index past the component's parameters throws
	/// IndexOutOfRangeException.
	/// </summary>
	public string GetParameterForAbilityComponent(string abilityComponentRootName, int parameterIndex)
	{
		string[] components = this._abilityComponents.Split(";".ToCharArray());
		string[] parameters;
		int i = 0;
		for (; i <= components.GetUpperBound(0); i++)
		{
			parameters = components[i].Split("_".ToCharArray());
			if ( parameters[0] == abilityComponentRootName)
			{
				return parameters[parameterIndex];
			}
		}
		return "";
	}

	/// <summary>
	/// Same lookup, limited to components whose first parameter also matches.
	/// </summary>
	public string GetParameterForAbilityComponentWith1Parameter(string abilityComponentRootName, string parameter1, int parameterIndex)
	{
		string[] components = this._abilityComponents.Split(";".ToCharArray());
		string[] parameters;
		int i = 0;
		for (; i <= components.GetUpperBound(0); i++)
		{
			parameters = components[i].Split("_".ToCharArray());
			if ( parameters[0] == abilityComponentRootName && parameters[1] == parameter1)
			{
				return parameters[parameterIndex];
			}
		}
		return "";
	}

	/// <summary>
	/// True when no entry in the unit type's ability list has this ability's name. Anything a unit
	/// carries beyond its type's list counts as a status effect.
	/// </summary>
	public bool IsAbilityAStatusEffect(UnitType unitType)
	{
		int i = 0;
		do
		{
			// The bound is checked before indexing, so an empty list returns true at once.
			if ( i > unitType.Abilities.GetUpperBound(0) )
			{
				return true;
			}
			if ( unitType.Abilities[i].Name == this.Name )
			{
				return false;
			}
			i++;
		}
		while ( true );
	}

	/// <summary>
	/// Draws the small icon with a gold badge in its lower-right corner. The badge shows the
	/// duration when it is 0 or more. With no duration, it shows "--" unless the unit's type lists
	/// the ability as its own, in which case no badge is drawn. A null unit always gets the "--"
	/// badge.
	/// </summary>
	public void DrawAbilityIcon(int x, int y, Unit unitAbilityBelongsTo)
	{
		Global.DrawingWrapper.SpriteBegin("AbilityIcons");
		Global.DrawingWrapper.DrawSpriteTile(ImageNum, 1.0F, x, y);
		Global.DrawingWrapper.SpriteEnd();
		if ( Duration > -1 )
		{
			// A 15×15 black square with a 13×13 gold square inside, in the bottom-right of one
			// terrain square's area.
			Global.DrawingWrapper.DrawBox(x + (TerrainSquare.TerrainSquareWidth - 15), y + (TerrainSquare.TerrainSquareHeight - 15), 15, 15, Color.Black);
			Global.DrawingWrapper.DrawBox(x + (TerrainSquare.TerrainSquareWidth - 14), y + (TerrainSquare.TerrainSquareHeight - 14), 13, 13, Color.Gold);
			Global.DrawingWrapper.FontBegin("GeneralBoldFont");
			Global.DrawingWrapper.DrawText(Duration.ToString(), x + (TerrainSquare.TerrainSquareWidth - 11), y + (TerrainSquare.TerrainSquareHeight - 15), Color.Black);
			Global.DrawingWrapper.FontEnd();
		}
		else
		{
			// Cleared when the unit type lists this ability by name, which suppresses the "--"
			// badge.
			bool unitOwnsThisAbility = true;

			if ( unitAbilityBelongsTo != null )
			{
				for (int i = 0; i <= unitAbilityBelongsTo.UnitType.Abilities.GetUpperBound(0); i++)
				{
					if ( unitAbilityBelongsTo.UnitType.Abilities[i].Name == this.Name )
					{
						unitOwnsThisAbility = false;
					}
				}
			}

			if ( unitOwnsThisAbility )
			{
				Global.DrawingWrapper.DrawBox(x + (TerrainSquare.TerrainSquareWidth - 15), y + (TerrainSquare.TerrainSquareHeight - 15), 15, 15, Color.Black);
				Global.DrawingWrapper.DrawBox(x + (TerrainSquare.TerrainSquareWidth - 14), y + (TerrainSquare.TerrainSquareHeight - 14), 13, 13, Color.Gold);
				Global.DrawingWrapper.FontBegin("GeneralBoldFont");
				Global.DrawingWrapper.DrawText("--", x + (TerrainSquare.TerrainSquareWidth - 11), y + (TerrainSquare.TerrainSquareHeight - 15), Color.Black);
				Global.DrawingWrapper.FontEnd();
			}
		}
	}
}
