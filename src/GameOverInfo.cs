/*
 * Records how a finished game ended (type, reason, debug text, winner, game and players). When the
 * game is an Internet game, it also works out each seat's experience award through GetXPForPlayer.
 * Every construction switches the music: the current playlist is stopped with a 2000 fade value,
 * cleared, refilled with two tracks and restarted. That includes the placeholder GameOverScreen
 * builds when it is given null.
 */
using System.Windows.Forms;
using Microsoft.DirectX.DirectPlay;
using LOL;

public class GameOverInfo
{
    private GameOverType _gameOverType = GameOverType.None;
    private string _gameOverReason = "";
    private string _gameOverDebugInfo = "";
    private Player _winningPlayer;
    private int _player1XP = 0;
    private int _player2XP = 0;
    private GameInProgress _game = null;
    private Player[] _players;

    /// <summary>
    /// Awards nothing before turn 7 or for any result other than Victory. Otherwise the winner gets
    /// 6 and any other seat gets 2, plus one for a random map and one for a random race chosen by
    /// that seat. Example: a loser on turn 9 who chose both randoms gets 2+1+1 = 4. Any playerNum
    /// other than 1 reads player2SetupInfo, and game must not be null because TurnNumber is read
    /// first.
    /// </summary>
    public static int GetXPForPlayer(int playerNum, GameOverType gameOverType, int winningPlayerNumer,
        GameInProgress game, GameSetup.GameSetupPlayerInfo player1SetupInfo, GameSetup.GameSetupPlayerInfo player2SetupInfo)
    {
        int xpAmount = 0;

        if (game.TurnNumber < 7)
            return 0;

        if (gameOverType != GameOverType.Victory)
            return 0;

        if (winningPlayerNumer == playerNum)
            xpAmount = 6;
        else
            xpAmount = 2;

        GameSetup.GameSetupPlayerInfo setupInfo;
        if (playerNum == 1)
            setupInfo = player1SetupInfo;
        else
            setupInfo = player2SetupInfo;

        if (setupInfo.ChoseRandomMap == true)
            xpAmount++;

        if (setupInfo.ChoseRandomRace == true)
            xpAmount++;

        return xpAmount;
    }

    public GameOverType GameOverType { get { return _gameOverType; } }
    public string GameOverReason { get { return _gameOverReason; } }
    public string GameOverDebugInfo { get { return _gameOverDebugInfo; } }
    public Player WinningPlayer { get { return _winningPlayer; } }

    public int Player1XP { get { return _player1XP; } }
    public int Player2XP { get { return _player2XP; } }

    public GameInProgress Game { get { return _game; } }
    public Player[] Players { get { return _players; } }

    public GameOverInfo(GameOverType gameOverType, string gameOverReason, string gameOverDebugInfo,
                        Player winningPlayer, GameInProgress game, Player[] players)
    {
        _gameOverType = gameOverType;
        _gameOverReason = gameOverReason;
        _gameOverDebugInfo = gameOverDebugInfo;
        _winningPlayer = winningPlayer;
        _game = game;
        _players = players;

        // Stays 0 when there is no winner, and 0 matches no seat, so in a Victory with a null
        // winner both seats get the non-winner base of 2.
        int winningPlayerNumber = 0;
        if (_winningPlayer != null)
            winningPlayerNumber = _winningPlayer.PlayerNumber;

        // XP comes from the global setup info of both seats, not from the players array passed in.
        if ((_game != null) && (game.MyGameType == GameInProgress.GameType.Internet))
        {
            _player1XP = GetXPForPlayer(1, _gameOverType, winningPlayerNumber, _game, Player.GameSetupInfo.Player1, Player.GameSetupInfo.Player2);
            _player2XP = GetXPForPlayer(2, _gameOverType, winningPlayerNumber, _game, Player.GameSetupInfo.Player1, Player.GameSetupInfo.Player2);
        }
        else
        {
            _player1XP = 0;
            _player2XP = 0;
        }


        Global.SoundWrapper.StopPlaylist(2000);
        Global.SoundWrapper.ClearPlaylist();
        Global.SoundWrapper.AddTrackToPlaylist("ingamemusic_4");
        Global.SoundWrapper.AddTrackToPlaylist("titlemusic");
        Global.SoundWrapper.StartPlaylist(2000);
    }



}
