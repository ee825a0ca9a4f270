/*
 * Holds one campaign mission parsed from its XML file: players, objectives, scripts, player rules,
 * extra races and victory conditions. It also keeps static state and routines for the in-game
 * character speech box. The speech routines share private static fields.
 * ResetCharacterSpeechMessage loads a speaker and text, DrawCharacterSpeech runs every frame
 * through the slide-in, name, text and click-prompt phases timed from _timeSpeechBegan, and
 * CheckForContinueOrDismissCharacterSpeech handles clicks. When the next queued event is a speech
 * by the same speaker in the same pose, the box stays up and the next reset skips the slide and
 * name animations. Instance members answer rule queries and produce clones whose scripts can
 * change without touching the original.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;

using System.Drawing;
using IWClient;
using LOL;

public class CampaignMission
{
    /// <summary>
    /// Starts a new speech box. If the last click check found a follow-up speech from the same
    /// speaker, _continuePreviousPose marks the slide and name phases as done. That flag is cleared
    /// at the end, so only this one message benefits. The text is wrapped to 600 minus the pose's
    /// image width minus 20; an image width of 180 leaves 400 pixels.
    /// </summary>
    public static void ResetCharacterSpeechMessage(UnitType unitTypeToSpeak, string speechCharName, int poseNum, int playerNum, string speechText)
    {
        // This is to combat some crazy flood of events
        GameInProgress.ThisGame.StillInLastClick = true;

        if (_continuePreviousPose)
        {
            _slidePhaseComplete = true;
            _namePhaseComplete = true;
        }
        else
        {
            _slidePhaseComplete = false;
            _namePhaseComplete = false;
        }

        _speechText = speechText;

        int imageWidth = 0;
        int speechMaxWidth = 600;

        if (poseNum == 0)
        {
            imageWidth = unitTypeToSpeak.LeftSideOfSpeechForPose1;
        }
        else
        {
            imageWidth = unitTypeToSpeak.LeftSideOfSpeechForPose2;
        }

        int speechWidth = speechMaxWidth - (imageWidth + 20);
        Graphics g = LOLMainMenu.ThisMenu.GameForm.CreateGraphics();

        // [Leader] becomes the current profile's name, and the two-character sequence backslash-n
        // from the data becomes a real line break before wrapping.
        string textWithStuffReplaced = speechText.Replace("[Leader]", UserProfile.CurrentUserProfile.Name);
        textWithStuffReplaced = textWithStuffReplaced.Replace("\\n", Environment.NewLine);

        _speechTextLines = Global.BitmapFontHandler["GeneralBoldFont"].GetFullWordArrayThatFitsInArea(textWithStuffReplaced, speechWidth);

        g.Dispose();

        // Starts the clock for the first appear phase that DrawCharacterSpeech measures against.
        _timeSpeechBegan = System.DateTime.Now;

        _unitTypeToSpeak = unitTypeToSpeak;
        _speechCharName = speechCharName;
        _poseNum = poseNum;
        _playerNum = playerNum;

        // Clearing these puts DrawCharacterSpeech back into the appear branch, with text typing
        // from the beginning.
        _dismissed = false;

        _messagePhaseComplete = false;
        _showCompleteSpeechPage = false;

        _continuePreviousPose = false;
    }

    /// <summary>
    /// Click handler for the speech box. While text is still appearing, the first click shows the
    /// full page and marks the message complete. The next click either dismisses the box or, if a
    /// matching speech is queued, hands off to that speech.
    /// </summary>
    public static void CheckForContinueOrDismissCharacterSpeech()
    {
        bool actuallyContinue = false;
        string speechMessageAction = "";

        string actionState = "";

        if (_messagePhaseComplete)
        {
            // The queue stays locked while it is copied to an array and scanned.
            lock (GameInProgress.GameActionQueueEvent.ActionQueue)
            {
                if (GameInProgress.GameActionQueueEvent.ActionQueue.Count > 0)
                {
                    object[] queuedEvents = GameInProgress.GameActionQueueEvent.ActionQueue.ToArray();

                    // An event counts as a continuation only if its State begins with this exact
                    // speaker, character, pose and player string, such as
                    // SPEECH:<unit>|<name>|0|1.
                    speechMessageAction = "SPEECH:" + _unitTypeToSpeak.Name + "|" + _speechCharName + "|" + _poseNum.ToString() + "|" + _playerNum.ToString();
                    GameInProgress.GameActionQueueEvent gae;
                    for (int i = 0; i < queuedEvents.Length; i++)
                    {
                        gae = (GameInProgress.GameActionQueueEvent)queuedEvents[i];
                        actionState = gae.State;

                        // Hover and square-selection events are passed over. The first event of
                        // any other kind that is not the matching speech ends the scan, and the
                        // box is then dismissed.
                        if (actionState.IndexOf(speechMessageAction) == 0)
                        {
                            _continuePreviousPose = true;
                            actuallyContinue = true;
                            break;
                        }
                        else if ((actionState.IndexOf("SELECTSQUARE") != 0) && (actionState.IndexOf("TUTORIALHOVER") != 0) && (actionState.IndexOf("TUTORIALHOVERDISMISS") != 0) && (actionState.IndexOf("ABILITYHOVER") != 0) && (actionState.IndexOf("ABILITYHOVERDISMISS") != 0))
                        {
                            break;
                        }
                    }
                    queuedEvents = null;
                }
            }

            if (!actuallyContinue)
            {
                DismissCharacterSpeechMessage();
            }
            else
            {
                // The box is not marked dismissed, so it stays on screen. Releasing the wait flag
                // lets ProcessEventsQueue move on, and the next ResetCharacterSpeechMessage call
                // finds _continuePreviousPose set.
                DismissCharacterSpeechMessageForContinuation();
                GameInProgress.ThisGame.ProcessEventsQueue();
            }
        }
        else
        {
            // First click while text is still typing: _showCompleteSpeechPage makes the next draw
            // show everything at once, and resetting the clock restarts the click prompt's timing.
            _messagePhaseComplete = true;
            _showCompleteSpeechPage = true;
            GameInProgress.ThisGame.StillInLastClick = true;
            _timeSpeechBegan = System.DateTime.Now;
        }
    }

    /// <summary>
    /// Swaps in new text while the portrait stays in place. _speechTextLines is rewrapped here
    /// with the same width and font as ResetCharacterSpeechMessage uses.
    /// </summary>
    public static void ContinueCharacterSpeechMessage(string speechText)
    {
        _speechText = speechText;
        int imageWidth = (_poseNum == 0) ? _unitTypeToSpeak.LeftSideOfSpeechForPose1 : _unitTypeToSpeak.LeftSideOfSpeechForPose2;
        string textWithStuffReplaced = speechText.Replace("[Leader]", UserProfile.CurrentUserProfile.Name).Replace("\\n", Environment.NewLine);
        _speechTextLines = Global.BitmapFontHandler["GeneralBoldFont"].GetFullWordArrayThatFitsInArea(textWithStuffReplaced, 600 - (imageWidth + 20));
        // Only the slide flag is forced; the name flag is left as it is. _messagePhaseComplete is
        // cleared, so a click first completes the page before it can dismiss.
        _slidePhaseComplete = true;
        GameInProgress.ThisGame.StillInLastClick = true;

        _messagePhaseComplete = false;
    }

    /// <summary>
    /// Only the first call stamps the time, so repeated calls do not restart the slide-out that
    /// DrawCharacterSpeech runs while _dismissed is set.
    /// </summary>
    public static void DismissCharacterSpeechMessage()
    {
        if (!_dismissed)
        {
            _timeSpeechBegan = System.DateTime.Now;
            _dismissed = true;
        }
    }

    /// <summary>
    /// Releases the current event without setting _dismissed, so the box keeps drawing for the
    /// speech that follows. Does nothing once the box has been dismissed.
    /// </summary>
    public static void DismissCharacterSpeechMessageForContinuation()
    {
        if (!_dismissed)
        {
            // This is here because of weird timing issues where this gets recalled twice in rapid succession
            GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
            GameInProgress.ThisGame.ClearClickAction();
        }
    }

    /// <summary>
    /// Called every frame. When dismissed, it slides the box and portrait away over 500 ms and then
    /// releases the event. Otherwise it runs the appear phases in order and returns early while a
    /// phase is unfinished, so each phase draws only after the earlier ones end.
    /// </summary>
    public static void DrawCharacterSpeech()
    {
        if (_dismissed)
        {
            TimeSpan timePassed = System.DateTime.Now - _timeSpeechBegan;
            TimeSpan slideTime = new TimeSpan(0, 0, 0, 0, 500);

            // Fraction of the 500 ms exit: elapsed ms * 2 / 1000. At 250 ms this gives 0.5, which
            // moves the box top from 445 to 445 + 77 = 522.
            float visibilityCompletion = (float)(timePassed.TotalMilliseconds * 2) / (1000);

            // Past 1 the box is no longer drawn, and the waiting event and click action are
            // released.
            if (visibilityCompletion > 1.0f)
            {
                GameInProgress.GameActionQueueEvent.WaitingOnCurrentEventToProcess = false;
                GameInProgress.ThisGame.ClearClickAction();
            }
            else
            {
                Global.DrawingWrapper.DrawBox(0, 445 + (int)(visibilityCompletion * (600 - 445)), 600, 1, Color.Black.ToArgb(), 208);
                Global.DrawingWrapper.DrawBox(0, 445 + (int)(visibilityCompletion * (600 - 445)) + 1, 600, 169, Color.Beige.ToArgb(), 208);
                Rectangle cropRect = new Rectangle();

                int imageWidth = 0;
                if (_poseNum == 0)
                {
                    cropRect = _unitTypeToSpeak.Face1CropRectangle;
                    imageWidth = _unitTypeToSpeak.LeftSideOfSpeechForPose1;
                }
                else
                {
                    cropRect = _unitTypeToSpeak.Face2CropRectangle;
                    imageWidth = _unitTypeToSpeak.LeftSideOfSpeechForPose2;
                }

                int x = 0;
                // Two pose images per unit image: UnitImageNum 3 with pose 1 gives index 7.
                int sourceBitmapIndex = _poseNum + (2 * _unitTypeToSpeak.UnitImageNum);

                // Player 1's portrait sits on the left and slides off leftward by its full crop
                // width.
                if (_playerNum == 1)
                {
                    x = 0 - (int)(cropRect.Width * visibilityCompletion);
                    Global.DrawingWrapper.DrawSectionRect("UnitFullImages_" + _unitTypeToSpeak.Race.ID + "_Player" + _playerNum.ToString(), sourceBitmapIndex, cropRect, x, 600 - cropRect.Height, Color.White);
                }
                else
                {
                    // Player 2's portrait keeps its right edge at x = 600 while the crop shrinks.
                    // With width 200 at completion 0.25, the visible width is 150, the crop starts
                    // 50 pixels in, and drawing starts at x = 450.
                    x = 600 - (int)(cropRect.Width * (1 - visibilityCompletion));
                    int newSectionCropWidth = (int)(cropRect.Width * (1 - visibilityCompletion));
                    cropRect.X = cropRect.X + (cropRect.Width - newSectionCropWidth);
                    cropRect.Width = newSectionCropWidth;
                    Global.DrawingWrapper.DrawSectionRect("UnitFullImages_" + _unitTypeToSpeak.Race.ID + "_Player" + _playerNum.ToString(), sourceBitmapIndex, cropRect, -1, x, 600 - cropRect.Height, Color.White);
                }
            }
        }
        else
        {
            int speechWidth = 0;
            int speechLeftMargin = 0;

            int imageWidth = 0;
            bool stillDoing = true;

            int begins = 0;
            int xOffset = 0;

            float visibilityCompletion = 0;

            TimeSpan timePassed = System.DateTime.Now - _timeSpeechBegan;
            TimeSpan slideTime = new TimeSpan(0, 0, 0, 0, 500);

            string displayName = _speechCharName + ":";

            // Name and text type out at 15 ms per character; a 4-character display name takes 60
            // ms.
            TimeSpan nameTime = new TimeSpan(0, 0, 0, 0, (int)(displayName.Length * 15));
            TimeSpan textTime = new TimeSpan(0, 0, 0, 0, (int)(_speechText.Length * 15));

            TimeSpan timeLeft = timePassed;

            // Slide-in phase, skipped for continued poses and in full-page mode. Its frames return
            // before the name is drawn, including the frame on which it completes.
            if ((!_slidePhaseComplete) && (!_showCompleteSpeechPage))
            {
                visibilityCompletion = (float)(timeLeft.TotalMilliseconds * 2) / (1000);

                if (visibilityCompletion > 1.0f)
                {
                    visibilityCompletion = 1.0f;
                    // Resetting the clock makes the name phase measure from zero.
                    _slidePhaseComplete = true;

                    // This is here because of weird timing issues where this gets recalled twice in rapid succession
                    _timeSpeechBegan = System.DateTime.Now;
                    timePassed = new TimeSpan(0, 0, 0, 0, 0);
                }

                stillDoing = false;
            }
            else
            {
                visibilityCompletion = 1.0f;
            }

            // The box rises from y = 600 to its resting top at 445; at completion 0.5 its top is
            // at 600 - 77 = 523.
            Global.DrawingWrapper.DrawBox(0, 600 - (int)(visibilityCompletion * (600 - 445)), 600, 1, Color.Black.ToArgb(), 208);
            Global.DrawingWrapper.DrawBox(0, 600 - (int)(visibilityCompletion * (600 - 445)) + 1, 600, 169, Color.Beige.ToArgb(), 208);

            Rectangle cropRect = new Rectangle();

            if (_poseNum == 0)
            {
                cropRect = _unitTypeToSpeak.Face1CropRectangle;
                imageWidth = _unitTypeToSpeak.LeftSideOfSpeechForPose1;
            }
            else
            {
                cropRect = _unitTypeToSpeak.Face2CropRectangle;
                imageWidth = _unitTypeToSpeak.LeftSideOfSpeechForPose2;
            }

            speechWidth = 600 - (imageWidth + 20);

            int sourceBitmapIndex = _poseNum + (2 * _unitTypeToSpeak.UnitImageNum);

            // Player 1's text starts at the portrait's image width; player 2's starts at 15, with
            // the portrait on the right.
            if (_playerNum == 1)
            {
                speechLeftMargin = imageWidth;
                xOffset = 0 - cropRect.Width + (int)(cropRect.Width * visibilityCompletion);
                Global.DrawingWrapper.DrawSectionRect("UnitFullImages_" + _unitTypeToSpeak.Race.ID + "_Player" + _playerNum.ToString(), sourceBitmapIndex, cropRect, xOffset, 600 - cropRect.Height, Color.White);
            }
            else
            {
                speechLeftMargin = 15;
                // The player 2 slide-in mirrors the exit: with width 200 at completion 0.25, only
                // the rightmost 50 pixels of the crop are drawn, at x = 550.
                xOffset = 600 - (int)(cropRect.Width * visibilityCompletion);
                int newSectionCropWidth = (int)(cropRect.Width * visibilityCompletion);
                cropRect.X = cropRect.X + (cropRect.Width - newSectionCropWidth);
                cropRect.Width = newSectionCropWidth;
                Global.DrawingWrapper.DrawSectionRect("UnitFullImages_" + _unitTypeToSpeak.Race.ID + "_Player" + _playerNum.ToString(), sourceBitmapIndex, cropRect, -1, xOffset, 600 - cropRect.Height, Color.White);
            }

            if (!stillDoing)
            {
                return;
            }

            // Name phase: the name and an underline in the player's first color grow with elapsed
            // time. At 30 ms of a 60 ms name, "Abc:" shows as "Ab" with a half-width line.
            if ((!_namePhaseComplete) && (!_showCompleteSpeechPage))
            {
                // On completion the clock restarts for the text phase; this frame still returns
                // after drawing the full name.
                if (timeLeft > nameTime)
                {
                    timeLeft -= nameTime;
                    _namePhaseComplete = true;

                    // This is here because of weird timing issues where this gets recalled twice in rapid succession
                    _timeSpeechBegan = System.DateTime.Now;
                    timePassed = new TimeSpan(0, 0, 0, 0, 0);
                    visibilityCompletion = 1;
                }
                else
                {
                    visibilityCompletion = (float)(timeLeft.TotalMilliseconds / nameTime.TotalMilliseconds);

                    if (visibilityCompletion > 1.0f)
                    {
                        visibilityCompletion = 1.0f;
                    }

                    displayName = displayName.Substring(0, (int)(visibilityCompletion * displayName.Length));
                }

                Global.DrawingWrapper.DrawBox(speechLeftMargin, 472, (int)(visibilityCompletion * speechWidth), 1, Player.Players[_playerNum].PlayerColor[0]);
                stillDoing = false;
            }

            // From here the name is drawn on every frame, including the frame that ends the name
            // phase.
            Global.DrawingWrapper.FontBegin("CardNameFont");
            Global.DrawingWrapper.DrawText(displayName, speechLeftMargin, 451, speechWidth, Player.Players[_playerNum].PlayerColor[1], FontHandler.TextAlign.Left);
            Global.DrawingWrapper.FontEnd();

            if (!stillDoing)
            {
                return;
            }

            Global.DrawingWrapper.DrawBox(speechLeftMargin, 472, speechWidth, 1, Player.Players[_playerNum].PlayerColor[0]);

            // Characters revealed so far at 15 ms each, counted across the wrapped lines; 600 ms
            // reveals 40 characters.
            begins = (int)(timeLeft.TotalMilliseconds / 15);
            int totalLength = 0;

            for (int i = 0; i < _speechTextLines.Length; i++)
            {
                totalLength += ((string)_speechTextLines[i]).Length;
            }

            // Once all text is shown, the text duration is subtracted so the remaining time drives
            // the click prompt. Otherwise this frame stops after drawing the partial text.
            if ((begins >= totalLength) || (_showCompleteSpeechPage))
            {
                timeLeft -= textTime;

                begins = totalLength;
            }
            else
            {
                stillDoing = false;
            }

            int yOffsetForText = 0;

            yOffsetForText = 15;

            Global.DrawingWrapper.FontBegin("GeneralBoldFont");
            bool breakOut = false;

            string subText;

            // Lines are drawn 15 pixels apart from y = 478. Whole lines are drawn until the count
            // runs out inside a line, which is cut at that character and ends the loop.
            for (int i = 0; i < _speechTextLines.Length; i++)
            {
                if (begins > ((string)_speechTextLines[i]).Length)
                {
                    subText = (string)_speechTextLines[i];
                    begins -= ((string)_speechTextLines[i]).Length;
                }
                else
                {
                    subText = ((string)_speechTextLines[i]).Substring(0, begins);
                    breakOut = true;
                }

                Global.DrawingWrapper.DrawText(subText, speechLeftMargin, 478 + (i * yOffsetForText), speechWidth, Color.Black, FontHandler.TextAlign.Left);

                if (breakOut)
                {
                    break;
                }
            }
            Global.DrawingWrapper.FontEnd();

            if (!stillDoing)
            {
                return;
            }

            // Reached only when the full text is visible, so the next click dismisses or continues
            // instead of just completing the page.
            _messagePhaseComplete = true;

            string dismiss = "(Click to continue)";

            // The prompt types out at the same 15 ms per character, using the time left after the
            // text duration; a negative remainder is held at zero.
            begins = (int)(timeLeft.TotalMilliseconds / 15);

            if (begins < 0)
            {
                begins = 0;
            }

            if ((begins > dismiss.Length) || (_showCompleteSpeechPage))
            {
                begins = dismiss.Length;
            }

            float changePercent = (float)timeLeft.TotalMilliseconds / 1000.0f;

            // Folds the elapsed seconds back and forth into 0..1 so the prompt pulses between red
            // and black. For example, 1.3 becomes 0.7, 2.5 becomes -0.5 and then 0.5, and -0.2
            // becomes 0.2.
            while (changePercent < 0 || changePercent > 1)
            {
                if (changePercent < 0)
                {
                    changePercent = 0 - changePercent;
                }
                if (changePercent > 1)
                {
                    changePercent = 1 - (changePercent - 1);
                }
            }

            subText = dismiss.Substring(0, begins);

            Global.DrawingWrapper.FontBegin("GeneralBoldFont");

            // The prompt goes on the side away from the portrait: bottom right for player 1,
            // bottom left otherwise.
            if (_playerNum == 1)
            {
                Global.DrawingWrapper.DrawText(subText, 600 - 135, 600 - 23, 150, Global.AverageTwoColorsWithPercent(Color.Red, Color.Black, changePercent), FontHandler.TextAlign.Left);
            }
            else
            {
                Global.DrawingWrapper.DrawText(subText, 15, 600 - 23, 150, Global.AverageTwoColorsWithPercent(Color.Red, Color.Black, changePercent), FontHandler.TextAlign.Left);
            }
            Global.DrawingWrapper.FontEnd();
        }
    }

    /// <summary>
    /// Start of the current animation phase. Each phase boundary resets it, so the next phase
    /// measures from zero.
    /// </summary>
    private static DateTime _timeSpeechBegan;

    private static UnitType _unitTypeToSpeak = null;
    private static string _speechCharName = "";
    private static int _poseNum = 0;
    private static int _playerNum = 0;
    private static string _speechText = "";

    /// <summary>
    /// Wrapped lines produced by the bitmap font; each entry is read back as a string.
    /// </summary>
    private static object[] _speechTextLines;

    /// <summary>
    /// Set by DismissCharacterSpeechMessage to switch DrawCharacterSpeech to the exit animation.
    /// </summary>
    private static bool _dismissed = false;

    /// <summary>
    /// Appear phases, completed in order; _showCompleteSpeechPage bypasses the slide and name
    /// phases and fills in the text and prompt at once.
    /// </summary>
    private static bool _slidePhaseComplete = false;
    private static bool _namePhaseComplete = false;
    private static bool _messagePhaseComplete = false;
    private static bool _showCompleteSpeechPage = false;

    /// <summary>
    /// Set when the next queued event is a speech by the same speaker; read and cleared by the next
    /// ResetCharacterSpeechMessage.
    /// </summary>
    private static bool _continuePreviousPose = false;

    public MapInfo MapInfo
    {
        get
        {
            return _mapInfo;
        }
    }

    private MapInfo _mapInfo = null;

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public string ID
    {
        get
        {
            return _id;
        }
    }

    public string Description
    {
        get
        {
            return _description;
        }
    }

    public PlayerInfoForCampaignMission Player1Info
    {
        get
        {
            return _player1Info;
        }
    }

    public PlayerInfoForCampaignMission Player2Info
    {
        get
        {
            return _player2Info;
        }
    }

    public CampaignMissionObjectives MissionObjectives
    {
        get
        {
            return _missionObjectives;
        }
    }

    public PlayerRule[] PlayerRules
    {
        get
        {
            return _playerRules;
        }
    }

    public MissionScript[] Scripts
    {
        get
        {
            return _scripts;
        }
    }

    public Race[] ExtraRaces
    {
        get
        {
            return _extraRaces;
        }
    }

    public VictoryCondition[] VictoryConditions
    {
        get
        {
            return _victoryConditions;
        }
    }

    public string[] Prerequisites
    {
        get
        {
            return _prerequisites;
        }
    }

    public bool EnabledInDemo
    {
        get
        {
            return _enabledInDemo;
        }
    }

    private string _name = "";
    private string _id = "";
    private string _description = "";

    private PlayerInfoForCampaignMission _player1Info = null;
    private PlayerInfoForCampaignMission _player2Info = null;

    private CampaignMissionObjectives _missionObjectives = null;

    private PlayerRule[] _playerRules;
    private MissionScript[] _scripts;

    private Race[] _extraRaces;

    private VictoryCondition[] _victoryConditions;
    private string[] _prerequisites;

    private bool _enabledInDemo = false;

    /// <summary>
    /// Per-player setup read from a Player element of the mission file.
    /// </summary>
    public class PlayerInfoForCampaignMission
    {
        public int Num
        {
            get
            {
                return _num;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public int Money
        {
            get
            {
                return _money;
            }
        }

        public string CapitolRaceID
        {
            get
            {
                return _capitolRaceID;
            }
        }

        public string ColorName
        {
            get
            {
                return _colorName;
            }
        }

        private int _num = 0;
        private string _name = "";
        private int _money = 0;
        private string _capitolRaceID = "";
        private string _colorName = "";

        public PlayerInfoForCampaignMission(int num, string name, int money, string capitolRaceID, string colorName)
        {
            _num = num;
            _name = name;
            _money = money;
            _capitolRaceID = capitolRaceID;
            _colorName = colorName;
        }
    }

    public class CampaignMissionObjectives
    {
        private string[] _winObjectives;
        private string[] _loseObjectives;

        public string[] WinObjectives
        {
            get
            {
                return _winObjectives;
            }
        }

        public string[] LoseObjectives
        {
            get
            {
                return _loseObjectives;
            }
        }

        public CampaignMissionObjectives(string[] winObjectives, string[] loseObjectives)
        {
            _winObjectives = winObjectives;
            _loseObjectives = loseObjectives;
        }
    }

    public class PlayerRule
    {
        public int PlayerNum
        {
            get
            {
                return _playerNum;
            }
        }

        public string Rule
        {
            get
            {
                return _rule;
            }
        }

        private int _playerNum = 0;
        private string _rule = "";

        public PlayerRule(int playerNum, string rule)
        {
            _playerNum = playerNum;
            _rule = rule;
        }
    }

    /// <summary>
    /// A scripted trigger with its action lines. OccuranceCount is the only settable member, and
    /// CampaignMission.Clone copies each script so changes to it stay per clone.
    /// </summary>
    public class MissionScript
    {
        private string[] _actions;

        public int OccuranceCount
        {
            get
            {
                return _occuranceCount;
            }
            set
            {
                _occuranceCount = value;
            }
        }

        public int PlayerNum
        {
            get
            {
                return _playerNum;
            }
        }

        public string Trigger
        {
            get
            {
                return _trigger;
            }
        }

        public string[] Actions
        {
            get
            {
                return _actions;
            }
        }

        private int _occuranceCount = 0;
        private int _playerNum = 0;
        private string _trigger = "";

        /// <summary>
        /// Copies the count, player and trigger; the actions array is shared with the original.
        /// </summary>
        public MissionScript Clone()
        {
            MissionScript clone = new MissionScript(_occuranceCount, _playerNum, _trigger, _actions);
            return clone;
        }

        public MissionScript(int occuranceCount, int playerNum, string trigger, string[] actions)
        {
            _occuranceCount = occuranceCount;
            _playerNum = playerNum;
            _trigger = trigger;
            _actions = actions;
        }
    }

    public class VictoryCondition
    {
        public enum VictoryConditionType
        {
            None = 0,
            KillAllEnemyUnits = 1,
            TakeEnemyCapitol = 2,
            OwnCityPercent = 3,
            EscortUnitTypeToLocation = 4,
            KillUnitType = 5,
            ReachTurn = 6,
            ConquerCity = 7
        }

        public VictoryConditionType ConditionType
        {
            get
            {
                return _victoryConditionType;
            }
        }

        public int PlayerNum
        {
            get
            {
                return _playerNum;
            }
        }

        /// <summary>
        /// Splits the stored parameter text on underscores: "Archer_3" gives two entries, and an
        /// empty string gives one empty entry.
        /// </summary>
        public string[] Parameters
        {
            get
            {
                return Convert.ToString(_parameters).Split('_');
            }
        }

        private int _playerNum = 0;
        private VictoryConditionType _victoryConditionType = VictoryConditionType.None;
        private string _parameters = "";

        public VictoryCondition(int playerNum, VictoryConditionType victoryConditionType, string parameters)
        {
            _playerNum = playerNum;
            _victoryConditionType = victoryConditionType;
            _parameters = parameters;
        }
    }

    /// <summary>
    /// Matches the part of each rule before its first underscore, ignoring case; a rule
    /// NoUnit_Archer for player 2 makes ("nounit", 2) true.
    /// </summary>
    public bool MissionHasPlayerRuleForPlayer(string ruleName, int playerNum)
    {
        string theRuleName;

        for (int i = 0; i < _playerRules.Length; i++)
        {
            theRuleName = _playerRules[i].Rule.ToLower();
            if (theRuleName.IndexOf("_") > -1)
            {
                theRuleName = theRuleName.Substring(0, theRuleName.IndexOf("_"));
            }
            if (_playerRules[i].PlayerNum == playerNum && theRuleName == ruleName.ToLower())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Also requires the text after the first underscore to equal param, ignoring case. A rule
    /// without an underscore has an empty parameter and matches only an empty param.
    /// </summary>
    public bool MissionHasPlayerRuleForPlayerWithParam(string ruleName, int playerNum, string param)
    {
        string theRuleName = "";
        string theRuleParam = "";

        for (int i = 0; i < _playerRules.Length; i++)
        {
            theRuleName = _playerRules[i].Rule.ToLower();
            theRuleParam = "";
            if (theRuleName.IndexOf("_") > -1)
            {
                theRuleParam = theRuleName.Substring(theRuleName.IndexOf("_") + 1);
                theRuleName = theRuleName.Substring(0, theRuleName.IndexOf("_"));
            }
            if (_playerRules[i].PlayerNum == playerNum && theRuleName == ruleName.ToLower() && theRuleParam == param.ToLower())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns an empty array when the player has no NoUnit rule at all. Otherwise it checks each
    /// unit type of player 1's capitol race, of player 2's if it differs, and of each extra race.
    /// It keeps, in that order, the types named by a NoUnit_&lt;name&gt; rule for this player.
    /// </summary>
    public UnitType[] GetNonBuyableUnitTypesForPlayerForMission(int playerNum)
    {
        if (!MissionHasPlayerRuleForPlayer("NoUnit", playerNum))
        {
            return new UnitType[0];
        }
        else
        {
            Queue unitTypes = new Queue();

            UnitType[] ut = Race.GetRaceFromID(_player1Info.CapitolRaceID).GetUnitTypesOfRace();

            for (int i = 0; i < ut.Length; i++)
            {
                if (MissionHasPlayerRuleForPlayerWithParam("NoUnit", playerNum, ut[i].Name))
                {
                    unitTypes.Enqueue(ut[i]);
                }
            }

            if (_player1Info.CapitolRaceID != _player2Info.CapitolRaceID)
            {
                ut = Race.GetRaceFromID(_player2Info.CapitolRaceID).GetUnitTypesOfRace();

                for (int i = 0; i < ut.Length; i++)
                {
                    if (MissionHasPlayerRuleForPlayerWithParam("NoUnit", playerNum, ut[i].Name))
                    {
                        unitTypes.Enqueue(ut[i]);
                    }
                }
            }

            if (_extraRaces != null)
            {
                for (int i = 0; i < _extraRaces.Length; i++)
                {
                    ut = _extraRaces[i].GetUnitTypesOfRace();

                    for (int j = 0; j < ut.Length; j++)
                    {
                        if (MissionHasPlayerRuleForPlayerWithParam("NoUnit", playerNum, ut[j].Name))
                        {
                            unitTypes.Enqueue(ut[j]);
                        }
                    }
                }
            }

            // The queue is drained into an array in the same order it was filled.
            UnitType[] unitTypeArray = new UnitType[unitTypes.Count];

            int currentQueuePosition = 0;

            while (unitTypes.Count > 0)
            {
                unitTypeArray[currentQueuePosition] = (UnitType)unitTypes.Dequeue();

                currentQueuePosition++;
            }

            return unitTypeArray;
        }
    }

    /// <summary>
    /// Player infos, objectives, the rule array, victory conditions and prerequisites are shared
    /// references. Each script is cloned, so its OccuranceCount can change without affecting the
    /// original mission.
    /// </summary>
    public CampaignMission Clone()
    {
        CampaignMission clone = new CampaignMission();
        clone._mapInfo = this._mapInfo;
        clone._name = _name;
        clone._id = _id;
        clone._description = _description;
        clone._player1Info = _player1Info;
        clone._player2Info = _player2Info;
        clone._missionObjectives = _missionObjectives;
        clone._playerRules = this._playerRules;
        clone._scripts = new MissionScript[this._scripts.Length];
        for (int i = 0; i < _scripts.Length; i++)
        {
            clone._scripts[i] = _scripts[i].Clone();
        }
        clone._victoryConditions = this._victoryConditions;
        clone._prerequisites = this._prerequisites;
        clone._enabledInDemo = this._enabledInDemo;
        return clone;
    }

    /// <summary>
    /// The rule text must match whole, ignoring case (for example NoUnit_Archer), unlike the prefix
    /// matching of the query methods. A new array replaces _playerRules instead of being edited in
    /// place, so a clone sharing the old array keeps its rules.
    /// </summary>
    public void RemoveRule(string ruleName, int playerNum)
    {
        bool found = false;

        for (int i = 0; i < _playerRules.Length; i++)
        {
            if (_playerRules[i].PlayerNum == playerNum && _playerRules[i].Rule.ToLower() == ruleName.ToLower())
            {
                found = true;
            }
        }

        // With no match, the array is left untouched and nothing is allocated.
        if (!found)
        {
            return;
        }

        int currentPosition = 0;
        PlayerRule[] newPlayerRules = new PlayerRule[_playerRules.Length - 1];

        for (int i = 0; i < _playerRules.Length; i++)
        {
            if (!(_playerRules[i].PlayerNum == playerNum && _playerRules[i].Rule.ToLower() == ruleName.ToLower()))
            {

                newPlayerRules[currentPosition] = _playerRules[i];
                currentPosition++;
            }
        }

        _playerRules = newPlayerRules;
    }

    /// <summary>
    /// Loads the mission XML from its resource path. Each attribute read below must be present, and
    /// numbers are parsed with Global.NumFormatInfo.
    /// </summary>
    public CampaignMission(string campaignMissionFileLocation, string id, string[] prerequisites, bool enabledInDemo)
    {
        _id = id;
        _prerequisites = prerequisites;
        _enabledInDemo = enabledInDemo;

        XmlDocument missionDocument = new XmlDocument();
        XmlNodeList playerNodes = null;
        XmlNodeList winNodes = null;
        XmlNodeList loseNodes = null;

        XmlNodeList scriptNodes = null;
        XmlNodeList playerRuleNodes = null;
        XmlNodeList extraRaceNodes = null;
        XmlNodeList victoryConditionNodes = null;

        missionDocument.Load(Global.GetWadItem(campaignMissionFileLocation));
        string missionNode = "/Mission/";
        _name = missionDocument.SelectSingleNode(missionNode + "Name").InnerText;
        _description = missionDocument.SelectSingleNode(missionNode + "Description").InnerText;
        _mapInfo = new MapInfo(campaignMissionFileLocation, true);

        int num = 0;
        string pName = "";
        int money = 0;
        string capitolRace = "";
        string colorName = "";
        playerNodes = missionDocument.GetElementsByTagName("Player");
        // Player 1 is always named Leader and its Name attribute is not read. Any other number is
        // stored as player 2, with the last such element winning.
        for (int i = 0; i < playerNodes.Count; i++)
        {
            num = 0;
            pName = "";
            money = 0;
            capitolRace = "";

            num = int.Parse(playerNodes[i].Attributes["Num"].Value, Global.NumFormatInfo);
            if (num == 1)
            {
                pName = "Leader";
            }
            else
            {
                pName = playerNodes[i].Attributes["Name"].Value;
            }
            money = int.Parse(playerNodes[i].Attributes["Money"].Value, Global.NumFormatInfo);
            capitolRace = playerNodes[i].Attributes["CapitolRace"].Value;
            colorName = playerNodes[i].Attributes["ColorName"].Value;

            if (num == 1)
            {
                _player1Info = new PlayerInfoForCampaignMission(num, pName, money, capitolRace, colorName);
            }
            else
            {
                _player2Info = new PlayerInfoForCampaignMission(num, pName, money, capitolRace, colorName);
            }
        }

        // Win and Lose elements are collected in document order from anywhere in the file.
        winNodes = missionDocument.GetElementsByTagName("Win");
        string[] winObjectives = new string[winNodes.Count];
        for (int i = 0; i < winNodes.Count; i++)
        {
            winObjectives[i] = winNodes[i].InnerText;
        }

        loseNodes = missionDocument.GetElementsByTagName("Lose");
        string[] loseObjectives = new string[loseNodes.Count];
        for (int i = 0; i < loseNodes.Count; i++)
        {
            loseObjectives[i] = loseNodes[i].InnerText;
        }

        _missionObjectives = new CampaignMissionObjectives(winObjectives, loseObjectives);

        int scriptOccuranceCount = 0;
        num = 0;
        string playerNum = "";
        string trigger = "";
        string scriptActions = "";

        scriptNodes = missionDocument.GetElementsByTagName("Script");

        _scripts = new MissionScript[scriptNodes.Count];

        for (int i = 0; i < scriptNodes.Count; i++)
        {
            scriptOccuranceCount = int.Parse(scriptNodes[i].Attributes["OccuranceCount"].Value, Global.NumFormatInfo);

            playerNum = scriptNodes[i].Attributes["PlayerNum"].Value;
            // PlayerNum "any", in any case, is stored as -1.
            if (playerNum.ToLower() == "any")
            {
                num = -1;
            }
            else
            {
                num = int.Parse(playerNum, Global.NumFormatInfo);
            }

            trigger = scriptNodes[i].SelectSingleNode("Trigger").InnerText;
            scriptActions = scriptNodes[i].SelectSingleNode("Action").InnerText;

            // Action text is trimmed and split into one action per line, each trimmed again, which
            // strips indentation and a trailing \r: "\n  A\r\n  B\n" gives A and B.
            scriptActions = scriptActions.Trim();

            string[] actions = scriptActions.Split('\n');

            for (int j = 0; j < actions.Length; j++)
            {
                actions[j] = actions[j].Trim();
            }

            _scripts[i] = new MissionScript(scriptOccuranceCount, num, trigger, actions);
        }

        playerRuleNodes = missionDocument.GetElementsByTagName("PlayerRule");

        _playerRules = new PlayerRule[playerRuleNodes.Count];

        string playerNumber = "";
        string rule = "";

        for (int i = 0; i < playerRuleNodes.Count; i++)
        {
            playerNumber = playerRuleNodes[i].Attributes["PlayerNum"].Value;
            num = int.Parse(playerNumber, Global.NumFormatInfo);
            rule = playerRuleNodes[i].Attributes["Rule"].Value;

            _playerRules[i] = new PlayerRule(num, rule);
        }

        string raceID = "";

        extraRaceNodes = missionDocument.GetElementsByTagName("ExtraRace");

        _extraRaces = new Race[extraRaceNodes.Count];

        for (int i = 0; i < extraRaceNodes.Count; i++)
        {
            raceID = extraRaceNodes[i].InnerText;

            // Extra races are looked up by ID in Race.Races.
            _extraRaces[i] = (Race)Race.Races[raceID];
        }

        VictoryCondition.VictoryConditionType victType = VictoryCondition.VictoryConditionType.None;

        victoryConditionNodes = missionDocument.GetElementsByTagName("VictoryCondition");

        _victoryConditions = new VictoryCondition[victoryConditionNodes.Count];

        for (int i = 0; i < victoryConditionNodes.Count; i++)
        {
            playerNumber = victoryConditionNodes[i].Attributes["PlayerNum"].Value;
            num = int.Parse(playerNumber, Global.NumFormatInfo);

            // Condition has the form Type or Type:Params, and the second colon-separated part
            // becomes the parameters: KillUnitType:Archer_2 stores Archer_2.
            string[] conditionParameters = victoryConditionNodes[i].Attributes["Condition"].Value.Split(':');

            switch (conditionParameters[0])
            {
                case "KillAllEnemyUnits":
                    victType = VictoryCondition.VictoryConditionType.KillAllEnemyUnits;
                    break;
                case "TakeEnemyCapitol":
                    victType = VictoryCondition.VictoryConditionType.TakeEnemyCapitol;
                    break;
                case "EscortUnitTypeToLocation":
                    victType = VictoryCondition.VictoryConditionType.EscortUnitTypeToLocation;
                    break;
                case "KillUnitType":
                    victType = VictoryCondition.VictoryConditionType.KillUnitType;
                    break;
                case "OwnCityPercent":
                    victType = VictoryCondition.VictoryConditionType.OwnCityPercent;
                    break;
                // The data name BeginTurn maps to ReachTurn.
                case "BeginTurn":
                    victType = VictoryCondition.VictoryConditionType.ReachTurn;
                    break;
                case "ConquerCity":
                    victType = VictoryCondition.VictoryConditionType.ConquerCity;
                    break;
                default:
                    victType = VictoryCondition.VictoryConditionType.None;
                    break;
            }

            // An unrecognised type name leaves its array entry null, so readers of
            // VictoryConditions can meet null slots.
            if (victType != VictoryCondition.VictoryConditionType.None)
            {
                if (conditionParameters.Length > 1)
                {
                    _victoryConditions[i] = new VictoryCondition(num, victType, conditionParameters[1]);
                }
                else
                {
                    _victoryConditions[i] = new VictoryCondition(num, victType, "");
                }
            }
        }
    }

    /// <summary>
    /// Used by Clone, which assigns the fields it copies.
    /// </summary>
    private CampaignMission()
    {
    }
}
