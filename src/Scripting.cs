/*
 * Runs campaign scripts and a single tutorial hover. Scripts match on trigger text (ignoring
 * case), player number and remaining occurrences. AddAnyActionsForTriggerToGameActionQueue checks
 * for a match, queues its actions as game action events, then uses up one occurrence, while the
 * cash and If methods evaluate their own conditions. The hover lives in static fields that
 * AddTutorialHover sets, DismissTutorialHover clears and DrawTutorialHover renders while shown.
 */
using System;
using System.Drawing;
using static FontHandler;
using LOL;

public class Scripting
{
    /// <summary>
    /// Only one hover exists at a time; each AddTutorialHover call overwrites all of these fields
    /// and makes it visible.
    /// </summary>
    static private bool _showTutorialHover = false;
    static private int _xPixel = 0;
    static private int _yPixel = 0;
    static private string _message = "";
    static private bool _pointRight = false;
    static private bool _pointUp = false;

    public enum TutorialHoverTypes {
        None,
        BuyMenu,
        BuyUnit,
        SelectCell,
        BeginMove,
        MoveToDestination,
        AttackUnit,
        EndTurn,
        Indefinite,
        All
    }

    /// <summary>
    /// An empty _parameters lets any parameters of the same type dismiss the hover.
    /// </summary>
    static private Scripting.TutorialHoverTypes _tutorialHoverType = Scripting.TutorialHoverTypes.None;
    static private string _parameters = "";

