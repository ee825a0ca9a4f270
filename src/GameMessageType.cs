using Microsoft.DirectX.DirectPlay;

// The fuller GameMessageType in KeyGenerator/KeyGenerator.cs is the one built; this copy stays out.
#if SHORT_GAME_MESSAGE_TYPE
/// <summary>
/// Values are written into packets as the first field, so existing members must keep their numbers.
/// </summary>
public enum GameMessageType
{
	/// <summary>
	/// Zero is reserved so that a default or unset value is never taken for a real message.
	/// </summary>
	NOT_USED = 0,
    GameAction,
    EndTurn,
    EndTurnConfirm,
    GameStarted
}
#endif

    /************************************************/

	public abstract class BaseMessage
	{
        protected GameMessageType _gameMessageType;

        protected int _sentGameMessageNumber = 0;
		protected bool _hasBeenConfirmed = false;

        public int SentGameMessageNumber
        {
            get 
            {
                return _sentGameMessageNumber;
            }
        }

        public GameMessageType GameMessageType
        {
            get 
            {
                return _gameMessageType;
            }
        }

        public void MarkMessageAsConfirmed()
        {
            _hasBeenConfirmed = true;
        }

        protected BaseMessage()
        {
        }
	    /// <summary>
	    /// Packet content does not depend on isResend, so a resend carries the same message number
	    /// as the original.
	    /// </summary>
	    public abstract NetworkPacket BuildPacketToSend(bool isResend);
	}

        /************************************************/

        public class GameActionMessage : BaseMessage
        {
            private string _key = "";
            private string _message = "";
            private string _gameStateBeforeAction = "";

		    public GameActionMessage(string key, string message, string gameStateBeforeAction)
		    {
		        // The number is taken once, at construction, so resending the same object reuses
		        // it.
		        _sentGameMessageNumber = PacketSender.GetNextPacketNumber();
                _key = key;
                _message = message;
                _gameStateBeforeAction = gameStateBeforeAction;
		        _gameMessageType = GameMessageType.GameAction;
		    }

		        public override NetworkPacket BuildPacketToSend(bool isResend)
		        {
		            NetworkPacket networkPacket = new NetworkPacket();
			        // Field order is type, number, key, message, state. The reader must read in
			        // exactly this order.
			        networkPacket.Write(GameMessageType.GameAction);
			        networkPacket.Write(_sentGameMessageNumber);
			        networkPacket.Write(_key);
			        networkPacket.Write(_message);
                    networkPacket.Write(_gameStateBeforeAction);
		            return networkPacket;
		        }
		}
/************************************************/
        public class EndTurnMessage : BaseMessage
        {
            private string _gameStateBeforeAction = "";

            public EndTurnMessage(string gameStateBeforeAction)
            {
                _sentGameMessageNumber = PacketSender.GetNextPacketNumber();
                _gameStateBeforeAction = gameStateBeforeAction;
                _gameMessageType = GameMessageType.EndTurn;
            }

            public override NetworkPacket BuildPacketToSend(bool isResend)
            {
                NetworkPacket networkPacket = new NetworkPacket();
                networkPacket.Write(GameMessageType.EndTurn);
                networkPacket.Write(_sentGameMessageNumber);
                networkPacket.Write(_gameStateBeforeAction);
                return networkPacket;
            }
        }

/************************************************/

        public class EndTurnConfirmMessage : BaseMessage
        {
            public EndTurnConfirmMessage()
            {
                _sentGameMessageNumber = PacketSender.GetNextPacketNumber();
                _gameMessageType = GameMessageType.EndTurnConfirm;
            }

            public override NetworkPacket BuildPacketToSend(bool isResend)
            {
                NetworkPacket networkPacket = new NetworkPacket();
                networkPacket.Write(GameMessageType.EndTurnConfirm);
                networkPacket.Write(_sentGameMessageNumber);
                return networkPacket;
            }
        }

        /************************************************/
        public class GameStartedMessage : BaseMessage
        {
            public GameStartedMessage()
            {
                _sentGameMessageNumber = PacketSender.GetNextPacketNumber();
                _gameMessageType = GameMessageType.GameStarted;
            }

            public override NetworkPacket BuildPacketToSend(bool isResend)
            {
                NetworkPacket networkPacket = new NetworkPacket();
                networkPacket.Write(GameMessageType.GameStarted);
                networkPacket.Write(_sentGameMessageNumber);
                return networkPacket;
            }
        }
