/*
 * Plans one turn for whichever side is to move: it decides every unit's move, attack or buff and
 * every city purchase, then emits them as action strings. GetTurnActions and ComputeTurn copy the
 * unit grid into a new state and build an AI on it. InitAI sorts the board into friendly unit
 * decisions, enemy units, owned cities and other ownable squares. FindBestKills then loops: list
 * every option, commit the best one to the copied grid, and list again, because each commit
 * changes the board. After the units, cities buy units, and the loop runs again if any new unit
 * can still act. Mission victory conditions can add target points and rules that shift the scores.
 * Static helpers classify unit types and check ability components.
 */
using System;
using System.Collections;
using System.Drawing;
using LOL;

public partial class AI
{
    /// <summary>
    /// Returns true when the checked type has either the best defense per cost or the highest raw
    /// defense among the candidates. Defense is MaxHP + Armor, plus 1 + Skill/2 for
    /// RetaliateWhenSpent types. Example: MaxHP 10, Armor 2, Skill 5 with RetaliateWhenSpent gives
    /// 10 + 2 + 3 = 15, and at Cost 30 its efficiency is 0.5. Comparisons are strict, so on a tie
    /// the earlier type keeps the title. The result compares references, so the checked type must
    /// be one of the array's own objects.
    /// </summary>
    public static bool IsDefenderUnitType(UnitType unitTypeToCheck, UnitType[] unitTypesPossible)
    {
        // With no type to check, the candidate scan is skipped entirely.
        if (unitTypeToCheck == null) { return false; }
        else
        {
            // Both maxima start at 0, so a candidate must score above zero to be picked; if none
            // does, both winners stay null and the method returns false.
            double __mostEfficiency = 0;
            double __mostDefense = 0;
            UnitType __unitTypeWithMostEfficiency = null;
            UnitType __unitTypeWithMostDefense = null;
            foreach (UnitType __iterator in unitTypesPossible)
            {
                int __counterAttackPotential = 0;
                if (__iterator.HasAbilityComponent("RetaliateWhenSpent"))
                {
                    // Integer division: Skill 5 gives 1 + 5/2 = 3, and Skill 4 also gives 3.
                    __counterAttackPotential = 1
                        + __iterator.Skill / 2;
                }

                double __defense = (double)__iterator.MaxHP
                    + (double)__iterator.Armor
                    + __counterAttackPotential;
                // This is double division, so a Cost of 0 gives infinity for positive defense, and
                // that beats any finite efficiency.
                double __efficiency = __defense / (double)__iterator.Cost;
                if (__efficiency > __mostEfficiency)
                {
                    __mostEfficiency = __efficiency;
                    __unitTypeWithMostEfficiency = __iterator;
                }
                if (__defense > __mostDefense)
                {
                    __mostDefense = __defense;
                    __unitTypeWithMostDefense = __iterator;
                }
            }
            // A type can qualify through either list, so a cheap tank and an expensive wall can
            // both count as defenders.
            return (unitTypeToCheck == __unitTypeWithMostEfficiency
                    || unitTypeToCheck == __unitTypeWithMostDefense);
        }
    }

    /// <summary>
    /// Returns true when the checked type has either the best damage per cost or the strongest
    /// single attack among the candidates. A type's damage is its best enemy-targeting action
    /// ability, computed as ceil(Skill × SkillMultiplier). It is multiplied by 2.5 and truncated
    /// when the ability's MaxRange exceeds 1. Example: Skill 5 with multiplier 1.5 gives ceil(7.5)
    /// = 8 in melee, or (int)(8 × 2.5) = 20 at range.
    /// </summary>
    public static bool IsAttackerUnitType(UnitType unitTypeToCheck, UnitType[] unitTypesPossible)
    {
        // With no type to check, the method answers false before doing any work.
        if (unitTypeToCheck == null) { return false; }
        else
        {
            double __mostEfficiency = 0;
            double __strongestAttack = 0;
            UnitType __unitTypeWithMostEfficiency = null;
            UnitType __unitTypeWithStrongestAttack = null;
            foreach (UnitType __iterator in unitTypesPossible)
            {
                // Reset for each candidate; a type with no enemy-targeting action ability keeps 0
                // and can never win, because the comparisons are strict against a start of 0.
                int __maxDamageOutput = 0;
                double __uncappedMostSkill;
                double __uncappedSkillPerCost;
                foreach (Ability __abilityIterator in __iterator.Abilities)
                {
                    if (__abilityIterator.TargetsEnemies && __abilityIterator.IsActionAbility)
                    {
                        int __iteratorDamageOutput = (int)Math.Ceiling((double)__iterator.Skill * (double)__abilityIterator.SkillMultiplier);
                        if (__abilityIterator.MaxRange > 1)
                        {
                            // The cast truncates, so 7 becomes (int)17.5 = 17.
                            __iteratorDamageOutput = (int)(__iteratorDamageOutput * 2.5);
                        }
                        if (__iteratorDamageOutput > __maxDamageOutput) { __maxDamageOutput = __iteratorDamageOutput; }
                    }
                }
                // Uncapped skill--just base skill not on a per-cost basis
                __uncappedMostSkill = (double)__maxDamageOutput;
                // Damage per unit of cost; this is double division like the defender check.
                __uncappedSkillPerCost = (double)((double)__maxDamageOutput / (double)__iterator.Cost);
                if (__uncappedSkillPerCost > __mostEfficiency)
                {
                    __mostEfficiency = __uncappedSkillPerCost;
                    __unitTypeWithMostEfficiency = __iterator;
                }
                if (__uncappedMostSkill > __strongestAttack)
                {
                    __strongestAttack = __uncappedMostSkill;
                    __unitTypeWithStrongestAttack = __iterator;
                }
            }
            // True for either the most efficient or the hardest-hitting candidate, compared by
            // reference.
            return (unitTypeToCheck == __unitTypeWithMostEfficiency
                    || unitTypeToCheck == __unitTypeWithStrongestAttack);
        }
    }

    /// <summary>
    /// Picks one expansion type from the value GetExpansionEfficiency returns for the given money;
    /// lower positive values win here. While the tracked value is 0, which is true at the start,
    /// any candidate replaces it, so the first type always starts the comparison. Example:
    /// efficiencies 4, 2, 3 pick 4, then replace it with 2, then reject 3, so only the type scoring
    /// 2 returns true.
    /// </summary>
    public static bool IsExpansionUnitType(UnitType unitTypeToCheck, UnitType[] unitTypesPossible, int startingMoney)
    {
        if (unitTypeToCheck == null) { return false; }
        else
        {
            double __mostEfficiency = 0;
            UnitType __unitTypeWithMostEfficiency = null;
            foreach (UnitType __iterator in unitTypesPossible)
            {
                double __efficiency = __iterator.GetExpansionEfficiency(startingMoney);
                // The first condition keeps the smallest positive value; the second lets the first
                // candidate, or one after a zero, take the slot.
                if ((__efficiency > 0 && __efficiency < __mostEfficiency)
                    || (__mostEfficiency == 0))
                {
                    __mostEfficiency = __efficiency;
                    __unitTypeWithMostEfficiency = __iterator;
                }
            }
            return (unitTypeToCheck == __unitTypeWithMostEfficiency);
        }
    }
    #region Variables

    // Decision making values
    private ArrayList _unitDecisions = new ArrayList();
    /// <summary>
    /// Holds the grid's own Unit objects for every unit on another side. UpdateEnemy replaces,
    /// removes or converts entries as attacks are committed, so later option searches see the
    /// damaged or dead enemies.
    /// </summary>
    private ArrayList _enemyUnits = new ArrayList();
    /// <summary>
    /// One CityDecision for each ownable square the AI side owned when the AI was built.
    /// CommitCityAction overwrites entries in place, and FindCityActions re-sorts them by commit
    /// order.
    /// </summary>
    private ArrayList _cityDecisions = new ArrayList();
    /// <summary>
    /// Every other ownable square (neutral or owned by another side). These squares are the capture
    /// targets in FindUnitOptions and the search space of FindPlayerCapitol.
    /// </summary>
    private ArrayList _otherCities = new ArrayList();
    /// <summary>
    /// Points the AI side wants to reach; CheckMissionObjectives fills them from victory
    /// conditions. FindUnitOptions simulates moves toward them to mark bonus cells.
    /// </summary>
    private ArrayList _friendlyVictoryPositions = new ArrayList();
    /// <summary>
    /// Points the other side needs to reach or the AI needs to hit. Moves toward them earn the same
    /// +3 cell bonus as friendly victory points.
    /// </summary>
    private ArrayList _enemyVictoryPositions = new ArrayList();
    /// <summary>
    /// Default 2, overwritten from PlayersTurn in InitAI. The side properties treat 2 as player 2
    /// and every other value as player 1.
    /// </summary>
    private int _aiPlayerNum = 2;
    /// <summary>
    /// Set from the mission's NoInfluence rule. When true, enemy positions are added as movement
    /// targets even when capture targets exist, and BuyUnit receives it as noExpansionNeeded.
    /// </summary>
    private bool _influenceNotApplied = false;
    /// <summary>
    /// Set from the NoIncome rule; GetTerrainValue then stops awarding the OccupyIncomeInfluence
    /// tile bonus.
    /// </summary>
    private bool _incomeNotApplied = false;
    /// <summary>
    /// Set together with _escortingPlayerNum by an escort victory condition. FindUnitOptions looks
    /// up the first unit of this type on that side every time it runs.
    /// </summary>
    private string _escortedUnitTypeName = null;
    private int _escortingPlayerNum = 0;
    /// <summary>
    /// Starts empty, so FindCityOptions restricts nothing until CheckMissionObjectives loads the
    /// mission list.
    /// </summary>
    private UnitType[] _noBuyList = new UnitType[0];
    /// <summary>
    /// Recomputed at the start of every FindAllCityOptions; BuyUnit reads it and only diversifies
    /// purchases when it is at least 3.
    /// </summary>
    private int _openCityCount = 0; // Owned cities with no unit standing on them

    // Shared game values
    private GameInProgress.GameStateStorage _gameState;
    /// <summary>
    /// One move map serves every unit. ComputeValidMoveMap overwrites its arrays, so its contents
    /// describe only the unit most recently evaluated.
    /// </summary>
    private AIMoveMap _moveMap;
    /// <summary>
    /// The turn's output: one GameActionQueueEvent per committed unit action or purchase, in commit
    /// order.
    /// </summary>
    private Queue _actionSet;

