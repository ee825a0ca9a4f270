namespace LOL.RenderEngine
{
    /// <summary>
    /// This class will be used to hold matrices that are used many times during the course of
    /// logic computations done during game play.
    /// </summary>
    public class MatrixHolder
    {
        /// <summary>
        /// Built with units blocking movement and covering every player, so each unit's cell has an
        /// entry.
        /// </summary>
        public MultiUnitMovementMap AllUnitsLegalMovementMap
        {
            get
            {
                return _allUnitsLegalMovementMap;
            }
        }
        private MultiUnitMovementMap _allUnitsLegalMovementMap = null;

        /// <summary>
        /// Same as the legal map, but units do not obstruct, so it shows reach on an otherwise
        /// empty board.
        /// </summary>
        public MultiUnitMovementMap AllUnitsPossibleMovementMap
        {
            get
            {
                return _allUnitsPossibleMovementMap;
            }
        }
        private MultiUnitMovementMap _allUnitsPossibleMovementMap = null;
        
        // Matrices that are useful to the computer.
        private ActionsToAffectUnitMap ActionsToAffectUnitByOnlyLegalMoves
        {
            get
            {
                return _actionsToAffectUnitByOnlyLegalMoves;
            }
        }
        private ActionsToAffectUnitMap _actionsToAffectUnitByOnlyLegalMoves = null;

        public ActionsToAffectUnitMap ActionsToAffectUnitByAllPossibleMoves
        {
            get
            {
                return _actionsToAffectUnitByAllPossibleMoves;
            }
        }
        private ActionsToAffectUnitMap _actionsToAffectUnitByAllPossibleMoves = null;

        private ActionsThatUnitCanCommitMap ActionsThatUnitCanCommitByOnlyLegalMoves
        {
            get
            {
                return _actionsThatUnitCanCommitByOnlyLegalMoves;
            }
        }
        private ActionsThatUnitCanCommitMap _actionsThatUnitCanCommitByOnlyLegalMoves = null;

        /// <summary>
        /// Instantiate all matrices for this turn.
        /// </summary>
        public MatrixHolder(TerrainSquare[,] gameMapTerrainSquares, Unit[,] gameMapUnits,int playerToComputeFor)
        {
            // Player 0 builds movement for every unit. The action maps below look up both sides'
            // units in these maps, so narrowing this would leave null entries.
            _allUnitsLegalMovementMap           = new MultiUnitMovementMap(gameMapTerrainSquares, gameMapUnits,true,0);
            _allUnitsPossibleMovementMap        = new MultiUnitMovementMap(gameMapTerrainSquares, gameMapUnits, false,0);
            
            // These must come after the movement maps, which they take as input.
            _actionsToAffectUnitByOnlyLegalMoves        = new ActionsToAffectUnitMap(gameMapTerrainSquares, gameMapUnits, _allUnitsLegalMovementMap,playerToComputeFor);
            _actionsToAffectUnitByAllPossibleMoves = new ActionsToAffectUnitMap(gameMapTerrainSquares, gameMapUnits, _allUnitsPossibleMovementMap,playerToComputeFor);
            _actionsThatUnitCanCommitByOnlyLegalMoves   = new ActionsThatUnitCanCommitMap(gameMapTerrainSquares, gameMapUnits, _allUnitsLegalMovementMap,playerToComputeFor);

            // Need to sleep so the queue won't still be in the "alive" state after all of the UnitMovementMatrix instantiations
            System.Threading.Thread.Sleep(1);
        }
    }
}
