/*
 * Generates and checks registration keys. GenerateKey hashes an integer index joined to a seed
 * string with MD5 and maps each of the 16 hash bytes onto a 26-character alphabet. DecryptKey
 * recovers the index by regenerating keys across the valid range until one matches. All settings
 * are static fields shared by every Encode instance, and a constructor must run first because it
 * computes the range end and fills the alphabet. The rest of the file declares enums for mouse
 * input, game and lobby messages, game and connection states and client roles, plus a scrolling
 * interface.
 */
using System.Security.Cryptography;

namespace KeyGenerator
{
	public class Encode
	{
		/// <summary>
		/// _endingIndex is static, so the first instance computes the range end while it is still 0
		/// and later instances keep it. The seed and alphabet are reassigned on every construction.
		/// GenerateKey reads AcceptableCharacters, which stays null until this constructor runs.
		/// </summary>
		public Encode()
		{
			if (_endingIndex == 0)
			{
				_endingIndex = _getLastIndex();
			}
			char[] pass = "PASSWORD_SEED_PLACEHOLDER".ToCharArray();
			_passwordSeed = pass.ToString();
			AcceptableCharacters = (new char[] {
				'A',
				'C',
				'D',
				'E',
				'F',
				'H',
				'J',
				'K',
				'L',
				'M',
				'N',
				'P',
				'Q',
				'R',
				'S',
				'T',
				'U',
				'V',
				'W',
				'X',
				'Y',
				'3',
				'4',
				'5',
				'7',
				'9'});
		}

		/// <summary>
		/// With the current settings this gives (1 - 1) + 100000 * ((1 + 1) / 2) = 100000, so valid
		/// indexes run from 1 to 100000. The average of the two increments uses integer division. A
		/// maximum of 1 or less leaves only the start index.
		/// </summary>
		private int _getLastIndex()
		{
			int endIndex = _startingIndex;
			if (_maxNumberOfValidIndexes > 1)
			{
				endIndex = (_startingIndex - _validIndexIncrement1) + 
					_maxNumberOfValidIndexes * ((_validIndexIncrement1 + _validIndexIncrement2)/2);

			}				
			return endIndex;
		}

		private byte[] _makeBuffer(int index)
		{
			// Each char is cast to a byte, which keeps only its low 8 bits. For index 42 the
			// hashed bytes are "42", then the ":" delimiter, then the seed.
			char[] charString = (index.ToString() + _bufferDelimiter + _passwordSeed).ToCharArray();
			byte[] buffer = new byte[charString.Length];
			for (int i = 0; i < charString.Length; i++)
				buffer[i] = (byte)charString[i];
			return buffer;
		}

		private bool _isValidIndex(int index)
		{
			// Both ends of the range are inclusive.
			if ((index < _startingIndex) || (index > _endingIndex))
				return false;
			return true;
		}

		public string GenerateKey(int index)
		{
			// An out-of-range index returns this empty string instead of throwing.
			string returnString = "";
			if (_isValidIndex(index))
			{
				using(MD5 md5hash = MD5.Create())
				{
					byte[] hash = md5hash.ComputeHash(_makeBuffer(index));
					int sizeOfAlphabet = AcceptableCharacters.Length;
					//now transform hash bytes with ALPHABET into 16 chars
					for (int i = 0; i < hash.Length; i++)
					{
						//modulo cycle and no infinite loops ie. NaN
						int hashForI = ((hash[i]+1) % sizeOfAlphabet);
						// The +1 shifts the mapping. For example, byte 0 gives index 1 ('C'), byte
						// 25 gives 0 ('A'), and byte 255 gives 256 % 26 = 22 ('4').
						returnString += AcceptableCharacters[hashForI];
					}
				}
			}
			return returnString;
		}

