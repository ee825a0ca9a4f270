using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using IWClient;
using LandOfLegendsApp;
using LOL;
using LOL.RenderEngine;

/// <summary>
/// Starts the game once for the tests as Main does, up to the main menu loop: the game window with
/// its device, sound, input and fonts, the Default mod over the shipped data, the menu and the
/// resources it loads. The tests run in the folder the data is copied to, as the game does.
/// </summary>
public static class TestGame
{
    public static LandOfLegends Form;
    public static DIMouse Mouse;
    public static DIKeyboard Keyboard;
    public static ModInfo ModInfo;
    public static LOLMainMenu Menu;

    public static LOLMainMenu Start()
    {
        if (Menu == null)
        {
            Form = new LandOfLegends();
            Mouse = new DIMouse(Form);
            Keyboard = new DIKeyboard(Form);
            Global.CultureInfo = new CultureInfo("en-US", false);
            Global.NumFormatInfo = Global.CultureInfo.NumberFormat;
            ModInfo = new ModInfo("Default");
            Menu = new LOLMainMenu(Mouse, Keyboard, Form, ModInfo);
            LoadScreen.LoadFullGameResources(Mouse, Keyboard);
            LoadScreen.LoadMenuResources(true);
        }
        return Menu;
    }

    /// <summary>
    /// The player's hands for games the tests start: a window whose mouse and key events a test
    /// raises, read by the game's own DIMouse and DIKeyboard. Each time the game reads the mouse
    /// (once a frame), the next step runs first; a step returns true when it is done. A read past
    /// the deadline throws, so a step that never comes true, or a screen that never closes after
    /// the last step, fails its test instead of hanging it.
    /// </summary>
    public class Hands : Form
    {
        public DIKeyboard Keyboard;
        public StepMouse Mouse;
        public Queue<Func<bool>> Steps = new Queue<Func<bool>>();
        public DateTime Deadline;

        public class StepMouse : DIMouse
        {
            private Hands _hands;

            public StepMouse(Hands hands) : base(hands)
            {
                _hands = hands;
            }

            public override void Update()
            {
                if (DateTime.Now > _hands.Deadline)
                    throw new TimeoutException("The user's steps were not done within a minute.");
                if (_hands.Steps.Count > 0 && _hands.Steps.Peek()())
                    _hands.Steps.Dequeue();
                base.Update();
            }
        }

        public Hands()
        {
            ClientSize = new Size(800, 600);
            Keyboard = new DIKeyboard(this);
            Keyboard.SetUpBuffered(100);
            Mouse = new StepMouse(this);
        }

