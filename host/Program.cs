// The start: does the engine's part (loads the scene, runs frames, turns typed commands into
// touches, prints the screen as text) and what the missing PlayMaker graphs would call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game from typed commands: Main boots the scene, then Execute runs each line, lets
/// half a second of frames pass, sets up any map that appeared and returns the screen as text. The
/// static fields below carry state between commands, so Boot must run first.
/// </summary>
public static class Host
{
    /// <summary>
    /// Passed as the sender to calls that answer with an event; Await and Pay clear its
    /// ReceivedEvents before each call and then watch them for the reply.
    /// </summary>
    private static PlayMakerFSM theSender;
    /// <summary>
    /// The map EnterMap last set up, or null when no map is open; Play, Unlock, StartLevel and
    /// Screen branch on it.
    /// </summary>
    private static GameObject theMap;
    /// <summary>
    /// Number of BroadcastLog entries already printed: Screen prints only the entries past it and
    /// then moves it to the end, and EnterMap looks for the starter pack event only past it.
    /// </summary>
    private static int theLogMark;

    public static void Main(string[] args)
    {
        Boot();
        Player.RealTime = true;
        Console.Write(Screen());
        string line;
        // Runs until input ends or "quit" is typed; blank lines give no output, and every other
        // line is echoed after "> " so the output reads as a transcript.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0)
                continue;
            if (line == "quit")
                break;
            Console.WriteLine("> " + line);
            // Execute turns a HostError into its message itself; any other exception, such as a
            // FormatException from a bad wait time, lands here and fails only that command.
            try
            {
                Console.Write(Execute(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    // The scene: cameras, the DoozyUI canvas and the Toolbox, as the engine would load them.
    public static void Boot()
    {
        // Clearing the log and zeroing the mark together keep Screen's Skip(theLogMark) in step,
        // and forgetting theMap makes the first map found count as new.
        Player.Reset();
        PlayMakerFSM.BroadcastLog.Clear();
        theLogMark = 0;
        theMap = null;

        GameObject main = new GameObject("Main Camera");
        // The tag lets Camera.main find this camera, which Click and Touch use to turn world
        // positions into screen points.
        main.tag = "MainCamera";
        main.AddComponent<Camera>().orthographicSize = 4.8f;
        main.transform.position = new Vector3(0, 0, -10);

        GameObject ui = new GameObject("UI Camera");
        ui.layer = LayerMask.NameToLayer("UI");
        ui.AddComponent<Camera>().orthographicSize = 4.8f;

        GameObject doozy = new GameObject("DoozyUI", typeof(RectTransform));
        ((RectTransform)doozy.transform).sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
        // The name "DoozyUI" is what open and ShowMapScreen look up to parent their instances
        // under this canvas, which draws through the UI camera.
        Canvas canvas = doozy.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = ui.GetComponent<Camera>();

        new GameObject("Toolbox").AddComponent<Toolbox>();
        theSender = new GameObject("Host").AddComponent<PlayMakerFSM>();
        Player.Run(0.5f);
    }

    public static string Execute(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            string note = Command(a);
            // Every successful command is followed by half a second of frames and EnterMap, so a
            // map opened by the command or by the game is set up before the screen is printed; a
            // returned note goes above the screen.
            Player.Run(0.5f);
            EnterMap();
            return (note != null ? note + "\n" : string.Empty) + Screen();
        }
        catch (HostError e)
        {
            // A HostError prints only its message, with no screen.
            return e.Message + "\n";
        }
    }

    private class HostError : Exception
    {
        public HostError(string message) : base(message) { }
    }

    private static int Arg(string[] a, int i)
    {
        // A missing or non-integer part fails with the command's own name, e.g. "tap 2" gives
        // "usage: tap needs a number".
        if (a.Length <= i || !int.TryParse(a[i], out int v))
            throw new HostError("usage: " + a[0] + " needs a number");
        return v;
    }

    // the difficulties the game has buttons for
    private static Difficulty Offered(int difficulty)
    {
        // Any value the Difficulty enum doesn't define is refused, e.g. 7 gives "no difficulty 7
        // (1 to 6)".
        if (!Enum.IsDefined(typeof(Difficulty), difficulty))
            throw new HostError("no difficulty " + difficulty + " (1 to 6)");
        return (Difficulty)difficulty;
    }

    private static string Command(string[] a)
    {
        // Each case returns a note to print above the screen, or null; words not listed fall
        // through to the unknown-command error.
        switch (a[0])
        {
            case "open":
                if (a.Length < 2 || Resources.Load<GameObject>(a[1]) == null)
                    throw new HostError("no such prefab");
                // a world (the preview) goes to the scene's root, as the map does, and in place of the map
                bool world = Resources.Load<GameObject>(a[1]).GetComponentInChildren<World>(true) != null;
                if (world)
                    CloseMap();
                // Worlds go to the scene root once the open map is closed; the World search
                // includes inactive children. Any other prefab becomes a child of the DoozyUI
                // canvas.
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>(a[1]), world ? null : GameObject.Find("DoozyUI").transform);
                return null;
            case "click": return Click(string.Join(" ", a.Skip(1)));
            case "tap": Tap(Arg(a, 1), Arg(a, 2), 0f); return null;
            case "hold": Tap(Arg(a, 1), Arg(a, 2), 0.6f); return null;
            // Only the word "right" swipes right; no argument, or any other word, swipes left.
            case "swipe": Swipe(a.Length > 1 && a[1] == "right"); return null;
            // The time defaults to 1 second and is parsed with the invariant culture, so "0.5"
            // needs a dot whatever the system locale.
            case "wait": Player.Run(float.Parse(a.Length > 1 ? a[1] : "1", CultureInfo.InvariantCulture)); return null;
            case "pause":
                Player.Pause(true);
                Player.Frame();
                Player.Pause(false);
                return null;
            case "screen": return null;
            case "map": LoadMap(); return null;
            case "back":
                // leaving a finished game's results for the map is the interstitial's turn
                if (Toolbox.Shared.User.activeGame != null && Toolbox.Shared.User.activeGame.GetComponentInChildren<LevelResultScreen>() != null)
                    Toolbox.Shared.AdManager.ShowInterstitial();
                CloseGame();
                LoadMap();
                return null;
            // LEVEL is a zero-based index into the world's buttons, while TouchLevel's locked
            // message counts from 1; an optional fourth word "assist" turns on assist mode.
            case "play": return Play(Arg(a, 1), Arg(a, 2), a.Length > 3 && a[3] == "assist");
            case "resume":
                if (!Toolbox.Shared.User.ResumeGame())
                    return "no saved game";
                StartLevel();
                return null;
            case "daily":
                if (a.Length < 2 || (a[1] != "memory" && a[1] != "timeattack"))
                    throw new HostError("usage: daily memory|timeattack DIFFICULTY");
                // Daily games set their own level properties and start at once: no map, no level
                // button and no payment.
                Toolbox.Shared.TempData.selectedDiff = Offered(Arg(a, 2));
                Toolbox.Shared.TempData.selectedLevel = a[1] == "memory" ? new LevelPropertiesMemory() : new LevelPropertiesTimeAttack();
                StartLevel();
                return null;
            case "versus": return Versus();
            case "unlock": return Unlock();
            case "wallet":
                return "tickets " + Toolbox.Shared.User.lockedPlayTickets + ", coins " + Toolbox.Shared.User.lockedGoldCoins;
            case "hint": GameButton("Buttons/Hint").OnPointerClick(null); return null;
            case "totals": GameButton("Buttons/Totals").OnPointerClick(null); return null;
            case "sums": GameButton("Buttons/Sum").OnPointerClick(null); return null;
            case "undo": Game().UndoBoardStateFromHistory(); return null;
        }
        throw new HostError("unknown command: " + a[0]);
    }

    // ---------------------------------------
    // what the graphs and scenes would do
    // ---------------------------------------

    private static void LoadMap()
    {
        // Closing the game and the map and then running one frame lets the destroyed objects go
        // before the new Adventure is made; 1.5 seconds of frames come before EnterMap sets it up.
        CloseGame();
        CloseMap();
        Player.Frame();
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Adventure"));
        Player.Run(1.5f);
        EnterMap();
    }

    // The map and the preview each take every "Path"-tagged object in the scene: one at a time.
    private static void CloseMap()
    {
        foreach (AdventurePath view in UnityEngine.Object.FindObjectsOfType<AdventurePath>())
        {
            // Deactivating first hides the object from searches within the same frame, because
            // Destroy only takes effect at the end of the frame.
            view.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(view.gameObject);
        }
        theMap = null;
        ShowMapScreen(false);
    }

    // The map's buttons are a DoozyUI screen on its canvas, shown while a map is open.
    private static void ShowMapScreen(bool show)
    {
        // GameObject.Find sees only active objects, so a screen deactivated for destruction counts
        // as gone; the new instance is renamed because Instantiate adds "(Clone)" and Find would
        // then miss it.
        GameObject screen = GameObject.Find("AdventureScreen");
        if (show && screen == null)
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("AdventureScreen"), GameObject.Find("DoozyUI").transform).name = "AdventureScreen";
        else if (!show && screen != null)
        {
            screen.SetActive(false);
            UnityEngine.Object.Destroy(screen);
        }
    }

    // What the map's graph does when a map opens (also one its next/previous button loads): a locked
    // content hides its path; else the enter animation (coins, then the next level or world), then the info message;
    // then the starter pack offer it was sent, one at a time.
    private static void EnterMap()
    {
        Adventure map;
        // Loops while the Adventure found is not the one last handled, so a map that replaces this
        // one during its animation is set up in turn. Each map is recorded first, so the loop ends
        // once no new map appears.
        while ((map = UnityEngine.Object.FindObjectOfType<Adventure>()) != null && map.gameObject != theMap)
        {
            theMap = map.gameObject;
            ShowMapScreen(true);
            // A locked active content gets LockContent only: no enter animation and no info
            // message.
            if (!Toolbox.Shared.ContentManager.Active.isUnlocked)
            {
                map.LockContent();
                continue;
            }
            // Only LevelPropertiesMain selections get the animation, and the UI stays blocked from
            // the coins through the next-level step.
            if (map.hasEnterAnimation && Toolbox.Shared.TempData.selectedLevel is LevelPropertiesMain)
            {
                map.BlockUI();
                Await(map.AddGoldCoins, "GoldCoinsFinished");
                Await(map.OpenNextLevel, "AnimationFinished");
                Player.Frame();
                // Unity's == is true for a destroyed object, so when the animation replaced this
                // map the loop moves on to the new one without unblocking the old one.
                if (map == null)
                    continue;
                map.UnblockUI();
            }
            map.ShowInfoMessageIfApplicable();
        }
        // The offer is shown only for a ShowStarterPack broadcast that hasn't been printed yet,
        // and only while no StarterPack instance exists, so one offer doesn't open twice.
        if (PlayMakerFSM.BroadcastLog.Skip(theLogMark).Contains("ShowStarterPack") && GameObject.Find("StarterPack(Clone)") == null)
        {
            DoozyUI.UIManager.ShowNotification("StarterPack");
            Player.Frame();
        }
    }

    /// <summary>
    /// Calls with theSender and then runs frames until the named event arrives, for at most 300
    /// frames; it returns either way and reports nothing on timeout.
    /// </summary>
    private static void Await(Action<PlayMakerFSM> call, string done)
    {
        theSender.ReceivedEvents.Clear();
        call(theSender);
        for (int i = 0; i < 300 && !theSender.ReceivedEvents.Contains(done); i++)
            Player.Frame();
    }

    private static void CloseGame()
    {
        if (Toolbox.Shared.User.activeGame != null)
        {
            UnityEngine.Object.Destroy(Toolbox.Shared.User.activeGame.gameObject);
            Player.Frame();
        }
    }

    /// <summary>
    /// Waits, for at most 300 frames, for any event starting with "Payment"; only "PaymentFinished"
    /// counts as paid, so any other Payment event, or none at all, returns false.
    /// </summary>
    private static bool Pay(Action<PlayMakerFSM> payment)
    {
        theSender.ReceivedEvents.Clear();
        payment(theSender);
        for (int i = 0; i < 300 && !theSender.ReceivedEvents.Any(e => e.StartsWith("Payment")); i++)
            Player.Frame();
        return theSender.ReceivedEvents.Contains("PaymentFinished");
    }

    private static string Play(int levelId, int difficulty, bool assist)
    {
        if (theMap == null)
            LoadMap();
        List<LevelButton> buttons = theMap.GetComponentInChildren<World>().buttons;
        if (levelId < 0 || levelId >= buttons.Count)
            throw new HostError("no such level");
        // The difficulty is checked before the button is touched, so a bad number fails without
        // selecting anything.
        Difficulty offered = Offered(difficulty);
        string locked = TouchLevel(buttons[levelId]);
        if (locked != null)
            return locked;
        // The difficulty and assist mode are stored only after the touch has selected the level,
        // and then the ticket price for that difficulty is paid.
        Toolbox.Shared.TempData.selectedDiff = offered;
        Toolbox.Shared.TempData.assistMode = assist;
        if (!Pay(s => Toolbox.Shared.User.PayToPlay(Settings.PlayTicketsForDifficulty(offered), s)))
            return "payment aborted";
        StartLevel();
        return null;
    }

    // The locked month's unlock popup: its coins paid, the map shows the month's path and zooms in on it.
    private static string Unlock()
    {
        // Needs an open map whose active content is still locked; the coin price is the UnlockCost
        // entry at the user's unlockWorldIndex.
        if (theMap == null || Toolbox.Shared.ContentManager.Active.isUnlocked)
            throw new HostError("no locked month on the map");
        if (!Pay(s => Toolbox.Shared.User.PayToUnlock(Settings.UnlockCost[Toolbox.Shared.User.unlockWorldIndex], s)))
            return "payment aborted";
        Adventure map = theMap.GetComponent<Adventure>();
        map.UnlockContent();
        map.UnlockContentZoom();
        Player.Run(3.5f);
        return null;
    }

    private static string Versus()
    {
        if (!Pay(s => Toolbox.Shared.User.PayToVersus(s)))
            return "payment aborted";
        // Clearing selectedLevel first ensures the wait below sees a match loaded by this call,
        // not one left over from earlier; after 300 frames without one, the answer is "no match".
        Toolbox.Shared.TempData.selectedLevel = null;
        Toolbox.Shared.VersusManager.LoadNextMatch(null);
        for (int i = 0; i < 300 && !(Toolbox.Shared.TempData.selectedLevel is LevelPropertiesVersus); i++)
            Player.Frame();
        if (!(Toolbox.Shared.TempData.selectedLevel is LevelPropertiesVersus))
            return "no match";
        StartLevel();
        return null;
    }

    private static void StartLevel()
    {
        // The map gets PreExitWorld before it is destroyed, and its buttons screen goes with it.
        if (theMap != null)
        {
            theMap.GetComponent<Adventure>().PreExitWorld();
            UnityEngine.Object.Destroy(theMap);
            theMap = null;
            ShowMapScreen(false);
        }
        CloseGame();
        // The level is made in this order: PrepareLevel, GetActiveLevel, then LevelLoaded on the
        // active level's properties; 2.5 seconds of frames follow.
        Toolbox.Shared.User.PrepareLevel();
        Toolbox.Shared.User.GetActiveLevel();
        Toolbox.Shared.User.GetActiveLevelProperties().LevelLoaded();
        Player.Run(2.5f);
    }

    // ---------------------------------------
    // input
    // ---------------------------------------

    private static BaseGame Game()
    {
        BaseGame game = Toolbox.Shared.User.activeGame;
        if (game == null)
            throw new HostError("no game open");
        return game;
    }

    private static Button GameButton(string path)
    {
        // path lies below the game's Interface child; a missing or inactive object, or one without
        // a Button, fails with the last path part, e.g. "Buttons/Hint" gives "no Hint button
        // here".
        Transform t = Game().transform.Find("Interface/" + path);
        if (t == null || !t.gameObject.activeInHierarchy || t.GetComponent<Button>() == null)
            throw new HostError("no " + path.Split('/').Last() + " button here");
        return t.GetComponent<Button>();
    }

    private static IEnumerable<Cell> Cells(BaseGame game)
    {
        return game.transform.Find("Board").GetComponentsInChildren<Cell>().Where(c => !c.name.StartsWith("CornerCell"));
    }

    private static void Tap(int col, int row, float holdSeconds)
    {
        BaseGame game = Game();
        Cell cell = Cells(game).FirstOrDefault(c => c.col == col && c.row == row);
        if (cell == null)
            throw new HostError("no cell " + col + " " + row);
        // The screen point comes from the game's own "Game Camera", not Camera.main.
        Vector3 p = game.transform.Find("Game Camera").GetComponent<Camera>().WorldToScreenPoint(cell.transform.position);
        Player.MouseDown(p);
        Player.Frame();
        if (holdSeconds > 0)
            Player.Run(holdSeconds);
        Player.MouseUp(p);
        Player.Frame();
    }

    private static void Swipe(bool right)
    {
        // Fixed screen points at height 960: right goes from x 200 to 880, left the other way,
        // with one move through the midpoint 540; 1 second of frames follows.
        float from = right ? 200 : 880, to = right ? 880 : 200;
        Player.MouseDown(new Vector2(from, 960));
        Player.Frame();
        Player.MouseMove(new Vector2((from + to) / 2, 960));
        Player.Frame();
        Player.MouseUp(new Vector2(to, 960));
        Player.Frame();
        Player.Run(1f);
    }

    private static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    private static string Click(string path)
    {
        // Takes the first active object whose full path equals path or ends with "/" plus path, so
        // "Close" matches any active object named Close, and the order of AllObjects decides
        // between several.
        GameObject go = Player.AllObjects.Where(g => g.activeInHierarchy)
            .FirstOrDefault(g => PathOf(g.transform) == path || PathOf(g.transform).EndsWith("/" + path));
        if (go == null)
            throw new HostError("no object " + path);
        Button button = go.GetComponent<Button>();
        // Checked in order: a Button is clicked directly; a level button that is not a preview one
        // goes through TouchLevel so a lock is reported; any other object needs a 2D collider and
        // a main camera.
        if (button != null)
        {
            button.OnPointerClick(null);
        }
        else if (go.GetComponent<LevelButton>() is LevelButton level && !(level is PreviewLevelButton) && Camera.main != null)
        {
            return TouchLevel(level);
        }
        else if (go.GetComponent<Collider2D>() != null && Camera.main != null)
        {
            Touch(go);
        }
        else
        {
            throw new HostError("nothing to click at " + path);
        }
        return null;
    }

    // a touch on a level button: its graph selects the level only when unlocked, the map only while its buttons are on and no popup shows
    private static string TouchLevel(LevelButton button)
    {
        // Selection is detected by counting level-select broadcasts before and after the touch; a
        // higher count means the level was selected.
        int selects = PlayMakerFSM.BroadcastLog.Count(e => e == LevelButton.EVENT_LEVEL_SELECT);
        Touch(button.gameObject);
        if (PlayMakerFSM.BroadcastLog.Count(e => e == LevelButton.EVENT_LEVEL_SELECT) > selects)
            return null;
        // Without a selection, an open notification is reported first; otherwise the level is
        // called locked and numbered from 1 by its index in the world's buttons.
        if (Util.IsShowingNotification())
            return "a popup is open: close it first";
        return "level " + (button.GetComponentInParent<World>().buttons.IndexOf(button) + 1) + " is locked";
    }

    // a mouse press and release on a world object's collider
    private static void Touch(GameObject go)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
        Player.MouseDown(p);
        Player.Frame();
        Player.MouseUp(p);
        Player.Frame();
    }

