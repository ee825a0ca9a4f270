/*
 * Represents one candidate action for one friendly unit and scores it by simulating it on copies.
 * The constructor clones the unit, and the target setter clones the target, while keeping the
 * originals as before-states. AI builds one decision per option, calls MoveUnit, then one of
 * DoNotTarget, AttackTarget or HelpFriend. Each of those sets ValueAfter and ValueBefore from the
 * before/after differences plus terrain scores. At commit time, AI reads HasMove, HasAttack,
 * HasTarget, the original units and ActionString to update the board.
 */
using System;
using System.Text;

public partial class AI
{
    #region UnitDecision
    public class UnitDecision : BaseDecision
    {
        /// <summary>
        /// The unit as passed in; its position is the option's start cell and is used for index
        /// lookups.
        /// </summary>
        private Unit _actingUnitBefore;
        /// <summary>
        /// The target as passed in, which is the grid's own object; UpdateEnemy uses it to find and
        /// replace the enemy.
        /// </summary>
        private Unit _targetUnitBefore;
        /// <summary>
        /// The working copy; ability simulation and destination changes apply only to it.
        /// </summary>
        private Unit _actingUnit;
        /// <summary>
        /// Copy of the target after the simulated attack or buff.
        /// </summary>
        private Unit _targetUnit;
        /// <summary>
        /// A unit standing on the destination; ProcessTopUnitAction tries to move it first.
        /// </summary>
        private Unit _unitToWaitOn = null;
        /// <summary>
        /// The square the unit starts on; scored as the old terrain.
        /// </summary>
        private TerrainSquare _terrainBefore;
        /// <summary>
        /// The square the option ends on; equal to the start square unless the unit moves.
        /// </summary>
        private TerrainSquare _terrainAfter;
        /// <summary>
        /// Set by AttackTarget and passed to UpdateEnemy at commit, where it decides whether a kill
        /// converts the target.
        /// </summary>
        private Ability _attackUsed = null;
        /// <summary>
        /// Set by HelpFriend to the ability used for the buff.
        /// </summary>
        private Ability _buffUsed = null;

        private AI _ai;

        /// <summary>
        /// The waiting unit is recorded only when it stands on a different cell than the acting
        /// unit, so a unit never waits on itself.
        /// </summary>
        public UnitDecision(Unit newUnit, AI ai, Unit unitToWaitOn)
        {
            _actingUnitBefore = newUnit;
            ActingUnit = newUnit;
            _ai = ai;
            // Both squares start at the unit's cell; MoveUnit may change the after-square.
            _terrainBefore = _mapCells[newUnit.XLocation, newUnit.YLocation];
            _terrainAfter = _mapCells[newUnit.XLocation, newUnit.YLocation];
            if (unitToWaitOn != null)
            {
                if ((newUnit.XLocation != unitToWaitOn.XLocation) ||
                    (newUnit.YLocation != unitToWaitOn.YLocation))
                {
                    _unitToWaitOn = unitToWaitOn;
                }
            }
            // Sets the destination to the start cell and clears the target, so a new decision
            // represents a stay.
            DoNothing();
        }
        /// <summary>
        /// Same as the other constructor, without a unit to wait on.
        /// </summary>
        public UnitDecision(Unit newUnit, AI ai)
        {
            _actingUnitBefore = newUnit;
            ActingUnit = newUnit;
            _ai = ai;
            _terrainBefore = _mapCells[newUnit.XLocation, newUnit.YLocation];
            _terrainAfter = _mapCells[newUnit.XLocation, newUnit.YLocation];
            _unitToWaitOn = null;
            DoNothing();
        }

        /// <summary>
        /// Read from the AI's live state, so it needs _ai to be set first.
        /// </summary>
        private TerrainSquare[,] _mapCells
        {
            get { return _ai._gameState.GameMapTerrainSquares; }
        }

        public Unit UnitToWaitOn
        {
            get { return _unitToWaitOn; }
        }

        public void StopWaitingOnUnit()
        {
            _unitToWaitOn = null;
        }

