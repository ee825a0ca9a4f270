/*
 * Holds the participants of a two-sided match in a static array indexed by player number, and
 * draws their sidebar panel each frame. InitializePlayers must run first: it sizes Players to
 * three slots, puts the neutral owner in slot 0 and places the two setup entries in slots 1 and 2
 * according to Player1's turn-order preference. DrawPlayerInfo then walks slots 1 to
 * PlayerCount(), advancing a shared fade value that pulses both the current player's name and the
 * turn number drawn by DrawPlayerLight. Each instance carries name, colours, control type, money,
 * race and play time, and can build or dispose its flag textures, take money, count owned map
 * cells and copy itself.
 */
using System;
using System.Linq;
using System.Drawing;
using LOL;

public class Player
{
    /// <summary>
    /// Replaced wholesale by InitializePlayers; until then it is empty, so PlayerCount() returns -1
    /// and the drawing loop runs zero times.
    /// </summary>
    public static Player[] Players = new Player[0]; // Player 0 = neutral
    public static GameSetup.GameSetupInfo GameSetupInfo;

    /// <summary>
    /// Shared pulse position kept within 0 to 1 by DrawPlayerInfo; it moves one full unit per
    /// second and bounces at each end.
    /// </summary>
    private static float _playerNameFade = 0.0f;
    /// <summary>
    /// Direction of the pulse: true while the fade is rising toward 1, false while falling toward
    /// 0.
    /// </summary>
    private static bool _playerNameColorFadeUp = true;
    /// <summary>
    /// Reset by InitializePlayers so the first frame's elapsed time is measured from setup rather
    /// than from the default DateTime value.
    /// </summary>
    private static DateTime _playerNameLastUpdatedTime;

    /// <summary>
    /// Read-only view of the pulse so other drawing code can fade in step with the current player's
    /// name.
    /// </summary>
    public static float PlayerNameFade
    {
        get { return _playerNameFade; }
    }

    private string _name = "";
    /// <summary>
    /// Colour set for this player; DrawPlayerInfo uses entries 0 and 2 as pulse endpoints and entry
    /// 1 for a steady name, and DrawPlayerLight uses entry 2, so at least three entries are needed.
    /// </summary>
    private Color[] _playerColor;
    private PlayerType _playerType = PlayerType.Local;
    public enum PlayerType
    {
        Local,
        Remote,
        AI,
        Neutral
    }
    // Index into PlayerColor of the colour a player's name is written in.
    public enum PlayerColorDefs
    {
        DefaultColor = 3
    }
    private int _money = 0;
    private int _playerNumber = 0;
    private bool _hasBuiltAUnit = false;
    /// <summary>
    /// Null for the neutral player created by InitializePlayers.
    /// </summary>
    private Race _capitolRace = null;
    private TimeSpan _timePlayed;
    private double _timePlayedMilliseconds = 0.0;

    public static void UpdatePlayerInfo()
    {
    }