    // ---------------------------------------
    // the screen as text
    // ---------------------------------------

    public static string Screen()
    {
        // The board or the map comes first, then one line for each active, enabled, non-empty
        // TextMeshPro text outside the board and the level button visuals, which PrintBoard and
        // PrintMap already show; newlines are flattened to spaces.
        StringBuilder sb = new StringBuilder();
        BaseGame game = Toolbox.Shared.User.activeGame;
        if (game != null)
            PrintBoard(game, sb);
        else if (theMap != null)
            PrintMap(sb);

        Transform board = game != null ? game.transform.Find("Board") : null;
        foreach (GameObject go in Player.AllObjects)
        {
            TMP_Text text = go.GetComponent<TMP_Text>();
            if (text == null || !go.activeInHierarchy || !text.enabled || string.IsNullOrEmpty(text.text))
                continue;
            if ((board != null && go.transform.IsChildOf(board)) || go.GetComponentInParent<LevelButtonVisual>() != null)
                continue;
            sb.Append("  ").Append(PathOf(go.transform)).Append(": ").AppendLine(text.text.Replace("\n", " "));
        }

        List<string> log = PlayMakerFSM.BroadcastLog;
        // Events broadcast since the last screen are listed once; the mark then moves to the end
        // of the log.
        if (log.Count > theLogMark)
            sb.Append("events: ").AppendLine(string.Join(", ", log.Skip(theLogMark)));
        theLogMark = log.Count;
        return sb.ToString();
    }

