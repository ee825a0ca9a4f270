namespace LobbyClientTest1
{
    /// <summary>
    /// One player logged on to the lobby, as the server reports him.
    /// </summary>
    public class PlayerObject {
        #region Member variable declarations
        private int _playerID;
        private string _username;
        private int _level;
        private string _preferencesString;

        // Experience a player needs for each level above the first.
        private const int _xpPerLevel = 50;
        #endregion

        #region Property accessors
        public int PlayerID {
            get { return _playerID; }
        }

        public string Username {
            get { return _username; }
        }

        public int Level {
            get { return _level; }
        }

        public string PreferencesString {
            get { return _preferencesString; }
            set { _preferencesString = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The lobby always passes 0 as the third argument; it, the record, the experience and the
        /// registered flag are not kept, since nothing reads them from here.
        /// </summary>
        public PlayerObject(int playerID, string username, int unused, int wins, int losses, int xp, int level, bool isRegisteredUser, string preferencesString) {
            _playerID = playerID;
            _username = username;
            _level = level;
            _preferencesString = preferencesString;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Players start at level 1 and go up one level for every _xpPerLevel experience points.
        /// </summary>
        public static int GetLevelFromXP(int xp) {
            return 1 + xp / _xpPerLevel;
        }
        #endregion
    }
}
