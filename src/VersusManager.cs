/*
 * Tracks whether a versus run is under way, its win count, and whether a result was ever posted.
 * These are read from PlayerPrefs in the constructor and written back after each change. Enter
 * starts a run. LoadNextMatch fetches an opponent for the current win count and makes that match
 * the selected level. PostResult reports the times, counts a win or ends the run, and feeds the
 * achievement goals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;

// The versus mode: a run bought with coins goes on while the player beats the opponents the
// server sends, and ends on a loss or after AppConfig.VersusRunLength wins; kept in PlayerPrefs.
public class VersusManager
{
    private const string RUN_ACTIVE = "VERSUS_RUN_ACTIVE";
    private const string RUN_WINS = "VERSUS_RUN_WINS";
    private const string PLAYED = "VERSUS_PLAYED";

    private bool theActiveRunFlag;
    private int theWins;
    private bool thePlayedFlag;

    public VersusManager()
    {
        // Reads only PlayerPrefs, so it needs no other service to exist yet.
        theActiveRunFlag = PlayerPrefs.GetInt(RUN_ACTIVE, 0) == 1;
        theWins = PlayerPrefs.GetInt(RUN_WINS, 0);
        thePlayedFlag = PlayerPrefs.GetInt(PLAYED, 0) == 1;
    }

    public int entryFee
    {
        get { return Toolbox.Shared.AppConfig.VersusEntryFee; }
    }

    public bool hasActiveRun
    {
        get { return theActiveRunFlag; }
    }

    // Wins in the current (or the last) run
    public int wins
    {
        get { return theWins; }
    }

    public bool hasPlayedVersus
    {
        get { return thePlayedFlag; }
    }

    // Starts a run (the entry fee is already paid)
    public void Enter()
    {
        theActiveRunFlag = true;
        theWins = 0;
        Store();
    }

    // Asks the server for the next opponent; on success the match is the selected level
    public void LoadNextMatch(UnityAction<bool> onComplete)
    {
        // The round sent is the win count, so the first match of a run is round 0.
        string round = theWins.ToString();
        string lang = Toolbox.Shared.LocaManager.activeLanguageKey;
        var form = new Dictionary<string, string> { { "round", round }, { "lang", lang } };

        // The signed values are the form's values in the same order.
        Toolbox.Shared.CommManager.PostRequest(AppConfig.ServerHost, "/versus/match", form, null, Toolbox.Shared.CommManager.SignData(round, lang),
            (JSONNode json) =>
            {
                var m = json["m"];
                var opponent = m["o"];
                var match = new VersusMatch(m["r"].AsInt, opponent["id"].Value, opponent["n"].Value, opponent["i"].AsInt,
                                            opponent["l"].Value, m["lvl"].AsInt, m["t"].AsInt, m["d"].AsInt, m["b"].Value);
                Toolbox.Shared.TempData.selectedLevel = new LevelPropertiesVersus(match);
                if (onComplete != null)
                    onComplete(true);
            },
            (JSONNode json) =>
            {
                // On failure, selectedLevel is left as it was.
                if (onComplete != null)
                    onComplete(false);
            });
    }

    public void PostResult(VersusMatch match, int timeInMs, int hintsUsed)
    {
        string round = match.Round.ToString();
        string time = timeInMs.ToString();
        string opponentTime = match.TimeInMs.ToString();
        string hints = hintsUsed.ToString();
        var form = new Dictionary<string, string> { { "round", round }, { "time", time }, { "opponentTime", opponentTime }, { "hints", hints } };
        // Sent without callbacks, so the local state below changes whether or not the server
        // receives it.
        Toolbox.Shared.CommManager.PostRequest(AppConfig.ServerHost, "/versus/result", form, null,
            Toolbox.Shared.CommManager.SignData(round, time, opponentTime, hints), null, null);

        AchievementGroup achievements = Toolbox.Shared.AchievementManager.Current;
        // A win needs a strictly lower time, so a tie counts as a loss and ends the run.
        bool won = timeInMs < match.TimeInMs;

        thePlayedFlag = true;
        if (won)
        {
            theWins++;
            achievements.AddToGoalValue(AchievementManager.Goal.VersusWins, 1);
        }

        // With a VersusRunLength of 5, the fifth win makes wins 5, ends the run and counts it as
        // won. A loss at any round ends the run unwon.
        if (!won || theWins >= Toolbox.Shared.AppConfig.VersusRunLength)
        {
            // The run is over and its chest opened
            theActiveRunFlag = false;
            achievements.AddToGoalValue(AchievementManager.Goal.VersusRunsCompleted, 1);
            achievements.AddToGoalValue(AchievementManager.Goal.VersusChestsOpened, 1);
            if (won)
                achievements.AddToGoalValue(AchievementManager.Goal.VersusRunsWon, 1);
        }

        // State is saved before achievements are checked.
        Store();
        achievements.CheckUnlocks();
    }

    private void Store()
    {
        PlayerPrefs.SetInt(RUN_ACTIVE, theActiveRunFlag ? 1 : 0);
        PlayerPrefs.SetInt(RUN_WINS, theWins);
        PlayerPrefs.SetInt(PLAYED, thePlayedFlag ? 1 : 0);
    }
}