    public static void InitializePlayers(GameSetup.GameSetupInfo gameSetupInfo)
    {
        _playerNameLastUpdatedTime = DateTime.Now;

        GameSetupInfo = gameSetupInfo;
        // Three slots: 0 for neutral, 1 and 2 for the two sides, so PlayerCount() returns 2
        // afterwards.
        Players = new Player[2 + 1];
        // Neutral uses the mod's neutral colours and starts with no money and no race.
        Players[0] = new Player("Neutral", 0, GameInProgress.ThisGame.MyModInfo.NeutralColor, Player.PlayerType.Neutral, 0, null);

        int myNumber = 0;
        Player.PlayerType p1Type, p2Type;

        int player1StartingMoney = 0;
        // Decides for each setup entry whether this machine controls it (Local), another machine
        // does (Remote), or the AI does.
        switch (gameSetupInfo.TypeOfSetup)
        {
            case GameSetup.TypeOfSetup.Campaign:
                p1Type = PlayerType.Local;
                p2Type = PlayerType.AI;
                break;

            case GameSetup.TypeOfSetup.Skirmish:
            case GameSetup.TypeOfSetup.LoadSkirmishGame:
                p1Type = PlayerType.Local;
                if (gameSetupInfo.VsAI)
                {
                    p2Type = PlayerType.AI;
                }
                else
                {
                    p2Type = PlayerType.Local;
                }
                break;

            case GameSetup.TypeOfSetup.NetworkUnrated:
            case GameSetup.TypeOfSetup.NetworkRated:
            case GameSetup.TypeOfSetup.LoadNetworkGame:
                // In network games a side is Local only when its username matches the signed-in
                // name after ToLower on both, so "PLAYER" and "player" count as the same; both
                // sides can be Local if both names match.
                if (gameSetupInfo.Player1.PlayerUsername.ToLower() == InternetGameSettings.Username.ToLower())
                {
                    p1Type = PlayerType.Local;
                }
                else
                {
                    p1Type = PlayerType.Remote;
                }
                if (gameSetupInfo.Player2.PlayerUsername.ToLower() == InternetGameSettings.Username.ToLower())
                {
                    p2Type = PlayerType.Local;
                }
                else
                {
                    p2Type = PlayerType.Remote;
                }
                break;

            // Any other setup type makes both sides Local.
            default:
                p1Type = PlayerType.Local;
                p2Type = PlayerType.Local;
                break;
        }

        // Player1's preference picks its slot: First puts it in slot 1, anything else in slot 2,
        // and Player2 then takes the other slot. Starting money comes from the campaign mission's
        // info for the slot being filled, or 0 outside a campaign. Example: Player1 prefers
        // second, so Player1 goes to slot 2 with Player2Info.Money and Player2 to slot 1 with
        // Player1Info.Money.
        if (GameSetupInfo.Player1.TurnOrderPreference == GameSetup.TurnOrderPreference.First)
        {
            myNumber = 1;

            if (GameSetupInfo.CampaignMission != null)
            {
                player1StartingMoney = GameSetupInfo.CampaignMission.Player1Info.Money;
            }
            else
            {
                player1StartingMoney = 0;
            }
        }
        else
        {
            myNumber = 2;
            if (GameSetupInfo.CampaignMission != null)
            {
                player1StartingMoney = GameSetupInfo.CampaignMission.Player2Info.Money;
            }
            else
            {
                player1StartingMoney = 0;
            }
        }

        // RaceID is used as a key into Race.Races, and the cast requires that entry to be a Race.
        Race raceForPlayer1 = (Race)Race.Races[GameSetupInfo.Player1.RaceID];
        Players[myNumber] = new Player(GameSetupInfo.Player1.PlayerUsername, myNumber, GameSetupInfo.Player1.TeamColorScheme, p1Type, player1StartingMoney, raceForPlayer1);
        // Switches myNumber to the slot Player1 did not take, and loads that slot's starting money
        // for Player2.
        if (myNumber == 1)
        {
            myNumber = 2;
            if (GameSetupInfo.CampaignMission != null)
            {
                player1StartingMoney = GameSetupInfo.CampaignMission.Player2Info.Money;
            }
            else
            {
                player1StartingMoney = 0;
            }
        }
        else
        {
            myNumber = 1;
            if (GameSetupInfo.CampaignMission != null)
            {
                player1StartingMoney = GameSetupInfo.CampaignMission.Player1Info.Money;
            }
            else
            {
                player1StartingMoney = 0;
            }
        }

        Race raceForPlayer2 = (Race)Race.Races[GameSetupInfo.Player2.RaceID];
        Players[myNumber] = new Player(GameSetupInfo.Player2.PlayerUsername, myNumber, GameSetupInfo.Player2.TeamColorScheme, p2Type, player1StartingMoney, raceForPlayer2);
    }