    public static bool UsingPathFinding = true;
    /// <summary>
    /// Sentinel for "no point"; (-1, -1) lies outside the 15×15 grid that every loop here uses.
    /// </summary>
    private static readonly Point NullPoint = new Point(-1, -1);
    #endregion
    /// <summary>
    /// Builds the AI's view of the given state; InitAI does all the work.
    /// </summary>
    public AI(GameInProgress.GameStateStorage gameState)
    {
        InitAI(gameState);
    }

    /// <summary>
    /// Resets shared state, records the acting side, then scans every cell of the 15×15 grid. Units
    /// with a positive player number become friendly decisions or enemies, and ownable squares
    /// become city decisions or other cities.
    /// </summary>
    private void InitAI(GameInProgress.GameStateStorage gameState)
    {
        // The order counter is static. Resetting it here makes this AI's first commit receive
        // index 1, which ActionOrderSort relies on.
        BaseDecision.ResetActionOrder();
        _aiPlayerNum = gameState.PlayersTurn;
        // _gameState must be set before AddUnit and AddCity run, because UnitDecision reads
        // terrain through _ai._gameState in its constructor.
        _gameState = gameState;
        _moveMap = new AIMoveMap(_gameState);
        // Grids are indexed [x, y], so h is the column and v the row.
        for (int v = 0; v < 15; v++)
        {
            for (int h = 0; h < 15; h++)
            {
                Unit mapUnit = _gameState.GameMapUnits[h, v];
                // Units with PlayerNum 0 or below are left out of both lists, so they are neither
                // moved nor targeted by this AI.
                if (mapUnit != null
                    && mapUnit.PlayerNum > 0)
                {
                    AddUnit(ref mapUnit);
                }
                TerrainSquare mapSquare = _gameState.GameMapTerrainSquares[h, v];
                // Null squares are skipped; only squares whose terrain type can be owned count as
                // cities.
                if (mapSquare != null && mapSquare.TerrainType.CanBeOwned)
                {
                    AddCity(_gameState.GameMapTerrainSquares[h, v]);
                }
            }
        }

        // Created last; commits enqueue into it during FindBestKills.
        _actionSet = new Queue();
    }

    /// <summary>
    /// The setter replaces the list object itself; CheckMissionObjectives only adds to the existing
    /// list.
    /// </summary>
    public ArrayList FriendlyVictoryPositions
    {
        get { return _friendlyVictoryPositions; }
        set { _friendlyVictoryPositions = value; }
    }

    /// <summary>
    /// Same as the friendly list: replaced by the setter, appended to by CheckMissionObjectives.
    /// </summary>
    public ArrayList EnemyVictoryPositions
    {
        get { return _enemyVictoryPositions; }
        set { _enemyVictoryPositions = value; }
    }

    /// <summary>
    /// Friendly units get a UnitDecision, whose ActingUnit setter clones the unit. Enemy units are
    /// stored as the grid's own object, which UpdateEnemy later finds by reference.
    /// </summary>
    public void AddUnit(ref Unit mapUnit)
    {
        if (mapUnit.PlayerNum == FriendlyPlayerNum)
        {
            _unitDecisions.Add(new UnitDecision(mapUnit, this));
        }
        else
        {
            _enemyUnits.Add(mapUnit);
        }
    }

    /// <summary>
    /// Split by the current owner. Purchases are scored on fresh CityDecisions built in
    /// FindCityOptions, so the unit and enemy snapshot a CityDecision takes here is not the one
    /// BuyUnit uses.
    /// </summary>
    public void AddCity(TerrainSquare mapCity)
    {
        if (mapCity.OwningPlayer == FriendlyPlayerNum)
        {
            _cityDecisions.Add(new CityDecision(mapCity, this));
        }
        else
        {
            _otherCities.Add(mapCity);
        }
    }

    /// <summary>
    /// Returns a list of UnitDecision arrays, one per unit that has any option, each array already
    /// ordered best-first. The outer list is ordered by each array's top Value, highest first; on a
    /// tie, the array with fewer options comes first (see DecisionListSort). FindBestKills calls
    /// this again after every commit.
    /// </summary>
    public ArrayList FindAllUnitOptions()
    {
        ArrayList allUnitDecisions = new ArrayList();
        // Find all valid moves for each unit
        for (int i = 0; i < _unitDecisions.Count; i++)
        {
            // FindUnitOptions returns null for units already committed or spent, so they drop out
            // of the list.
            UnitDecision[] unitOptions = FindUnitOptions(i);
            if (unitOptions != null && unitOptions.Length > 0)
            {
                allUnitDecisions.Add(unitOptions);
            }
        }
        // The comparer sorts ascending, and the Reverse below turns that into best-first.
        DecisionListSort __descendingByGreed = new DecisionListSort();

        // Sort moves by greediness
        allUnitDecisions.Sort(__descendingByGreed);
        // Reverse so the greediest decision comes first
        allUnitDecisions.Reverse();
        return allUnitDecisions;
    }

    /// <summary>
    /// Counts open cities first, then gathers the purchase options of every city, sorted best-first
    /// like the unit lists.
    /// </summary>
    public ArrayList FindAllCityOptions()
    {
        ArrayList allCityDecisions = new ArrayList();
        CityDecision[] cityOptions = null;
        // Count owned cities that are free to build in
        _openCityCount = 0;
        for (int i = 0; i < _cityDecisions.Count; i++)
        {
            CityDecision thisDecision = (CityDecision)_cityDecisions[i];
            // The grid here already holds units placed by earlier commits this turn, so a city
            // that just bought a unit stops counting as open.
            Unit unitOnCell = _gameState.GameMapUnits[thisDecision.CityToAct.XCellLocation, thisDecision.CityToAct.YCellLocation];
            // Only empty squares the AI side still owns count toward _openCityCount.
            if (unitOnCell == null && thisDecision.CityToAct.OwningPlayer == FriendlyPlayerNum)
            {
                _openCityCount++;
            }
        }
        // This must follow the count above, because BuyUnit reads _openCityCount while scoring.
        for (int i = 0; i < _cityDecisions.Count; i++)
        {
            // Returns null when the city cannot buy, for example with no money or an occupied
            // square.
            cityOptions = FindCityOptions(i);
            if (cityOptions != null && cityOptions.Length > 0)
            {
                allCityDecisions.Add(cityOptions);
            }
        }

        // Same ordering as for units: ascending, then reversed to put the best city first.
        DecisionListSort __descendingByGreed = new DecisionListSort();

        // Sort moves by greediness
        allCityDecisions.Sort(__descendingByGreed);
        // Reverse so the greediest decision comes first
        allCityDecisions.Reverse();
        return allCityDecisions;
    }

