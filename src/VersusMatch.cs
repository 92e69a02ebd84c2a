/*
 * Holds one round of a versus match as read-only data built in a single constructor call. The
 * constructor turns raw values into an opponent profile, a Difficulty and a Board parsed from
 * JSON.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class VersusMatch
{
    public VersusMatch(int round, string opponentId, string opponentName, int opponentIcon, string opponentLanguage, int levelId, int timeInMs, int difficulty, string boardData)
    {
        Round = round;
        Opponent = new UserProfile(opponentId, opponentName, opponentIcon, opponentLanguage, string.Empty);
        TimeInMs = timeInMs;
        // Enum.ToObject does not validate, so an int with no named member is stored as it is.
        Difficulty = (Difficulty)Enum.ToObject(typeof(Difficulty), difficulty);
        LevelId = levelId;
        // boardData is parsed as JSON here and the resulting node is handed to the Board
        // constructor.
        BoardData = new Board(JSON.Parse(boardData));
    }

    public UserProfile Opponent { get; private set; }

    public int TimeInMs { get; private set; }

    public Difficulty Difficulty { get; private set; }

    public int LevelId { get; private set; }

    public Board BoardData { get; private set; }
    
    public int Round { get; private set; }
}