    public static void DrawPlayerInfo()
    {
        // Panels start at x 600 and stack 51 pixels apart per player: name at y 43, money and
        // owned-cell count at y 66, with stat icons beside each number.
        int xOffset = 600;
        int yOffset = 0;

        for (int i = 1; i <= Player.PlayerCount(); i++)
        {
            // The timestamp is reset on every pass, so after the first player in a frame the
            // elapsed time is near zero and the pulse effectively advances once per frame.
            TimeSpan elapsedTime = DateTime.Now - _playerNameLastUpdatedTime;
            _playerNameLastUpdatedTime = DateTime.Now;
            // Elapsed time as a fraction of a second, e.g. 250 ms gives 0.25, so a full sweep from
            // 0 to 1 takes one second.
            float percentOfSecond = (float)elapsedTime.TotalMilliseconds / 1000.0f;

            if (_playerNameColorFadeUp)
            {
                _playerNameFade += percentOfSecond;
            }
            else
            {
                _playerNameFade -= percentOfSecond;
            }

            // Reflects any overshoot back into range and flips direction: 1.3 becomes 0.7 heading
            // down, -0.2 becomes 0.2 heading up; it loops in case a long frame overshoots by more
            // than a whole range.
            while (_playerNameFade < 0.0f || _playerNameFade > 1.0f)
            {
                if (_playerNameFade < 0.0f)
                {
                    _playerNameFade = 0.0f - _playerNameFade;
                    _playerNameColorFadeUp = true;
                }
                if (_playerNameFade > 1.0f)
                {
                    _playerNameFade = 1.0f - (_playerNameFade - 1.0f);
                    _playerNameColorFadeUp = false;
                }
            }

            Color nameColor;
            // Only the player whose turn it is pulses between colours 0 and 2; every other player
            // is drawn steadily in colour 1.
            if (i == GameInProgress.ThisGame.PlayersTurn)
            {
                nameColor = Global.AverageTwoColorsWithPercent(Players[i].PlayerColor[0], Players[i].PlayerColor[2], _playerNameFade);
            }
            else
            {
                nameColor = Players[i].PlayerColor[1];
            }

            // Each font or sprite Begin is paired with an End before switching to the next font or
            // sprite sheet.
            Global.DrawingWrapper.FontBegin("12ptBoldFont");

            Global.DrawingWrapper.DrawText(Players[i]._name, xOffset + 20, yOffset + 43 + ((i - 1) * 51), nameColor);

            Global.DrawingWrapper.FontEnd();
            Global.DrawingWrapper.FontBegin("GeneralBoldFont");

            Global.DrawingWrapper.DrawText("$" + Players[i]._money.ToString(), xOffset + 5, yOffset + 66 + ((i - 1) * 51), 80, Color.Black, FontHandler.TextAlign.Right);
            Global.DrawingWrapper.DrawText(Players[i].OwnedTerrainCount().ToString(), xOffset + 103, yOffset + 66 + ((i - 1) * 51), 50, Color.Black, FontHandler.TextAlign.Right);

            Global.DrawingWrapper.FontEnd();

            Global.DrawingWrapper.SpriteBegin("StatIconsSmall");

            // Tile 0 sits after the money figure and tile 1 after the owned-cell count.
            Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, xOffset + 93, yOffset + 68 + ((i - 1) * 51), Color.White);
            Global.DrawingWrapper.DrawSpriteTile(1, 1.0f, xOffset + 157, yOffset + 68 + ((i - 1) * 51), Color.White);

            Global.DrawingWrapper.SpriteEnd();


        }

