/*
 * Models one game unit on a tile map and also hosts the static screens that show, inspect and buy
 * units. Each instance holds its type, map cell, HP, spent flag, owner and an ability array. Stats
 * are read as the type's base value plus modifiers gathered from those abilities, some of which
 * depend on the terrain square under the unit, its HP or its spent state. Moving, killing,
 * healing, retaliating and adding or expiring timed status effects change that state and the
 * shared map grid, and queue script triggers. The static half keeps one current game, set by
 * InitializeUnitInfo, and the city cell chosen by SetupBuyUnitMenu. The buy-menu drawing, click
 * and hover methods all lay out cards with the same grid arithmetic and read the race from that
 * cell.
 */
using System;
using System.Linq;
using System.Drawing;
using IWClient;
using LOL;

public class Unit
{
    // Indexes into a team colour scheme: the colour the picker shows, and the one for the name.
    public enum PlayerColorTypes
    {
        Primary = 2,
        Highlight = 3
    }

    /// <summary>
    /// Base stats, cost, name and the starting ability set come from this type; only the
    /// constructors assign it.
    /// </summary>
    private UnitType _myUnitType = null;
    /// <summary>
    /// Map cell of the unit. The static MoveToNewLocation keeps it equal to the unit's index in
    /// gameMapUnits, while ForceNewLocation and the buy-menu preview code change it without
    /// touching the grid.
    /// </summary>
    private int _xLocation = 0;
    private int _yLocation = 0;
    /// <summary>
    /// Cell the unit is heading to. CheckForRetaliation measures an attacker's range from these
    /// fields, not from the attacker's current cell.
    /// </summary>
    private int _destinationXLocation = 0;
    private int _destinationYLocation = 0;
    /// <summary>
    /// DealDamage and HealDamage write this field directly. Only the upper bound is clamped, so HP
    /// can go below zero; CheckForRetaliation treats HP above zero as alive.
    /// </summary>
    private int _currentHP = 0;
    /// <summary>
    /// A spent unit picks up Spent-stat modifiers and cannot retaliate unless it has a
    /// RetaliateWhenSpent or RetaliateNoDamageWhenSpent component.
    /// </summary>
    private bool _isSpent = false;
    /// <summary>
    /// Owner index. DrawUnitInfo mirrors units of even-numbered players, and Kill treats 1 and 2 as
    /// the two opposing sides.
    /// </summary>
    private int _playerNum = 0;
    /// <summary>
    /// Starts as the type's abilities and is replaced with a larger or smaller array as status
    /// effects are added and expire. Every stat and component lookup scans it in order, so earlier
    /// entries win first-match searches.
    /// </summary>
    private Ability[] _abilities = new Ability[0];


    /// <summary>
    /// Shared by all units and all static methods. InitializeUnitInfo must set it before Kill,
    /// MoveToNewLocation or any buy-menu or info-card method runs.
    /// </summary>
    private static GameInProgress _myGameInProgress = null;
    private static int _yLocationOnStatusArea = 0;
    private static int _unitInfoWidth = 0;
    private static int _unitInfoHeight = 0;


    //static unit attributes for buying popup
    private static int _lastDisplayedBuyingPopupIdleFrameNum = -1;
    private static string _lastDisplayedBuyingPopupRaceName = "";
    private static int _lastDisplayedBuyingPopupMoney = 0;

    //variables for setting the unit info last display state
    private static int _lastDisplayedUnitInfoIdleFrameNum = -1;
    /// <summary>
    /// -1 never matches a real cell, so the first UpdateUnitFrame call always records new state.
    /// </summary>
    private static int _lastDisplayedUnitInfoTerrainCellX = -1;
    private static int _lastDisplayedUnitInfoTerrainCellY = -1;

    /// <summary>
    /// City cell recorded by SetupBuyUnitMenu. The buy menu takes its race from this cell's Make
    /// terrain ability and the owner of its preview cards from this cell's OwningPlayer.
    /// </summary>
    private static int _buyMenuXLocation = 0;
    private static int _buyMenuYLocation = 0;

    //variable defing the stat index to show
    private static int _statIDToShow = -1;

    //static ui objects
    private static UIControlContainer _uiBuyMenuControls = null;

    #region "Unit Properties"
    public UnitType UnitType
    {
        get { return _myUnitType; }
    }

    /// <summary>
    /// Writes through this property are capped at the type's MaxHP but not at zero. The
    /// constructors, HealDamage and DealDamage bypass the setter and write the field directly.
    /// </summary>
    public int CurrentHP
    {
        get
        {
            return _currentHP;
        }

        set
        {
            if (value > _myUnitType.MaxHP)
                _currentHP = _myUnitType.MaxHP;
            else
                _currentHP = value;
        }
    }

    public int DestinationXLocation
    {
        get { return _destinationXLocation; }
        set { _destinationXLocation = value; }
    }

    public int DestinationYLocation
    {
        get { return _destinationYLocation; }
        set { _destinationYLocation = value; }
    }

    public bool IsSpent
    {
        get
        {
            return _isSpent;
        }

        set
        {
            _isSpent = value;
        }
    }

    public int PlayerNum
    {
        get { return _playerNum; }
        set { _playerNum = value; }
    }

    public int XLocation
    {
        get { return _xLocation; }
    }

    public int YLocation
    {
        get { return _yLocation; }
    }

    public Ability[] Abilities
    {
        get
        {
            return _abilities;
        }

        set
        {
            _abilities = value;
        }
    }

    /// <summary>
    /// Like Skill, Armor and Influence, this is recomputed through GetModifiedStat on every read,
    /// so it follows the unit's current terrain, HP and spent state at that moment.
    /// </summary>
    public int MaxMovement
    {
        get
        {
            return GetModifiedStat("Movement");
        }
    }

    /// <summary>
    /// Unlike the other stats, MaxHP has no modifiers and always comes straight from the unit type.
    /// </summary>
    public int MaxHP
    {
        get
        {
            return UnitType.MaxHP;
        }
    }

    public int Skill
    {
        get
        {
            return GetModifiedStat("Skill");
        }
    }

    public int Armor
    {
        get
        {
            return GetModifiedStat("Armor");
        }
    }

    public int Influence
    {
        get
        {
            return GetModifiedStat("Influence");
        }
    }

    #endregion

    #region "Constructors"
    /// <summary>
    /// The four constructors differ only in whether they set position and owner; fields they leave
    /// out stay at zero.
    /// </summary>
    public Unit(UnitType MyUnitType)
    {
        _myUnitType = MyUnitType;
        _currentHP = MaxHP;
        _abilities = _myUnitType.Abilities;

        // Abilities must be assigned before this check because HasAbilityComponent scans this
        // unit's array. A StartHP component replaces full HP with its first parameter, parsed with
        // Global.NumFormatInfo. Because the field is written directly, that value is not capped at
        // MaxHP.
        if (HasAbilityComponent("StartHP"))
            _currentHP = int.Parse(GetParameterForAbilityComponent("StartHP", 1), Global.NumFormatInfo);
    }

    public Unit(UnitType MyUnitType, int player)
    {
        _myUnitType = MyUnitType;
        _currentHP = MaxHP;
        _abilities = _myUnitType.Abilities;

        if (HasAbilityComponent("StartHP"))
            _currentHP = int.Parse(GetParameterForAbilityComponent("StartHP", 1), Global.NumFormatInfo);

        _playerNum = player;
    }

    public Unit(UnitType MyUnitType, int x, int y)
    {
        _myUnitType = MyUnitType;
        _currentHP = MaxHP;
        _xLocation = x;
        _yLocation = y;
        _abilities = _myUnitType.Abilities;

        if (HasAbilityComponent("StartHP"))
            _currentHP = int.Parse(GetParameterForAbilityComponent("StartHP", 1), Global.NumFormatInfo);

    }

    public Unit(UnitType MyUnitType, int x, int y, int player)
    {
        _myUnitType = MyUnitType;
        _currentHP = MaxHP;
        _xLocation = x;
        _yLocation = y;
        _abilities = _myUnitType.Abilities;

        if (HasAbilityComponent("StartHP"))
            _currentHP = int.Parse(GetParameterForAbilityComponent("StartHP", 1), Global.NumFormatInfo);

        _playerNum = player;

    }
    #endregion

    #region "Unit Stat Modifiers"
    /// <summary>
    /// Returns the named stat as the type's base value plus every modifier from
    /// GetModifierListForStat, floored at zero.
    /// </summary>
    public int GetModifiedStat(string statName)
    {
        int TotalStat = 0;
        Unit.StatModifier[] Modifiers;

        // A name other than the four listed leaves the base at 0, so only modifiers would count.
        switch (statName)
        {
            case "Skill":
                {
                    TotalStat = UnitType.Skill;
                    break;
                }
            case "Armor":
                {
                    TotalStat = UnitType.Armor;
                    break;
                }
            case "Influence":
                {
                    TotalStat = UnitType.Influence;
                    break;
                }
            case "Movement":
                {
                    TotalStat = UnitType.MaxMovement;
                    break;
                }
        }


        // Each call rebuilds the modifier list, so the result reflects conditions such as terrain
        // and full HP at call time.
        Modifiers = GetModifierListForStat(statName);
        if (Modifiers.Length > 0)
        {
            for (int ModifierIterator = 0; ModifierIterator <= Modifiers.GetUpperBound(0); ModifierIterator++)
            {
                TotalStat = TotalStat + Modifiers[ModifierIterator].ModifierAmout;
            }
        }

        // Example: Armor base 2 with modifiers +1 and -4 sums to -1, and the method returns 0.
        if (TotalStat < 0)
            TotalStat = 0;

        return TotalStat;
    }

    /// <summary>
    /// Builds one StatModifier per matching ability component. It checks six kinds per ability: a
    /// component named after the stat, IfFullHP with the stat, Terrain+stat for the current terrain
    /// ID, Spent with the stat while spent, Ownable+stat on ownable terrain, and Owned+stat on
    /// terrain this unit's player owns. One ability can contribute several entries.
    /// </summary>
    public Unit.StatModifier[] GetModifierListForStat(string statName)
    {
        int ModifierCount = 0;

        // The first pass only counts matches so the result array can be sized exactly. The second
        // pass must test the same six conditions in the same order, or it will overrun the array
        // or leave null slots.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].HasAbilityComponent(statName))
                ModifierCount++;

            // IfFullHP applies only while CurrentHP equals MaxHP. Its parameter 1 names the stat,
            // and the amount is parameter 2 of the entry whose parameter 1 matches.
            if (Abilities[AbilityIterator].HasAbilityComponent("IfFullHP") && Abilities[AbilityIterator].GetParameterForAbilityComponentWith1Parameter("IfFullHP", statName, 2) != "" && CurrentHP == MaxHP)
                ModifierCount++;

            // GetTerrainSquare can return the destination square during a move, so terrain bonuses
            // follow where the unit is heading.
            if (Abilities[AbilityIterator].HasAbilityComponent("Terrain" + statName) && GetTerrainSquare().TerrainType.ID == Abilities[AbilityIterator].GetParameterForAbilityComponent("Terrain" + statName, 1))
                ModifierCount++;

            // The Spent component's parameter 1 names the stat, and it counts only while the unit
            // is spent.
            if (Abilities[AbilityIterator].HasAbilityComponent("Spent") && Abilities[AbilityIterator].GetParameterForAbilityComponent("Spent", 1) == statName && IsSpent)
                ModifierCount++;

            // Ownable applies on any terrain that can be owned, whoever owns it.
            if (Abilities[AbilityIterator].HasAbilityComponent("Ownable" + statName) && GetTerrainSquare().TerrainType.CanBeOwned)
                ModifierCount++;

            // Owned additionally requires the square's owner to be this unit's player.
            if (Abilities[AbilityIterator].HasAbilityComponent("Owned" + statName) && GetTerrainSquare().TerrainType.CanBeOwned && GetTerrainSquare().OwningPlayer == PlayerNum)
                ModifierCount++;
        }