		/// <summary>
		/// A result of 0 means the key is missing or unmatched; it cannot be confused with a real
		/// index because the range starts at 1.
		/// </summary>
		public int DecryptKey(string key)
		{
			if (key == null || key.Length == 0)
				return 0;
			bool toggle = false;
			// An unknown key costs one MD5 per candidate, which is 100000 with the current
			// settings. Steps alternate between the two increments and start with the second one,
			// because toggle begins false.
			for (int i = _startingIndex; i <= _endingIndex; )
			{
				string hashForI = GenerateKey(i);
				if (hashForI != null && hashForI.Length != 0 && hashForI == key)
				{
					return i;	//if found returns index
				}
				if (toggle)
					i += _validIndexIncrement1;
				else
					i += _validIndexIncrement2;
				toggle = !toggle;
			}
			return 0;
 
		}
		//privates
		static string _passwordSeed = "";
		static string _bufferDelimiter = ":";
		static int _validIndexIncrement1 = 1;
		static int _validIndexIncrement2 = 1;
		static int _maxNumberOfValidIndexes = 100000;
		/// <summary>
		/// Static initializers run in textual order, so this reads increment1 after it has been set
		/// to 1.
		/// </summary>
		static int _startingIndex = _validIndexIncrement1;	//defined as 1
		static int _endingIndex = 0;						//defined as maxkeys

		//the set of chars that the key is reduced into
		//NOTE: changing this alphabet changes every generated key
		public static char[] AcceptableCharacters = null;
	}
}
/// <summary>
/// Corresponds to bytes read by mouse
/// </summary>
public enum DIMouseButtons
{
    Left = 0,
    Right,
    Wheel
}
public enum DIMouseClicked
{
    False = 0
}
//mouse wheel directions
public enum DIMouseWheelDirections
{
    Up = 0,
    Down,
    Idle
}
#region LolMessages

/// <summary>
/// Members take implicit values counting up from 0, so inserting or reordering one renumbers every
/// member after it.
/// </summary>
public enum GameMessageType 
{
    // system
    Login,
    Logout,
    LoginSuccess,
    InvalidPassword,
    InvalidUser,
    UserNotValidated,
    LoggedInAlready,
    OutdatedVersion,
    GameDoesNotExist,
    InvalidPlayerRole,

    // gameplay
    BeginGame,
    GameStarted,
    SendStateString,
    GameAction,
    EndTurn,
    EndTurnConfirm,
    PlayerLoggedOff,
    GameOver,
    Rematch,
    MessageConfirmation,
    DisconnectThisUser,

    // reconnection
    PlayerReconnection,
    PlayerReconnectFailed,
    CaughtUpOnResentPackets,
    CaughtUpConfirm,
    LastRecievedMessage,

    // in-game player list
    InGamePlayerListLogin,
    CurrentInGamePlayerList
};

#endregion


public enum GameOverType
{
	Victory,
	Error,
	SetupCancel,
	ConnectionTimeout,
	None
}

public enum GameState
{
	GameSetup,
	GameInProgress,
	GameOver
}

public enum ClientRole
{
	None, 
	Challenger,
	Challengee,
	Observer,
	CPU
}

public enum LobbyLoginScreenResults
{
	None,
	ExitToMainMenu,
	LoginToLobbyServer,
	ExitApplication
}

public enum ServerConnectResult
{
	ConnectionComplete,
	LoginComplete, 
	ConnectionCanceled, 
	CouldNotFindServer, 
	ConnectionTimedOut, 
	ConnectionDenied, 
	InvalidPassword, 
	InvalidUser, 
	UserNotValidated, 
	LoggedInAlready,
    ExitApplication,	// for when we're exiting the game during the connect results screen 
    IncompatableVersion, //for when the client is an obsolete version
	GameDoesNotExist,
	InvalidPlayerRole, 
	GameAlreadyOver,
	None
}

public interface IVertScrollable
{
    void UpdateSelectedItem(int newSelectedItem);
    void ScrollUpOneItem();
    void ScrollDownOneItem();
}
namespace LobbyClientTest1
{
	/// <summary>
	/// Used to identify each individual message type
	/// </summary>
	public enum LobbyMessageType 
	{
		Login, Logout, LoginSuccess, InvalidPassword, InvalidUser, UserNotValidated, LoggedInAlready, OutdatedVersion,
		MessageToAll, MessageToUser, MessageToUserFailed, ReceiveMessageToAll, ReceiveMessageToUser,
		ChallengePlayerToGame, ChallengeAlreadyIssuedToPlayer, ChallengeTargetAlreadyChallenging, ChallengeDenied,
		ChallengeAccepted, ChallengeCancelled, ChallengeTargetNotLoggedIn, ChallengeTimedOut,
		UserLogon, UserLogoff, PlayerPreferences, CurrentUserList, ServerKick, AuthenticatedOnly, SystemMessage,
		MismatchedModChecksum, CurrentInGamePlayerList
	}
}
