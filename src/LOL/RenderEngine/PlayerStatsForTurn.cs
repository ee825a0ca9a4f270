/*
 * Holds one player's counters for one turn: unit count and value, units built and lost, cities,
 * money earned and spent, and damage dealt and healed. All counters start at zero and can be set
 * freely. The turn and player numbers are fixed at construction and are readable only inside the
 * class. Clone copies the fields one by one.
 */
namespace LOL.RenderEngine
{
    public class PlayerStatsForTurn
    {
        /// <summary>
        /// No range checks are made; any int, including a negative one, is stored as given.
        /// </summary>
        public int NumberOfUnits
        {
            get
            {
                return _numberOfUnits;
            }
            set
            {
                _numberOfUnits = value;
            }
        }
        public int UnitsBuilt
        {
            get
            {
                return _unitsBuilt;
            }
            set
            {
                _unitsBuilt = value;
            }
        }
        public int UnitsLost
        {
            get
            {
                return _unitsLost;
            }
            set
            {
                _unitsLost = value;
            }
        }
        public int ValueOfUnits
        {
            get
            {
                return _valueOfUnits;
            }
            set
            {
                _valueOfUnits = value;
            }
        }
        public int CitiesOwned
        {
            get
            {
                return _citiesOwned;
            }
            set
            {
                _citiesOwned = value;
            }
        }
        public int MoneyEarned
        {
            get
            {
                return _moneyEarned;
            }
            set
            {
                _moneyEarned = value;
            }
        }
        public int MoneySpent
        {
            get
            {
                return _moneySpent;
            }
            set
            {
                _moneySpent = value;
            }
        }
        public int DamageDealt
        {
            get
            {
                return _damageDealt;
            }
            set
            {
                _damageDealt = value;
            }
        }
        public int DamageHealed
        {
            get
            {
                return _damageHealed;
            }
            set
            {
                _damageHealed = value;
            }
        }
        /// <summary>
        /// This is private and read-only, so outside code learns a record's turn only from its
        /// position in PlayerStats.TurnStats, where GameStats puts the record for turn n at index
        /// n.
        /// </summary>
        private int TurnNumber
        {
            get
            {
                return _turnNumber;
            }
        }
        private int PlayerNumber
        {
            get
            {
                return _playerNumber;
            }
        }
        /// <summary>
        /// Any field added here must also be copied in Clone, which lists each field by hand;
        /// otherwise the clone keeps the default value.
        /// </summary>
        private int _numberOfUnits = 0;
        private int _unitsBuilt = 0;
        private int _unitsLost = 0;
        private int _valueOfUnits = 0;
        private int _citiesOwned = 0;
        private int _moneyEarned = 0;
        private int _moneySpent = 0;
        private int _damageDealt = 0;
        private int _damageHealed = 0;
        private int _turnNumber = 0;
        private int _playerNumber = 0;

        public PlayerStatsForTurn(int turnNumber, int playerNumber)
        {
            _turnNumber = turnNumber;
            _playerNumber = playerNumber;
            // These assignments repeat the field initializers, so a new record is all zero
            // whatever those initializers hold.
            _numberOfUnits = 0;
            _unitsBuilt = 0;
            _unitsLost = 0;
            _valueOfUnits = 0;
            _citiesOwned = 0;
            _moneyEarned = 0;
            _moneySpent = 0;
            _damageDealt = 0;
            _damageHealed = 0;
        }

        public PlayerStatsForTurn Clone()
        {
            // Every field is a plain int, so the copy is complete and shares nothing with the
            // source.
            PlayerStatsForTurn newStats = new PlayerStatsForTurn(_turnNumber, _playerNumber);
            newStats._numberOfUnits = _numberOfUnits;
            newStats._unitsBuilt = _unitsBuilt;
            newStats._unitsLost = _unitsLost;
            newStats._valueOfUnits = _valueOfUnits;
            newStats._citiesOwned = _citiesOwned;
            newStats._moneyEarned = _moneyEarned;
            newStats._moneySpent = _moneySpent;
            newStats._damageDealt = _damageDealt;
            newStats._damageHealed = _damageHealed;
            newStats._turnNumber = _turnNumber;
            newStats._playerNumber = _playerNumber;
            return newStats;
        }
    }
}