        Unit.StatModifier[] statModifiers = new Unit.StatModifier[ModifierCount];
        ModifierCount = 0;
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].HasAbilityComponent(statName))
            {
                // Plain component: parameter 1 is the integer amount, which may be negative.
                statModifiers[ModifierCount] = new StatModifier(int.Parse(Abilities[AbilityIterator].GetParameterForAbilityComponent(statName, 1), Global.NumFormatInfo), Abilities[AbilityIterator]);
                ModifierCount++;
            }

            if (Abilities[AbilityIterator].HasAbilityComponent("IfFullHP") && Abilities[AbilityIterator].GetParameterForAbilityComponentWith1Parameter("IfFullHP", statName, 2) != "" && CurrentHP == MaxHP)
            {
                statModifiers[ModifierCount] = new StatModifier(int.Parse(Abilities[AbilityIterator].GetParameterForAbilityComponentWith1Parameter("IfFullHP", statName, 2), Global.NumFormatInfo), Abilities[AbilityIterator]);
                ModifierCount++;
            }

            if (Abilities[AbilityIterator].HasAbilityComponent("Terrain" + statName) && GetTerrainSquare().TerrainType.ID == Abilities[AbilityIterator].GetParameterForAbilityComponent("Terrain" + statName, 1))
            {
                // The amount is looked up by passing the current terrain ID as parameter 1 and
                // reading parameter 2.
                statModifiers[ModifierCount] = new StatModifier(int.Parse(Abilities[AbilityIterator].GetParameterForAbilityComponentWith1Parameter("Terrain" + statName, GetTerrainSquare().TerrainType.ID, 2), Global.NumFormatInfo), Abilities[AbilityIterator]);
                ModifierCount++;
            }

            if (Abilities[AbilityIterator].HasAbilityComponent("Spent") && Abilities[AbilityIterator].GetParameterForAbilityComponent("Spent", 1) == statName && IsSpent)
            {
                statModifiers[ModifierCount] = new StatModifier(int.Parse(Abilities[AbilityIterator].GetParameterForAbilityComponentWith1Parameter("Spent", statName, 2), Global.NumFormatInfo), Abilities[AbilityIterator]);
                ModifierCount++;
            }

            if (Abilities[AbilityIterator].HasAbilityComponent("Ownable" + statName) && GetTerrainSquare().TerrainType.CanBeOwned)
            {
                statModifiers[ModifierCount] = new StatModifier(int.Parse(Abilities[AbilityIterator].GetParameterForAbilityComponent("Ownable" + statName, 1), Global.NumFormatInfo), Abilities[AbilityIterator]);
                ModifierCount++;
            }

            if (Abilities[AbilityIterator].HasAbilityComponent("Owned" + statName) && GetTerrainSquare().TerrainType.CanBeOwned && GetTerrainSquare().OwningPlayer == PlayerNum)
            {
                statModifiers[ModifierCount] = new StatModifier(int.Parse(Abilities[AbilityIterator].GetParameterForAbilityComponent("Owned" + statName, 1), Global.NumFormatInfo), Abilities[AbilityIterator]);
                ModifierCount++;
            }
        }

        return statModifiers;
    }

    #endregion

    #region "Unit Basic Actions"

    /// <summary>
    /// Returns the terrain under the unit. While a move is animating and this unit stands on the
    /// selected square, it returns the move's destination square instead, so stat modifiers already
    /// reflect the target terrain.
    /// </summary>
    public TerrainSquare GetTerrainSquare()
    {
        if (_xLocation == GameInProgress.ThisGame.MyGameMap.SelectedSquareX && _yLocation == GameInProgress.ThisGame.MyGameMap.SelectedSquareY && GameInProgress.ThisGame.MyGameMap.IsUnitMoving)
        {
            return GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[GameInProgress.ThisGame.MyGameMap.DestinationX, GameInProgress.ThisGame.MyGameMap.DestinationY];
        }
        else
        {
            return GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[_xLocation, _yLocation];
        }
    }

    public void MoveToNewLocation_V1(int x, int y)
    {
    }


    /// <summary>
    /// If the selected square differs from the target, this treats the selected square as the
    /// unit's current cell, moves the selection to the target, and then moves the unit in the
    /// shared grid. If the selection already equals the target, nothing changes.
    /// </summary>
    public void MoveToNewLocation(int x, int y)
    {
        if ((_myGameInProgress.MyGameMap.SelectedSquareX != x) || (_myGameInProgress.MyGameMap.SelectedSquareY != y))
        {
            _xLocation = _myGameInProgress.MyGameMap.SelectedSquareX;
            _yLocation = _myGameInProgress.MyGameMap.SelectedSquareY;

            _myGameInProgress.MyGameMap.SelectedSquareX = x;
            _myGameInProgress.MyGameMap.SelectedSquareY = y;

            MoveToNewLocation(x, y, this, _myGameInProgress.MyGameMap.gameMapUnits);
        }
    }

    /// <summary>
    /// Moves a unit within the given grid and updates its coordinates. The unit's current
    /// coordinates must be its real grid cell, or the wrong cell is cleared.
    /// </summary>
    public static void MoveToNewLocation(int x, int y, Unit movingUnit, Unit[,] gameMapUnits)
    {
        // The old cell is cleared before the new one is written. A move onto the same cell, such
        // as (2,3) to (2,3), therefore leaves the unit in place rather than erasing it.
        gameMapUnits[movingUnit.XLocation, movingUnit.YLocation] = null;
        gameMapUnits[x, y] = movingUnit;
        movingUnit._xLocation = x;
        movingUnit._yLocation = y;
    }

    /// <summary>
    /// Causes the unit to heal damage
    /// </summary>
    /// <param name="healAmount">the amount to heal, if above the max, only heals up to max</param>
    public void HealDamage(int healAmount)
    {
        // The heal sound plays only when the unit is hurt and the amount is positive. A negative
        // amount still lowers HP, with no floor.
        if (_currentHP < MaxHP && healAmount > 0)
            Global.SoundWrapper.SoundBegin("HealDamage");

        // Example: 7 of 10 HP healed by 5 gives 12, which is clamped to 10.
        _currentHP = _currentHP + healAmount;
        if (_currentHP > MaxHP)
            _currentHP = MaxHP;
    }

    /// <summary>
    /// Resets the ability array to the type's abilities. This drops every added status effect,
    /// along with any durations set on entries of the replaced array.
    /// </summary>
    public void RemoveAllStatusEffects()
    {
        _abilities = _myUnitType.Abilities;
    }

    public void Spend()
    {
        _isSpent = true;
    }

    public void Unspend()
    {
        _isSpent = false;
    }

    /// <summary>
    /// the Unit dies
    /// </summary>
    public void Kill(Unit[,] gameMapUnits)
    {
        // Passing no ability and player 0 removes the unit with no transform or control effect.
        Kill(null, 0, gameMapUnits);
    }

    /// <summary>
    /// Removes this unit from the grid, records the loss, and optionally leaves a replacement owned
    /// by the killer. It then plays a death animation and fires the KillUnitType trigger. This
    /// unit's coordinates must match its grid cell, because every step reads that cell.
    /// </summary>
    public void Kill(Ability appliedAbility, int killingPlayer, Unit[,] gameMapUnits)
    {
        // The dead unit's type, owner and spent flag are captured before the cell is cleared. The
        // animation needs them after a replacement unit may already occupy the cell.
        UnitType killedUnitType = gameMapUnits[_xLocation, _yLocation].UnitType;
        int killedUnitPlayerNum = gameMapUnits[_xLocation, _yLocation].PlayerNum;
        bool killedUnitIsSpent = gameMapUnits[_xLocation, _yLocation].IsSpent;

        gameMapUnits[_xLocation, _yLocation] = null;

        // The loss is counted for this unit's owner in the current turn's stats, even when the
        // unit comes back transformed or controlled.
        _myGameInProgress.GameStats.PlayerStats[_playerNum].TurnStats[_myGameInProgress.TurnNumber].UnitsLost++;

        if (appliedAbility != null)
        {
            if (appliedAbility.HasAbilityComponent("TargetKillTransform"))
            {
                // TargetKillTransform puts a new unit of the type named by parameter 1 in the same
                // cell. It is owned by the killing player and starts spent.
                gameMapUnits[_xLocation, _yLocation] = new Unit((UnitType)UnitType.UnitTypes[appliedAbility.GetParameterForAbilityComponent("TargetKillTransform", 1)], _xLocation, _yLocation, killingPlayer);
                gameMapUnits[_xLocation, _yLocation].Spend();

                // The count of that type owned by the killer is taken after the new unit is in the
                // grid. It is passed as the OwnUnits:<type>,<count> trigger.
                int unitTransformedToCount = _myGameInProgress.MyGameMap.GetNumberOfUnitTypeOwnedByPlay(killingPlayer, (UnitType)UnitType.UnitTypes[appliedAbility.GetParameterForAbilityComponent("TargetKillTransform", 1)]);
                Scripting.AddAnyActionsForTriggerToGameActionQueue("OwnUnits:" + appliedAbility.GetParameterForAbilityComponent("TargetKillTransform", 1) + "," + unitTransformedToCount.ToString(), killingPlayer);
            }
            else if (appliedAbility.HasAbilityComponent("TargetKillControl"))
            {
                // TargetKillControl keeps the dead unit's type but gives it to the killer, spent
                // and with 1 HP. Its abilities are the type's fresh set, not the dead unit's
                // status effects.
                gameMapUnits[_xLocation, _yLocation] = new Unit(killedUnitType, _xLocation, _yLocation, killingPlayer);
                gameMapUnits[_xLocation, _yLocation].Spend();
                gameMapUnits[_xLocation, _yLocation].CurrentHP = 1;
            }
        }

        // The animation uses the captured values, so it shows the original unit even when a
        // replacement now stands there.
        UnitAnimation.AddNewUnitAnimation(new UnitDeathAnimation(_xLocation, _yLocation, killedUnitType, killedUnitPlayerNum, killedUnitIsSpent));

        // Only players 1 and 2 are considered: a death for player 1 triggers for player 2, and a
        // death for any other player triggers for player 1.
        int opposingPlayer = 1;
        if (PlayerNum == 1)
            opposingPlayer = 2;
        Scripting.AddAnyActionsForTriggerToGameActionQueue("KillUnitType:" + UnitType.Name, opposingPlayer);
    }

    /// <summary>
    /// Returns the ability this unit would strike back with, or null. It returns null for same-side
    /// attackers, for a unit not alive after the hit, for a spent unit without a
    /// retaliate-when-spent component, for an attack with TargetCannotRetaliate, and for a unit
    /// with CannotRetaliate. The alive check uses predicted damage when the hit is not yet applied:
    /// HP 5 against a predicted 5 gives null, and against a predicted 4 it may retaliate. After the
    /// hit is applied, the check is HP above 0.
    /// </summary>
    public Ability CheckForRetaliation(Unit attackingUnit, Ability attackingAbility, bool attackersAbilityHasBeenApplied)
    {
        //we can't retaliate if we're on the same side
        if (PlayerNum == attackingUnit.PlayerNum)
            return null;

        //we can't retaliate if we are dead (taken into account that the attack is not resolved yet in the case of abilities with MinHP that will be reduced first)
        if (!((attackersAbilityHasBeenApplied == false && CurrentHP > (attackingAbility.CalculateDamageToTarget(attackingUnit, this, true)))
            || (attackersAbilityHasBeenApplied == true && CurrentHP > 0)))
            return null;

        //we can't retaliate if we are spent (unless we have an ability for that)
        if (_isSpent == true && (HasAbilityComponent("RetaliateWhenSpent") == false && HasAbilityComponent("RetaliateNoDamageWhenSpent") == false))
            return null;

        //units that where attacked by attacks that cannot be retaliated for cannot retaliate
        if (attackingAbility.HasAbilityComponent("TargetCannotRetaliate"))
            return null;

        //units that are flagged as not able to retaliate cannot retaliate
        if (HasAbilityComponent("CannotRetaliate"))
            return null;

        int xDistance = 0;
        int yDistance = 0;
        int range = 0;


        // Range is the Manhattan distance to the attacker's destination cell. Example: this unit
        // at (3,4) and an attacker moving to (5,3) give |−2| + |1| = 3.
        xDistance = XLocation - attackingUnit._destinationXLocation;
        if (xDistance < 0)
            xDistance = 0 - xDistance;
        yDistance = YLocation - attackingUnit._destinationYLocation;
        if (yDistance < 0)
            yDistance = 0 - yDistance;
        range = xDistance + yDistance;


        // The first ability, in array order, whose MinRange..MaxRange includes the range and which
        // targets enemies is chosen. If none matches, there is no retaliation.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].MinRange <= range && Abilities[AbilityIterator].MaxRange >= range)
            {
                if (Abilities[AbilityIterator].TargetsEnemies == true)
                {
                    return Abilities[AbilityIterator];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// When a retaliation ability exists, it is applied from this unit to the attacker, and this
    /// unit then becomes spent.
    /// </summary>
    public void CheckForAndHandleRetaliation(Unit attackingUnit, Ability attackingAbility, bool attackersAbilityHasBeenApplied)
    {
        Ability retaliateAbility = CheckForRetaliation(attackingUnit, attackingAbility, attackersAbilityHasBeenApplied);

        if (retaliateAbility != null)
        {
            retaliateAbility.ApplyActionAbilityToTarget(this, attackingUnit, false, true, Player.Players[PlayerNum]);
            Spend();
        }
    }

    /// <summary>
    /// makes this Unit take x amount of damage
    /// </summary>
    /// <param name="damageAmount">amount of damage, only positive numbers</param>
    public void DealDamage(int damageAmount)
    {
        // Only the upper bound is clamped, so negative damage heals up to MaxHP, and large damage
        // leaves HP below zero.
        _currentHP = _currentHP - damageAmount;

        if (_currentHP > _myUnitType.MaxHP)
            _currentHP = _myUnitType.MaxHP;
    }

    /// <summary>
    /// adds an ability to unit, as long as the unit does not have reached max abilities, and ability doesn't have a worse duration than this one
    /// </summary>
    /// <param name="nameOfAbilityToAdd">ability to add</param>
    /// <param name="duration">duration of ability</param>
    public void AddStatusEffectToUnit(string nameOfAbilityToAdd, int duration)
    {
        // Looks the ability up by name in the global Ability table and delegates to the overload.
        Ability abilityToAdd = (Ability)Ability.Abilities[nameOfAbilityToAdd];

        AddStatusEffectToUnit(abilityToAdd, duration);
    }

    /// <summary>
    /// adds an ability to unit, as long as the unit does not have reached max abilities, and ability doesn't have a worse duration than this one
    /// </summary>
    /// <param name="abilityToAdd">ability to add</param>
    /// <param name="duration">duration of ability</param>
    public void AddStatusEffectToUnit(Ability abilityToAdd, int duration)
    {
        //first, if we have this effect already, do the duration check
        if (HasAbility(abilityToAdd.Name))
        {
            //permanent overrides
            if (GetDurationForAbility(abilityToAdd.Name) == -1)
                return;
            //lesser overrides
            if (GetDurationForAbility(abilityToAdd.Name) > duration)
                return;
            // Reached for an effect the unit already has whose duration is neither permanent (-1)
            // nor longer than the new one. Every entry with that name gets the new duration; for
            // example, an existing 2 refreshed with 3 becomes 3, and the array is not grown.
            for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
            {
                if (Abilities[AbilityIterator].Name == abilityToAdd.Name)
                    Abilities[AbilityIterator].Duration = duration;
            }

        }
        else //we don't have this effect already, so do the capacity check
        {
            //check status effect capacity
            int StatusCount = 0;
            // Counts entries that count as status effects for this unit's type. New effects are
            // refused once there are 4, which matches the four status-effect slots DrawUnitInfo
            // lays out.
            for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
            {
                if (Abilities[AbilityIterator].IsAbilityAStatusEffect(this.UnitType) == true)
                    StatusCount = StatusCount + 1;
            }

            if (StatusCount >= 4)
                return;

            //add this status effect to this unit
            Ability[] abilityCopy = new Ability[Abilities.GetUpperBound(0) + 2];

            // The ability array is rebuilt one slot larger rather than resized, then assigned back
            // through the property.
            for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
            {
                abilityCopy[AbilityIterator] = Abilities[AbilityIterator];
            }

            // The appended entry is a clone, so setting its Duration leaves the shared Ability
            // table entry untouched.
            abilityCopy[Abilities.GetUpperBound(0) + 1] = abilityToAdd.Clone();
            abilityCopy[Abilities.GetUpperBound(0) + 1].Duration = duration;

            Abilities = abilityCopy;
        }
    }

    /// <summary>
    /// subtracts 1 from the duration of all abilities on this unit, and remove those with 0 duration
    /// </summary>
    public void ReduceDurationAndExpireAbilities()
    {
        // Positive durations count down by one; permanent (-1) and other non-positive values are
        // left alone. Example: durations [-1, 1, 3] become [-1, 0, 2], and the removal pass leaves
        // [-1, 2].
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].Duration > 0)
                Abilities[AbilityIterator].Duration = Abilities[AbilityIterator].Duration - 1;
        }

        //now remvoe the ones that are at zero
        int ExpireCount = 0;
        // Anything at 0 after the decrement is nulled out, including entries that were already 0
        // before this call.
        for (int AbilityReduceIterator = 0; AbilityReduceIterator <= Abilities.GetUpperBound(0); AbilityReduceIterator++)
        {
            if (Abilities[AbilityReduceIterator].Duration == 0)
            {
                Abilities[AbilityReduceIterator] = null;
                ExpireCount++;
            }
        }

        if (ExpireCount > 0)
        {
            if (Abilities.GetUpperBound(0) + 1 - ExpireCount >= 0)
            {
                // Survivors are copied in their original order into an array sized for exactly the
                // remaining entries.
                Ability[] newAbilities = new Ability[Abilities.GetUpperBound(0) + 1 - ExpireCount];
                int AbilityCounter = 0;
                for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
                {
                    if (Abilities[AbilityIterator] != null)
                    {
                        newAbilities[AbilityCounter] = Abilities[AbilityIterator];
                        AbilityCounter++;
                    }
                }
                Abilities = newAbilities;
            }
            else
            {
                Abilities = new Ability[0];
            }

            // The expire sound plays once per call when at least one ability was removed.
            Global.SoundWrapper.SoundBegin("ExpireAbility");
        }

    }
    #endregion

    #region "Get Ability Info From Unit"

    /// <summary>
    /// determins if this unit has a certain ability
    /// </summary>
    /// <param name="abilityName">ability name to check for</param>
    /// <returns>whether or not this unit has this ability</returns>
    public bool HasAbility(string abilityName)
    {
        // Names are compared with ==, so the match is exact and case-sensitive.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].Name == abilityName)
                return true;
        }

        return false;
    }

    /// <summary>
    /// determines if this unit has an ability with no parameters that has the component passed in
    /// </summary>
    /// <param name="abilityComponentRootName">the ability component root name to search for</param>
    /// <returns>whether or not this unit has an ability with this component w/o parameters</returns>
    public bool HasAbilityComponent(string abilityComponentRootName)
    {
        // True as soon as any ability in the array reports the component.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].HasAbilityComponent(abilityComponentRootName))
                return true;
        }

        return false;
    }

    /// <summary>
    /// checks to see if ability has an ability component with exactly 1 parameter
    /// </summary>
    /// <param name="abilityComponentRootName">ability component name to look for</param>
    /// <param name="parameter1">parameter to match</param>
    /// <returns>whether or not this unit has an ability with this component with exactly this 1 parameter</returns>
    public bool HasAbilityComponentWith1Parameter(string abilityComponentRootName, string parameter1)
    {
        // Delegates the parameter match to each ability and stops at the first that reports it.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].HasAbilityComponentWith1Parameter(abilityComponentRootName, parameter1))
                return true;
        }

        return false;
    }

    /// <summary>
    /// determins the duration of an applied ability, returns -2 if ability not found
    /// </summary>
    /// <param name="abilityName">the ability we are checking the duration for</param>
    /// <returns>the duration we found, -2 if ability not found or other error</returns>
    public int GetDurationForAbility(string abilityName)
    {
        // Returns the first matching entry's duration. By AddStatusEffectToUnit's rules, -1 means
        // permanent; -2 means the unit has no such ability.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].Name == abilityName)
                return Abilities[AbilityIterator].Duration;
        }

        return -2;
    }

    /// <summary>
    /// gets the value of the first parameter from the first ability with a matching component name that has at least the parameter index
    /// </summary>
    /// <param name="abilityComponentRootName">the ability component name to look for</param>
    /// <returns>the first parameter found, otherwise "" if no matching ability found</returns>
    public string GetParameterForAbilityComponent(string abilityComponentRootName, int parameterIndex)
    {
        // The first ability with the component root decides the result, even if its value is
        // empty; later abilities are not consulted.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].HasAbilityComponent(abilityComponentRootName))
                return Abilities[AbilityIterator].GetParameterForAbilityComponent(abilityComponentRootName, parameterIndex);
        }

        return "";
    }

    /// <summary>
    /// gets the value of the first parameter from the first ability with a matching component name and parameter 1 that has at least the parameter index
    /// </summary>
    /// <param name="abilityComponentRootName">the ability component name to look for</param>
    /// <param name="parameter1">the first parameter to match against</param>
    /// <returns>the first parameter found, otherwise "" if no matching ability found</returns>
    public string GetParameterForAbilityComponentWith1Parameter(string abilityComponentRootName, string parameter1, int parameterIndex)
    {
        // The search stops at the first ability that has the component root, and parameter1 is
        // matched only inside that ability.
        for (int AbilityIterator = 0; AbilityIterator <= Abilities.GetUpperBound(0); AbilityIterator++)
        {
            if (Abilities[AbilityIterator].HasAbilityComponent(abilityComponentRootName))
                return Abilities[AbilityIterator].GetParameterForAbilityComponentWith1Parameter(abilityComponentRootName, parameter1, parameterIndex);
        }

        return "";
    }
    #endregion

    #region "Unit Drawing and Display Functions"

    /// <summary>
    /// Current HP with no pending damage, drawn through the static bar renderer.
    /// </summary>
    public void DrawDoubleSizeCurrentRoundHPBar(int x, int y)
    {
        DrawDoubleSizeRoundHPBarWithDamage(x, y, 0);
    }

    /// <summary>
    /// Passes this unit's MaxHP and CurrentHP so the bar can preview HP after the given damage.
    /// </summary>
    public void DrawDoubleSizeRoundHPBarWithDamage(int x, int y, int damage)
    {
        DrawDoubleSizeRoundHPBarWithDamage(x, y, MaxHP, CurrentHP, damage);
    }

    #endregion

    #region "Static Interface Stuff"

    #region "Buy Unit Menu"
    //resolution of 800 by 600
    public static void DrawBuyUnitMenu(bool isInPreviewMode)
    {
        // A black box at alpha 128 dims the whole 800 by 600 screen behind the cards.
        Global.DrawingWrapper.DrawBox(0, 0, 800, 600, System.Drawing.Color.Black.ToArgb(), 128);

        // The race comes from parameter 1 of the Make ability on the city cell recorded by
        // SetupBuyUnitMenu, so that method must run first.
        Race MyRace = (Race)Race.Races[_myGameInProgress.MyGameMap.gameMapTerrainSquares[_buyMenuXLocation, _buyMenuYLocation].TerrainType.GetParameterForTerrainAbility("Make", 1)];

        UnitType[] MyUnitTypesOfRace = MyRace.GetUnitTypesOfRace();
        int topLeftX = 0;
        int topLeftY = 0;

        Point topLeftOffset;
        // Card positions come from GetTopLeftOfUnitInfoCardForBuying, the same layout used by the
        // click and hover hit tests.
        for(int UnitsIterator = 0; UnitsIterator <= MyUnitTypesOfRace.GetUpperBound(0); UnitsIterator++)
        {
            topLeftOffset = GetTopLeftOfUnitInfoCardForBuying(UnitsIterator, MyRace.NumberOfUnits);
            topLeftX = topLeftOffset.X;
            topLeftY = topLeftOffset.Y;

            _renderBuyUnitBox(MyUnitTypesOfRace[UnitsIterator], topLeftX, topLeftY, isInPreviewMode);
        }

        // The cancel button is shown and drawn only in the interactive menu, not in preview mode.
        if (isInPreviewMode == false)
        {
            _uiBuyMenuControls["BuyMenuCancelButton"].IsVisible = true;
            _uiBuyMenuControls.Draw();
        }
    }

    //checks whether the mouse hovers over an ability on one of the buy cards and returns that ability
    public static Ability CheckForBuyUnitAbilityHover(Point location)
    {
        Race MyRace = (Race)Race.Races[_myGameInProgress.MyGameMap.gameMapTerrainSquares[_buyMenuXLocation, _buyMenuYLocation].TerrainType.GetParameterForTerrainAbility("Make", 1)];
        UnitType[] MyUnitTypesOfRace = MyRace.GetUnitTypesOfRace();


        Point topLeftOffset;
        Unit CheckUnit;
        Ability TempAbility;
        for (int UnitsIterator = 0; UnitsIterator <= MyUnitTypesOfRace.GetUpperBound(0); UnitsIterator++)
        {
            topLeftOffset = GetTopLeftOfUnitInfoCardForBuying(UnitsIterator, MyRace.NumberOfUnits);
            // A temporary unit per card gives CheckCardForAbilityHover the type's abilities in the
            // same order the card drew them.
            CheckUnit = new Unit(MyUnitTypesOfRace[UnitsIterator]);
            TempAbility = CheckCardForAbilityHover(CheckUnit, location, topLeftOffset);
            if (TempAbility != null)
                return TempAbility;

        }

        return null;
    }

    //checks whether the mouse hovers over a stat on one of the buy cards and returns that stat index
    public static int CheckForBuyUnitStatHover(Point location)
    {
        // Each card's stat rows are tested in card order, and the first hit is returned as stat
        // index 0 to 3; otherwise the result is -1.
        Race MyRace = (Race)Race.Races[_myGameInProgress.MyGameMap.gameMapTerrainSquares[_buyMenuXLocation, _buyMenuYLocation].TerrainType.GetParameterForTerrainAbility("Make", 1)];
        UnitType[] MyUnitTypesOfRace = MyRace.GetUnitTypesOfRace();

        Point topLeftOffset;
        int statHovered = -1;
        for (int UnitsIterator = 0; UnitsIterator <= MyUnitTypesOfRace.GetUpperBound(0); UnitsIterator++)
        {
            topLeftOffset = GetTopLeftOfUnitInfoCardForBuying(UnitsIterator, MyRace.NumberOfUnits);
            statHovered = CheckCardForStatHover(location, topLeftOffset);
            if (statHovered > -1)
                return statHovered;
        }

        return -1;
    }

    //this is used to initialize the buy menu
    public static void SetupBuyUnitMenu(int xCityLocation, int yCityLocation)
    {
        // Every other buy-menu method reads the race and preview owner from this cell, so it must
        // be set before the menu is drawn or clicked.
        _buyMenuXLocation = xCityLocation;
        _buyMenuYLocation = yCityLocation;

        Scripting.DismissTutorialHover(Scripting.TutorialHoverTypes.BuyMenu, "");
    }

    /// <summary>
    /// Opens the buy menu for the selected square only if the player whose turn it is owns it, its
    /// terrain has a Make component, no unit stands there, the current player is local, and any
    /// campaign mission has no NoBuild rule for that player. Otherwise the pending click action is
    /// cleared.
    /// </summary>
    public static void BuyUnitEvent()
    {
        //look at what is in there, if it is the current player, and it is a city and that city does not have a unit go into city buy unit mode
        if (_myGameInProgress.MyGameMap.gameMapTerrainSquares[_myGameInProgress.MyGameMap.SelectedSquareX, _myGameInProgress.MyGameMap.SelectedSquareY].OwningPlayer == _myGameInProgress.PlayersTurn &&
            _myGameInProgress.MyGameMap.gameMapTerrainSquares[_myGameInProgress.MyGameMap.SelectedSquareX, _myGameInProgress.MyGameMap.SelectedSquareY].TerrainType.TerrainHasAbilityComponent("Make") &&
            _myGameInProgress.MyGameMap.gameMapUnits[_myGameInProgress.MyGameMap.SelectedSquareX, _myGameInProgress.MyGameMap.SelectedSquareY] == null &&
            GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local &&
            (_myGameInProgress.MyCampaignMission == null || _myGameInProgress.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoBuild", _myGameInProgress.PlayersTurn) == false))
        {
            SetupBuyUnitMenu(_myGameInProgress.MyGameMap.SelectedSquareX, _myGameInProgress.MyGameMap.SelectedSquareY);
        }
        else
        {
            _myGameInProgress.ClearClickAction();
        }
    }

    //this function is used to determine where the info box would be displayed
    public static Point GetTopLeftOfUnitInfoCardForBuying(int cardIndex, int totalCards)
    {
        //calculate the number of rows
        int NumberOfRows = 2;

        //calculate the number of columns
        int numberOfColumns = totalCards / 2;
        // There are always two rows, so the column count is the card count halved and rounded up;
        // 5 cards give 3 columns.
        if ((totalCards % 2) > 0)
            numberOfColumns++;

        //calculate the top left x location
        int topLeftX = 400 - (200 * numberOfColumns + 20 * (numberOfColumns - 1)) / 2;

        //calculate the top left y
        int topLeftY = 240 - (200 * NumberOfRows + 20 * (NumberOfRows - 1)) / 2;

        //based on the top left, cell index, number of columns compute the bounding box
        int leftXLocation = topLeftX + (((cardIndex % numberOfColumns) * 200) + ((cardIndex % numberOfColumns) * 20));
        // The block is centred horizontally on x 400 and vertically around y 240 using 200-pixel
        // cards with 20-pixel gaps, but each row steps down by 233 + 20. Example with 5 cards:
        // topLeftX = 400 − (600 + 40)/2 = 80 and topLeftY = 240 − (400 + 20)/2 = 30. Card 4 is in
        // column 1, row 1, at (300, 283).
        int topYLocation = topLeftY + ((cardIndex / numberOfColumns) * 233) + ((cardIndex / numberOfColumns) * 20);

        return new Point(leftXLocation, topYLocation);
    }

    /// <summary>
    /// Completes a purchase with no affordability check of its own; CheckForBuyingClick checks
    /// money before calling it. The cost is subtracted from the player whose turn it is and
    /// recorded as money spent and a unit built for this turn.
    /// </summary>
    public static void BuyNewUnit(UnitType unitTypeToBuy, int xLocation, int yLocation)
    {
        //buy unit
        Player.Players[_myGameInProgress.PlayersTurn].Money = Player.Players[_myGameInProgress.PlayersTurn].Money - unitTypeToBuy.Cost;

        //handle stats
        _myGameInProgress.GameStats.PlayerStats[_myGameInProgress.PlayersTurn].TurnStats[_myGameInProgress.TurnNumber].MoneySpent += unitTypeToBuy.Cost;
        _myGameInProgress.GameStats.PlayerStats[_myGameInProgress.PlayersTurn].TurnStats[_myGameInProgress.TurnNumber].UnitsBuilt++;



        // The constructor runs before the owner is set, so StartHP and other setup come from the
        // type alone, and PlayerNum is assigned just after the unit enters the grid.
        Unit newUnit = new Unit(unitTypeToBuy, xLocation, yLocation);
        _myGameInProgress.MyGameMap.gameMapUnits[xLocation, yLocation] = newUnit;
        _myGameInProgress.MyGameMap.gameMapUnits[xLocation, yLocation].PlayerNum = _myGameInProgress.PlayersTurn;

        // Slides the info card in for the new unit's cell.
        GameInProgress.ThisGame.MyStatusArea.BeginNewInfoCardSlide(xLocation, yLocation, true, null, false);

        //this is here because some units have the ability to never be spent (to allow pregame setup to work because units won't be able to move)
        if (newUnit.HasAbilityComponent("EntersPlayUnspent") == false)
        {
            // Applied after the unit is placed, so EntersPlayUnspent is looked up on the new
            // unit's own abilities.
            newUnit.Spend(); //new units are spent
        }

        Player.UpdatePlayerInfo();

        Global.SoundWrapper.SoundBegin("BuyNewUnit");

        // Two triggers are queued for the current player: BuyUnitType:<name>, and
        // OwnUnits:<name>,<count>. The count is taken after the new unit is in the grid.
        Scripting.AddAnyActionsForTriggerToGameActionQueue("BuyUnitType:" + newUnit.UnitType.Name, GameInProgress.ThisGame.CurrentPlayer.PlayerNumber);

        int numberOfUnitsForBuyPlayer = GameInProgress.ThisGame.MyGameMap.GetNumberOfUnitTypeOwnedByPlay(GameInProgress.ThisGame.CurrentPlayer.PlayerNumber, unitTypeToBuy);
        Scripting.AddAnyActionsForTriggerToGameActionQueue("OwnUnits:" + newUnit.UnitType.Name + "," + numberOfUnitsForBuyPlayer.ToString(), GameInProgress.ThisGame.CurrentPlayer.PlayerNumber);
    }

    /// <summary>
    /// Builds a preview unit of the card type under the mouse, owned by the city cell's owner and
    /// placed on that cell, so the stats it reports match what a bought unit would show there.
    /// </summary>
    public static Unit CheckBuyMenuHoverForUnit()
    {
        UnitType clickedUnit = CheckForClickOverUnitBuyingCell(_myGameInProgress.Mouse.Location.X, _myGameInProgress.Mouse.Location.Y);
        Unit hoverOverUnit = new Unit(clickedUnit, GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[_buyMenuXLocation, _buyMenuYLocation].OwningPlayer);
        hoverOverUnit._xLocation = _buyMenuXLocation;
        hoverOverUnit._yLocation = _buyMenuYLocation;

        return hoverOverUnit;
    }

    /// <summary>
    /// Handles one frame of input while the buy menu is open. The cancel button is processed first;
    /// its handler sets the FinishedBuyingUnit click action, and once that action is set later
    /// clicks are ignored.
    /// </summary>
    public static void CheckForBuyingClick(DIMouse mouse)
    {
        _uiBuyMenuControls.ProcessMouse(mouse, false);

        if (ClickHandler.CurrentClick.ActionName == "FinishedBuyingUnit")
        {

        }
        else if (_myGameInProgress.Mouse.LeftClick && !(GameInProgress.ThisGame.StillInLastClick))
        {
            // A purchase needs a fresh left click (not one held from an earlier frame) over a card
            // whose cost the current player can pay.
            UnitType newUnit = CheckForClickOverUnitBuyingCell(_myGameInProgress.Mouse.Location.X, _myGameInProgress.Mouse.Location.Y);
            if ((newUnit != null) && (Player.Players[_myGameInProgress.PlayersTurn].Money >= newUnit.Cost))
            {
                //check for scripted actions and force buying unit
                if (GameInProgress.ThisGame.ForcedNextAction != "")
                {
                    // A scripted forced action is split on '|' and needs at least two segments.
                    // Buying a type whose "nextbuy:<name>" text, compared in lower case, is absent
                    // queues the second-to-last segment and cancels the purchase; a matching buy
                    // queues the last segment and continues. Example: with segments A|B|C, a wrong
                    // buy queues B and a correct one queues C.
                    string[] ForceActions = GameInProgress.ThisGame.ForcedNextAction.Split('|');

                    if (GameInProgress.ThisGame.ForcedNextAction.ToLower().IndexOf("nextbuy:" + newUnit.Name.ToLower()) < 0)
                    {
                        Scripting.AddActionsToGameActionQueue(new string[] { ForceActions[ForceActions.GetUpperBound(0) - 1] });
                        GameInProgress.ThisGame.ForcedNextAction = "";
                        return;
                    }
                    else
                    {
                        Scripting.AddActionsToGameActionQueue(new string[] { ForceActions[ForceActions.GetUpperBound(0)] });
                        GameInProgress.ThisGame.ForcedNextAction = "";
                    }
                }

                // The unit is placed on the selected square, which is the city the menu was opened
                // for.
                BuyNewUnit(newUnit, _myGameInProgress.MyGameMap.SelectedSquareX, _myGameInProgress.MyGameMap.SelectedSquareY);
                // The undo buffer is filled after the purchase, and the FinishedBuyingUnit click
                // action that follows closes further buying for this click sequence.
                GameInProgress.ThisGame.PopulateUndoBuffer();
                GameInProgress.ThisGame.SetClickAction("FinishedBuyingUnit");

                //Internet Messaging
                InternetGameSettings.SendBuyUnitMessage(newUnit, _myGameInProgress.MyGameMap.SelectedSquareX, _myGameInProgress.MyGameMap.SelectedSquareY);

                //force tutorial trigger
                Scripting.DismissTutorialHover(Scripting.TutorialHoverTypes.BuyUnit, "");

                // Set after any successful purchase, including scripted ones.
                GameInProgress.ThisGame.CurrentPlayer.HasHadAUnit = true;
            }
        }
    }
    #endregion

    #region "Stat Info Box"
    /// <summary>
    /// Stores the stat index (0 Skill, 1 Armor, 2 Influence, 3 Movement, -1 none) that the
    /// three-argument DrawStatInfo overload later shows.
    /// </summary>
    public static void UpdateStatInfo(int statIndex)
    {
        _statIDToShow = statIndex;
    }

    public static void DrawStatInfo(int locationX, int locationY, Unit unitToShow)
    {
        DrawStatInfo(locationX, locationY, _statIDToShow, unitToShow);
    }

    /// <summary>
    /// Draws a popup for one stat of a unit: its base and current values, a description, and one
    /// row per active modifier with its ability icon, name and signed amount.
    /// </summary>
    public static void DrawStatInfo(int locationX, int locationY, int statIndex, Unit unitToShow)
    {
        //calculate stat index, icon to use and stat description
        string statName = "";
        string StatDescription = "";
        int StatModifiedValue = 0;
        int StatBaseValue = 0;

        // An index outside 0 to 3 leaves the name empty and both values at 0.
        switch (statIndex)
        {
            case 0:
                statName = "Skill";
                StatDescription = "A unit's Skill is the base damage it will deal when it attacks or heals (unless the ability description says otherwise.)";
                StatModifiedValue = unitToShow.Skill;
                StatBaseValue = unitToShow.UnitType.Skill;
                break;
            case 1:
                statName = "Armor";
                StatDescription = "A unit's Armor value is subtracted from all attacks against this unit.";
                StatModifiedValue = unitToShow.Armor;
                StatBaseValue = unitToShow.UnitType.Armor;
                break;
            case 2:
                statName = "Influence";
                StatDescription = "A unit's Influence determines how fast that unit can reduce a city's resistance to conquer it.";
                StatModifiedValue = unitToShow.Influence;
                StatBaseValue = unitToShow.UnitType.Influence;
                break;
            case 3:
                statName = "Movement";
                StatDescription = "This determines the distance this unit can move each turn.  (Some terrain requires more than 1 movement point to cross.)";
                StatModifiedValue = unitToShow.MaxMovement;
                StatBaseValue = unitToShow.UnitType.MaxMovement;
                break;
        }


        //create the depth of this windows based on modifiers
        Color modifierColor;
        // The popup height depends on the modifier count, so the list is built before anything is
        // drawn.
        Unit.StatModifier[] MyModifiers = unitToShow.GetModifierListForStat(statName);
        
        int fixedTopSize = 115;
        int variableMiddleSize = 45;

        if (MyModifiers.Length > 0)
        {
            // Each modifier row takes 46 pixels, plus 4 of padding. Example: 2 modifiers give 45 +
            // 92 + 4 = 141.
            variableMiddleSize = variableMiddleSize + 46 * MyModifiers.Length + 4;
        }

        //draw the background to the back buffer
            //draw the top
        Global.DrawingWrapper.SpriteBegin("AbilityPopupActionTop");
        Global.DrawingWrapper.DrawSprite(1f, 0f, locationX, locationY);
        Global.DrawingWrapper.SpriteEnd();
            //draw the middle repeating section
        Global.DrawingWrapper.SpriteBegin("AbilityPopupMiddle");
        // Whole 60-pixel middle tiles are drawn while the next one still fits. For 141 this gives
        // 2 tiles (60 and 120 are below 141, 180 is not).
        for (int drawIterator = 0; (drawIterator + 1) * 60 < variableMiddleSize; drawIterator++)
            Global.DrawingWrapper.DrawSprite(1f, 0f, locationX, locationY + fixedTopSize + drawIterator * 60);
        Global.DrawingWrapper.SpriteEnd();
        // The remainder strip covers the rest; for 141 it is 141 % 60 = 21 pixels tall, drawn at
        // offset 115 + 120. The bottom piece then sits at 115 + 141.
        Global.DrawingWrapper.DrawSectionVertical("AbilityPopupMiddle", 0, 0, variableMiddleSize % 60, locationX, locationY + fixedTopSize + (variableMiddleSize / 60) * 60);

            //draw the bottom
        Global.DrawingWrapper.SpriteBegin("AbilityPopupBottom");
        Global.DrawingWrapper.DrawSprite(1f, 0f, locationX, locationY + fixedTopSize + variableMiddleSize);
        Global.DrawingWrapper.SpriteEnd();


        //draw the stat icon
        Global.DrawingWrapper.SpriteBegin("OldLargeStatIcons");
        Global.DrawingWrapper.DrawSpriteTile(statIndex, 1f, locationX + 15, locationY + 16);
        Global.DrawingWrapper.SpriteEnd();

        //choose the color of the stat based on value
        Color StatValueColor;
        // Current value above base is green, below base is red, and equal is black.
        if (StatModifiedValue > StatBaseValue)
            StatValueColor = System.Drawing.Color.Green;
        else if (StatModifiedValue < StatBaseValue)
            StatValueColor = System.Drawing.Color.Red;
        else
            StatValueColor = System.Drawing.Color.Black;

        //draw the text on the back buffer
        Global.DrawingWrapper.FontBegin("12ptBoldFont");
        Global.DrawingWrapper.DrawText(statName, locationX + 103, locationY + 16, System.Drawing.Color.Black);
        // Each modifier name sits on its row 46 pixels apart, starting 175 below the top, beside
        // the icon drawn at x + 23.
        for (int drawIterator = 0; drawIterator <= MyModifiers.GetUpperBound(0); drawIterator++)
            Global.DrawingWrapper.DrawText(MyModifiers[drawIterator].ModifierAbility.Name, locationX + 68, locationY + 175 + 46 * drawIterator, System.Drawing.Color.Black);
        Global.DrawingWrapper.FontEnd();

        Global.DrawingWrapper.FontBegin("GeneralBoldFont");
        Global.DrawingWrapper.DrawText("(Unit Statistic)", locationX + 103, locationY + 36, System.Drawing.Color.Black);

        Global.DrawingWrapper.DrawText("Base Value:", locationX + 113, locationY + 64, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText(StatBaseValue.ToString(), locationX + 213, locationY + 64, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText("Current Value: ", locationX + 113, locationY + 84, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText(StatModifiedValue.ToString(), locationX + 213, locationY + 84, StatValueColor);

        Global.DrawingWrapper.DrawText(StatDescription, locationX + 23, locationY + 114, 274, System.Drawing.Color.Black);

        for (int drawIterator = 0; drawIterator <= MyModifiers.GetUpperBound(0); drawIterator++)
        {
            string ModifierAmount = MyModifiers[drawIterator].ModifierAmout.ToString();
            // Positive amounts get a leading plus and green; zero and negative amounts are red
            // with no plus.
            if (MyModifiers[drawIterator].ModifierAmout > 0)
            {
                ModifierAmount = "+" + ModifierAmount;
                modifierColor = System.Drawing.Color.Green;
            }
            else
            {
                modifierColor = System.Drawing.Color.Red;
            }
            Global.DrawingWrapper.DrawText("Modifier:", locationX + 68, locationY + 175 + 46 * drawIterator + 20, System.Drawing.Color.Black);
            Global.DrawingWrapper.DrawText(ModifierAmount, locationX + 133, locationY + 175 + 46 * drawIterator + 20, modifierColor);
        }

        Global.DrawingWrapper.FontEnd();
        
        // The divider line and icons appear only when at least one modifier exists.
        if (MyModifiers.Length > 0)
        {
            Global.DrawingWrapper.DrawBox(locationX + 23, locationY + 167, 274, 1, System.Drawing.Color.Black);
        
            for (int drawIterator = 0; drawIterator <= MyModifiers.GetUpperBound(0); drawIterator++)
                MyModifiers[drawIterator].ModifierAbility.DrawAbilityIcon(locationX + 23, locationY + 175 + 46 * drawIterator, unitToShow);
        }
    }
    #endregion

    #region "Unit Info"
    /// <summary>
    /// Must run before any other static member of this class. It stores the game and the info-area
    /// size and builds the buy-menu cancel button, which starts hidden and is wired to
    /// _buyMenuCancelClick.
    /// </summary>
    public static void InitializeUnitInfo(GameInProgress myGameInProgress, int yLocationOnStatusArea, int UnitInfoWidth, int UnitInfoHeight)
    {
        _myGameInProgress = myGameInProgress;
        _yLocationOnStatusArea = yLocationOnStatusArea;
        _unitInfoWidth = UnitInfoWidth;
        _unitInfoHeight = UnitInfoHeight;

        //set up the buying menu cancel button
        _uiBuyMenuControls = new UIControlContainer();
        _uiBuyMenuControls.Add("BuyMenuCancelButton", new UIButton(_uiBuyMenuControls, 300, 26, 250, 545, "BuyCancel"));
        _uiBuyMenuControls["BuyMenuCancelButton"].IsVisible = false;
        ((UIButton)_uiBuyMenuControls["BuyMenuCancelButton"]).OnClick += new UIControl.ClickEventHandler(_buyMenuCancelClick);
    }

    /// <summary>
    /// Null is ignored, so the map keeps its previous unit rather than being cleared.
    /// </summary>
    public static void UpdateUnitToShowRightClickMoveMapFor(Unit UnitToShow)
    {
        if (UnitToShow != null)
        {
            GameInProgress.ThisGame.MyGameMap.UnitToShowRightClickMoveMapFor = UnitToShow;
        }
    }

    /// <summary>
    /// Null is ignored here as well, leaving the previous full-info unit in place.
    /// </summary>
    public static void UpdateFullUnitInfo(Unit UnitToShow)
    {
        if (UnitToShow != null)
        {
            GameMap.UnitToDisplayFullInfoFor = UnitToShow;
        }
    }


    /// <summary>
    /// Draws the full-screen detail view: the unit's large image on the left, and its name, race,
    /// cost, modified stats, HP, movement and description on the right.
    /// </summary>
    public static void DrawFullUnitInfo(Unit unitToShow)
    {
        Global.DrawingWrapper.DrawBox(0, 0, 800, 600, 0, 127);

        // Each unit image owns a pair of tiles, because DrawUnitInfo adds the idle frame to the
        // same doubled index; the full view always uses the first tile of the pair.
        int unitImageNumber = unitToShow.UnitType.UnitImageNum * 2;
        Global.DrawingWrapper.SpriteBegin("UnitFullImages_" + unitToShow.UnitType.Race.ID + "_Player" + unitToShow.PlayerNum.ToString());
        Global.DrawingWrapper.DrawSpriteTile(unitImageNumber, 1f, 0, 0);
        Global.DrawingWrapper.SpriteEnd();

        Global.DrawingWrapper.DrawBox(420, 20, 360, 560, Color.Black);
        Global.DrawingWrapper.DrawBox(421, 21, 358, 558, Color.Beige);

        Global.DrawingWrapper.FontBegin("12ptBoldFont");
        Global.DrawingWrapper.DrawText(unitToShow.UnitType.Name, 440, 30, System.Drawing.Color.Black);
        Global.DrawingWrapper.FontEnd();
        Global.DrawingWrapper.FontBegin("GeneralBoldFont");
        Global.DrawingWrapper.DrawText("(" + unitToShow.UnitType.Race.Name + ")", 440, 80, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText("Cost: " + unitToShow.UnitType.Cost.ToString(), 440, 120, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText("Skill: " + unitToShow.Skill.ToString(), 440, 160, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText("Armor: " + unitToShow.Armor.ToString(), 440, 200, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText("Influence: " + unitToShow.Influence.ToString(), 440, 240, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText("HP: " + unitToShow.CurrentHP.ToString(), 440, 280, System.Drawing.Color.Black);
        Global.DrawingWrapper.DrawText("Movement: " + unitToShow.MaxMovement.ToString(), 440, 320, System.Drawing.Color.Black);
        
        Global.DrawingWrapper.DrawText(unitToShow.UnitType.Description, 440, 360, 320, System.Drawing.Color.Black);

        Global.DrawingWrapper.FontEnd();
    }


    public static void DrawStatIconToSurface(int x, int y, int statIndex)
    {
    }

    public static void DrawBuyUnitCard(int x, int y)
    {
        Global.DrawingWrapper.SpriteBegin("BuyCard");

        Point mouseLocation = GameInProgress.ThisGame.Mouse.Location;

        // Tile 1 is the highlighted card, used while the mouse is at x ≥ 600 and y from 152 to
        // 385, which is the card's 233-pixel height starting at y 152.
        if (mouseLocation.X >= 600 && mouseLocation.Y >= 152 && mouseLocation.Y <= 385)
            Global.DrawingWrapper.DrawSpriteTile(1, 1f, x, y);
        else
            Global.DrawingWrapper.DrawSpriteTile(0, 1f, x, y);


        Global.DrawingWrapper.SpriteEnd();
    }

    /// <summary>
    /// Draws a unit card at (x, y): the terrain under the unit, an owner flag on ownable terrain,
    /// and the unit sprite. It then draws the background, name, four stat values, HP bar and
    /// ability icons, plus the price when showCost is set. The ability layout here must match
    /// CheckCardForAbilityHover, and the stat rows must match CheckCardForStatHover.
    /// </summary>
    public static void DrawUnitInfo(int x, int y, Unit unitToDisplay, bool showCost, bool onlyShowCoreStats, bool isInPreviewMode)
    {
        //draw terrain
        _myGameInProgress.MyGameMap.gameMapTerrainSquares[unitToDisplay._xLocation, unitToDisplay._yLocation].DrawDoubleSizeTerrainTile(x + 120 - 19, y + 31);

        // The flag pole and the flag are separate sprite sheets, and the flag sheet is chosen by
        // the owning player.
        if (_myGameInProgress.MyGameMap.gameMapTerrainSquares[unitToDisplay._xLocation, unitToDisplay._yLocation].TerrainType.CanBeOwned)
        {
            Global.DrawingWrapper.SpriteBegin("FlagPoleLarge");
            _myGameInProgress.MyGameMap.gameMapTerrainSquares[unitToDisplay._xLocation, unitToDisplay._yLocation].DrawDoubleSizeOwnerFlagPole(x + 120 - 19, y + 31);
            Global.DrawingWrapper.SpriteEnd();
            Global.DrawingWrapper.SpriteBegin("FlagLarge_Player" + _myGameInProgress.MyGameMap.gameMapTerrainSquares[unitToDisplay._xLocation, unitToDisplay._yLocation].OwningPlayer.ToString());
            _myGameInProgress.MyGameMap.gameMapTerrainSquares[unitToDisplay._xLocation, unitToDisplay._yLocation].DrawDoubleSizeOwnerFlag(x + 120 - 19, y + 31);
            Global.DrawingWrapper.SpriteEnd();
        }

        // The doubled image number plus the game's IdleFrame picks the tile, so each unit image
        // owns a pair of consecutive tiles.
        int unitImageNumber = unitToDisplay.UnitType.UnitImageNum * 2 + GameInProgress.ThisGame.IdleFrame;
        float xScale = 1f;
        // Even-numbered players are drawn mirrored by negating the x scale.
        if (unitToDisplay.PlayerNum % 2 == 0)
            xScale = -xScale;

        Global.DrawingWrapper.SpriteBegin("UnitTilesLarge_" + unitToDisplay.UnitType.Race.ID + "_Player" + unitToDisplay.PlayerNum.ToString());
        Global.DrawingWrapper.DrawSpriteTile(unitImageNumber, xScale, x + 120 - 19, y + 31);
        Global.DrawingWrapper.SpriteEnd();

        //draw the unit info background
        Global.DrawingWrapper.SpriteBegin("UnitInfoBackground");
        Global.DrawingWrapper.DrawSprite(1f, 0f, x, y, Color.White);
        Global.DrawingWrapper.SpriteEnd();


        //draw unit name
        if (showCost)
        {
            Global.DrawingWrapper.FontBegin("12ptBoldFont");
            Global.DrawingWrapper.DrawText(unitToDisplay.UnitType.Name, x + 12, y + 8, System.Drawing.Color.Black);
            Global.DrawingWrapper.FontEnd();
        }
        else
        {
            Global.DrawingWrapper.FontBegin("CardNameFont");
            Global.DrawingWrapper.DrawText(unitToDisplay.UnitType.Name, x + 12, y + 5, System.Drawing.Color.Black);
            Global.DrawingWrapper.FontEnd();
        }


        //Draw stat icons
        Global.DrawingWrapper.SpriteBegin("StatIcons");

        Global.DrawingWrapper.DrawSpriteTile(0, 1f, x + 43, y + 35);
        Global.DrawingWrapper.DrawSpriteTile(1, 1f, x + 43, y + 59);
        Global.DrawingWrapper.DrawSpriteTile(2, 1f, x + 43, y + 83);
        Global.DrawingWrapper.DrawSpriteTile(3, 1f, x + 43, y + 107);

        Global.DrawingWrapper.SpriteEnd();

        int textBorderX = 5 + x;
        int drawValue = 0;
        Color drawValueColor;
        int textWidth = 30;

        //draw stat icon values
        //draw skill value
        Global.DrawingWrapper.FontBegin("StatIconValueFont");

        drawValue = unitToDisplay.Skill;
        // With onlyShowCoreStats the type's base value is shown, which always stays black.
        // Otherwise the modified value is green when above the base and red when below it; the
        // same rule repeats for each stat.
        if (onlyShowCoreStats)
            drawValue = unitToDisplay.UnitType.Skill;
        drawValueColor = Color.Black;
        if (drawValue > unitToDisplay.UnitType.Skill)
            drawValueColor = Color.ForestGreen;
        if (drawValue < unitToDisplay.UnitType.Skill)
            drawValueColor = Color.Red;
        Global.DrawingWrapper.DrawText(drawValue.ToString(), textBorderX, y + 31, textWidth, drawValueColor, FontHandler.TextAlign.Right);

        //draw armor value
        drawValue = unitToDisplay.Armor;
        if (onlyShowCoreStats)
            drawValue = unitToDisplay.UnitType.Armor;
        drawValueColor = Color.Black;
        if (drawValue > unitToDisplay.UnitType.Armor)
            drawValueColor = Color.ForestGreen;
        if (drawValue < unitToDisplay.UnitType.Armor)
            drawValueColor = Color.Red;
        Global.DrawingWrapper.DrawText(drawValue.ToString(), textBorderX, y + 55, textWidth, drawValueColor, FontHandler.TextAlign.Right);

        //draw influence value
        drawValue = unitToDisplay.Influence;
        if (onlyShowCoreStats)
            drawValue = unitToDisplay.UnitType.Influence;
        drawValueColor = Color.Black;
        if (drawValue > unitToDisplay.UnitType.Influence)
            drawValueColor = Color.ForestGreen;
        if (drawValue < unitToDisplay.UnitType.Influence)
            drawValueColor = Color.Red;
        Global.DrawingWrapper.DrawText(drawValue.ToString(), textBorderX, y + 79, textWidth, drawValueColor, FontHandler.TextAlign.Right);

        //draw movement value
        drawValue = unitToDisplay.MaxMovement;
        if (onlyShowCoreStats)
            drawValue = unitToDisplay.UnitType.MaxMovement;
        drawValueColor = Color.Black;
        if (drawValue > unitToDisplay.UnitType.MaxMovement)
            drawValueColor = Color.ForestGreen;
        if (drawValue < unitToDisplay.UnitType.MaxMovement)
            drawValueColor = Color.Red;
        Global.DrawingWrapper.DrawText(drawValue.ToString(), textBorderX, y + 103, textWidth, drawValueColor, FontHandler.TextAlign.Right);

        Global.DrawingWrapper.FontEnd();

        //draw HP bar
        unitToDisplay.DrawDoubleSizeCurrentRoundHPBar(x + 91, y + 104);

        //draw ability icons
        int abilityIconX = 0;
        int abilityIconY = 0;
        int actionIconRow = 0;
        // Action abilities stack in a column at x + 13, one per 41 pixels (40 for the icon plus a
        // 1-pixel gap).
        for (int abilityIterator = 0; abilityIterator <= unitToDisplay.Abilities.GetUpperBound(0); abilityIterator++)
        {
            if (unitToDisplay.Abilities[abilityIterator].IsActionAbility == true)
            {
                abilityIconX = x + 13;
                abilityIconY = y + 140 + actionIconRow * 40 + actionIconRow;
                unitToDisplay.Abilities[abilityIterator].DrawAbilityIcon(abilityIconX, abilityIconY, unitToDisplay);
                actionIconRow++;
            }
        }

        // Passive abilities that are not status effects stack in a second column at x + 60.
        int actionAbilityCount = 0;
        for (int abilityIterator = 0; abilityIterator <= unitToDisplay.Abilities.GetUpperBound(0); abilityIterator++)
        {
            if (unitToDisplay.Abilities[abilityIterator].IsActionAbility == false && unitToDisplay.Abilities[abilityIterator].IsAbilityAStatusEffect(unitToDisplay.UnitType) == false)
            {
                abilityIconX = x + 60;
                abilityIconY = y + 140 + actionAbilityCount * 40 + actionAbilityCount;
                unitToDisplay.Abilities[abilityIterator].DrawAbilityIcon(abilityIconX, abilityIconY, unitToDisplay);
                actionAbilityCount++;
            }
        }

        int statusEffectCount = 0;
        for (int abilityIterator = 0; abilityIterator <= unitToDisplay.Abilities.GetUpperBound(0); abilityIterator++)
        {
            // At most 4 status effects are drawn, in a 2 by 2 grid. Index 0 sits at (x+107,
            // y+140), 1 at (x+148, y+140), 2 at (x+107, y+181) and 3 at (x+148, y+181).
            if (statusEffectCount < 4)
            {
                if (unitToDisplay.Abilities[abilityIterator].IsActionAbility == false && unitToDisplay.Abilities[abilityIterator].IsAbilityAStatusEffect(unitToDisplay.UnitType) == true)
                {
                    abilityIconX = x + 107 + ((statusEffectCount % 2) * 40) + (statusEffectCount % 2);
                    abilityIconY = y + 140 + ((statusEffectCount / 2) * 40) + (statusEffectCount / 2);
                    unitToDisplay.Abilities[abilityIterator].DrawAbilityIcon(abilityIconX, abilityIconY, unitToDisplay);
                    statusEffectCount++;
                }
            }
        }

        if (showCost == true)
        {
            // The price is red only when the current player cannot afford it and the menu is not
            // in preview mode.
            if (_myGameInProgress.CurrentPlayer.Money >= unitToDisplay.UnitType.Cost || isInPreviewMode == true)
                drawValueColor = Color.Black;
            else
                drawValueColor = Color.Red;

            Global.DrawingWrapper.FontBegin("12ptBoldFont");
            Global.DrawingWrapper.DrawText("$" + unitToDisplay.UnitType.Cost.ToString(), x + 140, y + 8, drawValueColor);
            Global.DrawingWrapper.FontEnd();
        }
    }

    /// <summary>
    /// Draws the status-area card slide. The previous card slides right from x 600 toward 800,
    /// while the new card for the selected square slides in from 800 to 600 over 250 ms.
    /// </summary>
    public static void DrawUnitInfo()
    {
        TimeSpan timeSinceLastFrame = System.DateTime.Now - GameInProgress.ThisGame.MyStatusArea.CardSwapStartTime;
        // Example: 125 ms after the slide began gives 0.5, which puts the new card at 600 + (200 −
        // 100) = 700.
        float cardSlidePercent = (float)timeSinceLastFrame.TotalMilliseconds / 250f;
        if (cardSlidePercent > 1f)
            cardSlidePercent = 1f;

        // Adds what remained of the previous slide. If it stopped at 0.6, the old card starts 40%
        // of the way out instead of snapping back to 600.
        float cardSlideAdjustedForOldCards = cardSlidePercent + (1 - GameInProgress.ThisGame.MyStatusArea.LastCardSlidePercent);
        if (cardSlideAdjustedForOldCards > 1f)
            cardSlideAdjustedForOldCards = 1f;

        // When only the terrain card should slide, both cards jump straight to their final
        // positions.
        if (GameInProgress.ThisGame.MyStatusArea.SlideTerrainCardOnly == true)
        {
            cardSlidePercent = 1f;
            cardSlideAdjustedForOldCards = 1f;
        }

        // The old card is drawn only while it is still moving out. It is the buy card if the last
        // selection was the buy button and building is allowed, and otherwise the last selected
        // unit.
        if (cardSlideAdjustedForOldCards < 1f)
        {
            if (_myGameInProgress.MyStatusArea.LastSelectedUnitWasBuyButton == true && (_myGameInProgress.MyCampaignMission == null || _myGameInProgress.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoBuild", _myGameInProgress.PlayersTurn) == false))
            {
                DrawBuyUnitCard(600 + (int)(200f * cardSlideAdjustedForOldCards), 152);
            }
            else if (_myGameInProgress.MyStatusArea.LastSelectedUnit != null)
            {
                DrawUnitInfo(600 + (int)(200f * cardSlideAdjustedForOldCards), 152, _myGameInProgress.MyStatusArea.LastSelectedUnit, false, false, false);
            }
        }

        // A unit on the selected square gets its card. An empty square owned by the current local
        // player gets the buy card unless a campaign NoBuild rule applies.
        if (GameInProgress.ThisGame.MyGameMap.gameMapUnits[GameInProgress.ThisGame.MyGameMap.SelectedSquareX, GameInProgress.ThisGame.MyGameMap.SelectedSquareY] != null)
        {
            DrawUnitInfo(600 + (int)(200f - 200f * cardSlidePercent), 152, GameInProgress.ThisGame.MyGameMap.gameMapUnits[GameInProgress.ThisGame.MyGameMap.SelectedSquareX, GameInProgress.ThisGame.MyGameMap.SelectedSquareY], false, false, false);
        }
        else
        {
            if (GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[GameInProgress.ThisGame.MyGameMap.SelectedSquareX, GameInProgress.ThisGame.MyGameMap.SelectedSquareY].OwningPlayer == GameInProgress.ThisGame.PlayersTurn
                && GameInProgress.ThisGame.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local
                && (_myGameInProgress.MyCampaignMission == null || _myGameInProgress.MyCampaignMission.MissionHasPlayerRuleForPlayer("NoBuild", _myGameInProgress.PlayersTurn) == false))
            {
                DrawBuyUnitCard(600 + (int)(200f - 200f * cardSlidePercent), 152);
            }
        }

    }

    /// <summary>
    /// Only records the last idle frame and selected cell. When neither has changed and no display
    /// is forced, it returns early and leaves the record untouched.
    /// </summary>
    public static void UpdateUnitFrame(bool forceFrameDisplay)
    {
        int terrainSquareX = _myGameInProgress.MyGameMap.SelectedSquareX;
        int terrainSquareY = _myGameInProgress.MyGameMap.SelectedSquareY;
        int idleFrame = GameInProgress.ThisGame.IdleFrame;

        //if nothing changed since the last display, return
        if (forceFrameDisplay == false
            && _lastDisplayedUnitInfoIdleFrameNum == idleFrame
            && _lastDisplayedUnitInfoTerrainCellX == terrainSquareX
            && _lastDisplayedUnitInfoTerrainCellY == terrainSquareY)
        {
            return;
        }

        //otherwise, update the last displayed state
        _lastDisplayedUnitInfoIdleFrameNum = idleFrame;
        _lastDisplayedUnitInfoTerrainCellX = terrainSquareX;
        _lastDisplayedUnitInfoTerrainCellY = terrainSquareY;
    }

    public static void DrawUnitFrameToUnitInfoBox(int x, int y, Unit unitToDisplay)
    {
        return;
    }
    #endregion
    #endregion

    #region "Private Static Subs"
    /// <summary>
    /// Hit-tests a screen point against the buy cards and returns the card's unit type, or null.
    /// The grid arithmetic repeats GetTopLeftOfUnitInfoCardForBuying, so the two must change
    /// together.
    /// </summary>
    public static UnitType CheckForClickOverUnitBuyingCell(int x, int y)
    {
        Race MyRace = (Race)Race.Races[_myGameInProgress.MyGameMap.gameMapTerrainSquares[_buyMenuXLocation, _buyMenuYLocation].TerrainType.GetParameterForTerrainAbility("Make", 1)];
        UnitType[] MyUnitTypesOfRace = MyRace.GetUnitTypesOfRace();

        int numberOfRows = 2;
        // Uses the race's NumberOfUnits for the columns but loops over the array from
        // GetUnitTypesOfRace, as DrawBuyUnitMenu does.
        int numberOfColumns = MyRace.NumberOfUnits / 2;
        if ((MyRace.NumberOfUnits % 2) > 0)
            numberOfColumns++;

        //cell width is 200
        //cell height is 233
        //20 padding between cells

        int leftX = 0;
        int topY = 0;
        int topLeftX = 400 - (200 * numberOfColumns + 20 * (numberOfColumns - 1)) / 2;
        int topLeftY = 240 - (200 * numberOfRows + 20 * (numberOfRows - 1)) / 2;

        //see if x,y was on one of the unit drawing cells, if so return that unit
        for (int unitIterator = 0; unitIterator <= MyUnitTypesOfRace.GetUpperBound(0); unitIterator++)
        {
            leftX = topLeftX + (((unitIterator % numberOfColumns) * 200) + ((unitIterator % numberOfColumns) * 20));
            topY = topLeftY + ((unitIterator / numberOfColumns) * 233) + ((unitIterator / numberOfColumns) * 20);


            // Bounds are strict, so a point exactly on a card's edge is not a hit.
            if ((x > leftX && x < leftX + 200) && (y > topY && y < topY + 233))
            {
                return MyUnitTypesOfRace[unitIterator];
            }
        }

        return null;
    }

    /// <summary>
    /// Repeats DrawUnitInfo's icon layout for a card at cardLocation and returns the ability whose
    /// 40 by 40 icon contains the point, or null.
    /// </summary>
    public static Ability CheckCardForAbilityHover(Unit unitToCheck, Point location, Point cardLocation)
    {
        Unit DisplayedUnit = unitToCheck;

        int abilityIconX = 0;
        int abilityIconY = 0;
        int leftOffset = cardLocation.X;
        int topOffset = cardLocation.Y;

        int hoverAbility = -1;

        int actionIconRow = 0;
        // The three loops record the index into the unit's ability array, so the returned ability
        // is the same object the card drew.
        for (int abilityIterator = 0; abilityIterator <= DisplayedUnit.Abilities.GetUpperBound(0); abilityIterator++)
        {
            if (DisplayedUnit.Abilities[abilityIterator].IsActionAbility == true)
            {
                abilityIconX = leftOffset + 13;
                abilityIconY = topOffset + 140 + actionIconRow * 40 + actionIconRow;

                // Icon bounds include the left and top edges and exclude the right and bottom
                // edges.
                if (location.X >= abilityIconX && location.X < abilityIconX + 40 && location.Y >= abilityIconY && location.Y < abilityIconY + 40)
                    hoverAbility = abilityIterator;
                
                actionIconRow++;
            }
        }

        int actionAbilityCount = 0;
        for (int abilityIterator = 0; abilityIterator <= DisplayedUnit.Abilities.GetUpperBound(0); abilityIterator++)
        {
            if (DisplayedUnit.Abilities[abilityIterator].IsActionAbility == false && DisplayedUnit.Abilities[abilityIterator].IsAbilityAStatusEffect(DisplayedUnit.UnitType) == false)
            {
                abilityIconX = leftOffset + 60;
                abilityIconY = topOffset + 140 + actionAbilityCount * 40 + actionAbilityCount;
                
                if (location.X >= abilityIconX && location.X < abilityIconX + 40 && location.Y >= abilityIconY && location.Y < abilityIconY + 40)
                    hoverAbility = abilityIterator;
                actionAbilityCount++;
            }
        }

        int statusEffectCount = 0;
        for (int abilityIterator = 0; abilityIterator <= DisplayedUnit.Abilities.GetUpperBound(0); abilityIterator++)
        {
            // As in DrawUnitInfo, only the first 4 status effects have icons, so later ones can
            // never be hovered.
            if (statusEffectCount < 4)
            {
                if (DisplayedUnit.Abilities[abilityIterator].IsActionAbility == false && DisplayedUnit.Abilities[abilityIterator].IsAbilityAStatusEffect(DisplayedUnit.UnitType) == true)
                {
                    abilityIconX = leftOffset + 107 + ((statusEffectCount % 2) * 40) + (statusEffectCount % 2);
                    abilityIconY = topOffset + 140 + ((statusEffectCount / 2) * 40) + (statusEffectCount / 2);
                    
                    if (location.X >= abilityIconX && location.X < abilityIconX + 40 && location.Y >= abilityIconY && location.Y < abilityIconY + 40)
                        hoverAbility = abilityIterator;
                    statusEffectCount++;
                }
            }
        }
        
        if (hoverAbility > -1)
            return DisplayedUnit.Abilities[hoverAbility];
        else
            return null;
    }

    /// <summary>
    /// Returns 0 to 3 for the stat row under the point, or -1. Rows start 36 pixels down and 13 in,
    /// step by 24 and are 55 wide, lining up with the icons DrawUnitInfo draws at y + 35, 59, 83
    /// and 107.
    /// </summary>
    public static int CheckCardForStatHover(Point location, Point cardLocation)
    {
        int statIconX = 0;
        int statIconY = 0;
        int iconWidth = 0;
        
        for(int statIterator = 0; statIterator < 4; statIterator++)
        {
            statIconX = cardLocation.X + 13;
            // Example: row 2 covers y from cardY + 84 up to cardY + 108.
            statIconY = cardLocation.Y + 36 + 20 * statIterator + statIterator * 4;
            
            iconWidth = 20;
            // The first three rows are 24 tall and touch the next row; the last row is 20 tall.
            if (statIterator < 3)
                iconWidth = iconWidth + 4;

            if (location.X >= statIconX && location.X < statIconX + 55 && location.Y >= statIconY && location.Y < statIconY + iconWidth)
                return statIterator;
        }

        return -1;
    }

    /// <summary>
    /// Draws a 101-pixel HP bar in three layers: the empty frame at full width, the current HP
    /// portion, and then the portion left after the pending damage on top. The text shows HP after
    /// damage over max.
    /// </summary>
    public static void DrawDoubleSizeRoundHPBarWithDamage(int x, int y, int maxHP, int currentHP, int damage)
    {
        int barWidth = 101;
        float barPercent = (float)currentHP / (float)maxHP;

        // HP after damage is clamped to 0..maxHP, so negative damage previews healing only up to
        // max.
        int damagedHP = currentHP - damage;
        if (damagedHP < 0)
            damagedHP = 0;
        if (damagedHP > maxHP)
            damagedHP = maxHP;
        float damagedBarPercent = (float)damagedHP / (float)maxHP;


        // Example: max 10, current 8 and damage 3 give a current strip of 80 pixels and a
        // post-damage strip of 50 pixels on top, with the text 5/10.
        Global.DrawingWrapper.DrawBarGauge("HPBars", new int[] { 1 }, new int[] { barWidth }, x, y, false, System.Drawing.Color.White);
        Global.DrawingWrapper.DrawBarGauge("HPBars", new int[] { 2 }, new int[] { (int)((barPercent) * barWidth) }, x, y, false, System.Drawing.Color.White);
        Global.DrawingWrapper.DrawBarGauge("HPBars", new int[] { 0 }, new int[] { (int)((damagedBarPercent) * barWidth) }, x, y, false, System.Drawing.Color.White);

        Global.DrawingWrapper.FontBegin("GeneralBoldFont");
        Global.DrawingWrapper.DrawText(damagedHP.ToString() + "/" + maxHP.ToString(), x + 34, y + 3, System.Drawing.Color.FromArgb(255, System.Drawing.Color.FromArgb(0)));
        Global.DrawingWrapper.FontEnd();
    }

    //unit death triggers
    public static void HandleUnitDeathForGameInProgress(Unit unitThatDied, GameInProgress gameInProgress)
    {
        int killedX = unitThatDied.XLocation;
        int killedY = unitThatDied.YLocation;

        // Outside a campaign, the game's own no-more-units check runs. In a campaign, each side is
        // checked separately, and KillAllEnemyUnits is queued for whichever player has won that
        // way.
        if (gameInProgress.MyCampaignMission == null)
        {
            gameInProgress.CheckForNoMoreUnitsWin();
        }
        else if (gameInProgress.MyCampaignMission != null)
        {
            if (GameInProgress.CheckForNoMoreUnitsWin(gameInProgress.CurrentPlayer.PlayerNumber, gameInProgress.MyGameMap.gameMapUnits) == true)
            {
                Scripting.AddAnyActionsForTriggerToGameActionQueue("KillAllEnemyUnits", gameInProgress.CurrentPlayer.PlayerNumber);
            }

            // Only players 1 and 2 are considered: the other player is 2 when the current player
            // is 1, and 1 otherwise.
            int OtherPlayer = 1;
            if (gameInProgress.CurrentPlayer.PlayerNumber == 1)
                OtherPlayer = 2;

            if (GameInProgress.CheckForNoMoreUnitsWin(OtherPlayer, _myGameInProgress.MyGameMap.gameMapUnits) == true)
            {
                Scripting.AddAnyActionsForTriggerToGameActionQueue("KillAllEnemyUnits", OtherPlayer);
            }
        }
        // The unit's coordinates are read at the start, so the info card slides for the cell where
        // it died and shows the dead unit.
        gameInProgress.MyStatusArea.BeginNewInfoCardSlide(killedX, killedY, false, unitThatDied, false);
    }


    //private helpers for static functions
    private static void _renderBuyUnitBox(UnitType unitTypeToDraw, int x, int y, bool isInPreviewMode)
    {
        // The preview unit is owned by the city cell's owner and placed on that cell, so owner
        // sprites and terrain-based modifiers match a bought unit.
        Unit newUnit = new Unit(unitTypeToDraw, GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[_buyMenuXLocation, _buyMenuYLocation].OwningPlayer);
        newUnit._xLocation = _buyMenuXLocation;
        newUnit._yLocation = _buyMenuYLocation;

        DrawUnitInfo(x, y, newUnit, true, false, isInPreviewMode);
    }

    /// <summary>
    /// Setting FinishedBuyingUnit makes CheckForBuyingClick ignore further clicks; the button is
    /// hidden until DrawBuyUnitMenu shows it again.
    /// </summary>
    private static void _buyMenuCancelClick()
    {
        GameInProgress.ThisGame.SetClickAction("FinishedBuyingUnit");
        _uiBuyMenuControls["BuyMenuCancelButton"].IsVisible = false;
    }
    #endregion

    /// <summary>
    /// Pairs one modifier amount with the ability that supplied it, so stat popups can list each
    /// source with its signed value.
    /// </summary>
    public class StatModifier
    {
        private int _modifierAmount = 0;
        private Ability _modifierAbility;
        public int ModifierAmout
        {
            get { return _modifierAmount; }
        }

        public Ability ModifierAbility
        {
            get { return _modifierAbility; }
        }

        public StatModifier(int modifierAmount, Ability modifierAbility)
        {
            _modifierAmount = modifierAmount;
            _modifierAbility = modifierAbility;
        }
    }

    public Unit CopyOf()
    {
        return this.Clone();
    }

    /// <summary>
    /// Builds a new unit through the four-argument constructor and then overwrites its state. Each
    /// ability is cloned individually instead of the array being shared.
    /// </summary>
    public Unit Clone()
    {
        Unit clonedUnit = new Unit(this.UnitType, this.XLocation, this.YLocation, this.PlayerNum);
        clonedUnit.Abilities = new Ability[this.Abilities.Length];
        for (int abilityIterator = 0; abilityIterator < this.Abilities.Length; abilityIterator++)
        {
            clonedUnit.Abilities[abilityIterator] = this.Abilities[abilityIterator].Clone();
        }
        // Assigned through the CurrentHP setter, so it is capped at MaxHP; HP below zero carries
        // over unchanged.
        clonedUnit.CurrentHP = this.CurrentHP;
        clonedUnit.DestinationXLocation = this.DestinationXLocation;
        clonedUnit.DestinationYLocation = this.DestinationYLocation;
        clonedUnit.IsSpent = this.IsSpent;
        return clonedUnit;
    }

    /// <summary>
    /// Changes only the coordinates. The unit stays where it was in gameMapUnits, unlike the static
    /// MoveToNewLocation, which moves it in the grid.
    /// </summary>
    public void ForceNewLocation(int newXLocation, int newYLocation)
    {
        this._xLocation = newXLocation;
        this._yLocation = newYLocation;
    }

}
