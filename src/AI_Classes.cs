/*
 * Holds the AI's helper types: movement and path lookup, per-cell attack targets, the scored
 * decision base, city purchase scoring, comparers, and a permutation generator. AIMoveMap fills
 * reachability arrays from GameMap and caches path-finder results in one static table. AIAttackMap
 * records which cells a unit can act on from a given spot. BaseDecision scores an option as
 * ValueAfter − ValueBefore and stamps commits from a static counter. The three comparers sort by
 * that score, by a list's best score, or by commit order. CityDecision builds its score from
 * money, nearby units, threats, diversity and expansion needs.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using LOL;
using LOL.RenderEngine;

public partial class AI
{
    #region AIMoveMap
    /// <summary>
    /// Wraps GameMap's movement results for one unit at a time, plus path-finding toward distant
    /// cells. ComputeValidMoveMap must be called for a unit before GetFurthestPointAlongPath is
    /// used for it.
    /// </summary>
    public class AIMoveMap
    {
        /// <summary>
        /// Static, so every move map and AI instance shares it. Entries are keyed by unit type and
        /// both end cells, and AI clears the whole table after each change to the unit grid.
        /// </summary>
        private static Hashtable _pathFindCache = new Hashtable();
        private GameInProgress.GameStateStorage _gameState;
        // Shared values
        public bool[,] ValidMoveLocations;
        /// <summary>
        /// Per-cell move paths from GetFurthestPointAlongPath's point of view: a cell counts as
        /// reachable only when its entry is non-null and non-empty.
        /// </summary>
        public int[,][] MovePaths;
        /// <summary>
        /// Filled by GameMap.ComputeValidMoveMap alongside MovePaths.
        /// </summary>
        public int[,] LengthOfMovePaths;
        /// <summary>
        /// Filled by GameMap.ComputeValidMoveMap alongside MovePaths.
        /// </summary>
        public int[,] CostOfMovePaths;
        /// <summary>
        /// Built once from the grid as it stood at construction; FindUnitOptions reads each enemy's
        /// precomputed movement map from it.
        /// </summary>
        public MatrixHolder ThreatMatrix;

        /// <summary>
        /// Sets up only the threat matrix; the move arrays stay null until ComputeValidMoveMap
        /// runs.
        /// </summary>
        public AIMoveMap(GameInProgress.GameStateStorage gameState)
        {
            _gameState = gameState;
            ThreatMatrix = new MatrixHolder(
            _gameState.GameMapTerrainSquares,
            _gameState.GameMapUnits,
            _gameState.PlayersTurn);
        }
        /// <summary>
        /// Same as the other constructor, with the move map computed immediately for the given
        /// unit.
        /// </summary>
        public AIMoveMap(GameInProgress.GameStateStorage gameState, Unit actingUnit)
        {
            _gameState = gameState;
            ThreatMatrix = new MatrixHolder(
            _gameState.GameMapTerrainSquares,
            _gameState.GameMapUnits,
            _gameState.PlayersTurn);
            ComputeValidMoveMap(actingUnit);
        }

        /// <summary>
        /// Replaces the table instead of clearing it, dropping every cached path at once.
        /// </summary>
        public static void ClearPathFindCache()
        {
            _pathFindCache = new Hashtable();
        }

        /// <summary>
        /// Fills the four move arrays for the unit from its current cell. GameMap is called with
        /// intra-turn movement on. Afterwards, cells held by units of the same side become valid
        /// destinations whenever GameMap produced a non-empty path to them; FindUnitOptions decides
        /// whether such a cell can really be used.
        /// </summary>
        public void ComputeValidMoveMap(Unit actingUnit)
        {
            // Compute the map
            bool intraTurnMovement = true;
            // Output arrays are replaced, not merged, so results for the previous unit are lost.
            GameMap.ComputeValidMoveMap(
            actingUnit.XLocation, actingUnit.YLocation,
            out ValidMoveLocations, out MovePaths,
            out LengthOfMovePaths, out CostOfMovePaths,
            _gameState.GameMapUnits, _gameState.GameMapTerrainSquares,
            intraTurnMovement, false);
            // Include own-unit points
            for (int i = 0; i < 15; i++)
            {
                for (int j = 0; j < 15; j++)
                {
                    // i is the row and j the column; grids are indexed [x, y].
                    Unit __unit = _gameState.GameMapUnits[j, i];
                    int[] __path = MovePaths[j, i];
                    if (__unit != null && __unit.PlayerNum == actingUnit.PlayerNum
                        && __path != null && __path.Length > 0)
                    {
                        ValidMoveLocations[j, i] = true;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the path finder's full path from the unit to (x, y), cached under a key such as
        /// "&lt;type name&gt;:3,4:7,8". The path is searched on a movement map built from terrain
        /// for this unit, with its MaxMovement. A null result is stored as null, and that key is
        /// computed again on the next call.
        /// </summary>
        public Point[] ComputePathToDestination(Unit actingUnit, int x, int y)
        {
            string __findPathKey =
                actingUnit.UnitType.Name + ":" + 
                actingUnit.XLocation + "," + 
                actingUnit.YLocation +
                ":" + x + "," + y;
            if (_pathFindCache[__findPathKey] == null)
            {
                int[,] __stream = GameMap.CalculateStreamlinedMoveMapForUnit(
                    actingUnit, _gameState.GameMapTerrainSquares);
                _pathFindCache[__findPathKey] = new SI_PathFind(
                    __stream,
                    actingUnit.XLocation,
                    actingUnit.YLocation,
                    x, y,
                    actingUnit.MaxMovement).FullPath;
            }
            return (Point[])_pathFindCache[__findPathKey];
        }
        /// <summary>
        /// Passes −1, which skips the turn count entirely.
        /// </summary>
        public Point GetFurthestPointAlongPath(Unit actingUnit, Point[] fullPath)
        {
            int negativeTurns = -1;
            return GetFurthestPointAlongPath(actingUnit, fullPath, ref negativeTurns);
        }
        /// <summary>
        /// Returns the point farthest along the path that the unit can reach this turn, on an empty
        /// cell. A path ending at the unit's own cell returns that cell with 0 turns. When numTurns
        /// is at least 0 on entry, the whole path is also costed turn by turn. If any step is too
        /// expensive for one turn, the result is NullPoint with −1 turns. A null path gives
        /// NullPoint.
        /// </summary>
        public Point GetFurthestPointAlongPath(
            Unit actingUnit, Point[] fullPath, ref int numTurns)
        {
            if (fullPath != null)
            {
                // The last point is the destination; the backward scan starts there.
                int __furthestCheck = fullPath.Length - 1;
                Point __floorPoint = fullPath[__furthestCheck];
                if (actingUnit.XLocation == __floorPoint.X &&
                    actingUnit.YLocation == __floorPoint.Y)
                {
                    numTurns = 0;
                    return __floorPoint;
                }
                else
                {
                    // From here on, NullPoint means no reachable point on the path has been found
                    // yet.
                    __floorPoint = NullPoint;
                }
                for (int i = __furthestCheck; i >= 0; i--)
                {
                    Point __pt = fullPath[i];
                    // A point must be a valid move, have no unit on it, and have a recorded move
                    // path.
                    if (ValidMoveLocations[__pt.X, __pt.Y] &&
                        _gameState.GameMapUnits[__pt.X, __pt.Y] == null)
                    {
                        int[] __path = MovePaths[__pt.X, __pt.Y];
                        if (__path != null &&
                            __path.Length > 0)
                        {
                            __floorPoint = __pt;
                            break;
                        }
                    }
                }
                // The turn count walks the full path, not just the reachable part, so it estimates
                // how long reaching the destination takes.
                if (numTurns >= 0)
                {
                    int __turnRemainder = actingUnit.MaxMovement;
                    numTurns = 1;
                    for (int i = 0; i < fullPath.Length; i++)
                    {
                        Point __ptTurn = fullPath[i];
                        int __value = _gameState.GameMapTerrainSquares[
                                                __ptTurn.X, __ptTurn.Y].TerrainType.MovementCost;
                        // A step that costs more than the movement left starts a new turn. Example
                        // with MaxMovement 3 and step costs 1, 2, 2, 1: the remainder goes 3 → 2 →
                        // 0; the third step starts turn 2 and leaves 1, and the fourth leaves 0,
                        // so the result is 2 turns.
                        if (__value > __turnRemainder)
                        {
                            __turnRemainder = actingUnit.MaxMovement;
                            numTurns += 1;
                        }
                        __turnRemainder -= __value;
                        // Negative only when a fresh turn still cannot pay the step, meaning a
                        // single cell costs more than MaxMovement.
                        if (__turnRemainder < 0)
                        {
                            numTurns = -1;
                            break;
                        }
                    }
                    // An unwalkable path voids the point even if a reachable cell was found above.
                    if (numTurns <= 0)
                    {
                        __floorPoint = NullPoint;
                    }
                }
                return __floorPoint;
            }
            return NullPoint;
        }
    }
    #endregion
    #region AIAttackMap
    /// <summary>
    /// Holds, for one acting spot at a time, which cells the unit can act on and with which
    /// ability.
    /// </summary>
    public class AIAttackMap
    {
        private GameInProgress.GameStateStorage _gameState;
        // Shared values
        public bool[,] ValidActionLocations = new bool[15, 15];
        /// <summary>
        /// The ability to use on the unit at each cell, meaningful only where ValidActionLocations
        /// is true.
        /// </summary>
        public Ability[,] ActionAbilitiesForTarget = new Ability[15, 15];

        public AIAttackMap(GameInProgress.GameStateStorage gameState)
        {
            _gameState = gameState;
        }

        /// <summary>
        /// Refills both arrays for the unit acting from (x, y). The flag passed on says whether (x,
        /// y) is the unit's own cell. The return value is false when nothing is in range.
        /// </summary>
        public bool CalculateValidActionTargetsForUnit(Unit actingUnit, int x, int y)
        {
            return GameMap.CalculateValidActionTargetsForUnit(
                actingUnit, x, y,
                actingUnit.XLocation,
                actingUnit.YLocation,
                (actingUnit.XLocation == x && actingUnit.YLocation == y),
                ref ValidActionLocations,
                ref ActionAbilitiesForTarget,
               _gameState.GameMapUnits);
        }

        /// <summary>
        /// Looks up the target's current cell in the arrays from the last calculation; returns null
        /// for a null target or an invalid cell.
        /// </summary>
        public Ability GetActionAbilityForTarget(Unit targetUnit)
        {
            if (targetUnit == null)
            {
                return null;
            }
            int __x = targetUnit.XLocation;
            int __y = targetUnit.YLocation;
            if (ValidActionLocations[__x, __y])
            {
                return ActionAbilitiesForTarget[__x, __y];
            }
            return null;
        }
    }
    #endregion
    #region BaseDecision
    /// <summary>
    /// A base decision class used by AI to handle all action and value tracking.
    /// Must be subclassed to be useful
    /// </summary>
    public class BaseDecision
    {
        /// <summary>
        /// Cost side of the score. Value is ValueAfter − ValueBefore, and every sorter here orders
        /// by that difference.
        /// </summary>
        public int ValueBefore = 0;
        public int ValueAfter = 0;
        /// <summary>
        /// −1 while uncommitted; otherwise the order number the commit received.
        /// </summary>
        private int _commitedToAction = -1;
        /// <summary>
        /// Static, so all decisions of every kind share one sequence; AI resets it to 0 on setup.
        /// </summary>
        private static int _actionOrderID = -1;

        public BaseDecision()
        {
        }

        /// <summary>
        /// Example: ValueAfter 120 and ValueBefore 30 give 90.
        /// </summary>
        public int Value
        {
            get {return ValueAfter - ValueBefore;}
        }

        /// <summary>
        /// Base decisions produce no action text, so committing them queues nothing.
        /// </summary>
        public virtual String ActionString
        {
            get { return String.Empty; }
        }

        public int CommitedActionIndex
        {
            get { return _commitedToAction; }
        }

        /// <summary>
        /// Any assignment, whatever the value, sets the index back to −1; AllowAnotherAction uses
        /// this to reopen a decision.
        /// </summary>
        public bool IsCommitedToAction
        {
            get
            {
                if (_commitedToAction < 0)
                {
                    return false;
                }
                return true;
            }
            set { _commitedToAction = -1; }
        }

        public static int CurrentActionOrderID
        {
            get { return _actionOrderID; }
        }

        /// <summary>
        /// After a reset, the next commit receives 1.
        /// </summary>
        public static void ResetActionOrder()
        {
            _actionOrderID = 0;
        }

        /// <summary>
        /// Increments before returning, so ids start at 1 after a reset.
        /// </summary>
        public static int GetNextActionOrderID()
        {
            _actionOrderID += 1;
            return _actionOrderID;
        }

        /// <summary>
        /// Stamps the decision with the next order id; ActionOrderSort later sorts by it.
        /// </summary>
        public virtual void CommitToAction()
        {
            _commitedToAction = GetNextActionOrderID();
        }

        /// <summary>
        /// Debug text with score, commit order and action string.
        /// </summary>
        public override String ToString()
        {
            return "Value:" + Value + "; Order:" + CommitedActionIndex + "; " +
                ActionString;
        }
    }
    #endregion
    #region AI Decision Helper Classes
    /// <summary>
    /// Counts how many units of one type stand on the map. The count is kept in ValueAfter, so
    /// DecisionSort orders these by count.
    /// </summary>
    public class DiversityDecision : BaseDecision
    {
        public UnitType ThisUnitType = null;
        public DiversityDecision()
            :base()
        {
        }
        public DiversityDecision(UnitType unitType, int unitTypeCount)
            : base()
        {
            ThisUnitType = unitType;
            // The count doubles as ValueAfter.
            ValueAfter = unitTypeCount;
        }
        public int UnitTypeCount
        {
            get { return ValueAfter; }
            set { ValueAfter = value; }
        }
        /// <summary>
        /// Empty, so counting records never consume an action-order id.
        /// </summary>
        public override void CommitToAction()
        {
        }
    }
    #region CityDecision
    /// <summary>
    /// One city's possible purchase and its score. BuyUnit fills UnitToBuy and sets ValueAfter and
    /// ValueBefore. It returns false when the purchase should not be offered at all.
    /// </summary>
    public class CityDecision : BaseDecision
    {
        /// <summary>
        /// The square acted on; its cell coordinates locate both the city decision and the unit it
        /// buys.
        /// </summary>
        public TerrainSquare CityToAct;
        /// <summary>
        /// Null means no purchase; HasBuild and ActionString both check it.
        /// </summary>
        public UnitType UnitToBuy;

        private AI _ai;
        /// <summary>
        /// Copied from the AI when this decision is built. Later changes to the AI's lists do not
        /// show up here.
        /// </summary>
        private AI.UnitDecision[] _mapUnits;
        /// <summary>
        /// Copied from the AI's enemy list when this decision is built.
        /// </summary>
        private Unit[] _enemies;

        public CityDecision(TerrainSquare newCity, AI ai)
            : base()
        {
            CityToAct = newCity;
            UnitToBuy = null;
            _ai = ai;
            _mapUnits = (AI.UnitDecision[]) ai._unitDecisions.ToArray(typeof(AI.UnitDecision));
            _enemies = (Unit[])ai._enemyUnits.ToArray(typeof(Unit));
        }

        /// <summary>
        /// Read live from the AI's state rather than copied.
        /// </summary>
        private TerrainSquare[,] _mapCells
        {
            get { return _ai._gameState.GameMapTerrainSquares; }
        }

        public bool HasBuild
        {
            get { return (UnitToBuy != null); }
        }
        /// <summary>
        /// Scores buying unitPurchase here. The score starts at its cost, adds +100 for spending
        /// exactly the money left, and adds points for friendly units nearby. It then weighs enemy
        /// threats against the unit's survivability, adds diversity and expansion bonuses, and
        /// finally applies the saving and capitol rules. A false return drops the option. Either
        /// the spot is unsafe against a kill-transform threat, or a purchase that cannot be
        /// afforded is not worth saving for.
        /// </summary>
        public bool BuyUnit(UnitType unitPurchase, Player thisPlayer, UnitType[] unitTypesPossible, bool noExpansionNeeded)
        {
            UnitToBuy = unitPurchase;
            // Both parts are reset so a reused decision does not carry an old score.
            ValueAfter = 0;
            ValueBefore = 0;
            bool __noEnemiesInRange = true;
            // Add the normal intrinsic value of the buy
            ValueAfter += unitPurchase.Cost;

            // Bonus for spending exactly the money that is left
            if(thisPlayer.Money - unitPurchase.Cost == 0)
            {
                // Example: money 40 and cost 40 leave 0, so +100.
                ValueAfter += 100;
            }

            // Figure out all current unit distances from city--try to buy units that are already near
            int __cityX = CityToAct.XCellLocation;
            // Proximity uses Manhattan distance between the city and each friendly unit's current
            // cell.
            int __cityY = CityToAct.YCellLocation;
            for (int i = 0; i < _mapUnits.Length; i++)
            {
                AI.UnitDecision __thisUnitDecision = _mapUnits[i];
                int __unitX = __thisUnitDecision.ActingUnit.XLocation;
                int __unitY = __thisUnitDecision.ActingUnit.YLocation;
                // Distances 1, 2 and 3 add 4, 2 and 1; a unit on the city itself (0) or four or
                // more cells away adds nothing.
                int __distFromCity = Math.Abs(__cityX - __unitX) + Math.Abs(__cityY - __unitY);
                if (__distFromCity == 3)
                {
                    ValueAfter += 1;
                }
                else if (__distFromCity == 2)
                {
                    ValueAfter += 2;
                }
                else if (__distFromCity == 1)
                {
                    ValueAfter += 4;
                }
            }
            // Is the unit going to need a skill upgrade?
            bool needToAddSkillToUnit = false;
            // True when some StartHP component makes the unit enter play below its MaxHP; such
            // units are penalised near enemies.
            for (int j = 0; j < UnitToBuy.Abilities.Length; j++)
            {
                Ability __ability = UnitToBuy.Abilities[j];
                if (__ability.HasAbilityComponent("StartHP"))
                {
                    // The number is parsed with the game's own number format.
                    int __unitStartHP = System.Int32.Parse(__ability.GetParameterForAbilityComponent("StartHP", 1), Global.NumFormatInfo);
                    if (__unitStartHP < UnitToBuy.MaxHP)
                    {
                        needToAddSkillToUnit = true;
                        break;
                    }
                }
            }

            // Try to figure out threats
            bool unitIsLandAttacker = AI.IsAttackerUnitType(UnitToBuy, unitTypesPossible);
            // Both checks compare this type with the whole race's roster, by reference.
            bool unitIsLandDefender = AI.IsDefenderUnitType(UnitToBuy, unitTypesPossible);
            // Sum of damage from enemy attacks counted against this spot, with piercing bonuses
            // added back.
            int maxEnemyAttack = 0;
            // How many enemy attacks were counted.
            int totalSimulAttacks = 0;
            int enemyThreat = 0;
            // Grows by Cost/10 per distant enemy when the type is an attacker; applied only if the
            // spot is survivable.
            int valuableAttacker = 0;
            // Set when any enemy near the city has a TargetKillTransform ability; an unsafe spot
            // is then refused outright.
            bool killInDanger = false;
            // Caps on counted attacks: at most 4 melee (range 1) attacks, and at most 12 attacks
            // of range 1 or 2 combined, since a melee attack uses up both. Example: five melee
            // enemies count only 4, leaving 8 for range 2. Attacks with range above 2 are not
            // capped.
            int attacksLeftRange1 = 4;
            int attacksLeftRange2 = 12;
            
            for (int i = 0; i < _enemies.Length; i++)
            {
                Unit __enemyUnit = _enemies[i];
                int unitX = __enemyUnit.XLocation;
                int unitY = __enemyUnit.YLocation;
                int distFromCity = Math.Abs(__cityX - unitX) + Math.Abs(__cityY - unitY);
                bool enemyHasInRangeTarget = false;
                for (int j = 0; j < __enemyUnit.Abilities.Length; j++)
                {
                    Ability __ability = __enemyUnit.Abilities[j];
                    
                    // An enemy threatens the city if the distance is within the ability's range or
                    // within its type's MaxMovement; terrain is ignored here.
                    if (__ability.TargetsEnemies && ((distFromCity <= __ability.MaxRange) || (distFromCity <= __enemyUnit.UnitType.MaxMovement)))
                    {
                        if (!killInDanger && __ability.HasAbilityComponent("TargetKillTransform"))
                        { killInDanger = true; }

                        bool actuallyTarget = false;
                        // Only damaging action abilities add to the attack sum; other in-range
                        // abilities still mark the enemy as near.
                        if (__ability.IsActionAbility && __ability.EffectType == "Damage")
                        {
                            if (__ability.MaxRange == 1 && attacksLeftRange1 > 0)
                            {
                                actuallyTarget = true;
                                attacksLeftRange1--;
                                attacksLeftRange2--;
                            }
                            else if (__ability.MaxRange == 2 && attacksLeftRange2 > 0)
                            {
                                actuallyTarget = true;
                                attacksLeftRange2--;
                            }
                            else if (__ability.MaxRange > 2)
                            {
                                actuallyTarget = true;
                            }
                        }
                        if (actuallyTarget)
                        {
                            // Example: Skill 4 × 1.5 gives 6. Armor piercing adds the unit's armor
                            // and NoDefenseForTarget adds the terrain defense, because the safety
                            // figure below counts both.
                            maxEnemyAttack += (int)Math.Ceiling((double)__enemyUnit.Skill * (double)__ability.SkillMultiplier);
                            if (__ability.HasAbilityComponent("NoArmorForTarget"))
                            {
                                maxEnemyAttack += unitPurchase.Armor;
                            }
                            if (__ability.HasAbilityComponent("NoDefenseForTarget"))
                            {
                                maxEnemyAttack += CityToAct.TerrainType.DefenseValue;
                            }
                            totalSimulAttacks++;
                        }
                        enemyHasInRangeTarget = true;
                        // Only the first in-range enemy-targeting ability of each enemy is
                        // considered.
                        break;
                    }
                }
                if (enemyHasInRangeTarget && needToAddSkillToUnit)
                {
                    // Buying a unit that starts below full HP where an enemy can reach it costs
                    // 10.
                    ValueBefore += 10;
                }
                // Enemies within their MaxMovement of the city count as near and cancel the
                // expansion branch below.
                if (distFromCity <= __enemyUnit.UnitType.MaxMovement)
                {
                    if (!enemyHasInRangeTarget && !needToAddSkillToUnit)
                    {
                        // A near enemy with no in-range ability, when the unit starts at full HP,
                        // adds 5.
                        ValueAfter += 5;
                    }
                    else
                    {
                        // Otherwise +1 when the unit costs no more than the city's income.
                        if (!(UnitToBuy.Cost > CityToAct.TerrainType.Income))
                        {
                            ValueAfter ++;
                        }
                    }
                    if (unitIsLandDefender)
                    {
                        // Example: a defender costing 45 adds 4 for each nearby enemy.
                        enemyThreat += (UnitToBuy.Cost / 10);
                    }
                    __noEnemiesInRange = false;
                }
                else
                {
                    if (unitIsLandAttacker)
                    {
                        // Attackers earn Cost/10 for each enemy beyond reach.
                        valuableAttacker += (UnitToBuy.Cost / 10);
                    }
                    // A temporary unit of the type stands in as the attacker.
                    if(AI.PreferEnemy(new Unit(UnitToBuy), __enemyUnit))
                    {
                        ValueAfter++;
                    }
                }
            }
            // Determine unit safety
            // Safety is, defense * attacks - health - city
            int __safety = (UnitToBuy.Armor + CityToAct.TerrainType.DefenseValue) *
                totalSimulAttacks + UnitToBuy.MaxHP;
            // Safety is (armor + city defense) × attacks + MaxHP, minus the attack sum. Example:
            // armor 2 and defense 1 against 3 attacks with MaxHP 10 give 3 × 3 + 10 = 19; against
            // a sum of 15, 4 remain, so the spot is survivable.
            int __resultingDamage = __safety - maxEnemyAttack;
            // When there are at least as many attacks as the unit has HP, the spot counts as
            // unsurvivable whatever the formula gives.
            if (totalSimulAttacks >= UnitToBuy.MaxHP)
            {
                __resultingDamage = 0;
            }
            // +1000 on top, so any defensive need outweighs the small proximity bonuses.
            if (enemyThreat > 0)
            {
                // Must defend threatened spot
                enemyThreat += 1000;
            }
            // The same +1000 step for attackers.
            if (valuableAttacker > 0)
            {
                valuableAttacker += 1000;
            }
            // Add the attacker and defense values
            ValueAfter += enemyThreat; // Buy units that block all attacks and are better at defending
            // A survivable spot gets the full attacker value; otherwise it gets a tenth, unless
            // the spot is refused below.
            if (__resultingDamage > 0)
            {
                ValueAfter += valuableAttacker;
            }
            else
            {
                // Do not buy into a spot where an enemy can transform-kill the unit
                if (killInDanger)
                {
                    // Returning false removes this purchase from the options completely.
                    return false;
                }
                ValueAfter += (valuableAttacker / 10);
            }

            // Units that can act on the turn they are bought gain half their cost.
            if (unitPurchase.HasAbilityComponent("EntersPlayUnspent"))
            {
                ValueAfter += unitPurchase.Cost / 2;
            }
            #region Diversify
            // Diversify with three or more open owned cities and a survivable spot.
            bool shouldDiversify =
                _ai._openCityCount >= 3 && __resultingDamage > 0;
            // Tracks the highest unit count of any type in the roster.
            int mostOfThisUnit = 0;
            if (shouldDiversify)
            {
                // One record per possible type, starting at count 0.
                ArrayList diversityInfo = new ArrayList(unitTypesPossible.Length);
                for (int i = 0; i < unitTypesPossible.Length; i++)
                {
                    diversityInfo.Add(new DiversityDecision(unitTypesPossible[i], 0));
                }
                for (int v = 0; v < 15; v++)
                {
                    for (int h = 0; h < 15; h++)
                    {
                        // Units of every side are counted, matched to the roster by type name.
                        Unit __countUnit = _ai._gameState.GameMapUnits[h, v];
                        if (__countUnit == null)
                        {
                            continue;
                        }
                        // There is a unit on this map cell
                        for (int i = 0; i < unitTypesPossible.Length; i++)
                        {
                            UnitType typeToCompare = unitTypesPossible[i];
                            if (__countUnit.UnitType.Name == typeToCompare.Name)
                            {
                                ((DiversityDecision)diversityInfo[i]).UnitTypeCount++;
                                break;
                            }
                        }
                    }
                }
                // Ascending by count, since DecisionSort compares Value and Value equals the count
                // here.
                DecisionSort __ascendingByGreed = new DecisionSort();
                // Sort by unit type count
                diversityInfo.Sort(__ascendingByGreed);
                // Diversity is weighed only for types the player can afford now.
                if (!(UnitToBuy.Cost > thisPlayer.Money))
                {

                    int indexOfThis = -1;
                    for (int i = 0; i < diversityInfo.Count; i++)
                    {
                        DiversityDecision __compare = ((DiversityDecision)diversityInfo[i]);
                        // The first record whose type name matches the purchase.
                        if (UnitToBuy.Name == __compare.ThisUnitType.Name && indexOfThis < 0)
                        {
                            indexOfThis = i;
                        }
                        if (__compare.UnitTypeCount > mostOfThisUnit)
                        {
                            mostOfThisUnit = __compare.UnitTypeCount;
                        }
                    }
                    // Favor a unit type that is not yet on the map
                    if (indexOfThis >= 0 && mostOfThisUnit > diversityInfo.Count / 2)
                    {
                        // Example: six roster types with the most common at 4, and 4 > 6/2. If
                        // this type has no unit on the map yet, it gains 10000.
                        DiversityDecision diversityToCompare = (DiversityDecision)diversityInfo[indexOfThis];
                        if (diversityToCompare.UnitTypeCount < 1)
                        {
                            ValueAfter += 10000;
                        }
                    }
                }
            }
            #endregion
            #region Expand
            // With no enemy near the city, expansion needs set the score; otherwise the saving and
            // capitol rules apply.
            if (__noEnemiesInRange)
            {
                // There is no enemy in range of this city
                // Check to see if this unit type is the most efficient of all expansion type units

                bool isBestExpansionType = IsExpansionUnitType(UnitToBuy, unitTypesPossible, CityToAct.TerrainType.Income);
                // Count unclaimed cities
                int unclaimedCityCount = 0;
                            
                // Counts ownable squares that the city's owner neither owns nor is taking over.
                for (int v = 0; v < 15; v++)
                {
                    for (int h = 0; h < 15; h++)
                    {
                        TerrainSquare __mapCell = _mapCells[h, v];
                        if (__mapCell.TerrainType.CanBeOwned &&
                            (__mapCell.OwningPlayer != CityToAct.OwningPlayer)
                            && (__mapCell.PlayerTakingOver != CityToAct.OwningPlayer))
                        {
                            unclaimedCityCount++;
                        }
                    }
                }
                // Counts friendly units whose type is the best expansion type for this city's
                // income.
                int numberOfNeededExpansionUnits = 0;
                
                foreach (AI.UnitDecision __asExpansion in _mapUnits)
                {
                    if (AI.IsExpansionUnitType(__asExpansion.ActingUnit.UnitType,
                        unitTypesPossible,
                        CityToAct.TerrainType.Income))
                    {
                        numberOfNeededExpansionUnits++;
                    }
                }
                // Expansion is wanted while unclaimed squares are at least twice the expansion
                // units. Example: 5 unclaimed and 2 expanders give 5 ≥ 4, so expansion is wanted.
                bool __wantToExpand = (unclaimedCityCount >= (numberOfNeededExpansionUnits * 2));
                //  - Add very high value for expansion buys
                if (__wantToExpand && !noExpansionNeeded)
                {
                    if (isBestExpansionType)
                    {
                        // Example: 4 unclaimed squares add 4000 for the best expansion type.
                        ValueAfter += 1000 * unclaimedCityCount;
                    }
                }
                #region Budget
                // Only non-expansion types are checked against the budget here.
                if (!isBestExpansionType)
                {
                    // While expansion is wanted, an unaffordable non-expansion unit is dropped
                    // unless the spot is survivable. If it is kept, its cost is charged as
                    // ValueBefore.
                    if (thisPlayer.Money < unitPurchase.Cost && __wantToExpand)
                    {
                        if (!(__resultingDamage > 0))
                        {
                            return false;
                        }
                        ValueBefore += unitPurchase.Cost;
                    }
                    else
                    {
                       // The shortfall; a positive value hands the decision to the saving rule.
                       int amountToSave = unitPurchase.Cost - thisPlayer.Money;
                       if (amountToSave > 0)
                       {
                           // The saving rule's answer becomes BuyUnit's result, and its multiplier
                           // is the final score change.
                           return DecideToSaveOrNot(amountToSave, thisPlayer.Money);
                       }
                    }
                }
                #endregion
            }
            else
            {
                // With enemies near, a shortfall also goes to the saving rule first.
                int amountToSave = unitPurchase.Cost - thisPlayer.Money;
                if (amountToSave > 0)
                {
                    return DecideToSaveOrNot(amountToSave, thisPlayer.Money);
                }

                // Capitol test by name: it must end in "capitol" without being exactly "capitol".
                string __cityNameLower = CityToAct.TerrainType.Name.ToLower();
                if (!__cityNameLower.Equals("capitol")
                    && __cityNameLower.EndsWith("capitol"))
                {
                    // Load up and defend the capitol
                    ValueAfter *= 5;
                }
                else
                {
                    // Find the first capitol on the map and whether an enemy stands on it
                    Point __passToLocation = NullPoint;
                    // Set when an enemy unit stands on the capitol square found below.
                    bool __childEnemyNearby = false;
                    // Finds the first capitol square in row order and checks whether an enemy
                    // stands on it.
                    for (int v = 0; v < 15; v++)
                    {
                        for (int h = 0; h < 15; h++)
                        {
                            TerrainSquare __mapCell = _mapCells[h, v];
                            __cityNameLower = __mapCell.TerrainType.Name.ToLower();
                            if (!__cityNameLower.Equals("capitol")
                                && __cityNameLower.EndsWith("capitol"))
                            {
                                __passToLocation.X = h;
                                __passToLocation.Y = v;
                                foreach (Unit __enemy in _enemies)
                                {
                                    if (__enemy.XLocation == h && __enemy.YLocation == v)
                                    {
                                        __childEnemyNearby = true;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        // Stops the row loop once a capitol has been found.
                        if (!__passToLocation.Equals(NullPoint))
                        {
                            break;
                        }
                    }
                    // & on two bools gives the same result as &&, just without skipping the second
                    // operand.
                    if (!__passToLocation.Equals(NullPoint) &
                        __childEnemyNearby)
                    {
                        // Manhattan distance between the found capitol and this city.
                        int __distanceFromCentral = 
                            Math.Abs(__passToLocation.X - this.CityToAct.XCellLocation) +
                            Math.Abs(__passToLocation.Y - this.CityToAct.YCellLocation);
                        // A buy close enough to reach the capitol in one move triples the score;
                        // otherwise it doubles.
                        if (__distanceFromCentral <= UnitToBuy.MaxMovement)
                        {
                            ValueAfter *= 3;
                        }
                        else
                        {
                            ValueAfter *= 2;  
                        }
                    }
                }
            }
            #endregion
            return true;
        }

        /// <summary>
        /// Decides whether an unaffordable purchase is worth saving for. Income is estimated as the
        /// number of the AI's cities times this city's income. It saves only when one round of that
        /// income covers the cost and current money is at most 1.5 × income. In that case
        /// ValueAfter is multiplied by (living cost − money left afterwards). Example: 3 cities at
        /// income 10 give 30. Money 12 and cost 35 then leave 7, and the living cost is 15. Since
        /// 12 ≤ 15, ValueAfter × 8 and the result is true.
        /// </summary>
        public bool DecideToSaveOrNot(int __amountToSave, int currentMoney)
        {
            if (__amountToSave > 0)
            {
                // Determine if we can afford this unit if we wait a few turns
                // Approximate income of other cities
                int unsavedIncome = _ai._cityDecisions.Count * CityToAct.TerrainType.Income;
                int afterPurchase = currentMoney + unsavedIncome - UnitToBuy.Cost;
                // The cast truncates: income 9 gives (int)13.5 = 13.
                int livingCost = (int)(CityToAct.TerrainType.Income * 1.5f);
                if (afterPurchase >= 0 && !(currentMoney > livingCost))
                {
                    ValueAfter *= (livingCost - afterPurchase);
                    // We need to save for this special purchase
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Format "BUY:x,y|TypeName"; empty when nothing is being bought.
        /// </summary>
        public override String ActionString
        {
            get
            {
                if (UnitToBuy == null)
                {
                    return String.Empty;
                }
                StringBuilder actionString = new StringBuilder();
                actionString.AppendFormat("BUY:{0},{1}|{2}",
                    CityToAct.XCellLocation,
                    CityToAct.YCellLocation,
                    UnitToBuy.Name);
                return actionString.ToString();
            }
        }
    }
    #endregion
    #region DecisionSort
    /// <summary>
    /// Sorts ascending by Value; callers Reverse afterwards to put the best decision first.
    /// </summary>
    public class DecisionSort : IComparer
    {
        public int Compare(Object x, Object y)
        {
            BaseDecision xDecision = (BaseDecision)x;
            BaseDecision yDecision = (BaseDecision)y;
            return xDecision.Value.CompareTo(yDecision.Value);
        }
    }
    #endregion
    #region DecisionListSort
    /// <summary>
    /// Compares two arrays of decisions by their first elements' Value. Each array is already
    /// sorted best-first, so element 0 is its best option. An empty array would fail on element 0.
    /// </summary>
    public class DecisionListSort : IComparer
    {
        public int Compare(Object x, Object y)
        {
            BaseDecision[] xDecisions = (BaseDecision[])x;
            BaseDecision[] yDecisions = (BaseDecision[])y;
            BaseDecision xDecision = xDecisions[0];
            BaseDecision yDecision = yDecisions[0];

            int comparedDecisions = xDecision.Value.CompareTo(yDecision.Value);
            if(comparedDecisions == 0)
            {
                try
                {
                    // The minus sign negates the CompareTo result, since member access binds
                    // before unary minus. Example: lengths 3 and 5 give 3.CompareTo(5) = −1,
                    // negated to +1, so the shorter array sorts higher and comes first after
                    // Reverse.
                    return -xDecisions.Length.CompareTo(yDecisions.Length);//Yes, - is needed.
                }
                catch
                {
                    return 0;
                }
            }
            // Unequal values decide the order directly.
            return comparedDecisions;
        }
    }
    #endregion
    #region ActionOrderSort
    /// <summary>
    /// Sorts by commit order; uncommitted decisions (−1) come before all committed ones.
    /// </summary>
    public class ActionOrderSort : IComparer
    {
        public int Compare(Object x, Object y)
        {
            BaseDecision xDecision = (BaseDecision)x;
            BaseDecision yDecision = (BaseDecision)y;
            return xDecision.CommitedActionIndex.CompareTo(yDecision.CommitedActionIndex);
        }
    }
    #endregion
    /// <summary>
    /// Builds every permutation of N indexes; each result holds, for each index,
    /// the step (1..N) at which it was visited.
    /// </summary>
    public class Permutations
    {
        /// <summary>
        /// The number of indexes to permute.
        /// </summary>
        private int _N;
        /// <summary>
        /// Step numbers per index for the permutation being built; 0 means not yet visited.
        /// </summary>
        private int[] _Value;
        /// <summary>
        /// Collected results, one int[] per full visit order.
        /// </summary>
        public ArrayList Buffer;
        /// <summary>
        /// The current depth. Starting at −1 makes the first visit assign 0, which reads as
        /// unvisited. The top call therefore acts as a root that tries every index as step 1, not
        /// only index 0.
        /// </summary>
        private int _Level = -1;
        
        public Permutations(int numIndexes)
        {
            _N = numIndexes;
            _Value = new int[_N];
            Buffer = new ArrayList();
        }
        
        /// <summary>
        /// Returns all N! step arrays. Example for N = 3: [1,2,3], [1,3,2], [2,1,3] and three more,
        /// six in all. N below 1 gives an empty array.
        /// </summary>
        public int[][] GetPermutations()
        {
            if (_N < 1)
            {
                return new int[0][];
            }
            // Clears any leftover marks; the buffer is cleared as well, so repeated calls return
            // fresh results.
            for (int reset = 0; reset < _N; reset++)
            {
                _Value[reset] = 0;
            }
            Buffer.Clear();
            // Index 0 gets step 0 here, which leaves it free for the root's loop.
            _Visit(0);
            return (int[][])Buffer.ToArray(typeof(int[]));
        }

        /// <summary>
        /// Marks startingIndex with the next step, records a copy once all N steps are set, and
        /// otherwise recurses into each unvisited index. On the way out it restores both the depth
        /// and the mark, so sibling branches start from the same state.
        /// </summary>
        private void _Visit(int startingIndex)
        {
            // Pre-increment: the depth is raised first, then stored as this index's step.
            _Value[startingIndex] = (++_Level);
            // A full visit order is copied to the output
            if (_Level == _N)
            {
                // A copy is stored, because _Value keeps changing during the search.
                Buffer.Add(_Value.Clone());
            }
            else
            {
                // Continue with every index that has not been visited yet
                for (int i = 0; i < _N; i++)
                {
                    // Zero marks an index not yet placed in the current branch.
                    if (_Value[i] == 0)
                    {
                        _Visit(i);
                    }
                }
            }
            // Undoing both changes lets the root finish with the depth back at −1, ready for the
            // next call.
            _Level--;
            _Value[startingIndex] = 0;
        }
    }
    #endregion
}