    private static void PrintBoard(BaseGame game, StringBuilder sb)
    {
        List<Cell> cells = Cells(game).ToList();
        if (cells.Count == 0)
            return;
        // cols and rows are the largest indices, so the loops include them: cells with col 0 to 3
        // give four columns, each printed six characters wide.
        int cols = cells.Max(c => c.col), rows = cells.Max(c => c.row);
        sb.AppendLine("board ([n] kept, (n) excluded, * locked, > target):");
        for (int r = 0; r <= rows; r++)
        {
            StringBuilder line = new StringBuilder(" ");
            for (int c = 0; c <= cols; c++)
            {
                Cell cell = cells.FirstOrDefault(x => x.col == c && x.row == r);
                line.Append(cell == null ? "      " : CellText(cell).PadLeft(6));
            }
            sb.AppendLine(line.ToString().TrimEnd());
        }
    }

    private static string CellText(Cell cell)
    {
        // A target prints as ">12". Other cells add "*" when their animator's last state ends in
        // Locked: "[5] " when kept, "(5) " when excluded, "5  " otherwise.
        string value = cell.transform.Find("Label").GetComponent<TMP_Text>().text;
        if (cell.isTarget)
            return ">" + value;
        string locked = (cell.GetComponent<Animator>().lastState ?? string.Empty).EndsWith("Locked") ? "*" : " ";
        if (cell.isActive)
            return "[" + value + "]" + locked;
        if (cell.isInactive)
            return "(" + value + ")" + locked;
        return value + " " + locked;
    }

