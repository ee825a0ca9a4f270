using System.Collections.Generic;
using System.Collections;

namespace LOL.RenderEngine
{
    /// <summary>
    /// This class indicates what the units (our side) can hit.
    /// </summary>
    public class ActionsThatUnitCanCommitMap : UnitToUnitActionMapBaseClass
    {
        
        /// <summary>
        /// Mirror of ActionsToAffectUnitMap: the entry at each of our units' cells lists the units
        /// it can reach and hit, with our unit as the actor.
        /// </summary>
        public ActionsThatUnitCanCommitMap(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits, MultiUnitMovementMap allPlayersUnitsMovementMap,int playerToComputeFor)
        {
            _unitToUnitActionMap = new UnitToUnitActionList[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
            for (int x = 0; x < GameMap.NumMaxCellsInAnyMapX; x++)
            {
                for (int y = 0; y < GameMap.NumMaxCellsInAnyMapY; y++)
                {
                    _unitToUnitActionMap[x, y] = null;
                }
            }
            // Now we will iterate once for every one of our units - for each of our units, we will figure out what we can hit, and list it out.
            Unit[] ourUnitList   = GameMap.GetUnitListForPlayer(gameMapUnits, playerToComputeFor);
            Unit[] enemyUnitList = GameMap.GetUnitListForPlayer(gameMapUnits, 0);
            for (int index = 0; index < ourUnitList.Length; index++)
            {
                Queue enemyUnitQueue = new Queue();
                for (int enemyIndex = 0; enemyIndex < enemyUnitList.Length; enemyIndex++)
                {
                    // Our unit's own movement map decides reach, so the map passed in must hold an
                    // entry for every unit of playerToComputeFor.
                    Ability[] abilityCanTarget = GameInProgress.CanUnitMoveAndTargetUnit(ourUnitList[index], enemyUnitList[enemyIndex], allPlayersUnitsMovementMap[ourUnitList[index].XLocation, ourUnitList[index].YLocation]);
                    if (abilityCanTarget.Length > 0)
                    {
                        // The constructor takes the target first, so the other unit goes first
                        // here.
                        enemyUnitQueue.Enqueue(new UnitToUnitActionInformation(enemyUnitList[enemyIndex], ourUnitList[index], abilityCanTarget[0]));
                    }
                }

                // Units that can hit nothing keep a null cell, so callers must null-check before
                // reading ActionCount.
                int numEnemyUnits = enemyUnitQueue.Count;
                if (numEnemyUnits > 0)
                {
                    UnitToUnitActionInformation[] enemyUnitsToHit = new UnitToUnitActionInformation[numEnemyUnits];
                    for (int enemyIndex = 0; enemyIndex < numEnemyUnits; enemyIndex++)
                    {
                        enemyUnitsToHit[enemyIndex] = (UnitToUnitActionInformation)enemyUnitQueue.Dequeue();
                    }
                    
                    // We are done setting up unit - we can now set it within our actions to unit matrix.
                    UnitToUnitActionList unitToUnitActionList = new UnitToUnitActionList(enemyUnitsToHit);
                    _unitToUnitActionMap[ourUnitList[index].XLocation, ourUnitList[index].YLocation] = unitToUnitActionList;
                }
            }
        }
    }
}