    /// <summary>
    /// Lists and scores every option for one unit. It first gathers guidance points: a step toward
    /// the escorted unit, steps toward victory points, and steps toward capture targets, or toward
    /// enemies when there are none. Then, for each reachable cell not blocked by another unit,
    /// FindUnitActionsAtDestination adds a plain move plus any attacks and buffs from there. Each
    /// new option's Value is then adjusted for those guidance points and for expected enemy damage.
    /// The result is sorted best-first, or null if the unit cannot act.
    /// </summary>
    public UnitDecision[] FindUnitOptions(int unitIndex)
    {
        #region All Unit Options Variables
        // A committed decision was already executed this turn; returning null removes the unit
        // from the next round.
        UnitDecision unitToMove = (UnitDecision)_unitDecisions[unitIndex];
        if (unitToMove.IsCommitedToAction)
        {
            return null;
        }
        // GetOriginalUnit is the unit as it stood before this decision, so a unit that entered the
        // turn spent is never offered.
        if (unitToMove.GetOriginalUnit().IsSpent){
            return null;
        }
        ArrayList unitOptions = new ArrayList();
        ArrayList scratchList = new ArrayList();
        ArrayList victoryList = new ArrayList();
        ArrayList influenceList = new ArrayList();
        ArrayList influenceValues = new ArrayList();
        // Must run before any GetFurthestPointAlongPath call, since that method reads
        // ValidMoveLocations and MovePaths for this unit.
        _moveMap.ComputeValidMoveMap(unitToMove.ActingUnit);
        #endregion
        #region General Positioning Variables
        // One attack map is reused for every destination; CalculateValidActionTargetsForUnit
        // refills it each time.
        AIAttackMap __attacksOnAIUnit = new AIAttackMap(_gameState);
        // Returns the first unit of the escorted type on the recorded side, or null when there is
        // no escort condition or no such unit.
        Unit __firstEscortedUnit = _findEscortedUnit(_escortedUnitTypeName, _escortingPlayerNum);
        Unit __actingUnit = unitToMove.ActingUnit;
        Point __escortedPathPoint = NullPoint;
        if (__firstEscortedUnit != null)
        {
            // The turn count is not used, but passing 0 rather than -1 turns on the turn check,
            // which can turn the step into NullPoint when the path cannot be walked.
            int __dummyInt = 0;
            // The farthest cell this unit can reach this turn along its path toward the escorted
            // unit; the escort bonus below is measured from it.
            __escortedPathPoint = _moveMap.GetFurthestPointAlongPath(
                        __actingUnit,
                        _moveMap.ComputePathToDestination(
                            __actingUnit,
                            __firstEscortedUnit.XLocation,
                            __firstEscortedUnit.YLocation),
                        ref __dummyInt);
        }

        // Try to move to all victory positions
        foreach (Point position in FriendlyVictoryPositions)
        {
            // For each victory point, the furthest reachable step toward it is evaluated as a
            // destination.
            int destinationX = position.X;
            int destinationY = position.Y;
            // This overload passes -1 and skips the turn check, so any reachable step on the path
            // counts.
            Point __floorPoint = _moveMap.GetFurthestPointAlongPath(
                __actingUnit,
                _moveMap.ComputePathToDestination(__actingUnit,
                                                  destinationX, destinationY));
            if (__floorPoint != NullPoint)
            {
                destinationX = __floorPoint.X;
                destinationY = __floorPoint.Y;
                // When the unit already stands on its farthest step, nothing is added; staying put
                // is covered by the main loop.
                if (__actingUnit.XLocation != destinationX
                    || __actingUnit.YLocation != destinationY)
                {
                    // Options in scratchList are never returned. They only mark cells, and each
                    // matching entry adds +3 to real options at that cell. A cell where the unit
                    // could also attack two enemies produces three entries there, so each option
                    // at that cell gains 9.
                    FindUnitActionsAtDestination(unitIndex, destinationX, destinationY, false, __attacksOnAIUnit, ref scratchList);
                }
            }
        }
        // Steps toward the other side's victory points are marked the same way, in victoryList.
        foreach (Point __position in EnemyVictoryPositions)
        {
            int __destX = __position.X;
            int __destY = __position.Y;
            Point __floorPoint = _moveMap.GetFurthestPointAlongPath(
                __actingUnit,
                _moveMap.ComputePathToDestination(__actingUnit,
                                                  __destX, __destY));
            if (__floorPoint != NullPoint)
            {
                __destX = __floorPoint.X;
                __destY = __floorPoint.Y;
                if (__actingUnit.XLocation != __destX
                    || __actingUnit.YLocation != __destY)
                {
                    FindUnitActionsAtDestination(unitIndex, __destX, __destY, false, __attacksOnAIUnit, ref victoryList);
                }
            }
        }
        // __hasInfluenceLoc becomes true only when at least one new capture step is found.
        // __hasThreatLoc marks that enemy positions were used, which changes how the bonuses below
        // are computed.
        bool __hasInfluenceLoc = false;
        bool __hasThreatLoc = false;
        foreach (TerrainSquare __targetInfluence in _otherCities)
        {
            // Cities this side is already taking over are not targeted again.
            if (__targetInfluence.PlayerTakingOver == FriendlyPlayerNum)
            {
                continue;
            }
            // Starting at 0 turns on the turn count; afterwards it holds the number of turns the
            // path needs (1 or more), or -1 when the path cannot be walked.
            int __negativeTurns = 0;
            Point __influencePoint = _moveMap.GetFurthestPointAlongPath(
                __actingUnit,
                _moveMap.ComputePathToDestination(
                    __actingUnit,
                    __targetInfluence.XCellLocation,
                    __targetInfluence.YCellLocation),
                ref __negativeTurns);
            // NullPoint here means either no reachable step or a path that cannot be walked within
            // movement limits.
            if (__influencePoint != NullPoint)
            {
                // Several cities can share the same nearest reachable step; only one entry is
                // kept, with the smallest turn count. Example: two cities both stopping at (4,5),
                // needing 2 and 3 turns, store the value 2.
                bool __duplicate = false;
                for (int j = 0; j < influenceList.Count; j++)
                {
                    if (((Point)influenceList[j]).Equals(__influencePoint))
                    {
                        if (__negativeTurns < (int)influenceValues[j])
                        {
                            influenceValues[j] = __negativeTurns;
                        }
                        __duplicate = true;
                        break;
                    }
                }
                if (!__duplicate)
                {
                    influenceList.Add(__influencePoint);
                    influenceValues.Add(__negativeTurns);
                    // influenceValues stays parallel to influenceList for capture points only.
                    __hasInfluenceLoc = true;
                }
            }
        }
        // Enemy positions become targets when no capture step exists or when influence does not
        // apply. Their points go into influenceList without matching influenceValues entries,
        // which is why scoring switches to the threat formula whenever __hasThreatLoc is set.
        if (!__hasInfluenceLoc || _influenceNotApplied)
        {
            foreach (Unit __nearestThreat in _enemyUnits)
            {
                int __negativeTurns = 0;
                Point __threatPoint = _moveMap.GetFurthestPointAlongPath(
                    __actingUnit,
                    _moveMap.ComputePathToDestination(
                        __actingUnit,
                        __nearestThreat.XLocation,
                        __nearestThreat.YLocation),
                    ref __negativeTurns);
                if (__threatPoint != NullPoint)
                {
                    // Point equality means a step already present, whether from a city or another
                    // enemy, is not added twice.
                    if (!influenceList.Contains(__threatPoint))
                    {
                        influenceList.Add(__threatPoint);
                        __hasThreatLoc = true;
                    }
                }
            }
        }
        #endregion
        // The main loop over every cell; only cells in the unit's valid move map are considered.
        for (int v = 0; v < 15; v++)
        {
            for (int h = 0; h < 15; h++)
            {
                if (!_moveMap.ValidMoveLocations[h, v])
                {
                    continue;
                }
                //This is a valid unit destination
                Unit __unitInPath = _gameState.GameMapUnits[h, v];
                // Staying means the destination is the unit's own cell. Options there are built
                // without a move, and a CannotMove friend on the cell does not block them.
                bool __staying = false;
                #region Determine All Nearby Threats
                // Holds the sum, across enemies whose precomputed movement lets them reach this
                // unit, of each enemy's best single damage. It is used as the weight in
                // ValueBefore below.
                int __averageDamageFromThreats = 0;
                int __instances = 0;
                // True if any enemy that can reach this unit has a damaging ability with
                // TargetKillTransform; it multiplies the damage penalty by 100.
                bool __killedByThreat = false;
                for (int n = 0; n < _enemyUnits.Count; n++)
                {
                    Unit __threat = (Unit)_enemyUnits[n];
                    // The enemy's reachable cells come from the threat matrix, precomputed for its
                    // current location.
                    Ability[] __possibleActions = GameInProgress.CanUnitMoveAndTargetUnit(__threat, __actingUnit, _moveMap.ThreatMatrix.AllUnitsPossibleMovementMap[__threat.XLocation, __threat.YLocation]);
                    if (__possibleActions == null || __possibleActions.Length == 0) { continue; } // Threat has no way to move in range
                    else
                    {
                        int __thisDamage = 0;
                        foreach (Ability __ability in __possibleActions)
                        {
                            // Only damaging action abilities against enemies count. For example,
                            // Skill 4 with multiplier 1.25 gives ceil(5.0) = 5.
                            if (__ability.TargetsEnemies && __ability.IsActionAbility && __ability.EffectType == "Damage")
                            {
                                int __damage = (int)Math.Ceiling((double)__threat.Skill * (double)__ability.SkillMultiplier);
                                if (__damage > __thisDamage)
                                {
                                    __thisDamage = __damage;
                                }
                                if (!__killedByThreat &&
                                    __ability.HasAbilityComponent("TargetKillTransform"))
                                {
                                    __killedByThreat = true;
                                }
                            }
                        }
                        // Enemies with no damaging option add nothing; __instances counts those
                        // that do.
                        if (__thisDamage > 0)
                        {
                            __averageDamageFromThreats += __thisDamage;
                            __instances++;
                        }
                    }
                }
                // Compares the grid cell with the decision's current position, which stays at the
                // start cell throughout option search.
                if (v == unitToMove.ActingUnit.YLocation
                    && h == unitToMove.ActingUnit.XLocation)
                {
                    __staying = true;
                }
                #endregion
                #region Determine Blocked Movement
                // Enemy-held cells are dropped. A friend's cell is usable only if that friend is
                // uncommitted and unspent, so it could still move away. A friend that cannot move
                // blocks every other unit, though not the unit staying on its own cell.
                if(__unitInPath != null)
                {
                    if(__unitInPath.PlayerNum != FriendlyPlayerNum)
                    {
                        continue;//This is still covered since attack movements are not bound by this.
                    }
                    // A friendly unit with no decision, for example one bought spent this turn,
                    // permanently blocks its cell.
                    UnitDecision __friendlyThere = FindUnitDecision(h, v);
                    if(__friendlyThere == null)
                    {
                        continue;
                    }
                    // Skip when the friend is committed or spent, or when it has CannotMove and
                    // this option is not a stay.
                    if (!(!__friendlyThere.IsCommitedToAction && 
                        !__friendlyThere.GetOriginalUnit().IsSpent)
                        || __friendlyThere.ActingUnit.HasAbilityComponent("CannotMove") && !__staying)
                    {
                        continue;//This is a position we can't be in currently
                    }
                }
                #endregion
                #region Determine All Possible Movement Positions
                // Records the current count so the bonuses below apply only to options just added
                // for this cell.
                int __positionCheck = unitOptions.Count;
                // For a stay, isNonMove suppresses MoveUnit, so these options keep HasMove false.
                FindUnitActionsAtDestination(unitIndex, h, v, __staying, __attacksOnAIUnit, ref unitOptions);
                #endregion
                #region Determine All Position Values
                if (unitOptions.Count > __positionCheck)
                {
                    //Need to determine the position value
                    for (int i = __positionCheck; i < unitOptions.Count; i++)
                    {
                        // Destinations are read from the option itself; the unit's XLocation still
                        // holds the start cell.
                        UnitDecision __positionMove = (UnitDecision)unitOptions[i];
                        int __moveX = __positionMove.ActingUnit.DestinationXLocation;
                        int __moveY = __positionMove.ActingUnit.DestinationYLocation;
                        #region Determine Cover From Other Units
                        foreach (UnitDecision __otherUnit in scratchList)
                        {
                            // Favor spots that victory-position moves also reach
                            if (__otherUnit.ActingUnit.DestinationXLocation == __moveX &&
                                __otherUnit.ActingUnit.DestinationYLocation == __moveY)
                            {
                                // +3 for each simulated victory-step option at this same cell.
                                __positionMove.ValueAfter += 3;
                            }
                        }
                        foreach (UnitDecision __otherUnit in victoryList)
                        {
                            if (__otherUnit.ActingUnit.DestinationXLocation == __moveX &&
                                __otherUnit.ActingUnit.DestinationYLocation == __moveY)
                            {
                                // The same +3 for each enemy-victory-step option here.
                                __positionMove.ValueAfter += 3;
                            }
                        }
                        #endregion
                        #region Determine Position With Respect To Escorted Unit
                        // Near the escort step, the bonus is (3 − distance) × 20: 60 on it, 40 one
                        // cell away, 20 two away, and nothing farther.
                        if (__firstEscortedUnit != null)
                        {
                            if (__escortedPathPoint != NullPoint)
                            {
                                int __distFromSpot =
                                    Math.Abs(__escortedPathPoint.X - __moveX) +
                                    Math.Abs(__escortedPathPoint.Y - __moveY);
                                if (__distFromSpot <= 2)
                                {
                                    int __escortValue = (3 - __distFromSpot) * 20;
                                    __positionMove.ValueAfter += __escortValue;
                                }
                            }
                            // Targeting the escorted unit, to buff a friend or hit an enemy, adds
                            // 100000, which outweighs the other positional bonuses here.
                            if(__positionMove.HasTarget)
                            {
                                if(__positionMove.TargetUnit.XLocation == __firstEscortedUnit.XLocation &&
                                    __positionMove.TargetUnit.YLocation == __firstEscortedUnit.YLocation)
                                {
                                    __positionMove.ValueAfter += 100000;
                                }
                            }
                        }
                        #endregion
                        #region Determine Position With Respect To Influence Targets
                        // Cells 0, 1 or 2 steps (Manhattan) from a target point get factors 2,
                        // 1.75 or 1.5; farther cells get nothing.
                        for (int thisInfluenceLoc = 0; thisInfluenceLoc < influenceList.Count; thisInfluenceLoc++)
                        {
                            Point __influenceTarget = (Point)influenceList[thisInfluenceLoc];
                            int __distFromSpot =
                                Math.Abs(__influenceTarget.X - __moveX) +
                                Math.Abs(__influenceTarget.Y - __moveY);
                            float __influenceType = 0.0f;
                            if (__distFromSpot == 0) { __influenceType = 2; }
                            else if (__distFromSpot == 1) { __influenceType = 1.75f; }
                            else if (__distFromSpot == 2) { __influenceType = 1.5f; }
                            if (__influenceType > 0)
                            {
                                if (__hasThreatLoc)
                                {
                                    // The int cast truncates 1.75 and 1.5 to 1, so the threat
                                    // bonus is 10 on the point and 5 at distance 1 or 2.
                                    __positionMove.ValueAfter += 5 * (int)__influenceType;
                                }
                                else
                                {
                                    // Capture bonus: (int)(20 × factor) divided by (turns − 1).
                                    // Example: distance 1 from a point needing 3 turns gives 35 /
                                    // 2 = 17. A point reachable this turn (1 turn) gives nothing,
                                    // which also avoids dividing by zero.
                                    int __capturePoints = (int)influenceValues[thisInfluenceLoc];
                                    if(__capturePoints > 1)
                                    {
                                        int __value = (int)(20.0f * __influenceType);
                                        __positionMove.ValueAfter += __value / (__capturePoints - 1);
                                    }
                                }
                            }
                        }
                        #endregion
                        #region Determine Position With Respect To Damage
                        // The expected damage raises ValueBefore at 20 per point, or 2000 per
                        // point when a kill-transform threat exists. Example: a total of 7 costs
                        // 140, or 14000.
                        int __healthMultiplier = 20;
                        if (__killedByThreat)
                        {
                            __healthMultiplier *= 100;
                        }
                        __positionMove.ValueBefore += __healthMultiplier *
                            __averageDamageFromThreats;
                        #endregion
                        #region Buy Before In Influence State
                        // Under NoInfluence, moving options onto an ownable square with ValueAfter
                        // above 500000 lose 100. That size comes from GetTerrainValue's capture
                        // bonus.
                        if (_influenceNotApplied
                            && __positionMove.HasMove
                            && _gameState.GameMapTerrainSquares[__moveX, __moveY].TerrainType.CanBeOwned)
                        {
                            if (__positionMove.ValueAfter > 500000)
                            {
                                __positionMove.ValueAfter -= 100;
                            }
                        }
                        #endregion
                    }
                }
                #endregion
            }
        }

        // Ascending by Value, then reversed so that element 0 is the best option, which
        // ProcessTopUnitAction reads first.
        if (unitOptions.Count > 0)
        {
            DecisionSort __descendingByGreed = new DecisionSort();

            // Sort moves by greediness
            unitOptions.Sort(__descendingByGreed);
            // Reverse so the greediest decision comes first
            unitOptions.Reverse();

            return (UnitDecision[])unitOptions.ToArray(typeof(UnitDecision));
        }
        return null;
    }