        DrawPlayerLight();
    }

    /// <summary>
    /// Draws the turn light tinted from the current player's colour 2, and the turn number fading
    /// between that colour and white with the shared pulse.
    /// </summary>
    public static void DrawPlayerLight()
    {
        Player player = GameInProgress.ThisGame.CurrentPlayer;
        // While the neutral slot 0 is current, the light uses slot 2's colours instead.
        if (player.PlayerNumber == 0)
        {
            player = Players[2];
        }

        Global.DrawingWrapper.SpriteBegin("CurrentPlayerLight");
        Global.DrawingWrapper.DrawSprite(1.0f, 0, 683, 5, Global.AverageTwoColorsWithPercent(player._playerColor[2], Color.White, 1.0f));
        Global.DrawingWrapper.SpriteEnd();

        int turnToShow = GameInProgress.ThisGame.TurnNumber;
        // Turn 0 is displayed as 1.
        if (turnToShow == 0)
        {
            turnToShow = 1;
        }

        Global.DrawingWrapper.FontBegin("CardNameFont");

        Global.DrawingWrapper.DrawText(turnToShow.ToString(), 683, 10, 35, Global.AverageTwoColorsWithPercent(player._playerColor[2], Color.White, _playerNameFade), FontHandler.TextAlign.Center);

        Global.DrawingWrapper.FontEnd();
    }

    /// <summary>
    /// Returns the highest index, not the length: three slots give 2, matching the 1-based loops
    /// that skip the neutral slot.
    /// </summary>
    public static int PlayerCount()
    {
        return Players.GetUpperBound(0);
    }

    public string Name
    {
        get { return _name; }
    }

    public int PlayerNumber
    {
        get { return _playerNumber; }
    }

    public int Money
    {
        get { return _money; }
        set
        {
            _money = value;
        }
    }

    public PlayerType ThisPlayerType
    {
        get { return _playerType; }
    }

    public Color[] PlayerColor
    {
        get { return _playerColor; }
    }

    public bool HasHadAUnit
    {
        get { return _hasBuiltAUnit; }
        set { _hasBuiltAUnit = value; }
    }

    public Race CapitolRace
    {
        get { return _capitolRace; }
    }

    public TimeSpan TimePlayed
    {
        get { return _timePlayed; }
        set { _timePlayed = value; }
    }

    public double TimePlayedMilliseconds
    {
        get { return _timePlayedMilliseconds; }
        set { _timePlayedMilliseconds = value; }
    }

    /// <summary>
    /// The colour array and race are stored as references, not copied; play time starts at zero and
    /// HasHadAUnit at false.
    /// </summary>
    public Player(string playerName, int playerNumber, Color[] playerColor, PlayerType playerType, int startingMoney, Race capitolRace)
    {
        _name = playerName;
        _playerType = playerType;
        _playerNumber = playerNumber;
        _playerColor = playerColor;
        _money = startingMoney;
        _capitolRace = capitolRace;
        _timePlayed = new TimeSpan(0);
    }

    /// <summary>
    /// Builds two colour-swapped flag sprites, a normal one 12 pixels high and a large one at
    /// double width and 24 high, named by player number so each slot has its own;
    /// FlushFlagImagesForPlayer disposes the same two names. Slot 0 reads the mod's neutral colours
    /// instead of its stored colours.
    /// </summary>
    public void InitializeFlagImagesForPlayer()
    {
        Size imageTileSizeNormal = new Size(UnitType.TileUnitImageWidth, 12);
        Size imageTileSizeLarge = new Size(UnitType.TileUnitImageWidth * 2, 24);

        Color[] playerColors;
        if (this._playerNumber == 0)
        {
            playerColors = GameInProgress.ThisGame.MyModInfo.NeutralColor;
        }
        else
        {
            playerColors = this._playerColor;
        }

        Global.DrawingWrapper.MakeTextureColorSwap("Flag_Player" + _playerNumber, Global.PathToImages + "Flag.gif", GameInProgress.ThisGame.MyModInfo.ReplacementColor, playerColors, imageTileSizeNormal);
        Global.DrawingWrapper.MakeTextureColorSwap("FlagLarge_Player" + _playerNumber, Global.PathToImages + "Flag_Large.gif", GameInProgress.ThisGame.MyModInfo.ReplacementColor, playerColors, imageTileSizeLarge);
    }

    public void FlushFlagImagesForPlayer()
    {
        Global.DrawingWrapper.SpriteDispose("Flag_Player" + _playerNumber);
        Global.DrawingWrapper.SpriteDispose("FlagLarge_Player" + _playerNumber);
    }
    /// <summary>
    /// Adds amount with no check on sign or range. In a campaign the new total is checked against
    /// cash-threshold triggers. Only when forReal is true is the amount recorded in this turn's
    /// stats and the sound played; that stats lookup needs entries for this player number and the
    /// current turn number.
    /// </summary>
    public void GivePlayerMoney(int amount, bool forReal)
    {
        _money += amount;
        UpdatePlayerInfo();

        if (GameInProgress.ThisGame.MyCampaignMission != null)
        {
            Scripting.AddAnyActionsForCashThresholdTrigger(_money, GameInProgress.ThisGame.MyCampaignMission, this.PlayerNumber);
        }

        if (forReal)
        {
            GameInProgress.ThisGame.GameStats.PlayerStats[PlayerNumber].TurnStats[GameInProgress.ThisGame.TurnNumber].MoneyEarned += amount;
            Global.SoundWrapper.SoundBegin("GivePlayerMoney");
        }
    }

    /// <summary>
    /// Counts every map cell owned by this player number; it visits all NumCellsX by NumCellsY
    /// cells and DrawPlayerInfo calls it for each player every frame.
    /// </summary>
    public int OwnedTerrainCount()
    {
        int ownedTerrainCount = 0;
        for (int X = 0; X < GameMap.NumCellsX; X++)
        {
            for (int Y = 0; Y < GameMap.NumCellsY; Y++)
            {
                if (GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares[X, Y].OwningPlayer == this.PlayerNumber)
                {
                    ownedTerrainCount++;
                }
            }
        }

        return ownedTerrainCount;
    }

    /// <summary>
    /// The copy shares the colour array and race with the original; money, flag and both play-time
    /// fields are copied by value.
    /// </summary>
    public Player Clone()
    {
        Player newPlayerToReturn = new Player(_name, _playerNumber, _playerColor, _playerType, _money, _capitolRace);
        newPlayerToReturn._hasBuiltAUnit = _hasBuiltAUnit;
        newPlayerToReturn._timePlayedMilliseconds = _timePlayedMilliseconds;
        newPlayerToReturn._timePlayed = _timePlayed;

        return newPlayerToReturn;
    }
}
