using System.Collections;


namespace LobbyClientTest1
{
    /// <summary>
    /// This object holds all the player objects in the game.
    /// </summary>
    public class PlayerList {
        #region Member variable declarations
        private System.Collections.Hashtable _playerList;
        #endregion

        #region Property accessors
        public System.Collections.Hashtable Players {
            get { return _playerList; }
            set { _playerList = value; }
        }
        #endregion

        #region Constructors
        public PlayerList() {
            _playerList = new System.Collections.Hashtable();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Does any user in the game have the specified player ID?
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public bool PlayerIDExists(int playerID)
        {
            PlayerObject po;
            foreach (string key in _playerList.Keys)
            {
                // Keys are cast to string, so a non-string key throws InvalidCastException.
                po = (PlayerObject)Players[key];
                if (po.PlayerID == playerID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// If a player exists with the specified player ID, I want
        /// to know his player object.
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public PlayerObject GetPlayerByID(int playerID)
        {
            string username = "";
            PlayerObject po;
            foreach (string key in _playerList.Keys)
            {
                po = (PlayerObject)Players[key];
                if (po.PlayerID == playerID)
                    username = po.Username;
            }
            // When no player matches, username stays "" and the lookup returns whatever is stored
            // under that key, normally null.
            po = (PlayerObject)Players[username];
            return po;
        }
        #endregion
    }
}
