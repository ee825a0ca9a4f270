/*
 * Keeps one shared, static outgoing channel to the other game client, built on DirectPlay, that
 * sends numbered messages one at a time and waits for each to be acknowledged before sending the
 * next. The Queue methods record every message in a history keyed by its number and put it on a
 * send queue. ProcessSendQueue is polled and sends at most one message per call;
 * HandleMessageConfirmation clears the wait. During catch-up, messages are resent from the history
 * instead of the queue, and a CaughtUp / CaughtUpConfirm exchange ends it. InitializePacketSender
 * must run before anything else, because the history and queue start out null.
 */
using System.Collections.Generic;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectPlay;
using LOL;

public class PacketSender 
{
    /// <summary>
    /// DirectPlay client that every send in this class goes through.
    /// </summary>
    static Client _gameClient;
    /// <summary>
    /// Every queued message, keyed by its number as a string, whether or not it was enqueued;
    /// nothing here removes entries, so catch-up resends and confirmation lookups can reach any
    /// message since the last InitializePacketSender.
    /// </summary>
    static Hashtable _packetHistory;
    /// <summary>
    /// Messages waiting for their first send; filled only while not in sender catch-up and not
    /// disconnected.
    /// </summary>
    static Queue _packetSendQueue;

    static int _sentMessageCounter;
    /// <summary>
    /// Gate for the stop-and-wait scheme: while true, ProcessSendQueue sends nothing in either
    /// mode.
    /// </summary>
    static bool _isWaitingOnConfirmation;
    static int _isWaitingOnNumber;
    /// <summary>
    /// Last number passed to SendMessageConfirmation, reported by SendLastReceivedMessage; 0 until
    /// something is confirmed.
    /// </summary>
    static int _lastReceivedMessage;

    static bool _isInCatchUpModeReciever;
    static bool _isInCatchUpModeSender;
    /// <summary>
    /// Number of the last message resent in catch-up; starts at the number given to StartCatchup
    /// and is pre-incremented before each resend.
    /// </summary>
    static int _catchupPacketSendingNum;
    
    // diconnect when lost packet
    static bool _isDisconnected;

    /// <summary>
    /// Highest confirmed number as last assigned by HandleMessageConfirmation; ProcessSendQueue
    /// drops queued messages at or below it.
    /// </summary>
    static int _lastConfirmedMessageSent;

    public static Client GameClient { get { return _gameClient; } set { _gameClient = value; } }
    public static bool IsInCatchUpModeReciever { get { return _isInCatchUpModeReciever; } set { _isInCatchUpModeReciever = value; } }
    public static bool IsInCatchUpModeSender { get { return _isInCatchUpModeSender; } set { _isInCatchUpModeSender = value; } }

    public static bool IsWaitingOnConfirmation { get { return _isWaitingOnConfirmation; } set { _isWaitingOnConfirmation = value; } }
    public static int LastReceivedMessage { get { return _lastReceivedMessage; } }
    public static int SentMessageCounter { get { return _sentMessageCounter; } }

    // diconnect when lost packet
    public static bool IsDisconnected { get { return _isDisconnected; } set { _isDisconnected = value; } }

    /// <summary>
    /// Resets all state and gives a fresh history, so message numbers can start over without
    /// duplicate-key errors in the history.
    /// </summary>
    public static void InitializePacketSender(Client gameClient)
    {
        _gameClient = gameClient;
        _packetHistory = new Hashtable();
        _packetSendQueue = new Queue();

        _sentMessageCounter = 0;
        _isWaitingOnConfirmation = false;
        _isWaitingOnNumber = 0;
        _lastReceivedMessage = 0;
        _isInCatchUpModeReciever = false;
        _isInCatchUpModeSender = false;
        _catchupPacketSendingNum = 0;

        // diconnect when lost packet
        _isDisconnected = false;

        _lastConfirmedMessageSent = 0;
    }



    /// <summary>
    /// Pre-increments, so the first number after init is 1, and 0 can mean nothing sent or
    /// received.
    /// </summary>
    public static int GetNextPacketNumber()
    {
        _sentMessageCounter++;
        return _sentMessageCounter;
    }

