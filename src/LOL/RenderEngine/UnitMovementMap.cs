/*
 * Computes which cells the unit at (x, y) can reach using GameMap.ComputeValidMoveMap and keeps
 * only that true/false grid; the path, move-cost and cheapest-path outputs are discarded.
 */
namespace LOL.RenderEngine
{
    public class UnitMovementMap
    {
        protected bool[,] _unitMovementMap;

        public bool this[int x, int y]
        {
            get
            {
                return _unitMovementMap[x, y];
            }
        }

        public UnitMovementMap(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits,int x, int y, bool obstructedByUnits)
        {
            int[,][] pathMap;
            int[,] moveMap;
            int[,] cheapestPathMap;
            GameMap.ComputeValidMoveMap(x, y, out _unitMovementMap, out pathMap, out moveMap,out cheapestPathMap, gameMapUnits, gameMapTerrainSquares, obstructedByUnits, false);
        }
    }
}
