/*
 * Holds one reachability map per occupied cell, so a unit's reach is found by indexing with its
 * own coordinates. Cells without a matching unit hold null, and the indexer returns that null.
 */
namespace LOL.RenderEngine
{
    public class MultiUnitMovementMap
    {
        protected UnitMovementMap[,] _allUnitsLegalMovementMap;

        public UnitMovementMap this[int x, int y]
        {
            get
            {
                return _allUnitsLegalMovementMap[x, y];
            }
        }

        /// <param name="playerToComputeFor">Set to 0 to get all players.</param>
        public MultiUnitMovementMap(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits, bool obstructedByUnits, int playerToComputeFor)
        {
            // Sized to the largest map, so gameMapUnits and gameMapTerrainSquares must be at least
            // this large in both dimensions.
            _allUnitsLegalMovementMap = new UnitMovementMap[GameMap.NumMaxCellsInAnyMapX, GameMap.NumMaxCellsInAnyMapY];
            for (int curX = 0; curX < GameMap.NumMaxCellsInAnyMapX; curX++)
            {
                for (int curY = 0; curY < GameMap.NumMaxCellsInAnyMapY; curY++)
                {
                    if (gameMapUnits[curX, curY] != null && (playerToComputeFor == 0 || gameMapUnits[curX, curY].PlayerNum == playerToComputeFor))
                    {
                        // obstructedByUnits is passed straight through, so one instance computes
                        // every unit's map with the same blocking rule.
                        _allUnitsLegalMovementMap[curX, curY] = new UnitMovementMap(gameMapTerrainSquares, gameMapUnits, curX, curY, obstructedByUnits);
                    }
                    else
                    {
                        _allUnitsLegalMovementMap[curX, curY] = null;
                    }
                }
            }
        }

    }
}
