/*
 * Builds a board-sized grid that, for each unit of the chosen player, lists the player-0 units
 * that could move and use an ability on it. Each list is stored at the threatened unit's cell. The
 * movement map passed in decides how far each player-0 unit can reach, so the same code gives a
 * legal-moves view or an all-possible-moves view depending on which map the caller supplies. Reads
 * go through the base class indexer or the property below.
 */
using System.Collections.Generic;
using System.Collections;

namespace LOL.RenderEngine
{
    /// <summary>
    /// This class indicates who (Units) can perform what actions (ie. attack) against what units (Enemy Units).
    /// </summary>
    public class ActionsToAffectUnitMap : UnitToUnitActionMapBaseClass
    {
        public UnitToUnitActionList[,] UnitToUnitActionMap
        {
            get
            {
                return _unitToUnitActionMap;
            }
        }

        public ActionsToAffectUnitMap(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits, MultiUnitMovementMap allPlayersUnitsMovementMap, int playerToComputeFor)
        {
            // Sized to the largest map rather than the current one, so any in-map coordinate
            // indexes safely; every cell starts null.
            _unitToUnitActionMap = new UnitToUnitActionList[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
            for (int x = 0; x < GameMap.NumMaxCellsInAnyMapX; x++)
            {
                for (int y = 0; y < GameMap.NumMaxCellsInAnyMapY; y++)
                {
                    _unitToUnitActionMap[x, y] = null;
                }
            }
            Unit[] playerUnitList = GameMap.GetUnitListForPlayer(gameMapUnits, playerToComputeFor);
            Unit[] neutralUnitList = GameMap.GetUnitListForPlayer(gameMapUnits, 0);
            for (int index = 0; index < playerUnitList.Length; index++)
            {
                Queue enemyUnitQueue = new Queue();
                for (int enemyIndex = 0; enemyIndex < neutralUnitList.Length; enemyIndex++)
                {
                    // Arguments run acting unit first, then target. The player-0 unit is the
                    // actor, and its own movement map is looked up by its cell, so the map must
                    // hold an entry there.
                    Ability[] abilityCanTarget = GameInProgress.CanUnitMoveAndTargetUnit(neutralUnitList[enemyIndex], playerUnitList[index], allPlayersUnitsMovementMap[neutralUnitList[enemyIndex].XLocation, neutralUnitList[enemyIndex].YLocation]);
                    if (abilityCanTarget.Length > 0)
                    {
                        // Only the first returned ability is kept, and the stored order is target,
                        // then actor.
                        enemyUnitQueue.Enqueue(new UnitToUnitActionInformation(playerUnitList[index], neutralUnitList[enemyIndex], abilityCanTarget[0]));
                    }
                }

                int numEnemyUnits = enemyUnitQueue.Count;
                // A unit that nothing can reach leaves its cell null rather than holding an empty
                // list.
                if (numEnemyUnits > 0)
                {
                    UnitToUnitActionInformation[] enemyUnitsToHit = new UnitToUnitActionInformation[numEnemyUnits];
                    for (int enemyIndex = 0; enemyIndex < numEnemyUnits; enemyIndex++)
                    {
                        enemyUnitsToHit[enemyIndex] = (UnitToUnitActionInformation)enemyUnitQueue.Dequeue();
                    }

                    // We are done setting up unit - we can now set it within our actions to unit matrix.
                    UnitToUnitActionList unitToUnitActionList = new UnitToUnitActionList(enemyUnitsToHit);
                    _unitToUnitActionMap[playerUnitList[index].XLocation, playerUnitList[index].YLocation] = unitToUnitActionList;
                }
            }
        }
    }
}