        /// <summary>
        /// The setter clones, so nothing done to the decision's unit touches the caller's object.
        /// </summary>
        public Unit ActingUnit { 
            get { return _actingUnit; }
            set { _actingUnit = value.Clone(); }
        }
        /// <summary>
        /// A live target is kept both as the original and as a clone to mutate. A null or dead
        /// target (HP 0 or below) clears both, which makes HasTarget false.
        /// </summary>
        public Unit TargetUnit
        {
            get { return _targetUnit; }
            set 
            {
                if (value != null && value.CurrentHP > 0)
                {
                    _targetUnitBefore = value;
                    _targetUnit = value.Clone(); 
                }
                else
                {
                    _targetUnitBefore = null;
                    _targetUnit = null;
                }
            }
        }
        public bool HasUnitToWaitOn
        {
            get { return (_unitToWaitOn != null); }
        }
        /// <summary>
        /// Compares the destination with the original position. Example: a unit at (3,4) with
        /// destination (3,4) has no move.
        /// </summary>
        public bool HasMove
        {
            get
            {
                if (ActingUnit.DestinationXLocation ==
                    _actingUnitBefore.XLocation &&
                    ActingUnit.DestinationYLocation ==
                    _actingUnitBefore.YLocation)
                {
                    return false;
                }
                return true;
            }
        }

        public bool HasTarget
        {
            get
            {
                return (TargetUnit != null);
            }
        }

        /// <summary>
        /// A target on another side is an attack; one on the same side is a buff.
        /// </summary>
        public bool HasAttack
        {
            get
            {
                if (TargetUnit == null)
                {
                    return false;
                }
                return (TargetUnit.PlayerNum != ActingUnit.PlayerNum);
            }
        }

        public Ability AttackUsed
        {
            get { return _attackUsed; }
        }

        public Ability BuffUsed
        {
            get { return _buffUsed; }
        }

