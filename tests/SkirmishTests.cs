using System;
using System.Windows.Forms;
using IWClient;
using LOL;
using Xunit;

/// <summary>
/// Skirmishes on the shipped Riverside map (capitols at 1,1 for the first mover and 13,13; a
/// river in columns 7-8 crossed by bridges at 7,1 and 8,7; roads along row 7), played through
/// the game's own frame loop with the user's clicks and keys.
/// </summary>
public class SkirmishTests
{
    static Func<bool> Until(Func<bool> condition)
    {
        return condition;
    }

    static Func<bool> Do(Action action)
    {
        return () => { action(); return true; };
    }

    // Units on the map, as a mission map or a saved game sets them out.
    static Unit Place(GameInProgress game, string unitType, int x, int y, int player)
    {
        Unit unit = new Unit((UnitType)UnitType.UnitTypes[unitType], x, y, player);
        game.MyGameMap.gameMapUnits[x, y] = unit;
        return unit;
    }

    [Fact]
    public void TheSetupScreensStartGivesTheChosenGameAgainstTheComputer()
    {
        TestGame.Hands user = TestGame.StartUser();
        user.Steps.Enqueue(() => true);             // the screen starts with the button up
        user.Steps.Enqueue(user.Click(195, 71));    // top race: Random -> Human
        user.Steps.Enqueue(user.Click(40, 156));    // top player moves 1st
        user.Steps.Enqueue(user.Click(775, 190));   // map: Random -> Open Field
        user.Steps.Enqueue(user.Click(775, 190));   // map: Open Field -> Riverside
        user.Steps.Enqueue(user.Click(70, 530));    // Player vs Computer AI
        user.Steps.Enqueue(user.Click(700, 523));   // Start
        GameSetup.GameSetupInfo setup = GameSetup.ShowNewSkirmishSetupScreen(user.Mouse, user.Keyboard, TestGame.ModInfo, null);

        Assert.True(setup.VsAI);
        Assert.Equal("Riverside", setup.Map.Name);
        Assert.Equal("Human", setup.Player1.RaceID);
        Assert.Equal(GameSetup.TurnOrderPreference.First, setup.Player1.TurnOrderPreference);
        Assert.Equal("Computer AI", setup.Player2.PlayerUsername);
        Assert.Equal("HumanCapitol", MapInfo.Player1CapitolType.ID);
        Assert.Equal(setup.Player2.RaceID + "Capitol", MapInfo.Player2CapitolType.ID);
    }

    [Fact]
    public void TheComputerMovesAttacksAndBuysInItsTurn()
    {
        // The computer (Orc) moves first; a wounded Soldier stands on the road within its Grunt's reach.
        GameInProgress game = TestGame.StartSkirmish("Riverside", "Human", "Orc", true, false);
        Unit grunt = Place(game, "Grunt", 4, 7, 1);
        Place(game, "Soldier", 7, 7, 2).DealDamage(7);
        TestGame.Play(game, "", Until(() => TestGame.Idle(game)));

        Unit[,] units = game.MyGameMap.gameMapUnits;
        Assert.Equal(2, game.PlayersTurn);
        Assert.Null(units[7, 7]);
        Assert.Same(grunt, units[6, 7]);
        Assert.True(grunt.IsSpent);
        Assert.Equal("Grunt", units[1, 1].UnitType.Name);
        Assert.Equal(1, units[1, 1].PlayerNum);
        Assert.Equal(15 - 10, Player.Players[1].Money);
    }

    [Fact]
    public void BuyingInTheCapitolTakesTheUnitsCostAndNeedsTheMoney()
    {
        GameInProgress game = TestGame.StartSkirmish("Riverside", "Human", "Orc", false, true);
        TestGame.Hands user = TestGame.User;
        int moneyAtStart = 0;
        TestGame.Play(game, "",
            Until(() => TestGame.Idle(game)),
            Do(() => moneyAtStart = Player.Players[1].Money),
            user.ClickCell(1, 1), user.ClickCell(1, 1),
            user.Click(290, 400),   // the third card, a Priest for 16
            user.Click(290, 146),   // the first, a Soldier for 10
            Until(() => TestGame.Idle(game)));

        Unit bought = game.MyGameMap.gameMapUnits[1, 1];
        Assert.Equal(15, moneyAtStart);
        Assert.Equal("Soldier", bought.UnitType.Name);
        Assert.Equal(1, bought.PlayerNum);
        Assert.True(bought.IsSpent);
        Assert.Equal(15 - 10, Player.Players[1].Money);
    }