    /// <summary>
    /// Builds the options for acting from cell (x, y): first a plain move or stay, then one option
    /// per enemy the unit can hit from there, then one per other friendly unit it can buff. Each
    /// option starts from a fresh clone of this unit, so the simulations do not affect one another.
    /// </summary>
    public void FindUnitActionsAtDestination(int unitIndex, int x, int y, bool isNonMove, AIAttackMap attackMap, ref ArrayList unitOptions)
    {
        UnitDecision thisUnit = (UnitDecision)_unitDecisions[unitIndex];
        // Whatever unit stands on the destination becomes the option's UnitToWaitOn. The
        // constructor ignores it when it is on the unit's own cell.
        Unit __mapUnit = _gameState.GameMapUnits[x, y];
        UnitDecision moveToSpot = new UnitDecision(thisUnit.ActingUnit, this, __mapUnit);
        if (!isNonMove)
        {
            // Only the destination fields change; the decision's start position stays intact.
            moveToSpot.MoveUnit(x, y, _gameState.GameMapTerrainSquares[x, y]);
        }
        // A plain move is scored by terrain alone.
        moveToSpot.DoNotTarget();
        unitOptions.Add(moveToSpot);
        // False means nothing is in range from here; the plain move has already been added.
        if (!attackMap.CalculateValidActionTargetsForUnit(thisUnit.ActingUnit, x, y))
        {
            return;
        }
        foreach (Unit __target in _enemyUnits)
        {
            // Null unless the last attack-map calculation marked this enemy's cell as a valid
            // target.
            Ability __ability = attackMap.GetActionAbilityForTarget(__target);
            if (__ability != null)
            {
                // Attack
                UnitDecision attack = new UnitDecision(thisUnit.ActingUnit, this, __mapUnit);
                if (!isNonMove)
                {
                    attack.MoveUnit(x, y, _gameState.GameMapTerrainSquares[x, y]);
                }
                // AttackTarget returns false for an invalid target, for example one on the AI's
                // side, a non-enemy ability, or a refused Cleanse.
                if (attack.AttackTarget(__target, __ability, FriendlyPlayer, EnemyPlayer))
                {
                    unitOptions.Add(attack);
                }
            }
        }
        for (int j = 0; j < _unitDecisions.Count; j++)
        {
            // The unit never buffs itself.
            if (unitIndex == j) { continue; }
            // Buff friends
            UnitDecision __otherUnit = (UnitDecision)_unitDecisions[j];
            if (__otherUnit == null) { continue; }
            Ability __ability = attackMap.GetActionAbilityForTarget(__otherUnit.ActingUnit);
            if (__ability != null)
            {
                UnitDecision helpFriend = new UnitDecision(thisUnit.ActingUnit, this, __mapUnit);
                if (!isNonMove)
                {
                    helpFriend.MoveUnit(x, y, _gameState.GameMapTerrainSquares[x, y]);
                }
                // The friend is read from the grid, not from its decision's clone, so the buff is
                // simulated on the board's current unit, including effects committed earlier this
                // turn.
                Unit __realFriendUnit = _gameState.GameMapUnits[__otherUnit.ActingUnit.XLocation, __otherUnit.ActingUnit.YLocation];
                // HelpFriend returns false when the buff is wasted or gains nothing.
                if (helpFriend.HelpFriend(__realFriendUnit, __ability, FriendlyPlayer))
                {
                    unitOptions.Add(helpFriend);
                }
            }
        }
    }

    /// <summary>
    /// Returns purchase options for one city, best first, or null. It returns null when the player
    /// has no money, the square is occupied, or the city is no longer owned. The race comes from
    /// the terrain's "Make" ability parameter. Each of that race's unit types not on the no-buy
    /// list is scored on its own CityDecision, and is kept only if BuyUnit accepts it.
    /// </summary>
    public CityDecision[] FindCityOptions(int cityIndex)
    {
        CityDecision thisCity = (CityDecision)_cityDecisions[cityIndex];
        Player __thisPlayer = FriendlyPlayer;
        // Money only needs to be positive here; BuyUnit and CommitCityAction deal with the actual
        // cost.
        if (!(__thisPlayer.Money > 0)
            || !(_gameState.GameMapUnits[thisCity.CityToAct.XCellLocation, thisCity.CityToAct.YCellLocation] == null)
            || !(thisCity.CityToAct.OwningPlayer == FriendlyPlayerNum))
        {
            return null;
        }
        ArrayList cityOptions = new ArrayList();
        // A key missing from Race.Races yields null, which skips the whole purchase scan.
        Race __thisCityRace = (Race)Race.Races[thisCity.CityToAct.TerrainType.GetParameterForTerrainAbility("Make", 1)];
        if (__thisCityRace != null)
        {
            UnitType[] __unitTypesPossible = __thisCityRace.GetUnitTypesOfRace();
            if (__unitTypesPossible != null)
            {
                for (int j = 0; j < __unitTypesPossible.Length; j++)
                {
                    UnitType __purchase = __unitTypesPossible[j];
                    // True means the type may be bought. A match by name against the no-buy list
                    // clears it, and the type is then skipped.
                    bool __isRestricted = true;
                    foreach (UnitType __noBuyItem in _noBuyList)
                    {
                        if (__noBuyItem.Name == __purchase.Name) { __isRestricted = false; }
                    }
                    if (!__isRestricted) { continue; }
                    CityDecision cityBuy = new CityDecision(thisCity.CityToAct, this);
                    // _influenceNotApplied is passed as noExpansionNeeded, which turns off the
                    // expansion bonus in BuyUnit.
                    if (cityBuy.BuyUnit(__purchase, FriendlyPlayer, __unitTypesPossible, _influenceNotApplied))
                    {
                        cityOptions.Add(cityBuy);
                    }
                }
            }
        }
        // Sorted ascending, then reversed, so element 0 is the purchase ProcessTopCityActions
        // commits.
        if (cityOptions.Count > 0)
        {
            DecisionSort __descendingByGreed = new DecisionSort();

            // Sort moves by greediness
            cityOptions.Sort(__descendingByGreed);
            // Reverse so the greediest decision comes first
            cityOptions.Reverse();

            return (CityDecision[])cityOptions.ToArray(typeof(CityDecision));
        }
        return null;
    }

