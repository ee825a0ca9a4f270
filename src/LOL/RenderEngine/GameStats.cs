/*
 * Tracks per-turn statistics for two players plus a turn counter. AddTurnToPlayerStats appends a
 * fresh zeroed record for each player and advances the count, and Clone makes an independent deep
 * copy.
 */
namespace LOL.RenderEngine
{
    public class GameStats
    {
        private PlayerStats[] _playerStats;
        private int _numTurns;

        public PlayerStats[] PlayerStats
        {
            get
            {
                return _playerStats;
            }
        }

        public int NumTurns
        {
            get
            {
                return _numTurns;
            }
            set
            {
                _numTurns = value;
            }
        }

        private GameOverInfo _gameOverInfo = null;

        public GameStats()
        {
            // Three slots let players be indexed by their numbers 1 and 2; slot 0 stays null.
            _playerStats = new PlayerStats[3];
            for (int index = 1; index <= 2; index++)
            {
                _playerStats[index] = new PlayerStats(index);
            }
            _numTurns = 0;
        }

        public GameStats Clone()
        {
            GameStats newGameStats = new GameStats();
            for (int index = 1; index <= 2; index++)
            {
                // Replaces the fresh records made by the new instance's constructor with deep
                // copies, so edits to the clone don't reach this instance.
                newGameStats._playerStats[index] = _playerStats[index].Clone();
            }
            newGameStats._numTurns = _numTurns;
            return newGameStats;
        }

        public void AddTurnToPlayerStats()
        {
            PlayerStatsForTurn[] newPlayerStatsArray;
            for (int index = 1; index <= 2; index++)
            {
                // Grows by one per call. After construction each player has one record (turn 0)
                // and _numTurns is 0; the first call adds a turn-1 record and sets _numTurns to 1.
                newPlayerStatsArray = new PlayerStatsForTurn[_playerStats[index].TurnStats.Length + 1];
                for (int innerIndex = 0; innerIndex < _playerStats[index].TurnStats.Length; innerIndex++)
                {
                    newPlayerStatsArray[innerIndex] = _playerStats[index].TurnStats[innerIndex];
                }
                newPlayerStatsArray[_playerStats[index].TurnStats.Length] = new PlayerStatsForTurn(_playerStats[index].TurnStats.Length,index);
                _playerStats[index].TurnStats = newPlayerStatsArray;
            }
            _numTurns++;
        }
    }
}