    [Fact]
    public void AMoveKeepsToPassableReachableSquaresAndAnAttackDealsItsDamageUntilUndone()
    {
        GameInProgress game = TestGame.StartSkirmish("Riverside", "Human", "Orc", false, true);
        TestGame.Hands user = TestGame.User;
        Unit soldier = Place(game, "Soldier", 6, 7, 1);
        Place(game, "Grunt", 9, 7, 2);
        string moves = "";
        Func<bool> note = Do(() => moves += ClickHandler.CurrentClick.ActionName + "@" + soldier.DestinationXLocation + "," + soldier.DestinationYLocation + " ");
        int gruntHPAfterAttack = 0;
        TestGame.Play(game, "",
            Until(() => TestGame.Idle(game)),
            user.ClickCell(6, 7), user.ClickCell(6, 7), note,
            user.ClickCell(8, 6), note,     // water, two squares away
            user.ClickCell(6, 7), user.ClickCell(6, 7), note,
            user.ClickCell(10, 7), note,    // past the Grunt, four squares away
            user.ClickCell(6, 7), user.ClickCell(6, 7),
            user.ClickCell(8, 7),           // the bridge
            Until(() => ClickHandler.CurrentClick.ActionName == "SelectActionTarget"),
            user.ClickCell(9, 7),
            Until(() => TestGame.Idle(game)),
            Do(() => gruntHPAfterAttack = game.MyGameMap.gameMapUnits[9, 7].CurrentHP),
            Do(() => Assert.Same(soldier, game.MyGameMap.gameMapUnits[8, 7])),
            user.Key(Keys.D),
            Until(() => TestGame.Idle(game)));

        Assert.Equal("MoveUnit@6,7 @6,7 MoveUnit@6,7 @6,7 ", moves);
        // The Soldier's Attack: Skill 5 x 1.0 against a Grunt with no armor on a road (no defense).
        Assert.Equal(12 - 5, gruntHPAfterAttack);
        Unit[,] units = game.MyGameMap.gameMapUnits;
        Assert.Null(units[8, 7]);
        Assert.False(units[6, 7].IsSpent);
        Assert.Equal(12, units[9, 7].CurrentHP);
    }

    // Each cell gets a Soldier of player 1 where player 1's influence has worn the resistance down
    // to the Soldier's Influence (4): the start of player 1's turn takes the square.
    [Theory]
    [InlineData("Top conquered Bottom's Capitol!", new int[] { 13, 13 })]
    [InlineData("Top conquered at least 2/3 of cities!", new int[] { 3, 3, 10, 10, 11, 1 })]
    public void TakingTheEnemyCapitolOrTwoThirdsOfTheCitiesWins(string reason, int[] cells)
    {
        GameInProgress game = TestGame.StartSkirmish("Riverside", "Human", "Orc", false, true);
        for (int i = 0; i < cells.Length; i += 2)
        {
            Place(game, "Soldier", cells[i], cells[i + 1], 1);
            TerrainSquare square = game.MyGameMap.gameMapTerrainSquares[cells[i], cells[i + 1]];
            square.PlayerTakingOver = 1;
            square.CurrentResistance = 4;
        }
        GameOverInfo gameOver = TestGame.Play(game, "", Until(() => false));

        Assert.Equal(reason, gameOver.GameOverReason);
        Assert.Same(Player.Players[1], gameOver.WinningPlayer);
    }

    [Fact]
    public void KillingTheEnemysLastUnitWins()
    {
        GameInProgress game = TestGame.StartSkirmish("Riverside", "Human", "Orc", false, true);
        TestGame.Hands user = TestGame.User;
        Place(game, "Soldier", 8, 7, 1);
        Place(game, "Grunt", 9, 7, 2).DealDamage(7);
        Player.Players[2].HasHadAUnit = true;   // as for units on the map when the game starts
        GameOverInfo gameOver = TestGame.Play(game, "",
            Until(() => TestGame.Idle(game)),
            user.ClickCell(8, 7), user.ClickCell(8, 7),
            user.ClickCell(9, 7),   // attack from where it stands
            Until(() => false));

        Assert.Equal("Top has killed all of Bottom's units.", gameOver.GameOverReason);
        Assert.Same(Player.Players[1], gameOver.WinningPlayer);
    }

    [Fact]
    public void ConcedingGivesTheOtherPlayerTheWinAndTheGameOverScreenContinuesToTheMenu()
    {
        GameInProgress game = TestGame.StartSkirmish("Riverside", "Human", "Orc", false, true);
        TestGame.Hands user = TestGame.User;
        GameOverInfo gameOver = TestGame.Play(game, "",
            Until(() => TestGame.Idle(game)),
            user.Click(744, 16),    // Concede
            user.Key(Keys.Enter),
            Until(() => false));

        Assert.Equal("Top conceded.", gameOver.GameOverReason);
        Assert.Same(Player.Players[2], gameOver.WinningPlayer);

        user.Steps.Enqueue(() => true);             // the screen starts with the button up
        user.Steps.Enqueue(user.Click(179, 445));   // the stats box's Money graph
        user.Steps.Enqueue(user.Click(518, 445));   // Cities
        user.Steps.Enqueue(user.Click(700, 575));   // Continue
        Assert.Equal(GameOverScreen.GameOverAction.None, new GameOverScreen(gameOver, user.Mouse, user.Keyboard).RenderGameOverScreen());
    }
}