    public static void QueueGameActionMessage(string key, string message, string gameStateBeforeAction)
    {
        // Only a CRC32 of the pre-action state, written as decimal text, goes into the message,
        // not the state itself.
        uint gamestateInt = Global.ChecksumGenerator.GetCrc32(gameStateBeforeAction);
        string gamestate = gamestateInt.ToString();
        GameActionMessage gameActionMessage = new GameActionMessage(key, message, gamestate);

        
        // Hashtable.Add throws if this number is already in the history. The entry is added even
        // when the message is not enqueued, so a later catch-up can still resend it.
        _packetHistory.Add(gameActionMessage.SentGameMessageNumber.ToString(), gameActionMessage);
        
        // During sender catch-up or after a disconnect, the message is only kept in history; it
        // reaches the peer only if a catch-up walks past its number.
        if (!_isInCatchUpModeSender && !IsDisconnected)
        {
            _packetSendQueue.Enqueue(gameActionMessage);
        }

        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***QUEUED -- INGAME #" + gameActionMessage.SentGameMessageNumber + ": GameAction:" + message);

    }

    /// <summary>
    /// Same record-then-maybe-enqueue pattern as QueueGameActionMessage, with no action payload.
    /// </summary>
    public static void QueueEndTurnMessage(string gameStateBeforeAction)
    {
        uint gamestateInt = Global.ChecksumGenerator.GetCrc32(gameStateBeforeAction);
        string gamestate = gamestateInt.ToString();

        EndTurnMessage endTurnMessage = new EndTurnMessage(gamestate);
        
        _packetHistory.Add(endTurnMessage.SentGameMessageNumber.ToString(), endTurnMessage);

        if (!_isInCatchUpModeSender && !IsDisconnected)
        {
            _packetSendQueue.Enqueue(endTurnMessage);
        }

        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***QUEUED -- INGAME #" + endTurnMessage.SentGameMessageNumber + ": EndTurn");

    }

    /// <summary>
    /// Unlike the game-action and end-turn messages, carries no game-state checksum.
    /// </summary>
    public static void QueueEndTurnConfirmMessage()
    {
        EndTurnConfirmMessage endTurnConfirmMessage = new EndTurnConfirmMessage();

        _packetHistory.Add(endTurnConfirmMessage.SentGameMessageNumber.ToString(), endTurnConfirmMessage);

        if (!_isInCatchUpModeSender && !IsDisconnected)
        {
            _packetSendQueue.Enqueue(endTurnConfirmMessage);
        }
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***QUEUED -- INGAME #" + endTurnConfirmMessage.SentGameMessageNumber + ": EndTurnConfirm");
    }

    public static void QueueGameStartedMessage()
    {
        GameStartedMessage gameStartedMessage = new GameStartedMessage();

        _packetHistory.Add(gameStartedMessage.SentGameMessageNumber.ToString(), gameStartedMessage);

        if (!_isInCatchUpModeSender && !IsDisconnected)
        {
            _packetSendQueue.Enqueue(gameStartedMessage);
        }
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***QUEUED -- INGAME #" + gameStartedMessage.SentGameMessageNumber + ": GameStarted");
    }
    

    /// <summary>
    /// Switches sending to history replay starting after the given number; e.g. with
    /// SentMessageCounter 5 and lastRecievedMessage 3, later polls resend 4, then 5. Clearing the
    /// wait flag lets the first resend go out on the next poll.
    /// </summary>
    public static void StartCatchup(int lastRecievedMessage)
    {
        _catchupPacketSendingNum = lastRecievedMessage;
        _isWaitingOnConfirmation = false;
        _isInCatchUpModeSender = true;
        EchoDevSystemMessageToChat("Starting Catchup:  (lastRecievedMessage=" + lastRecievedMessage + ")");
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***Starting Catchup:  (lastRecievedMessage=" + lastRecievedMessage + ")");
    }