    private static readonly string[] VISUAL_STATES = { LevelButton.EVENT_LOCK, LevelButton.EVENT_UNLOCK, LevelButton.EVENT_NEW_UNLOCK, LevelButton.EVENT_COMPLETE };

    private static void PrintMap(StringBuilder sb)
    {
        World world = theMap.GetComponentInChildren<World>();
        if (world == null)
            return;
        sb.AppendLine("map: " + Toolbox.Shared.User.GetContentTitle());
        foreach (LevelButton button in world.buttons)
        {
            LevelButtonVisual visual = button.GetComponentInChildren<LevelButtonVisual>();
            // The state is the last lock, unlock, new-unlock or complete event the visual's FSM
            // received, or "-" when none arrived; complete levels add "silver" when assist mode
            // was used, else "gold".
            string state = visual.GetComponent<PlayMakerFSM>().ReceivedEvents.LastOrDefault(e => VISUAL_STATES.Contains(e)) ?? "-";
            sb.Append("  level ").Append(visual.labels.Length > 0 ? visual.labels[0].text : "?").Append(": ").Append(state);
            if (state == LevelButton.EVENT_COMPLETE)
                sb.Append(" difficulty ").Append(visual.difficultyText).Append(visual.assistModeUsed ? " silver" : " gold");
            sb.AppendLine();
        }
    }
}