    /// <summary>
    /// Commits one unit option per call. If the chosen option moves onto a friend's cell, it
    /// searches other units' lists for that friend. It does this only if the friend's best option
    /// is worth less, then takes the friend's first option that moves and does not wait on the
    /// first unit; the friend's option is committed instead. If no such friend is found, it tries
    /// the next candidate, the better of the next list's top or this list's next option, and
    /// returns false when both run out.
    /// </summary>
    public bool ProcessTopUnitAction(ArrayList allUnitDecisions)
    {
        // index selects a unit's list, and secondIndex an option inside it; both start at the best
        // option overall.
        int index = 0;
        int secondIndex = 0;
        UnitDecision[] unitDecisions = (UnitDecision[])allUnitDecisions[index];
        UnitDecision topUnit = unitDecisions[secondIndex];
        UnitDecision[] secondUnitDecisions = null;
        UnitDecision secondTopUnit = null;
        // If second move is worth more and this unit will block the second unit, move the second unit first
        ArrayList coScheduled = new ArrayList();
        ArrayList coDecisions = new ArrayList();
        // Repeats while the current choice still waits on another unit; a chain can go A → B → C
        // before something can move.
        while (topUnit.HasUnitToWaitOn)
        {
            bool foundAMatch = false;
            // The search starts at list 1, so the overall best unit is never chosen as the
            // blocker; lists already in the chain are skipped.
            for (int i = 1; i < allUnitDecisions.Count && !foundAMatch; i++)
            {
                if (i == index || coScheduled.Contains(i))
                {
                    continue;
                }
                secondUnitDecisions = (UnitDecision[])allUnitDecisions[i];
                secondTopUnit = secondUnitDecisions[0];
                // The list must belong to the unit being waited on, and the waiting option must be
                // worth strictly more than the blocker's best.
                if (!secondTopUnit.UnitMatches(topUnit.UnitToWaitOn)
                    || !(topUnit.Value > secondTopUnit.Value))
                {
                    continue;
                }
                for (int j = 0; j < secondUnitDecisions.Length; j++)
                {
                    secondTopUnit = secondUnitDecisions[j];
                    // The blocker's option must actually move, and must not itself wait on the
                    // first unit; otherwise the two would swap into each other.
                    if (!secondTopUnit.HasMove
                        || topUnit.UnitMatches(secondTopUnit.UnitToWaitOn))
                    {
                        continue;
                    }
                    bool __conflict = true;
                    // Options that wait on a unit already in the chain are skipped, which keeps
                    // the chain from looping back.
                    foreach (int __conflictIndex in coScheduled)
                    {
                        UnitDecision[] __otherConflict = (UnitDecision[])allUnitDecisions[__conflictIndex];
                        if (__otherConflict[0].UnitMatches(secondTopUnit.UnitToWaitOn))
                        {
                            __conflict = false;
                            break;
                        }
                    }
                    if (!__conflict)
                    {
                        continue;
                    }
                    // The blocker's option becomes the new choice; if it waits on a third unit,
                    // the outer loop continues from there.
                    coScheduled.Add(i);
                    coDecisions.Add(secondTopUnit);
                    topUnit = ((UnitDecision[])allUnitDecisions[i])[j];
                    index = i;
                    secondIndex = j;
                    foundAMatch = true;
                    break;
                }
            }
            // No blocker option fits, so the chain is dropped and the next candidate is taken
            // instead.
            if (!foundAMatch)
            {
                coScheduled.Clear();
                int __nextPrimaryOption = index + 1;
                int __nextSecondaryOption = secondIndex + 1;
                // Both a next list and a next option in the current list exist, so the higher
                // Value is taken. Example: the next list tops at 40 and the current list's next
                // option is 35, so the next list's top is chosen.
                if (__nextPrimaryOption < allUnitDecisions.Count && __nextSecondaryOption < ((UnitDecision[])allUnitDecisions[index]).Length)
                {
                    UnitDecision __primary = ((UnitDecision[])allUnitDecisions[__nextPrimaryOption])[0];
                    UnitDecision __other = ((UnitDecision[])allUnitDecisions[index])[__nextSecondaryOption];
                    if (__primary.Value > __other.Value)
                    {
                        index = __nextPrimaryOption;
                        secondIndex = 0;
                        topUnit = __primary;
                    }
                    else
                    {
                        secondIndex = __nextSecondaryOption;
                        topUnit = __other;
                    }
                }
                else if (__nextPrimaryOption >= allUnitDecisions.Count
                    && __nextSecondaryOption < ((UnitDecision[])allUnitDecisions[index]).Length)
                {
                    secondIndex = __nextSecondaryOption;
                    topUnit = ((UnitDecision[])allUnitDecisions[index])[secondIndex];
                }
                else if (__nextPrimaryOption < allUnitDecisions.Count
                        && !(__nextSecondaryOption < ((UnitDecision[])allUnitDecisions[index]).Length))
                {
                    index = __nextPrimaryOption;
                    secondIndex = 0;
                    topUnit = ((UnitDecision[])allUnitDecisions[index])[secondIndex];
                }
                else
                {
                    // Every candidate has been tried without finding one that is free to move.
                    return false;
                }
            }
        }
        // After a chain, the last option added is the blocker that moves first; the waiting unit
        // is reconsidered in the next round.
        if (coScheduled.Count > 0)
        {
            coDecisions.Reverse();
            return CommitUnitAction((UnitDecision)coDecisions[0]);
        }
        // With no chain, the chosen option did not wait on anyone and is committed directly.
        return CommitUnitAction(topUnit);
    }
    /// <summary>
    /// Checked at commit time because earlier commits may have killed, moved or converted the
    /// target since the option was scored.
    /// </summary>
    public bool CheckValidAttack(int x, int y)
    {
        Unit __unit = _gameState.GameMapUnits[x, y];
        if (__unit == null || __unit.PlayerNum == FriendlyPlayerNum)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The target cell must still hold a unit of the AI side.
    /// </summary>
    public bool CheckValidBuff(int x, int y)
    {
        Unit __unit = _gameState.GameMapUnits[x, y];
        if (__unit == null || !(__unit.PlayerNum == FriendlyPlayerNum))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Applies one option to the copied board after checking it against the current grid. It moves
    /// the unit, applies the attack or buff result, marks the decision committed, and queues its
    /// action string. It returns false without changing anything when the destination is now
    /// occupied or the target is gone. FindBestKills stops at the first false.
    /// </summary>
    public bool CommitUnitAction(UnitDecision unitDecision)
    {
        int __moveX = unitDecision.ActingUnit.DestinationXLocation;
        int __moveY = unitDecision.ActingUnit.DestinationYLocation;
        // The decision is found by its start position, because options change only the destination
        // fields, not XLocation or YLocation.
        int index = FindUnitIndexInDecisionList(
            unitDecision.ActingUnit.XLocation,
            unitDecision.ActingUnit.YLocation);
        if (index < 0)
        {
            throw new Exception(
                "Couldn't find unit in AI decision list");
        }
        // Another unit may have been moved or bought onto the destination since the option was
        // scored.
        if (unitDecision.HasMove)
        {
            if (_gameState.GameMapUnits[__moveX, __moveY] != null)
            {
                return false;
            }
        }
        if (unitDecision.HasAttack)
        {
            if (!CheckValidAttack(unitDecision.TargetUnit.XLocation, unitDecision.TargetUnit.YLocation))
            {
                return false;
            }
        }
        else if (unitDecision.HasTarget)
        {
            if (!CheckValidBuff(unitDecision.TargetUnit.XLocation, unitDecision.TargetUnit.YLocation))
            {
                return false;
            }
        }
        if (unitDecision.HasMove)
        {
            // Updates the copied grid so that later option searches see the unit at its new cell.
            Unit.MoveToNewLocation(
                __moveX,
                __moveY,
                unitDecision.ActingUnit,
                _gameState.GameMapUnits);
            // The static path cache is cleared after any change to the grid, so no path computed
            // before the move is reused.
            AIMoveMap.ClearPathFindCache();
        }
        if (unitDecision.HasAttack)
        {
            // GetOriginalTarget is the grid's own enemy object, which UpdateEnemy uses to find the
            // list entry; TargetUnit carries the simulated result.
            UpdateEnemy(unitDecision.GetOriginalTarget(), unitDecision.TargetUnit, unitDecision.AttackUsed);
        }
        else if (unitDecision.HasTarget)
        {
            Unit __oldBuffedUnit = unitDecision.GetOriginalTarget();
            UpdateFriend(__oldBuffedUnit, unitDecision.TargetUnit);
            // If the buff unspent a friend that was spent, that friend's decision is reopened so
            // it can act again this turn.
            if (__oldBuffedUnit.IsSpent
                && !unitDecision.TargetUnit.IsSpent)
            {
                FindUnitDecision(
                    unitDecision.TargetUnit.XLocation,
                    unitDecision.TargetUnit.YLocation)
                    .AllowAnotherAction();
            }
        }
        if (unitDecision.HasUnitToWaitOn)
        {
            unitDecision.StopWaitingOnUnit();
        }
        // Acting options spend the unit; a pure stay is still committed so the unit is not offered
        // again.
        if (unitDecision.HasMove || unitDecision.HasTarget)
        {
            unitDecision.CommitToAction();
            unitDecision.ActingUnit.IsSpent = true;
            // The committed option replaces the unit's entry, so later lookups and the final sort
            // by commit order see the chosen option.
            _unitDecisions[index] = unitDecision;
        }
        else
        {
            unitDecision.CommitToAction();
            _unitDecisions[index] = unitDecision;
        }
        // Retaliation in the simulation killed the unit. For a non-moving option the destination
        // equals the start cell, so that cell is cleared.
        if (unitDecision.ActingUnit.CurrentHP <= 0)
        {
            _gameState.GameMapUnits[__moveX, __moveY] = null;
        }

        // A stay with no target produces an empty string and is not queued.
        string __actionString = unitDecision.ActionString;
        if (__actionString != string.Empty)
        {
            _actionSet.Enqueue(
                new GameInProgress.GameActionQueueEvent(
                    "UNITACTION", __actionString, ""));
        }
        return true;
    }

    /// <summary>
    /// Carries out a purchase on the copied board. It rechecks that the square is empty and the
    /// money suffices, deducts the cost, places a new unit on the square and queues a "BUY" event.
    /// Units with EntersPlayUnspent join _unitDecisions, which is what makes FindBestKills run
    /// another round; all others are placed spent.
    /// </summary>
    public bool CommitCityAction(CityDecision cityDecision)
    {
        int __cityX = cityDecision.CityToAct.XCellLocation;
        int __cityY = cityDecision.CityToAct.YCellLocation;
        int index = FindCityIndexInDecisionList(__cityX, __cityY);
        if (index < 0)
        {
            throw new Exception(
                "Couldn't find city in AI decision list");
        }
        if (cityDecision.HasBuild)
        {
            // Example: money 30 and cost 35 give −5, so the purchase is refused.
            if (_gameState.GameMapUnits[__cityX, __cityY] != null ||
                (FriendlyPlayer.Money - cityDecision.UnitToBuy.Cost) < 0)
            {
                return false;
            }
            // The deduction lowers the money that later BuyUnit calls see in the same turn.
            FriendlyPlayer.Money -= cityDecision.UnitToBuy.Cost;
            cityDecision.CommitToAction();
            _cityDecisions[index] = cityDecision;
            Unit __newUnit = new Unit(
                cityDecision.UnitToBuy,
                __cityX,
                __cityY,
                FriendlyPlayerNum);
            if (__newUnit.HasAbilityComponent("EntersPlayUnspent"))
            {
                UnitDecision __unspentUnit = new UnitDecision(__newUnit, this);
                // The decision starts with Value 1 (0 − (−1)).
                __unspentUnit.ValueBefore = -1;
                _unitDecisions.Add(__unspentUnit);
            }
            else
            {
                __newUnit.IsSpent = true;
            }
            // Placing the unit makes the square count as occupied, both for later purchases and
            // for the open-city count.
            _gameState.GameMapUnits[__cityX, __cityY] = __newUnit;
            AIMoveMap.ClearPathFindCache();
        }
        else
        {
            cityDecision.CommitToAction();
            _cityDecisions[index] = cityDecision;
        }
        // Non-build decisions give an empty string and are not queued.
        string __actionString = cityDecision.ActionString;
        if (__actionString != string.Empty)
        {
            _actionSet.Enqueue(
                new GameInProgress.GameActionQueueEvent(
                    "BUY", __actionString, ""));
        }
        return true;
    }

    /// <summary>
    /// Returns the decision whose unit currently sits at (x, y), or null.
    /// </summary>
    public UnitDecision FindUnitDecision(int x, int y)
    {
        int index = FindUnitIndexInDecisionList(x, y);
        if (index >= 0)
        {
            return (UnitDecision)_unitDecisions[index];
        }
        return null;
    }

    /// <summary>
    /// Linear search on the unit's position, not its destination; the first match wins, and −1
    /// means none.
    /// </summary>
    public int FindUnitIndexInDecisionList(int x, int y)
    {
        for (int i = 0; i < _unitDecisions.Count; i++)
        {
            UnitDecision d = (UnitDecision)_unitDecisions[i];
            if (d.ActingUnit.XLocation == x &&
                d.ActingUnit.YLocation == y)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same search for cities by square position.
    /// </summary>
    public int FindCityIndexInDecisionList(int x, int y)
    {
        for (int i = 0; i < _cityDecisions.Count; i++)
        {
            CityDecision d = (CityDecision)_cityDecisions[i];
            if (d.CityToAct.XCellLocation == x &&
                d.CityToAct.YCellLocation == y)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Starting count 0; the recursive overload replaces it before use.
    /// </summary>
    public void FindBestKills()
    {
        FindBestKills(0);
    }

    /// <summary>
    /// Commits the best unit option, recomputes every option, and repeats until nothing is left or
    /// a commit fails. It then orders the decisions by commit order and runs city purchases. If
    /// purchases added units that can still act, it recurses, so those units get their own round.
    /// </summary>
    public void FindBestKills(Int32 lastNumUnits)
    {
        ArrayList allUnitDecisions = FindAllUnitOptions();

        // Options must be recomputed after every commit, because a commit changes occupancy, enemy
        // health and which units are spent.
        while (allUnitDecisions.Count > 0)
        {
            if (ProcessTopUnitAction(allUnitDecisions))
            {
                allUnitDecisions = FindAllUnitOptions();
            }
            else
            {
                // A failed commit ends the unit phase instead of trying the next option.
                break;
            }
        }

        // Uncommitted decisions keep index −1 and sort ahead of all committed ones.
        ActionOrderSort __actionOrder = new ActionOrderSort();

        // Sort decisions by the order they were committed
        _unitDecisions.Sort(__actionOrder);

        // The parameter is replaced with the count before purchases, so the check below sees only
        // units added by this round's purchases.
        lastNumUnits = _unitDecisions.Count;
        FindCityActions();

        // Only EntersPlayUnspent purchases add decisions, so only they trigger another round.
        if (_unitDecisions.Count > lastNumUnits)
        {
            FindBestKills(lastNumUnits);
        }
    }

    /// <summary>
    /// Commits the best purchase of the best city; lists are never empty, because
    /// FindAllCityOptions drops empty arrays.
    /// </summary>
    public bool ProcessTopCityActions(ArrayList allCityDecisions)
    {
        CityDecision[] __cityDecisions = (CityDecision[])allCityDecisions[0];
        int index = 0;
        if (__cityDecisions.Length != 0)
        {
            CityDecision topCity = __cityDecisions[index];
            return CommitCityAction(topCity);
        }
        return false;
    }

    /// <summary>
    /// Same loop as for units: commit the best purchase, rebuild every city's options, and stop
    /// when none remain or a commit fails.
    /// </summary>
    public void FindCityActions()
    {
        ArrayList allCityDecisions = FindAllCityOptions();
        while (allCityDecisions.Count > 0)
        {
            if (ProcessTopCityActions(allCityDecisions))
            {
                allCityDecisions = FindAllCityOptions();
            }
            else
            {
                break;
            }
        }

        ActionOrderSort __actionOrder = new ActionOrderSort();

        // Sort decisions by the order they were committed
        _cityDecisions.Sort(__actionOrder);
    }

    /// <summary>
    /// Applies a committed attack's simulated result to the board. A dead target hit by a
    /// TargetKillTransform ability becomes a new AI unit of the type named in the ability's
    /// parameter. With TargetKillControl it becomes an AI copy of itself with 1 HP. Either way the
    /// new unit gets a decision and the enemy leaves the list. Any other kill clears the cell; a
    /// survivor replaces the enemy entry with its damaged copy.
    /// </summary>
    public void UpdateEnemy(Unit oldUnit, Unit newUnit, Ability appliedAbility)
    {
        if (newUnit.CurrentHP <= 0)
        {
            if (appliedAbility != null)
            {
                // The target's original cell, where any converted unit is placed.
                int __x = oldUnit.XLocation;
                int __y = oldUnit.YLocation;
                if (appliedAbility.HasAbilityComponent("TargetKillTransform"))
                {
                    newUnit = new Unit(
                        (UnitType)UnitType.UnitTypes[
                        appliedAbility.GetParameterForAbilityComponent(
                        "TargetKillTransform", 1)],
                        __x,
                        __y,
                        FriendlyPlayerNum);
                    newUnit.Spend();
                    _gameState.GameMapUnits[__x, __y] = newUnit;
                    // The old unit is removed from _enemyUnits, since the map square now holds
                    // the converted unit.
                    _unitDecisions.Add(new UnitDecision(newUnit, this));
                    _enemyUnits.Remove(oldUnit);
                    AIMoveMap.ClearPathFindCache();
                    // Returns early; the general update below is for plain kills and survivors.
                    return;
                }
                else if (appliedAbility.HasAbilityComponent("TargetKillControl"))
                {
                    newUnit = new Unit(
                        oldUnit.UnitType,
                        __x,
                        __y,
                        FriendlyPlayerNum);
                    newUnit.Spend();
                    newUnit.CurrentHP = 1;
                    _gameState.GameMapUnits[__x, __y] = newUnit;
                    _unitDecisions.Add(new UnitDecision(newUnit, this));
                    _enemyUnits.Remove(oldUnit);
                    AIMoveMap.ClearPathFindCache();
                    return;
                }
                else
                {
                    // A plain kill: null clears both the list entry and the grid cell below.
                    newUnit = null;
                }
            }
            else
            {
                newUnit = null;
            }
        }
        // Update enemy in the AI enemy list
        int index = _enemyUnits.IndexOf(oldUnit);
        // The lookup is by reference: oldUnit is the grid object that came from _enemyUnits when
        // the option was built.
        if (index >= 0)
        {
            // A target that died, or that now belongs to the AI side, leaves the enemy list.
            if (newUnit == null || newUnit.PlayerNum == FriendlyPlayerNum)
            {
                _enemyUnits.RemoveAt(index);
            }
            else
            {
                // The damaged copy replaces the original, so later options score against its
                // reduced HP.
                _enemyUnits[index] = newUnit;
            }
        }
        // The grid gets the same object as the list, keeping the two in step.
        _gameState.GameMapUnits[oldUnit.XLocation, oldUnit.YLocation] = newUnit;
        AIMoveMap.ClearPathFindCache();
    }

    /// <summary>
    /// Replaces a buffed friend's unit both in its decision and in the grid with the simulated
    /// result. UpdateUnit assigns it without cloning, so the decision and the grid hold the same
    /// object. Nothing changes if no decision sits at the friend's position.
    /// </summary>
    public void UpdateFriend(Unit oldUnit, Unit newUnit)
    {
        int __x = oldUnit.XLocation;
        int __y = oldUnit.YLocation;
        int indexInDecisions = FindUnitIndexInDecisionList(__x, __y);
        if (indexInDecisions >= 0)
        {
            ((UnitDecision)_unitDecisions[indexInDecisions]).UpdateUnit(
                newUnit);
            _gameState.GameMapUnits[__x, __y] = newUnit;
        }
    }

    /// <summary>
    /// Returns the first square in _otherCities owned by the given player whose lowercase terrain
    /// name ends in "capitol" but is not exactly "capitol". A name such as "eastcapitol" matches;
    /// "Capitol" alone does not. It returns NullPoint when none is found.
    /// </summary>
    public Point FindPlayerCapitol(int forPlayerNum)
    {
        foreach (TerrainSquare __terrain in _otherCities)
        {
            if (__terrain.OwningPlayer == forPlayerNum)
            {
                string __name = __terrain.TerrainType.Name.ToLower();
                if (!__name.Equals("capitol")
                    && __name.EndsWith("capitol"))
                {
                    return new Point(__terrain.XCellLocation,
                        __terrain.YCellLocation);
                }
            }
        }
        return NullPoint;
    }

    /// <summary>
    /// Returns the first unit of the named type: among friendly decision units (their clones) when
    /// the side is the AI's own, otherwise among enemies. It returns null for a null or empty name.
    /// </summary>
    private Unit _findEscortedUnit(string escortedUnitTypeName, int escortingPlayerNum)
    {
        Unit __escorted = null;
        if (escortedUnitTypeName != null
            && escortedUnitTypeName.Length > 0)
        {
            if (escortingPlayerNum == FriendlyPlayerNum)
            {
                foreach (UnitDecision __allyDecision in _unitDecisions)
                {
                    if (__allyDecision.ActingUnit.UnitType.Name == escortedUnitTypeName)
                    {
                        __escorted = __allyDecision.ActingUnit;
                        break;
                    }
                }
            }
            else
            {
                foreach (Unit __enemy in _enemyUnits)
                {
                    if (__enemy.UnitType.Name == escortedUnitTypeName)
                    {
                        __escorted = __enemy;
                        break;
                    }
                }
            }
        }
        return __escorted;
    }

    /// <summary>
    /// Turns the mission's victory conditions into target points and escort settings, then runs the
    /// turn. The mission's player rules (NoInfluence, NoIncome, no-buy list) are read only when at
    /// least one condition exists; in every case FindBestKills runs afterwards.
    /// </summary>
    private void CheckMissionObjectives()
    {
        CampaignMission.VictoryCondition[] victoryConditions = _gameState.CampaignMission.VictoryConditions;
        bool victoryConditionsFound = false;
        if (victoryConditions != null && victoryConditions.Length > 0)
        {
            // Figure out the AI's victory objectives
            foreach (CampaignMission.VictoryCondition __victoryCondition in victoryConditions)
            {
                // Null entries are skipped without counting as a found condition.
                if (__victoryCondition == null) { continue; }
                // A condition whose PlayerNum is the AI side is one the AI is trying to win.
                bool __aiPlayerSide = (__victoryCondition.PlayerNum == FriendlyPlayerNum);
                string[] __parameters = null;
                string __unitTypeName = null;
                // Set for any non-null condition, even one of a type the switch ignores.
                victoryConditionsFound = true;
                switch (__victoryCondition.ConditionType)
                {
                    // The position of the first enemy of the named type becomes an enemy victory
                    // point, which draws units toward it.
                    case CampaignMission.VictoryCondition.VictoryConditionType.KillUnitType:
                        __parameters = __victoryCondition.Parameters;
                        __unitTypeName = __parameters[0];
                        foreach (Unit __enemy in _enemyUnits)
                        {
                            if (__enemy.UnitType.Name == __unitTypeName)
                            {
                                EnemyVictoryPositions.Add(
                                    new Point(__enemy.XLocation, __enemy.YLocation));
                                break;
                            }
                        }
                        break;
                    case CampaignMission.VictoryCondition.VictoryConditionType.EscortUnitTypeToLocation:
                        // A missing or non-numeric parameter throws before any point is added, and
                        // the catch skips the condition.
                        try
                        {
                            __parameters = __victoryCondition.Parameters;
                            __unitTypeName = __parameters[0];
                            string __xLocationString = __parameters[1];
                            string __yLocationString = __parameters[2];

                            Point __position = new Point(
                                System.Convert.ToInt32(__xLocationString),
                                System.Convert.ToInt32(__yLocationString));
                            // The AI's own escort mission: head for the location and guard the
                            // AI's unit of that type.
                            if (__aiPlayerSide)
                            {
                                FriendlyVictoryPositions.Add(__position);
                                Unit __escorted = _findEscortedUnit(__unitTypeName, FriendlyPlayerNum);
                                if (__escorted != null)
                                {
                                    _escortedUnitTypeName = __escorted.UnitType.Name;
                                    _escortingPlayerNum = FriendlyPlayerNum;
                                }
                            }
                            else
                            {
                                // The other side's escort: its destination becomes an enemy
                                // victory point and its escorted unit the one to watch.
                                EnemyVictoryPositions.Add(__position);
                                Unit __escorted = _findEscortedUnit(__unitTypeName, EnemyPlayerNum);
                                if (__escorted != null)
                                {
                                    _escortedUnitTypeName = __escorted.UnitType.Name;
                                    _escortingPlayerNum = EnemyPlayerNum;
                                }
                            }
                        }
                        catch { }
                        break;
                    // Adds no points; the default scoring already hunts enemies.
                    case CampaignMission.VictoryCondition.VictoryConditionType.KillAllEnemyUnits:
                        break;
                    // Parameters are the city's x and y; malformed values are caught and skipped.
                    case CampaignMission.VictoryCondition.VictoryConditionType.ConquerCity:
                        try
                        {
                            int __cityX = Convert.ToInt32(__victoryCondition.Parameters[0]);
                            int __cityY = Convert.ToInt32(__victoryCondition.Parameters[1]);
                            Point __cityAtPosition = new Point(__cityX, __cityY);
                            if (__aiPlayerSide)
                            {
                                FriendlyVictoryPositions.Add(__cityAtPosition);
                            }
                            else
                            {
                                EnemyVictoryPositions.Add(__cityAtPosition);
                            }
                        }
                        catch { }
                        break;
                    // Uses FindPlayerCapitol, which searches only squares the AI did not own at
                    // start.
                    case CampaignMission.VictoryCondition.VictoryConditionType.TakeEnemyCapitol:
                        if (__aiPlayerSide)
                        {
                            Point __otherCapitolLocation = FindPlayerCapitol(EnemyPlayerNum);
                            if (__otherCapitolLocation != NullPoint)
                            {
                                FriendlyVictoryPositions.Add(__otherCapitolLocation);
                            }
                        }
                        else
                        {
                            Point __otherCapitolLocation = FindPlayerCapitol(FriendlyPlayerNum);
                            if (__otherCapitolLocation != NullPoint)
                            {
                                EnemyVictoryPositions.Add(__otherCapitolLocation);
                            }
                        }
                        break;
                }
            }
        }
        // These rules change option scoring and purchases, so they are set before FindBestKills
        // runs.
        if (victoryConditionsFound)
        {
            //Determine setting changes
            _influenceNotApplied =
                _gameState.CampaignMission.MissionHasPlayerRuleForPlayer("NoInfluence", FriendlyPlayerNum);
            _incomeNotApplied =
                _gameState.CampaignMission.MissionHasPlayerRuleForPlayer("NoIncome", FriendlyPlayerNum);
            _noBuyList =
                _gameState.CampaignMission.GetNonBuyableUnitTypesForPlayerForMission(FriendlyPlayerNum);
            FindBestKills();
        }
        else
        {
            FindBestKills();
        }
    }

    /// <summary>
    /// Reads the mission scripts instead of victory conditions. The first action starting with
    /// "VICTORY:" decides the case; it counts as an AI win when it reads exactly "VICTORY:" plus
    /// the AI's player number. For a TakeEnemyCapitol trigger, a capitol point is added before the
    /// turn runs. FindBestKills then runs once and the method returns. With no victory action
    /// anywhere, it runs once at the end.
    /// </summary>
    private void CheckMissionObjectivesForScripts()
    {
        CampaignMission.MissionScript[] __masterList = _gameState.CampaignMission.Scripts;
        bool __victoryConditionsFound = false;
        foreach (CampaignMission.MissionScript __script in __masterList)
        {
            foreach (string __action in __script.Actions)
            {
                bool __triggerToVictory = false;
                bool __scriptForAI = false;
                // If the trigger action leads to victory, it must benefit the AI
                if (__action.IndexOf("VICTORY:") == 0)
                {
                    __scriptForAI = true;
                    if (__action == "VICTORY:" + _aiPlayerNum.ToString())
                    {
                        __triggerToVictory = true;
                    }
                }
                if (__scriptForAI) // Script is only triggered by mission
                {
                    __victoryConditionsFound = true;
                    switch (__script.Trigger)
                    {
                        // Both outcomes run the default turn; this trigger adds no points.
                        case "KillAllEnemyUnits":
                            if (__triggerToVictory)
                            {
                                FindBestKills();
                            }
                            else
                            {
                                FindBestKills();
                            }
                            break;
                        case "TakeEnemyCapitol":
                            if (__triggerToVictory)
                            {
                                Point __enemyCapitolLocation = FindPlayerCapitol(EnemyPlayerNum);
                                if (__enemyCapitolLocation != NullPoint)
                                {
                                    FriendlyVictoryPositions.Add(
                                        __enemyCapitolLocation);
                                }
                                FindBestKills();
                            }
                            else
                            {
                                Point __friendlyCapitolLocation = FindPlayerCapitol(FriendlyPlayerNum);
                                if (__friendlyCapitolLocation != NullPoint)
                                {
                                    EnemyVictoryPositions.Add(
                                        __friendlyCapitolLocation);
                                }
                                FindBestKills();
                            }
                            break;
                        default:
                            FindBestKills();
                            break;
                    }
                    // Returns after the first victory action, so only one script shapes the turn
                    // and FindBestKills runs once.
                    return;
                }
            }
        }
        if(!__victoryConditionsFound)
        {
        FindBestKills();
        }
    }

    // Shared values
    public Player FriendlyPlayer
    {
        // Player 2 when the AI plays 2; any other value maps to player 1.
        get
        {
            if (_aiPlayerNum == 2)
            {
                return _gameState.Player2;
            }
            return _gameState.Player1;
        }
    }

    /// <summary>
    /// The side opposite FriendlyPlayer.
    /// </summary>
    public Player EnemyPlayer
    {
        get
        {
            if (_aiPlayerNum == 2)
            {
                return _gameState.Player1;
            }
            return _gameState.Player2;
        }
    }

    /// <summary>
    /// Normalised to 1 or 2 for comparisons with unit and square owners.
    /// </summary>
    public int FriendlyPlayerNum
    {
        get
        {
            if (_aiPlayerNum == 2)
            {
                return 2;
            }
            return 1;
        }
    }

    public int EnemyPlayerNum
    {
        get
        {
            if (_aiPlayerNum == 2)
            {
                return 1;
            }
            return 2;
        }
    }

    /// <summary>
    /// Runs the AI on a copy of the unit grid and returns its queued action strings. Any exception
    /// is written to the error file, and the strings gathered so far are returned, which is none if
    /// the failure came from the AI run.
    /// </summary>
    public static String[] GetTurnActions(GameInProgress.GameStateStorage gameState)
    {
        ArrayList __finishedActions = new ArrayList();
        try
        {
            // Only the unit array is copied. Clone on an array copies its references, so the Unit
            // objects, terrain squares, players and mission are the caller's own.
            GameInProgress.GameStateStorage __gameState = new GameInProgress.GameStateStorage(
                gameState.GameMapTerrainSquares,
                (Unit[,])gameState.GameMapUnits.Clone(),
                gameState.CampaignMission, gameState.Player1,
                gameState.Player2,
                gameState.PlayersTurn,
                gameState.TurnNumber,
                gameState.GameStats);
            AI otherGuy = new AI(__gameState);
            // With no mission, the objective analysis is skipped.
            if (otherGuy._gameState.CampaignMission == null)
            {
                otherGuy.FindBestKills();
            }
            else
            {
                otherGuy.CheckMissionObjectives();
            }
            foreach (GameInProgress.GameActionQueueEvent __action in otherGuy._actionSet)
            {
                // The event's State holds the action string built by the decision.
                string __actionString = __action.State;
                if (__actionString != string.Empty)
                {
                    __finishedActions.Add(__actionString);
                }
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.RecordExceptionToErrorFile(ex);
        }
        return (String[])__finishedActions.ToArray(typeof(String));
    }

    /// <summary>
    /// Same setup as GetTurnActions, but it returns the event queue itself and has no exception
    /// handling. It also skips the objective analysis when the mission has no scripts.
    /// </summary>
    public static Queue ComputeTurn(GameInProgress.GameStateStorage gameState)
    {
        GameInProgress.GameStateStorage __gameState = new GameInProgress.GameStateStorage(
            gameState.GameMapTerrainSquares,
            (Unit[,])gameState.GameMapUnits.Clone(),
            gameState.CampaignMission,
            gameState.Player1,
            gameState.Player2,
            gameState.PlayersTurn,
            gameState.TurnNumber,
            gameState.GameStats);
        AI otherGuy = new AI(__gameState);
        if (otherGuy._gameState.CampaignMission == null
            || otherGuy._gameState.CampaignMission.Scripts == null)
        {
            otherGuy.FindBestKills();
        }
        else
        {
            otherGuy.CheckMissionObjectives();
        }
        return otherGuy._actionSet;
    }
    #region Unit Action Checks
    /// <summary>
    /// True at the first component the unit has; an empty list gives false.
    /// </summary>
    private static bool _checkUnitHasAbilityComponent(Unit unit, string[] checkList)
    {
        foreach (string __check in checkList)
        {
            if (unit.HasAbilityComponent(__check))
            {
                return true;
            }
        }
        return false;
    }
    #region No Move
    /// <summary>
    /// Components that restrict or penalise moving; NoMove is true if the unit has any of them.
    /// </summary>
    private static readonly string[] CHECKS_NO_MOVE = new string[]{
            "CannotMove",
            "DoesNotUnspend",
            "NoAttackIfMove",
            "HalfSkillIfMove"};

    /// <summary>
    /// True when the unit has any CHECKS_NO_MOVE component.
    /// </summary>
    public static bool NoMove(Unit srcUnit)
    {
        return _checkUnitHasAbilityComponent(srcUnit, CHECKS_NO_MOVE);
    }
    #endregion
    #region Do Move
    /// <summary>
    /// Components that reward or ease moving.
    /// </summary>
    private static readonly string[] CHECKS_DO_MOVE = new string[]{
            "HalfSkillIfNoMove",
            "RetaliateWhenSpent",
            "ReduceTerrainCost",
            "FlatTerrainCost"};

    /// <summary>
    /// True when the unit has any CHECKS_DO_MOVE component.
    /// </summary>
    public static bool DoMove(Unit srcUnit)
    {
        return _checkUnitHasAbilityComponent(srcUnit, CHECKS_DO_MOVE);
    }
    #endregion
    #region No Attack
    /// <summary>
    /// Components that keep a unit from attacking enemies usefully.
    /// </summary>
    private static readonly string[] CHECKS_NO_ATTACK = new string[] {
            "CannotUseActionAbility",
            "CannotTargetEnemy",
            "RemoveAllStatusEffects"
        };

    /// <summary>
    /// True when the unit has any CHECKS_NO_ATTACK component.
    /// </summary>
    public static bool NoAttack(Unit srcUnit)
    {
        return _checkUnitHasAbilityComponent(srcUnit, CHECKS_NO_ATTACK);
    }
    #endregion
    #region Do Attack (mainly for damage by attacking
    /// <summary>
    /// Attack modifiers; DoAttack is true if the unit has any of them.
    /// </summary>
    private static readonly string[] CHECKS_DO_ATTACK = new string[] {
            "TargetCannotRetaliate",
            "AttackerGoldForDamage",
            "NoArmorForTarget",
            "NoDefenseForTarget",
            "TargetKillTransform",
            "NoStatusEffects",
            "SpendTarget",
            "CannotRetaliate",
            "RetaliateWhenSpent",
            "TargetKillControl"};

    /// <summary>
    /// True when the unit has any CHECKS_DO_ATTACK component.
    /// </summary>
    public static bool DoAttack(Unit srcUnit)
    {
        return _checkUnitHasAbilityComponent(srcUnit, CHECKS_DO_ATTACK);
    }
    #endregion
    #region Prefer Enemy
    /// <summary>
    /// Marks an enemy as an easy target. These components are checked on the enemy, not the
    /// attacker.
    /// </summary>
    private static readonly string[] CHECKS_PREFER_ENEMY = new string[]{
            "CannotRetaliate",
            "IfFullHP",
            "NoDefenseBonus",
            "DoesNotUnspend",
            "CannotTargetEnemy",
            "CannotUseActionAbility",
            "CannotMove",
            "Spent"};

    /// <summary>
    /// True when the enemy is a good target for this attacker. That holds if the enemy has any
    /// preferred-enemy component or is spent. It also holds if the attacker's best damage minus the
    /// enemy's effective armor equals the enemy's MaxHP exactly, or if the attacker outranges the
    /// enemy. Example: Skill 6 × 1.5 = 9, armor 1, MaxHP 8, so 9 − 1 = 8 matches. Example: attacker
    /// ranges 1–3 against an enemy with 1–1 also qualifies.
    /// </summary>
    public static bool PreferEnemy(Unit srcUnit, Unit enemyUnit)
    {
        bool __checkPreferEnemy = _checkUnitHasAbilityComponent(enemyUnit, CHECKS_PREFER_ENEMY);
        if (!__checkPreferEnemy)
        {
            __checkPreferEnemy = enemyUnit.IsSpent;
        }
        if (!__checkPreferEnemy)
        {
            int __highestDamagePotential = 0;
            int __targetArmor = enemyUnit.Armor;
            foreach (Ability __ability in srcUnit.Abilities)
            {
                if (__ability.TargetsEnemies && __ability.IsActionAbility)
                {
                    // Truncated, not rounded: Skill 5 × 1.5 gives 7.
                    int __damagePotential = (int)(
                        (srcUnit.Skill * __ability.SkillMultiplier));
                    if (__damagePotential > __highestDamagePotential)
                    {
                        __highestDamagePotential = __damagePotential;
                        // The armor figure follows whichever ability sets the new maximum, so only
                        // the best attack's armor piercing counts.
                        if (__ability.HasAbilityComponent("NoArmorForTarget"))
                        {
                            __targetArmor = 0;
                        }
                        else
                        {
                            __targetArmor = enemyUnit.Armor;
                        }
                    }
                }
            }
            if (__highestDamagePotential - __targetArmor
                == enemyUnit.MaxHP)
            {
                __checkPreferEnemy = true;
            }
        }
        if (!__checkPreferEnemy)
        {
            int[] __attackerRange = GetMinMaxAttackRangeOfUnit(srcUnit);
            int[] __defenderRange = GetMinMaxAttackRangeOfUnit(enemyUnit);
            // Either the enemy's maximum range is shorter, or the attacker can hit from closer
            // than the enemy's minimum.
            if (__defenderRange[1] < __attackerRange[1]
                || __attackerRange[0] < __defenderRange[0])
            {
                __checkPreferEnemy = true;
            }
        }
        return __checkPreferEnemy;
    }
    #endregion
    #region Avoid Enemy
    /// <summary>
    /// Marks an enemy as dangerous to attack; these components are checked on the enemy.
    /// </summary>
    private static readonly string[] CHECKS_AVOID_ENEMY = new string[] {
            "RetaliateDamage",
            "RetaliateWhenSpent",
            "RetaliateNoDamageWhenSpent",
            "TargetCannotRetaliate",
            "NoArmorForTarget",
            "NoDefenseForTarget"};

    /// <summary>
    /// True when attacking this enemy is risky. That is the case when it has a dangerous component,
    /// or when its range exceeds the source's maximum or reaches closer than the source's minimum.
    /// Example: a source with ranges 2–3 against an enemy with 1–1 gives true, because 1 &lt; 2.
    /// </summary>
    public static bool AvoidEnemy(Unit srcUnit, Unit enemyUnit)
    {
        bool __checkAvoidEnemy = _checkUnitHasAbilityComponent(enemyUnit, CHECKS_AVOID_ENEMY);
        if (!__checkAvoidEnemy)
        {
            int[] __sourceRange = GetMinMaxAttackRangeOfUnit(srcUnit);
            int[] __affectorRange = GetMinMaxAttackRangeOfUnit(enemyUnit);
            if (__affectorRange[1] > __sourceRange[1]
                || __affectorRange[0] < __sourceRange[0])
            {
                __checkAvoidEnemy = true;
            }
        }
        return __checkAvoidEnemy;
    }
    /// <summary>
    /// Returns [min, max] range over the unit's enemy-targeting action abilities. A min of 0
    /// doubles as "not set yet", so the first such ability's MinRange is always taken. Example:
    /// abilities with ranges 1–1 and 2–3 give [1, 3]. A unit with no such ability gives [0, 0].
    /// </summary>
    public static int[] GetMinMaxAttackRangeOfUnit(Unit unit)
    {
        int max = 0;
        int min = 0;
        foreach (Ability __ability in unit.Abilities)
        {
            if (__ability.TargetsEnemies && __ability.IsActionAbility)
            {
                if (__ability.MaxRange > max)
                {
                    max = __ability.MaxRange;
                }
                if (__ability.MinRange < min || min == 0)
                {
                    min = __ability.MinRange;
                }
            }
        }
        return new int[] { min, max };
    }
    #endregion
    #region No Buff
    /// <summary>
    /// Only CannotUseActionAbility blocks buffing.
    /// </summary>
    private static readonly string[] CHECKS_NO_BUFF = new string[] {
            "CannotUseActionAbility"
        };

    /// <summary>
    /// True when the unit has CannotUseActionAbility.
    /// </summary>
    public static bool NoBuff(Unit srcUnit)
    {
        return _checkUnitHasAbilityComponent(srcUnit, CHECKS_NO_BUFF);
    }
    #endregion
    #region Do Buff
    /// <summary>
    /// Components that mark a unit as a support unit.
    /// </summary>
    private static readonly string[] CHECKS_DO_BUFF = new string[] {
            "CannotTargetEnemy",
            "UnspendTarget",
            "AllHP",
            "ReinforcedArmor"};

    /// <summary>
    /// True when the unit has any CHECKS_DO_BUFF component.
    /// </summary>
    public static bool DoBuff(Unit srcUnit)
    {
        return _checkUnitHasAbilityComponent(srcUnit, CHECKS_DO_BUFF);
    }
    #endregion
    #region Prefer Friendly
    /// <summary>
    /// Checked on the buff's target; a match adds +100 in HelpFriend.
    /// </summary>
    private static readonly string[] CHECKS_PREFER_FRIENDLY = new string[] {
            "IfFullHP",
            "TargetKillTransform",
            "AllHP",
            "ReinforcedArmor",
            "AttackerGoldForDamage",
            "Owned",
            "TargetKillControl"};

    /// <summary>
    /// True when the friendly unit has any CHECKS_PREFER_FRIENDLY component.
    /// </summary>
    public static bool PreferFriendly(Unit friendlyUnit)
    {
        bool __checkPreferFriendly = _checkUnitHasAbilityComponent(friendlyUnit, CHECKS_PREFER_FRIENDLY);
        return __checkPreferFriendly;
    }
    #endregion
    #region Is Takeholding Occupier
    /// <summary>
    /// Components of units suited to holding cities; GetTerrainValue adds a bonus for them on
    /// ownable squares.
    /// </summary>
    private static readonly string[] CHECKS_TAKEHOLD_CITY = new string[] {
            "Owned",
            "OwnedTerrainIncome",
            "UnownedTerrainIncome",
            "DoesNotUnspend"};

    /// <summary>
    /// True when the unit has any CHECKS_TAKEHOLD_CITY component.
    /// </summary>
    public static bool TakeHoldCity(Unit srcUnit)
    {
        return _checkUnitHasAbilityComponent(srcUnit, CHECKS_TAKEHOLD_CITY);
    }
    #endregion
    #endregion // Unit Action Checks
}