    public static void ProcessSendQueue()
    {
        // Outside an internet game, and while the current game reports a disconnect, the queue is
        // left untouched.
        if (!InternetGameSettings.InInternetGame)
        {
            return;
        }
        // diconnect when lost packet
        if (GameInProgress.ThisGame != null)
        {
            if (GameInProgress.ThisGame.IsDisconnected == true)
            {
                return;
            }
        }

        // In catch-up the queue is ignored, and one history message is replayed per poll once the
        // previous one is confirmed.
        if (_isInCatchUpModeSender)
        {
            if (!_isWaitingOnConfirmation)
            {
                ResendNextPacketForCatchup();
            }
        }
        else
        {
            if (_packetSendQueue.Count > 0 && !_isWaitingOnConfirmation)
            {
                BaseMessage nextMsg = (BaseMessage) _packetSendQueue.Dequeue();
                NetworkPacket packet = nextMsg.BuildPacketToSend(false);
                // Skips numbers that are already confirmed, e.g. messages queued before a catch-up
                // that replayed them. The wait flag stays clear, so the next poll moves on at
                // once.
                if (nextMsg.SentGameMessageNumber > _lastConfirmedMessageSent)
                {

                    // Set before the send, so even a send that throws leaves this client waiting
                    // on a confirmation.
                    _isWaitingOnConfirmation = true;

                    try
                    {
                        GameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);

                        EchoDevSystemMessageToChat("Sent Message (#" + nextMsg.SentGameMessageNumber + ")");
                        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT -- INGAME  #" + nextMsg.SentGameMessageNumber + ": " + nextMsg.GameMessageType);
                    }
                    catch
                    {
                        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***FAILED TO SEND -- INGAME  #" + nextMsg.SentGameMessageNumber + ": " + nextMsg.GameMessageType);
                    }
                }
                else
                {
                    InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***WARNING:  Tried to resend packet #" + nextMsg.SentGameMessageNumber + ".  We're skipping this and not sending it.");
                }

                // Disposed on both branches, since BuildPacketToSend created the packet whether or
                // not it was sent.
                packet.Dispose();
            }
        }
    }


    /// <summary>
    /// Moves to the next number and replays it from history, marked with true where normal sends
    /// use false; sets the wait flag so the next resend waits for this one's confirmation.
    /// </summary>
    public static void ResendNextPacketForCatchup()
    {
        _catchupPacketSendingNum++;
        _isWaitingOnConfirmation = true;
        BaseMessage msg = (BaseMessage)_packetHistory[_catchupPacketSendingNum.ToString()];
        // A gap in the history is treated as the end of the replay: the number has run past what
        // was recorded, so the peer is told it is caught up.
        if (msg == null)
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***CATCHUP -- No message #" + _catchupPacketSendingNum + " in history to resend.");
            SendCaughtUpMessage();
            return;
        }
        NetworkPacket packet = msg.BuildPacketToSend(true);
        try
        {
            GameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.");
        }
        packet.Dispose();
        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***SENT CATCHUP -- INGAME  #" + msg.SentGameMessageNumber + ": " + msg.GameMessageType);
        EchoDevSystemMessageToChat("Resending Message for catchup (#" + _catchupPacketSendingNum + " )");
    }

    /// <summary>
    /// Sends a bare CaughtUpOnResentPackets packet. Setting the wait flag stops both send paths
    /// until HandleCaughtUpConfirm clears it.
    /// </summary>
    public static void SendCaughtUpMessage()
    {

        _isWaitingOnConfirmation = true;

        NetworkPacket packet = new NetworkPacket();
        packet.Write(GameMessageType.CaughtUpOnResentPackets);
        
        try
        {
            GameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.");
        }

        packet.Dispose();



        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***CatchUp -- Sent packet to other client telling them they're caught up!");
        EchoDevSystemMessageToChat("Sending Caughtup Message!");
    }


    /// <summary>
    /// Receiver side of the CaughtUp exchange: leaves receiver catch-up mode and answers with
    /// CaughtUpConfirm.
    /// </summary>
    public static void HandleCaughtUpMessage()
    {
        _isInCatchUpModeReciever = false;
        NetworkPacket packet = new NetworkPacket();
        packet.Write(GameMessageType.CaughtUpConfirm);
        
        try
        {
            GameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.");
        }

        packet.Dispose();


        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***Catchup -- Recieved caughtup packet (this client is caught up), and sending confirm to other client.");
        EchoDevSystemMessageToChat("Recieved Caughtup Message... (now sending Caughtup confirm)");
    }

    /// <summary>
    /// Final step of the exchange: clears sender catch-up and the wait flag, so the next
    /// ProcessSendQueue goes back to the normal queue.
    /// </summary>
    public static void HandleCaughtUpConfirm()
    {
        _isInCatchUpModeSender = false;
        _isWaitingOnConfirmation = false;
        EchoDevSystemMessageToChat("Recieved Caughtup Confirm!");
    }


    /// <summary>
    /// Acknowledges an incoming message by sending MessageConfirmation followed by its number, and
    /// remembers that number as the last received.
    /// </summary>
    public static void SendMessageConfirmation(int messageNumber)
    {
        _lastReceivedMessage = messageNumber;
        NetworkPacket packet = new NetworkPacket();
        packet.Write(GameMessageType.MessageConfirmation);
        packet.Write(_lastReceivedMessage);

        
        try
        {
            GameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.");
        }

        packet.Dispose();


        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***CONFIRM -- MessageConfirmation: (Message #" + messageNumber.ToString() + ")");
        EchoDevSystemMessageToChat("Received Message (#" + messageNumber.ToString() + ")");

    }


    /// <summary>
    /// Looks up the confirmed number in the history; numbers not in the history are logged and
    /// change no state.
    /// </summary>
    public static void HandleMessageConfirmation(int messageNumber)
    {
        BaseMessage msg = (BaseMessage)_packetHistory[messageNumber.ToString()];
        if (msg == null)
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***WARNING:  Received confirmation for unknown message #" + messageNumber.ToString() + ".  Ignoring it.");
            return;
        }
        msg.MarkMessageAsConfirmed();
        _isWaitingOnConfirmation = false;

        EchoDevSystemMessageToChat("Received Message CONFIRMATION (#" + messageNumber.ToString() + " " + _packetHistory[messageNumber.ToString()].GetType().ToString() + ")");
        
        // Once the confirmed replay has reached SentMessageCounter, e.g. 5 of 5, nothing is left
        // to resend, so the CaughtUp message goes out here rather than waiting for a failed
        // history lookup.
        if(_isInCatchUpModeSender && _catchupPacketSendingNum == SentMessageCounter)
        {
            SendCaughtUpMessage();
        }

        // Assigned as received, not as a maximum, so a confirmation for a lower number lowers the
        // skip threshold used by ProcessSendQueue.
        _lastConfirmedMessageSent = messageNumber;
    }



    /// <summary>
    /// Sends LastRecievedMessage followed by _lastReceivedMessage, which is 0 if nothing has been
    /// confirmed since init.
    /// </summary>
    public static void SendLastReceivedMessage()
    {
        NetworkPacket packet = new NetworkPacket();
        packet.Write(GameMessageType.LastRecievedMessage);
        packet.Write(_lastReceivedMessage);


        try
        {
            GameClient.Send(packet, 0, SendFlags.Guaranteed | SendFlags.NoLoopback);
        }
        catch
        {
            InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***ERROR*** -- the following message failed, presumably because we were already disconnected.");
        }

        packet.Dispose();


        InternetGameSettings.NetworkMessageHistory.AddMessageToHistory("***LAST RECIEVED -- Sending other client message that the message we recieved was: (Message #" + _lastReceivedMessage.ToString() + ")");
        EchoDevSystemMessageToChat("Sending LastRecievedMessage (#" + _lastReceivedMessage + ")");
    }

    /// <summary>
    /// The body is empty, so every call to it has no effect.
    /// </summary>
    public static void EchoDevSystemMessageToChat(string message)
    {
    }
}
