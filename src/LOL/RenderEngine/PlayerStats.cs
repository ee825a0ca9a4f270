/*
 * Keeps one player's list of per-turn records, created with a single turn-0 entry. GameStats grows
 * the list through the TurnStats setter, which swaps in a whole new array.
 */
namespace LOL.RenderEngine
{
    public class PlayerStats
    {
        private int _playerNumber;

        public PlayerStatsForTurn[] TurnStats
        {
            get
            {
                return _playerStatsForTurn;
            }
            set
            {
                _playerStatsForTurn = value;
            }
        }
        private int PlayerNumber
        {
            get
            {
                return _playerNumber;
            }
        }
        private PlayerStatsForTurn[] _playerStatsForTurn = new PlayerStatsForTurn[0];

        public PlayerStats(int playerNumber)
        {
            _playerStatsForTurn = new PlayerStatsForTurn[1];
            _playerStatsForTurn[0] = new PlayerStatsForTurn(0, playerNumber);
        }

        public PlayerStats Clone()
        {
            PlayerStats newPlayerStats = new PlayerStats(_playerNumber);
            // Drops the turn-0 record made by the new instance's constructor and deep-copies every
            // record, so the copy shares no record with this instance.
            newPlayerStats._playerStatsForTurn = new PlayerStatsForTurn[_playerStatsForTurn.Length];
            for (int index = 0; index < _playerStatsForTurn.Length; index++)
            {
                newPlayerStats._playerStatsForTurn[index] = _playerStatsForTurn[index].Clone();
            }
            return newPlayerStats;
        }
    }
}