        /// <summary>
        /// Format "UNITACTION:start|destination|end". The end is the target's cell when there is
        /// one, otherwise the destination. Example: from 2,3 to 4,3 attacking 5,3 gives
        /// "UNITACTION:2,3|4,3|5,3". A stay with no target gives "".
        /// </summary>
        public override String ActionString
        {
            get
            {
                StringBuilder actionString = new StringBuilder();
                int __endX = ActingUnit.DestinationXLocation;
                int __endY = ActingUnit.DestinationYLocation;
                if (HasAttack || HasTarget)
                {
                    __endX = TargetUnit.XLocation;
                    __endY = TargetUnit.YLocation;
                }
                else if (!HasMove)
                {
                    return "";
                }
                actionString.AppendFormat("UNITACTION:{0},{1}|{2},{3}|{4},{5}",
                    _actingUnitBefore.XLocation,
                    _actingUnitBefore.YLocation,
                    ActingUnit.DestinationXLocation,
                    ActingUnit.DestinationYLocation,
                    __endX,
                    __endY);
                return actionString.ToString();
            }
        }
        /// <summary>
        /// Scores standing on a square. An ownable square not owned by the unit's side earns a
        /// capture score from influence against resistance, plus HP, armor, holder and capitol
        /// bonuses, +1 when moving, and a flat 500000. An owned square earns 5 for holders,
        /// otherwise 1. Other terrain earns its defense value, income or heal bonuses, points for
        /// nearness to capturable squares, and up to 2 for nearby friendly units.
        /// </summary>
        public int GetTerrainValue(Unit unitOnCell, TerrainSquare mapCell)
        {
            int terrainValue = 0;
            if (mapCell.TerrainType.CanBeOwned)
            {
                if (mapCell.OwningPlayer != unitOnCell.PlayerNum)
                {
                    // The player is capturing a mapCell that doesn't belong to him
                    if (unitOnCell.Influence > mapCell.CurrentResistance)
                    {
                        // Excess influence lowers the score: influence 7 against resistance 5
                        // gives 100 − 2 = 98.
                        terrainValue += 100 - (unitOnCell.Influence - mapCell.CurrentResistance);
                    }
                    else if (unitOnCell.Influence == mapCell.CurrentResistance)
                    {
                        // Influence equal to resistance scores the full 100.
                        terrainValue += 100;
                    }
                    else
                    {
                        // Guarantee Later Capture
                        int stepsLeft = (int)Math.Ceiling(
                            (double)mapCell.CurrentResistance / (double)unitOnCell.Influence);
                        // A capture taking several turns scores 100 divided by the steps needed.
                        // Example: resistance 10 and influence 3 give ceil(3.33) = 4 steps, so 25.
                        if (stepsLeft <= 1)
                        {
                            terrainValue += 100;
                        }
                        else
                        {
                            terrainValue += 100 / stepsLeft;
                        }
                    }
                    // Healthy units get their HP plus armor, which favours sturdier capturers.
                    if (unitOnCell.CurrentHP > 1)
                    {
                        terrainValue += unitOnCell.CurrentHP + unitOnCell.Armor;
                    }
                    if (AI.TakeHoldCity(unitOnCell))
                        {
                            terrainValue += 6;
                        }
                    // Matches on the terrain type's ID with a case-sensitive "Capitol" suffix.
                    if (mapCell.TerrainType.ID.EndsWith("Capitol"))
                    {
                        terrainValue += 1000000;
                    }
                    // Both branches add 1 when the unit moves, so the taking-over state does not
                    // change the score.
                    if (mapCell.PlayerTakingOver == unitOnCell.PlayerNum)
                    {
                        if (unitOnCell.XLocation != unitOnCell.DestinationXLocation
                            || unitOnCell.YLocation != unitOnCell.DestinationYLocation)
                        {
                            terrainValue += 1;
                        }
                    }
                    else
                    {
                        if (unitOnCell.XLocation != unitOnCell.DestinationXLocation
                            || unitOnCell.YLocation != unitOnCell.DestinationYLocation)
                        {
                            terrainValue += 1;
                        }
                    }
                    // The flat 500000 makes any capture outrank every non-capture position score.
                    terrainValue += 500000;
                }
                else
                {
                    if (AI.TakeHoldCity(unitOnCell))
                    {
                        terrainValue += 5;
                    }
                    else
                    {
                        terrainValue += 1;
                    }
                }
            }
            else
            {
                // The player is standing on a non-city tile: defense and tile effects
                if (unitOnCell.HasAbilityComponent("NoDefenseBonus"))
                {
                    // Units without a defense bonus still prefer cells with defense 2 or more, but
                    // gain only 1.
                    if (mapCell.TerrainType.DefenseValue >= 2)
                    {
                        terrainValue += 1;
                    }
                }
                else
                {
                    // The defense value is added directly.
                    terrainValue += mapCell.TerrainType.DefenseValue;
                }
                // Tile effects:
                if (mapCell.TerrainType.TerrainHasAbilityComponent("OccupyIncomeInfluence")
                    && !_ai._incomeNotApplied)
                {
                    // Income tiles are worth 200 unless the mission has the NoIncome rule.
                    terrainValue += 200;
                }
                else if (mapCell.TerrainType.TerrainHasAbilityComponent("Heal")
                    && unitOnCell.CurrentHP < unitOnCell.MaxHP)
                {
                    // The heal amount is the terrain ability's first parameter.
                    int terrainEffect = System.Convert.ToInt32(
                        mapCell.TerrainType.GetParameterForTerrainAbility("Heal", 1)
                        );
                    int hpMissing = unitOnCell.MaxHP - unitOnCell.CurrentHP;
                    // An exact heal adds 1. The heal is then capped at the missing HP and scaled
                    // by cost/100. Example: heal 3 with cost 250 gives 3 × 250 / 100 = 7.
                    if (terrainEffect == hpMissing)
                    {
                        terrainValue += 1;
                    }
                    if (terrainEffect > hpMissing)
                    {
                        terrainEffect = hpMissing;
                    }
                    terrainValue += terrainEffect * unitOnCell.UnitType.Cost / 100;
                    if (unitOnCell.HasAbilityComponent("IfFullHP"))
                    {
                        // Units with IfFullHP gain 10 more for getting back to full health.
                        terrainValue += 10;
                    }
                }
                // Prefer spots near enemy cities and near friendly units
                int myX = mapCell.XCellLocation;
                // The square's own coordinates are the origin of the nearness scan.
                int myY = mapCell.YCellLocation;
                // −1 means no capturable square has been seen.
                int closestEnemyCity = -1;
                // Counts friendly units within 2 cells, up to 2.
                int closestFriendUnit = 0;
                for (int v = 0; v < 15; v++)
                {
                    for (int h = 0; h < 15; h++)
                    {
                        // The square itself is skipped.
                        if (h == myX && v == myY)
                        {
                            continue;
                        }
                        TerrainSquare __checkEnemyCity = _mapCells[h, v];
                        // Capturable squares feed the distance check; only other squares are
                        // checked for friendly units.
                        if (__checkEnemyCity.TerrainType.CanBeOwned
                            && __checkEnemyCity.OwningPlayer != unitOnCell.PlayerNum
                            && __checkEnemyCity.PlayerTakingOver != unitOnCell.PlayerNum)
                        {
                            int dist = Math.Abs(myX - h) + Math.Abs(myY - v);
                            if (dist < closestEnemyCity || closestEnemyCity < 0)
                            {
                                closestEnemyCity = dist;
                            }
                        }
                        else
                        {
                            Unit __friendUnit = _ai._gameState.GameMapUnits[h, v];
                            // Friendship is judged by the AI's side rather than by the scored
                            // unit's side.
                            if (__friendUnit != null && __friendUnit.PlayerNum == _ai.FriendlyPlayerNum)
                            {
                                int openDist = Math.Abs(myX - h) + Math.Abs(myY - v);
                                if (openDist <= 2 && closestFriendUnit < 2)
                                {
                                    closestFriendUnit++;
                                }
                            }
                        }
                    }
                }
                if (closestEnemyCity >= 0)
                {
                    // Example: MaxMovement 4 with the nearest capturable square 1 away gives 3/2 =
                    // 1.
                    int remainingMovement = unitOnCell.MaxMovement - closestEnemyCity;
                    if (remainingMovement > 0)
                    {
                        terrainValue += remainingMovement / 2;
                    }
                }
                terrainValue += closestFriendUnit;
            }
            return terrainValue;
        }
        /// <summary>
        /// Simulates attacking targetUnit from the destination with action, scores the result and
        /// returns true. The target is cloned, the ability applied to the clones, and retaliation
        /// applied back. The score weighs damage dealt, kills and conversions against damage taken,
        /// both divided by 10. Terrain scores and a bonus for fighting on an ownable square are
        /// then added. It returns false for a missing, friendly or non-enemy target, or for a
        /// Cleanse that does not apply.
        /// </summary>
        public bool AttackTarget(Unit targetUnit, Ability action, Player friendlyPlayer, Player enemyPlayer)
        {
            _attackUsed = action;

            // The setter clones the target and keeps the original for comparison.
            TargetUnit = targetUnit;
            if ((TargetUnit == null ||
                    TargetUnit.PlayerNum == friendlyPlayer.PlayerNumber ||
                action == null) || !action.TargetsEnemies)
            {
                return false;//We can't do anything with this info
            }
            // The clone is placed at its destination, so the ability and retaliation are worked
            // out from there.
            _actingUnit.ForceNewLocation(
                _actingUnit.DestinationXLocation,
                _actingUnit.DestinationYLocation);
            // HasMove is passed on, so the ability can account for whether the unit moved.
            action.ApplyActionAbilityToTarget(
                ActingUnit,
                TargetUnit,
                true,
                false,
                friendlyPlayer,
                HasMove);
            // Non-null when the target can strike back after this attack.
            Ability __retaliateUsed = TargetUnit.CheckForRetaliation(
                ActingUnit, action, true);
            // Target can retaliate if it survived and the attack did damage
            if (__retaliateUsed != null)
            {
                __retaliateUsed.ApplyActionAbilityToTarget(
                    TargetUnit,
                    ActingUnit,
                    false,
                    false,
                    enemyPlayer,
                    false);
            }
            // Putting the clone back at the start cell keeps XLocation on the start cell, which
            // commit lookups rely on.
            _actingUnit.ForceNewLocation(
                _actingUnitBefore.XLocation,
                _actingUnitBefore.YLocation);
            // Now, determine this tile's value given the move AND attack
            ValueAfter = 0;
            // Both parts are reset so only this attack's result counts.
            ValueBefore = 0;
            // The target's worth starts at its type's cost.
            int targetValue = targetUnit.UnitType.Cost;
            if (targetUnit.HasAbilityComponent("StartHP"))
            {
                int __subtractHP = int.Parse(
                    targetUnit.GetParameterForAbilityComponent("StartHP", 1),
                    Global.NumFormatInfo);
                // Integer division: StartHP 5 with MaxHP 10 gives 0 and adds nothing, while
                // StartHP 10 gives 1 and adds 1000.
                targetValue += 1000 * (__subtractHP / targetUnit.MaxHP);
            }
            if (targetUnit.HasAbilityComponent("EntersPlayUnspent"))
            {
                // Units entering unspent are worth 500 less, but never below 500. Example: cost
                // 300 gives −200, which is raised to 500.
                targetValue -= 500;
                if (targetValue <= 0)
                {
                    targetValue = 500;
                }
            }
            // Cleanse is only used on targets at full HP without Peaceful, and then dominates with
            // 10000 × the target's worth.
            if (action.ID == "Cleanse")
            {
                // Only cleanse a healthy target
                if (_targetUnitBefore.CurrentHP == _targetUnitBefore.MaxHP &&
                    !_targetUnitBefore.HasAbility("Peaceful"))
                {
                    ValueAfter += 10000 * targetValue;
                }
                else
                {
                    return false;
                }
            }
            // Check to prefer attacking--mostly for ranged units.
            if (AI.PreferEnemy(ActingUnit, TargetUnit))
            {
                // A preferred target adds 100; one with IfFullHP that is still at full HP adds its
                // worth × Skill.
                ValueAfter += 100;
                if (TargetUnit.HasAbilityComponent("IfFullHP")
                    && _targetUnitBefore.CurrentHP == _targetUnitBefore.MaxHP)
                {
                    ValueAfter += targetValue * _targetUnitBefore.Skill;
                }
            }
            // A wounded target adds 1.
            if (_targetUnitBefore.CurrentHP < _targetUnitBefore.MaxHP)
            {
                ValueAfter += 1;
            }
            // Determine the greediness of the attack
            int expectedDamageEmployed = 0;
            int expectedDamageReceived = 0;
            // The HP the target lost in the simulation; a negative value means the ability healed
            // it.
            expectedDamageEmployed = _targetUnitBefore.CurrentHP - TargetUnit.CurrentHP;
            // Any HP the attacker lost to retaliation counts as damage received.
            if (_actingUnitBefore.CurrentHP > ActingUnit.CurrentHP)
            {
                expectedDamageReceived = _actingUnitBefore.CurrentHP - ActingUnit.CurrentHP;
                // Attacking a target to avoid wipes every bonus gathered so far.
                if (AI.AvoidEnemy(ActingUnit, TargetUnit))
                {
                    ValueAfter = 0;
                }
            }
            if (expectedDamageEmployed > 0)
            {
                if (_targetUnitBefore.CurrentHP < _targetUnitBefore.MaxHP)
                {
                    // Finishing an already wounded target adds 5 per missing HP.
                    ValueAfter += (_targetUnitBefore.MaxHP - _targetUnitBefore.CurrentHP) * 5;
                }
                if (!(TargetUnit.CurrentHP > 0))
                {
                    // Favor a kill
                    ValueAfter += (1000 + targetValue) * (5 * TargetUnit.MaxHP);
                    // A kill adds (1000 + worth) × 5 × MaxHP, plus 10 per damage point. Example:
                    // worth 100 with MaxHP 10 gives 1100 × 50 = 55000.
                    ValueAfter += 10 * expectedDamageEmployed;
                    // Exactly 0 HP adds 10000 more; overkill below zero does not.
                    if (TargetUnit.CurrentHP == 0)
                    {
                        ValueAfter += 10000;
                    }
                    if (action.HasAbilityComponent("TargetKillTransform"))
                    {
                        // Value the unit the kill transforms into
                        UnitType __newUnitType = (UnitType)UnitType.UnitTypes[
                            action.GetParameterForAbilityComponent("TargetKillTransform", 1)];
                        // A converting kill adds 2000 plus the cost of the unit it turns into,
                        // looked up by the ability's parameter.
                        ValueAfter += 2000 + __newUnitType.Cost;
                    }
                    else if (ActingUnit.HasAbilityComponent("TargetKillControl"))
                    {
                        // Basic Charm
                        ValueAfter += 2000 + targetValue;
                    }
                }
                else
                {
                    // Transform and control attackers gain nothing for damage short of a kill.
                    if (ActingUnit.HasAbilityComponent("TargetKillTransform")
                        || ActingUnit.HasAbilityComponent("TargetKillControl"))
                    {
                        // Transform and control attacks only pay off on a kill
                    }
                    else
                    {
                        // Example: worth 100 and 3 damage give 1100 × 3 = 3300.
                        ValueAfter += (1000 + targetValue) * expectedDamageEmployed;
                    }
                }
            }
            // Damage inflicted is healing
            else if (expectedDamageEmployed < 0)
            {
                // Healing an enemy counts as a cost: −3 HP makes ValueBefore rise by 3300 at worth
                // 100.
                ValueBefore -= (1000 + targetValue) * expectedDamageEmployed;
            }
            else
            {
                // No damage: value the status effects applied to the target
                bool newTarget = false;
                // Sums how much the attack extends effects the target already had.
                int sumCooldownBefore = 0;
                // Any ability the original lacks counts as a new status.
                foreach (Ability __updater in TargetUnit.Abilities)
                {
                    if (_targetUnitBefore.HasAbility(__updater.Name)
                        || _targetUnitBefore.HasAbilityComponent(__updater.Name))
                    {
                        int __targetCooldown = _targetUnitBefore.GetDurationForAbility(__updater.Name);
                        if (__targetCooldown > 0)
                        {
                            if (__updater.Duration > __targetCooldown)
                            {
                                sumCooldownBefore += (__updater.Duration - __targetCooldown);
                            }
                        }
                    }
                    else
                    {
                        newTarget = true;
                        break;
                    }
                }
                // A new status adds 1; otherwise the added duration counts.
                if (newTarget)
                {
                    ValueAfter ++;
                }
                else
                {
                    ValueAfter += sumCooldownBefore;
                }
                // Guarantee a greedy move before a dull, but good, status effect
                int __targetStats = _tallyStatBonuses(true);
                // _tallyStatBonuses(true) has already added the stat changes to ValueBefore. An
                // attack that changes no stats and extends no effect costs 1 more, so any useful
                // attack ranks above it.
                if (__targetStats == 0 &&
                        !(sumCooldownBefore > 0))
                {
                    ValueBefore ++;
                }
            }
            // A simulated death replaces ValueBefore with (1000 + cost) × MaxHP.
            if (!(ActingUnit.CurrentHP > 0))
            {
                ValueBefore = (1000 + _actingUnitBefore.UnitType.Cost) * _actingUnitBefore.MaxHP;
            }
            else
            {
                // Taking at least as much damage as dealt replaces ValueBefore with (1000 + cost)
                // × damage taken.
                if (expectedDamageReceived >= expectedDamageEmployed && expectedDamageReceived > 0)
                {
                    ValueBefore = (1000 + _actingUnitBefore.UnitType.Cost) * expectedDamageReceived;
                }
            }
            // Both parts are divided by 10 before terrain is added, so terrain keeps its full
            // weight.
            ValueBefore /= 10;
            ValueAfter /= 10;
            #region Terrain Evaluation
            // The start square is scored with the original unit, the end square with the simulated
            // unit.
            int oldTerrainValue = GetTerrainValue(_actingUnitBefore, _terrainBefore);
            int newTerrainValue = GetTerrainValue(ActingUnit, _terrainAfter);
            // Equal terrain adds its score; different terrain adds the difference. Example: old 5
            // and new 2 give +2 − 5 = −3.
            if (newTerrainValue == oldTerrainValue)
            {
                ValueAfter += newTerrainValue;
            }
            else
            {
                ValueAfter += newTerrainValue;
                ValueBefore += oldTerrainValue;
            }
            #endregion
            // Additional value in capturing a position, especially for defensive purposes.
            TerrainSquare __checkForCity = _mapCells[targetUnit.XLocation, targetUnit.YLocation];
            // Fighting on an ownable square: +100000 if the AI's side owns it, +50000 if the
            // target's side owns it.
            if (__checkForCity.TerrainType.CanBeOwned)
            {
                if (__checkForCity.OwningPlayer == ActingUnit.PlayerNum)
                {
                    ValueAfter += 100000;
                }
                else if (__checkForCity.OwningPlayer == TargetUnit.PlayerNum)
                {
                    ValueAfter += 50000;
                }
            }
            return true;
        }
        /// <summary>
        /// Simulates buffing a friend: the ability is applied to a clone and the gains are scored.
        /// Those gains are added duration, stat changes, unspending, preferred targets and HP
        /// healed. Terrain is scored as for attacks. It returns false for a dead or null target,
        /// for a Cleanse on a healthy friend, or for an unspend or Levitate that would be wasted.
        /// It also returns false when the buff gains nothing.
        /// </summary>
        public bool HelpFriend(Unit targetUnit, Ability action, Player friendlyPlayer)
        {
            _buffUsed = action;
            // Now, determine this tile's value given the move AND buff
            TargetUnit = targetUnit;
            // Both parts are reset so only this buff's result counts.
            ValueAfter = 0;
            ValueBefore = 0;
            // The target setter already cleared both for a dead or null target.
            if (_targetUnitBefore == null || TargetUnit == null)
            {
                return false;
            }
            // Cleanse on a friend is skipped when the friend is already at full HP.
            if (action.ID == "Cleanse")
            {
                if (_targetUnitBefore.CurrentHP == _targetUnitBefore.MaxHP)
                {
                    return false;
                }
            }
            // The ability is applied to the clones; the original friend is compared afterwards.
            action.ApplyActionAbilityToTarget(
                ActingUnit,
                TargetUnit,
                true,
                false,
                friendlyPlayer,
                HasMove);
            bool newPower = false;
            // Add value for status effects
            if (!_targetUnitBefore.HasAbilityComponent("NoStatusEffects"))
            {
                // Effects the friend already had add only the extra duration; a new one sets
                // newPower.
                foreach (Ability __updater in TargetUnit.Abilities)
                {
                    if (_targetUnitBefore.HasAbility(__updater.Name)
                        || _targetUnitBefore.HasAbilityComponent(__updater.Name))
                    {
                        int __targetCooldown = _targetUnitBefore.GetDurationForAbility(__updater.Name);
                        if (__targetCooldown > 0)
                        {
                            if (__updater.Duration > __targetCooldown)
                            {
                                // Example: an existing duration of 1 raised to 3 adds 2.
                                ValueAfter += __updater.Duration - __targetCooldown;
                            }
                        }
                    }
                    else
                    {
                        newPower = true;
                        break;
                    }
                }
            }
            // Unspending a unit that is not spent is wasted
            if (!_targetUnitBefore.IsSpent && action.HasAbilityComponent("UnspendTarget"))
            {
                // Unspending a friend that is not spent gains nothing.
                return false;
            }
            if (newPower)
            {
                // Levitate on an active friend adds its cost; on a spent friend it is refused.
                if (action.ID == "Levitate" && !_targetUnitBefore.IsSpent)
                {
                    ValueAfter += _targetUnitBefore.UnitType.Cost;
                }
                if (_targetUnitBefore.IsSpent && action.ID == "Levitate")
                {
                    return false;
                }
            }
            // Adds the friend's stat gains to ValueAfter, minus what the acting unit lost.
            _tallyStatBonuses(false);
            // Making a spent friend active adds 110; a friend that stays spent costs 1.
            if (_targetUnitBefore.IsSpent && !TargetUnit.IsSpent)
            {
                ValueAfter += 110;
            }
            else if (_targetUnitBefore.IsSpent && TargetUnit.IsSpent)
            {
                // Go for cool buffs (Healing) before dull (taunt)
                ValueAfter -= 1;
            }
            // Add minor value for buffing friends that need it (positive value end)
            if (ValueAfter > 0 || newPower)
            { 
                // Add significant value for respecting preferred friends
                if (AI.PreferFriendly(TargetUnit))
                {
                    // A friend with a preferred component adds 100; an active friend adds another
                    // 100.
                    ValueAfter += 100;
                }
                if (!TargetUnit.IsSpent)
                {
                    ValueAfter += 100;
                }
                // HP healed, weighted by cost/100 with integer division first. Example: cost 250
                // gives 2 per HP.
                int expectedDamageRecovered = TargetUnit.CurrentHP - _targetUnitBefore.CurrentHP;
                ValueAfter += expectedDamageRecovered*(TargetUnit.UnitType.Cost / 100);
                // Dividing by 10 puts buffs on the same scale as attacks.
                ValueBefore /= 10;
                ValueAfter /= 10;
                #region Terrain Evaluation
                // Terrain is scored the same way as in AttackTarget.
                int oldTerrainValue = GetTerrainValue(_actingUnitBefore, _terrainBefore);
                int newTerrainValue = GetTerrainValue(ActingUnit, _terrainAfter);
                if (newTerrainValue == oldTerrainValue)
                {
                    ValueAfter += newTerrainValue;
                }
                else
                {
                    ValueAfter += newTerrainValue;
                    ValueBefore += oldTerrainValue;
                }
                #endregion
                return true;
            }
            // Buffs that gain nothing are not offered.
            return false;
        }