        // A click (or key) is seen pressed by one frame and released by the next.
        public new Func<bool> Click(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            bool pressed = false;
            return () =>
            {
                if (pressed)
                    return true;
                OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
                OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));
                pressed = true;
                return false;
            };
        }

        public Func<bool> ClickCell(int x, int y)
        {
            return Click(x * TerrainSquare.TerrainSquareWidth + 20, y * TerrainSquare.TerrainSquareHeight + 20);
        }

        public Func<bool> Key(Keys key)
        {
            bool pressed = false;
            return () =>
            {
                if (pressed)
                    return true;
                OnKeyDown(new KeyEventArgs(key));
                OnKeyUp(new KeyEventArgs(key));
                pressed = true;
                return false;
            };
        }
    }

    public static Hands User;

    /// <summary>
    /// The started game with a user at the menu: a profile (as the first run's name popup makes
    /// one) and the hands, with no steps left from an earlier test and a minute for new ones.
    /// </summary>
    public static Hands StartUser()
    {
        Start();
        if (User == null)
        {
            User = new Hands();
        }
        User.Steps.Clear();
        User.Deadline = DateTime.Now.AddMinutes(1);
        if (UserProfile.CurrentUserProfile == null)
        {
            UserProfile.CreateDefaultUserProfile("Tester");
        }
        return User;
    }

    /// <summary>
    /// Starts a skirmish as the setup screen's Start does (GameSetup._startSkirmishGame): the top
    /// player is the local user, the bottom one the computer when vsAI; the first mover is player 1
    /// and takes the map's Player1 cities; two other races take its random cities. The game is
    /// built (map, players, resources) and waits for Play to run its loop. Races are race IDs, the
    /// map a ModInfo.xml skirmish map name.
    /// </summary>
    public static GameInProgress StartSkirmish(string mapName, string topRace, string bottomRace, bool vsAI, bool topFirst)
    {
        StartUser();
        GameSetup.GameSetupPlayerInfo top = new GameSetup.GameSetupPlayerInfo("Top", GameSetup.PlayerRole.TopPlayer, false, topRace,
            topFirst ? GameSetup.TurnOrderPreference.First : GameSetup.TurnOrderPreference.Second, ModInfo.PlayerColors[0], -1, -1);
        GameSetup.GameSetupPlayerInfo bottom = new GameSetup.GameSetupPlayerInfo(vsAI ? "Computer AI" : "Bottom", GameSetup.PlayerRole.BottomPlayer, false, bottomRace,
            topFirst ? GameSetup.TurnOrderPreference.Second : GameSetup.TurnOrderPreference.First, ModInfo.PlayerColors[1], -1, -1);
        Race first = (Race)Race.Races[topFirst ? topRace : bottomRace];
        Race second = (Race)Race.Races[topFirst ? bottomRace : topRace];
        Race random1 = Race.ChooseRandomRaceNotInList(new Race[] { first, second }, false);
        Race random2 = Race.ChooseRandomRaceNotInList(new Race[] { first, second, random1 }, false);
        MapInfo.Player1CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[first.ID + "Capitol"];
        MapInfo.Player1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[first.ID + "City"];
        MapInfo.Player2CapitolType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[second.ID + "Capitol"];
        MapInfo.Player2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[second.ID + "City"];
        MapInfo.Random1CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[random1.ID + "City"];
        MapInfo.Random2CityType = (TerrainSquareType)TerrainSquareType.TerrainSquareTypes[random2.ID + "City"];
        MapInfo map = Array.Find(ModInfo.Maps, m => m.Name == mapName);
        GameOverScreen.GameOverScreenActionQueueEvent.InitActionQueue();   // as the setup screen does when it opens
        GameSetup.GameSetupInfo setup = new GameSetup.GameSetupInfo(ModInfo.Name, top, bottom, false, map, random1, random2, GameSetup.TypeOfSetup.Skirmish, null, vsAI);
        return new GameInProgress(setup, User.Mouse, User.Keyboard, Form, Menu, ModInfo, null, null, null);
    }

    /// <summary>
    /// Runs the game's own frame loop (StartGame, from a saved state string or "" for a new game)
    /// with the user's steps, given a minute; when the last step is done the loop is stopped,
    /// unless the game ended first. Returns the game-over info (null when stopped).
    /// </summary>
    public static GameOverInfo Play(GameInProgress game, string gameState, params Func<bool>[] steps)
    {
        User.Deadline = DateTime.Now.AddMinutes(1);
        foreach (Func<bool> step in steps)
        {
            User.Steps.Enqueue(step);
        }
        User.Steps.Enqueue(() => { game.Running = false; return true; });
        GameOverInfo gameOver = game.StartGame(gameState);
        User.Steps.Clear();
        return gameOver;
    }

    /// <summary>
    /// True when the game waits on a local player: no turn change, animation, AI or queued action
    /// is under way and no click is being handled.
    /// </summary>
    public static bool Idle(GameInProgress game)
    {
        return !GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess && GameInProgress.GameActionQueueEvent.ActionQueue.Count == 0
            && ClickHandler.CurrentClick.ActionName == "" && game.CurrentPlayer.ThisPlayerType == Player.PlayerType.Local;
    }
}