    /// <summary>
    /// An OccuranceCount of -1 means unlimited and is never decremented. A null mission yields
    /// false.
    /// </summary>
    static public bool CheckActionListForTrigger(string scriptTrigger, CampaignMission campaignMission, int playerNum) {
        if (campaignMission != null) {
            for (int i = 0; i < campaignMission.Scripts.Length; i++) {
                if (campaignMission.Scripts[i].Trigger.ToLower() == scriptTrigger.ToLower() && 
                    campaignMission.Scripts[i].PlayerNum == playerNum && 
                    (campaignMission.Scripts[i].OccuranceCount > 0 || campaignMission.Scripts[i].OccuranceCount == -1) ) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same match as CheckActionListForTrigger and returns the first match's actions, or
    /// an empty array if nothing matches.
    /// </summary>
    static public string[] ReturnActionListForTrigger(string scriptTrigger, CampaignMission campaignMission, int playerNum) {
        for (int i = 0; i < campaignMission.Scripts.Length; i++) {
            if (campaignMission.Scripts[i].Trigger.ToLower() == scriptTrigger.ToLower() && campaignMission.Scripts[i].PlayerNum == playerNum) {
                if (campaignMission.Scripts[i].OccuranceCount > 0 || campaignMission.Scripts[i].OccuranceCount == -1) {
                    return campaignMission.Scripts[i].Actions;
                }
            }
        }
        return new string[0];
    }

    static public void AddActionsToGameActionQueue(string[] scriptActions) {
        string actionName = "";
        for (int i = 0; i < scriptActions.Length; i++) {
            // The action name is the text before the first colon, so "Hover:10,20" gives "Hover";
            // the full string is enqueued alongside it.
            if (scriptActions[i].IndexOf(":") > -1) {
                actionName = scriptActions[i].Substring(0, scriptActions[i].IndexOf(":"));
            }
            else {
                actionName = scriptActions[i];
            }
            GameInProgress.GameActionQueueEvent.ActionQueue.Enqueue(new GameInProgress.GameActionQueueEvent(actionName, scriptActions[i], ""));
        }
    }

    /// <summary>
    /// Only the first matching script with a count above zero loses one occurrence; scripts at -1
    /// are skipped.
    /// </summary>
    static public void NoteOccurace(string scriptTrigger, int playerNum) {
        CampaignMission campaignMission = GameInProgress.ThisGame.MyCampaignMission;
        for (int i = 0; i < campaignMission.Scripts.Length; i++) {
            if (campaignMission.Scripts[i].Trigger.ToLower() == scriptTrigger.ToLower() && campaignMission.Scripts[i].PlayerNum == playerNum) {
                if (campaignMission.Scripts[i].OccuranceCount > 0) {
                    campaignMission.Scripts[i].OccuranceCount = campaignMission.Scripts[i].OccuranceCount - 1;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Queueing comes before NoteOccurace, so a script with one occurrence left fires once, drops
    /// to zero, and is rejected by the check from then on.
    /// </summary>
    static public void AddAnyActionsForTriggerToGameActionQueue(string scriptTrigger, int playerNum) {
        if (CheckActionListForTrigger(scriptTrigger, GameInProgress.ThisGame.MyCampaignMission, playerNum)) {
            AddActionsToGameActionQueue(ReturnActionListForTrigger(scriptTrigger, GameInProgress.ThisGame.MyCampaignMission, playerNum));
            NoteOccurace(scriptTrigger, playerNum);
        }
    }

    static public void AddTutorialHover(int xPixelOfArrowPoint, int yPixelOfArrowPoint, string message, bool pointRight, bool pointUp,
        Scripting.TutorialHoverTypes tutorialHoverType, string parameters) {

        _showTutorialHover = true;
        _xPixel = xPixelOfArrowPoint;
        _yPixel = yPixelOfArrowPoint;
        _message = message;
        _pointUp = pointUp;
        _pointRight = pointRight;
        _tutorialHoverType = tutorialHoverType;
        _parameters = parameters;
    }

    static public void DismissTutorialHover(TutorialHoverTypes tutorialHoverType, string parameters) {
        // All hides the hover unconditionally; otherwise the type must match, and the parameters
        // must be equal or the stored ones empty.
        if (tutorialHoverType == Scripting.TutorialHoverTypes.All || 
            (tutorialHoverType == _tutorialHoverType && (_parameters == parameters || _parameters == ""))) {
            _showTutorialHover = false;
        }
    }

    static public void DrawTutorialHover() {
        if (_showTutorialHover) {
            float spriteEffect = 1f;
            // Pointing right passes -1 as the sprite effect and shifts the box left by its width,
            // so the box ends at the given x.
            if (_pointRight) {
                spriteEffect = -1f;
            }

            int xPixel = _xPixel;
            if (_pointRight) {
                xPixel = _xPixel - Global.TutorialHoverWidth;
            }

            int yPixel = _yPixel;
            int yPixelText = yPixel;
            // Pointing down places the box above the point; pointing up keeps the box below it and
            // drops the text 10 more pixels.
            if (!_pointUp) {
                yPixel = yPixel - Global.TutorialHoverHeight;
                yPixelText = yPixelText - Global.TutorialHoverHeight;

                Global.DrawingWrapper.SpriteBegin("TutorialHover");
            }
            else {
                Global.DrawingWrapper.SpriteBegin("TutorialHoverUp");
                yPixelText = yPixelText + 10;
            }

            Global.DrawingWrapper.DrawSpriteTile(0, spriteEffect, xPixel, yPixel);
            Global.DrawingWrapper.SpriteEnd();

            Global.DrawingWrapper.FontBegin("GeneralBoldFont");
            // Text wraps within the hover width minus one side buffer on each side.
            Global.DrawingWrapper.DrawText(_message, xPixel + Global.TutorialHoverSideBuffer, yPixelText + 10,
                Global.TutorialHoverWidth - Global.TutorialHoverSideBuffer * 2, Color.Black, TextAlign.Left);
            Global.DrawingWrapper.FontEnd();
        }
    }

    /// <summary>
    /// For a trigger of "HasCash:500" and a cashAmount of 650, 650 &gt;= 500, so the actions are
    /// queued and one occurrence is used.
    /// </summary>
    static public void AddAnyActionsForCashThresholdTrigger(int cashAmount, CampaignMission campaignMission, int playerNum) {
        string scriptTrigger;
        string conditionType, conditionValue;

        for (int i = 0; i < campaignMission.Scripts.Length; i++) {
            scriptTrigger = campaignMission.Scripts[i].Trigger;
            if (scriptTrigger.IndexOf(":", 0) > -1) {
                conditionType = scriptTrigger.Substring(0, scriptTrigger.IndexOf(":", 0));
                conditionValue = scriptTrigger.Substring(scriptTrigger.IndexOf(":", 0) + 1, scriptTrigger.Length - (scriptTrigger.IndexOf(":", 0) + 1));

                // The case-sensitive prefix test runs first, so Int32.Parse sees only HasCash
                // values; a non-numeric value throws.
                if (conditionType == "HasCash" && cashAmount >= Int32.Parse(conditionValue, Global.NumFormatInfo) && 
                    campaignMission.Scripts[i].PlayerNum == playerNum && (campaignMission.Scripts[i].OccuranceCount > 0 || campaignMission.Scripts[i].OccuranceCount == -1)) {
                    // Actions are looked up again by trigger text in the current game's mission.
                    AddActionsToGameActionQueue(ReturnActionListForTrigger(scriptTrigger, GameInProgress.ThisGame.MyCampaignMission, playerNum));
                    NoteOccurace(scriptTrigger, playerNum);
                }
            }
        }
    }

    /// <summary>
    /// The statement has the form condition|result, and the condition splits once on ':' into a
    /// name and an argument.
    /// </summary>
    static public string ProcessIfScript(string scriptStatement, int playerNum) {
        //Get the actions
        string[] actions = scriptStatement.Split(new char[] {'|'}, 3);

        //Get the commands
        string[] command = actions[0].Split(new char[] { ':' }, 2);

        switch (command[0]) {
            case "OwnsAllCities":
                // For "OwnsAllCities:2|Win", this returns "Win" if CheckForCityWin(2, ...) is
                // true, else the condition text "OwnsAllCities:2"; unknown names return an empty
                // string.
                if (GameInProgress.CheckForCityWin(Int32.Parse(command[1], Global.NumFormatInfo), GameInProgress.ThisGame.MyGameMap.gameMapTerrainSquares, 1f)) {
                    return actions[1];
                }
                else {
                    return actions[0];
                }
        }

        return "";
    }
}