        /// <summary>
        /// Sums the target's changes in armor, influence, movement and skill. It adds the target's
        /// HP change × (cost/100) and subtracts the acting unit's HP change × (cost/100). Example:
        /// +1 armor and +2 HP at cost 300 give 1 + 2 × 3 = 7. For hurting, the total goes to
        /// ValueBefore and the result is negated. Otherwise it goes to ValueAfter.
        /// </summary>
        private int _tallyStatBonuses(bool isForHurting)
        {
            int targetStats = 0;
            targetStats += TargetUnit.Armor - _targetUnitBefore.Armor;
            targetStats += TargetUnit.Influence - _targetUnitBefore.Influence;
            targetStats += TargetUnit.MaxMovement - _targetUnitBefore.MaxMovement;
            targetStats += TargetUnit.Skill - _targetUnitBefore.Skill;
            targetStats += (TargetUnit.CurrentHP - _targetUnitBefore.CurrentHP) *
                (TargetUnit.UnitType.Cost / 100);
            targetStats -= (ActingUnit.CurrentHP - _actingUnitBefore.CurrentHP) *
                (ActingUnit.UnitType.Cost / 100);
            #region Compute Stat Values
            // When hurting, the total is recorded in ValueBefore.
            if (isForHurting)
            {
                ValueBefore += targetStats;
                // Flip the sign so that a weakened target counts as a benefit
                return (-targetStats);
            }
            // For a buff, the gains count in ValueAfter.
            ValueAfter += targetStats;
            return targetStats;
            #endregion
        }

        /// <summary>
        /// Scores a plain move or stay by terrain alone, replacing any earlier score.
        /// </summary>
        public void DoNotTarget()
        {
            ValueAfter = 0;
            ValueBefore = 0;
            # region Terrain Evaluation
            // Same terrain comparison as the attack and buff scoring.
            int oldTerrainValue = GetTerrainValue(_actingUnitBefore, _terrainBefore);
            int newTerrainValue = GetTerrainValue(ActingUnit, _terrainAfter);
            if (newTerrainValue == oldTerrainValue)
            {
                ValueAfter += newTerrainValue;
            }
            else
            {
                ValueAfter += newTerrainValue;
                ValueBefore += oldTerrainValue;
            }
            #endregion
        }

        /// <summary>
        /// The unit passed in, not the clone.
        /// </summary>
        public Unit GetOriginalUnit()
        {
            return _actingUnitBefore;
        }
        /// <summary>
        /// Null when there is no target.
        /// </summary>
        public Unit GetOriginalTarget()
        {
            return _targetUnitBefore;
        }
        /// <summary>
        /// Call this method instead of directly setting x, y for _actingUnit
        /// </summary>
        /// <param name="x">Destination location of _actingUnit</param>
        /// <param name="y">Destination location of _actingUnit</param>
        /// <param name="mapCell">TerrainSquare On Which it was moved to</param>
        public void MoveUnit(int x, int y, TerrainSquare mapCell)
        {
            // Only the destination changes; XLocation and YLocation keep the start cell.
            ActingUnit.DestinationXLocation = x;
            ActingUnit.DestinationYLocation = y;
            // A real move with a square records it as the new terrain; returning to the start
            // resets it. A move with a null square keeps the terrain it had before.
            if (HasMove && mapCell != null)
            {
                _terrainAfter = mapCell;
            }
            else if (!HasMove)
            {
                _terrainAfter = _terrainBefore;
            }
        }   
        /// <summary>
        /// Helper method to see if a the unit is in this decision.
        /// </summary>
        /// <param name="checkUnit">A unit to possibly compare</param>
        /// <returns>True if at the same location, false otherwise</returns>
        public bool UnitMatches(Unit checkUnit)
        {
            // Matches by the decision unit's current cell, which stays at the start cell until
            // commit.
            if (checkUnit == null) { return false; }
            return ((ActingUnit.XLocation == checkUnit.XLocation) &&
                (ActingUnit.YLocation == checkUnit.YLocation));
        }
        /// <summary>
        /// Helper method to see if a unit will collide with another unit
        /// if a certain AI decision is implemented.
        /// </summary>
        /// <param name="checkUnit">A unit to possibly compare</param>
        /// <returns>True if both have the same destination</returns>
        public bool UnitsWillCollide(Unit checkUnit)
        {
            // Compares destinations, so two options ending on the same cell collide.
            if (checkUnit == null) { return false; }
            return ((ActingUnit.DestinationXLocation == checkUnit.DestinationXLocation) &&
                (ActingUnit.DestinationYLocation == checkUnit.DestinationYLocation));
        }
        /// <summary>
        /// A fresh clone of the original, then a stay with no target.
        /// </summary>
        public void ResetUnit()
        {
            _actingUnit = _actingUnitBefore.Clone();
            DoNothing();
        }
        /// <summary>
        /// Sets the destination back to the start cell.
        /// </summary>
        public void NoMove()
        {
            MoveUnit(_actingUnitBefore.XLocation, _actingUnitBefore.YLocation, null);
        }
        /// <summary>
        /// Assigning null clears both the target and its original.
        /// </summary>
        public void NoAttack()
        {
            TargetUnit = null;
        }
        public void DoNothing()
        {
            NoMove();
            NoAttack();
        }
        /// <summary>
        /// Assigns without cloning, so the decision shares the object with the grid cell
        /// UpdateFriend writes.
        /// </summary>
        public void UpdateUnit(Unit newUnit)
        {
            _actingUnit = newUnit;
        }
        /// <summary>
        /// Reopens the decision when its unit is not spent: the commit index is cleared and the
        /// option reset to a stay. FindUnitOptions can then offer it again. It returns false and
        /// changes nothing for a spent unit.
        /// </summary>
        public bool AllowAnotherAction()
        {
            if (!ActingUnit.IsSpent)
            {
                IsCommitedToAction = false;
                DoNothing();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same text as BaseDecision: score, order and action string.
        /// </summary>
        public override String ToString()
        {
            return base.ToString();
        }
    }
    #endregion
}
