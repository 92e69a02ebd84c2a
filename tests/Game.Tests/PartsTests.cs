/*
 * Exercises standalone game parts outside the map flow: info boxes, alerts and notes,
 * localization, audio and ambient fading, vibration, the hint decoration, PlayMaker actions, time
 * and version helpers, and small extensions. Most tests create their own objects, advance
 * simulated time with Player.Frame and Player.Run, and then check component state. Some drive the
 * full game through Play, Run and Restart from GameTest. Anchor turns a screen point into a world
 * position for placing info boxes, and Fsm supplies a host for PlayMaker actions.
 */
using System;
using System.IO;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using V = global::Vibration;

public class PartsTests : GameTest
{
    static GameObject Anchor(float x, float y)
    {
        GameObject go = new GameObject("Anchor");
        // The z of 10 is the distance in front of the camera used by ScreenToWorldPoint.
        go.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 10));
        return go;
    }

    static RectTransform R(Component c) { return (RectTransform)c.transform; }

    // Over/under the anchor, clamped to the screen, pointer kept on the anchor, grown for long text.
    [Fact]
    public void InfoTextPlacesClampsAndGrows()
    {
        // An anchor at the screen's left edge forces clamping: the box is expected at x −275 with
        // its bottom pointer shifted to −265 to stay near the anchor.
        InfoTextElement above = InfoText.ShowAbove("Hi", Anchor(0, 960), true);
        // Without the third argument neither pointer shows; the box below flips its background
        // (scale y −1), and 80 words grow its height past 160.
        InfoTextElement below = InfoText.ShowBelow(string.Join(" ", Enumerable.Repeat("word", 80)), Anchor(540, 960));
        Player.Run(1.5f);
        Assert.Equal((new Vector2(-275, 100), new Vector2(0.5f, 0), new Vector2(500, 150)), (R(above).anchoredPosition, R(above).pivot, R(above).sizeDelta));
        Assert.True(above.bottomPointer.activeSelf && !above.topPointer.activeSelf);
        Assert.Equal(-265, R(above.bottomPointer.transform).anchoredPosition.x, 2);
        Assert.Equal((new Vector2(0, -70), new Vector2(0.5f, 1), -1f), (R(below).anchoredPosition, R(below).pivot, below.background.transform.localScale.y));
        Assert.False(below.bottomPointer.activeSelf || below.topPointer.activeSelf);
        Assert.True(R(below).sizeDelta.y > 160);
    }

    // onShow, closing after its lifetime or on a tap, onClose; a tap on it misses the board.
    [Fact]
    public void InfoTextClosesAndKeepsTapsFromTheBoard()
    {
        int shown = 0, closed = 0;
        // Lifetime 2 s with no delay: at 1.5 s only onShow has run; by 3 s onClose has run and the
        // object is destroyed.
        InfoTextElement box = InfoText.ShowAbove("Hi", Anchor(540, 300), false, 2f, 0f, () => shown++, () => closed++);
        Player.Run(1.5f);
        Assert.Equal((1, 0), (shown, closed));
        Player.Run(1.5f);
        Assert.True(closed == 1 && box == null);

        Assert.Contains("Tap a cell", Play("0 1"));
        InfoText.HideAll();
        Player.Run(1f);
        Cell cell = Game.transform.Find("Board").GetComponentsInChildren<Cell>().First(c => !c.isTarget);
        Vector2 p = Game.transform.Find("Game Camera").GetComponent<Camera>().WorldToScreenPoint(cell.transform.position);
        // Places the box 175 pixels below the cell's screen point so that the box covers the cell.
        box = InfoText.ShowAbove("Over", Anchor(p.x, p.y - 175));
        Player.Run(1.5f);
        Assert.True(InfoText.IsPointOnInfoBox(p) && !InfoText.IsPointOnInfoBox(p + new Vector2(0, 200)));
        Player.MouseDown(p); Player.Frame(); Player.MouseUp(p); Player.Run(1f);
        Assert.True(cell.isIdle && box == null);
        Player.MouseDown(p); Player.Frame(); Player.MouseUp(p); Player.Run(0.3f);
        Assert.True(cell.isActive);
    }

    // As many buttons as callbacks; a click calls back and closes; a note shows and goes.
    [Fact]
    public void AlertAndNote()
    {
        int approved = 0, closed = 0;
        // Two labels but one callback yield a single button; clicking it calls back and closes the
        // alert.
        Util.ShowAlert("Title", "Body", new[] { "OK", "No" }, new UnityEngine.Events.UnityAction[] { () => approved++ }, () => closed++);
        string screen = Run("screen");
        Assert.Contains("AlertPrefab(Clone)/Title: Title\n  DoozyUI/AlertPrefab(Clone)/Body: Body\n  DoozyUI/AlertPrefab(Clone)/Buttons/Button1/Label: OK", screen);
        Assert.DoesNotContain("Button2", screen);
        Assert.DoesNotContain("AlertPrefab", Run("click Button1"));
        // With no buttons or callbacks, the close button still calls onClose.
        Util.ShowAlert("T", "B", null, null, () => closed++);
        Assert.DoesNotContain("AlertPrefab", Run("click CloseButton"));
        Assert.Equal((1, 1), (approved, closed));

        // A note with its symbol shown and a 1 s lifetime is gone after one second.
        Util.ShowNote("Done", true, 1f);
        Assert.Contains("QuickNotePrefab(Clone)/Label: Done", Run("screen"));
        Assert.True(GameObject.Find("DoozyUI/QuickNotePrefab(Clone)/Symbol").activeSelf);
        Assert.DoesNotContain("QuickNotePrefab", Run("wait 1"));
    }

    [Fact]
    public void LanguageSelectSwitchesStringsAndKeepsThem()
    {
        Run("open LanguageSelect");
        string s = Run("click de");
        // Choosing a language broadcasts RefreshLoca and closes the selector.
        Assert.Contains("RefreshLoca", s);
        Assert.DoesNotContain("LanguageSelect", s);
        Assert.Equal("Schließe 3 Level ab", "achievement_finish_level".Localized("3"));
        Assert.Equal(SystemLanguage.German, Toolbox.Shared.User.Profile.language);
        // The choice is stored in the profile, so the map comes back in German after a restart.
        Restart();
        Assert.Contains("map: Startwelt", Run("map"));
        Run("open LanguageSelect");
        Run("click en");
        Assert.Equal("January", "month_jan".Localized());
    }

    // Ambient loop fades in, random sounds every 4-6 s, fades out, fades back in when started again; sound off silences and mutes ads.
    [Fact]
    public void SoundAndAmbient()
    {
        AudioManager audio = Toolbox.Shared.Audio;
        Run("map");
        Assert.Contains(audio.playing.Values, n => n.EndsWith("Loop"));
        // −20 is the full ambient level.
        Assert.Equal(-20f, audio.ambientVolume);
        audio.played.Clear();
        Player.Run(20f);
        // Random sounds every 4–6 s give 20 / 6 ≈ 3.3 to 20 / 4 = 5 plays in 20 s, hence 3 to 5.
        Assert.InRange(audio.played.Count(n => n.Contains("Random")), 3, 5);
        audio.StopAmbient();
        Player.Run(1f);
        // One second into the fade-out the volume lies between −40 and −30.
        Assert.InRange(audio.ambientVolume, -40f, -30f);
        audio.StartAmbient(1);
        Player.Run(1.1f);
        // Restarting mid-fade brings the volume back to −20 within 1.1 s.
        Assert.Equal(-20f, audio.ambientVolume);
        audio.StopAmbient();
        Player.Run(2.1f);
        // A completed fade-out ends at −50 with nothing left playing.
        Assert.Equal(-50f, audio.ambientVolume);
        Assert.Empty(audio.playing);
        audio.PlayRandom(new[] { "A", "B" });
        Assert.Contains(audio.played.Last(), new[] { "A", "B" });

        audio.IsEnabled = false;
        // A disabled audio manager returns −1 instead of playing.
        Assert.Equal(-1, audio.Play("ButtonClick"));
        StringWriter log = new StringWriter();
        TextWriter err = Console.Error;
        // Captures stderr during the restart to read the ads mute log; the finally block restores
        // it even if Restart throws.
        Console.SetError(log);
        try { Restart(); } finally { Console.SetError(err); }
        Assert.Contains("[MobileAds] Muted: True", log.ToString());
        Run("map");
        Player.Run(10f);
        Assert.Empty(Toolbox.Shared.Audio.played);
    }

    // Three styles, 50 ms apart at least, none when switched off (kept).
    [Fact]
    public void VibrationStyles()
    {
        foreach (int style in new[] { V.Light, V.Medium, V.Heavy })
        {
            // Each style is requested twice without a pause, and only the first request counts:
            // six calls record three vibrations.
            Toolbox.Shared.Vibration.Vibrate(style);
            Toolbox.Shared.Vibration.Vibrate(style);
            Player.Run(0.05f);
        }
        Assert.Equal(new object[] { 1, 2, 3 }, AndroidJavaObject.Vibrations.Select(c => c.args[0]));
        Play("0 1");
        AndroidJavaObject.Vibrations.Clear();
        // Finds the first of the 2 × 2 cells that is not part of the solution; index i maps to
        // column i % 2 and row i / 2.
        int cell = Enumerable.Range(0, 4).First(i => !CurrentBoard.solution[i % 2, i / 2]);
        Run("hold " + cell % 2 + " " + cell / 2);
        Assert.Equal(V.Light, AndroidJavaObject.Vibrations.Single().args[0]);
        SolveBoard();
        Player.Run(2f);
        // Solving the board is expected to give three heavy vibrations.
        Assert.Equal(3, AndroidJavaObject.Vibrations.Count(c => (int)c.args[0] == V.Heavy));
        // The switched-off setting survives a restart, so nothing vibrates afterwards.
        Toolbox.Shared.Vibration.SetEnabled(false);
        Restart();
        Toolbox.Shared.Vibration.Vibrate(V.Heavy);
        Assert.Empty(AndroidJavaObject.Vibrations);
    }

    [Fact]
    public void FacebookInitializesAndActivates()
    {
        int count = Facebook.Unity.FB.ActivateAppCount;
        Restart();
        Assert.True(Facebook.Unity.FB.IsInitialized);
        // Each restart initializes the SDK and activates the app exactly once.
        Assert.Equal(count + 1, Facebook.Unity.FB.ActivateAppCount);
    }

    [Fact]
    public void HintDecorationFramesBoardAndFades()
    {
        // Premium access is needed for the hint to be available.
        PremiumUnlocked();
        Play("0 1");
        HintDecoration deco = ((ExtendedGame)Game).hintDecoration;
        Run("hint");
        Player.Run(0.1f);
        Assert.True(deco.gameObject.activeSelf && deco.top.localScale.x > 0 && deco.left.localScale.x > 0);
        Assert.Equal(1f, deco.horizontalMaterial.color.a, 3);
        float offset = deco.verticalMaterial.GetTextureOffset("_MainTex").x;
        // A second hint fades the frame out within 0.5 s, while the vertical texture keeps
        // scrolling.
        Run("hint");
        Player.Run(0.5f);
        Assert.False(deco.gameObject.activeSelf);
        Assert.Equal(0f, deco.horizontalMaterial.color.a, 3);
        Assert.True(deco.verticalMaterial.GetTextureOffset("_MainTex").x > offset);
    }

    static PlayMakerFSM Fsm() { return new GameObject("Fsm").AddComponent<PlayMakerFSM>(); }

    [Fact]
    public void ObjectActions()
    {
        PlayMakerFSM fsm = Fsm();
        GameObject t = new GameObject("T", typeof(Rigidbody), typeof(Animator), typeof(TextMeshPro), typeof(TextMeshProUGUI), typeof(Image)), parent = new GameObject("P");
        var inst = new InstantiateObject { gameObject = t, parent = parent, storeObject = new FsmGameObject() };
        fsm.RunAction(inst);
        Assert.Equal(parent.transform, inst.storeObject.Value.transform.parent);
        // Destroying immediately empties the parent at once rather than at frame end.
        fsm.RunAction(new DestroyObjectImmediate { gameObject = inst.storeObject.Value });
        Assert.True(inst.storeObject.Value == null && parent.transform.childCount == 0);

        FsmOwnerDefault owner = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject };
        owner.GameObject.Value = t;
        fsm.RunAction(new PlayAndForgetAnimation { gameObject = owner, animName = "Pop" });
        Assert.Equal("Pop", t.GetComponent<Animator>().lastState);
        fsm.RunAction(new setTextmeshProTextColor { gameObject = owner, textColor = Color.red, everyFrame = false });
        Assert.Equal(Color.red, t.GetComponent<TextMeshPro>().color);
        // everyFrame is true, so the text is expected after the next frame.
        fsm.RunAction(new setTextmeshProUGUIText { gameObject = owner, textString = "Hello", everyFrame = true });
        Player.Frame();
        Assert.Equal("Hello", t.GetComponent<TextMeshProUGUI>().text);

        Material fader = new Material(Shader.Find("UI/Default"));
        fsm.RunAction(new SetFaderImageMaterial { material = fader, image = t.GetComponent<Image>() });
        var cutoff = new SetFaderImageCutoff { value = 0.3f, image = t.GetComponent<Image>() };
        fsm.RunAction(cutoff);
        // The cutoff action keeps running, so changing its value takes effect on the following
        // frame.
        cutoff.value.Value = 0.7f;
        Player.Frame();
        Assert.Equal(0.7f, fader.GetFloat("_Cutoff"));

        Rigidbody body = t.GetComponent<Rigidbody>();
        body.Sleep();
        fsm.RunAction(new WakeAllRigidBodies());
        Assert.False(body.IsSleeping());
        body.Sleep();
        fsm.RunAction(new WakeUp { gameObject = owner });
        Assert.False(body.IsSleeping());
    }

    [Fact]
    public void VectorActionsAndRotateTowards()
    {
        PlayMakerFSM fsm = Fsm();
        FsmVector3 v = new Vector3(30, 40, 0);
        // Sets a 0.1 s frame, so the per-second action scales (30, 40) to (3, 4); normalizing by
        // length 5 gives (0.6, 0.8).
        Player.Frame(0.1f);
        fsm.RunAction(new Vector3PerSecond { vector3Variable = v });
        Assert.Equal(new Vector3(3, 4, 0), v.Value);
        fsm.RunAction(new Vector3Normalize { vector3Variable = v });
        Assert.Equal(new Vector3(0.6f, 0.8f, 0), v.Value);

        var rot = new Vector3RotateTowards();
        rot.Reset();
        rot.currentDirection.Value = Vector3.right;
        rot.targetDirection.Value = Vector3.up * 2;
        rot.rotateSpeed = 90f;
        rot.maxMagnitude = 0.5f;
        // Turning 90 °/s for 0.5 s gives 45°, and the test expects the length to grow from 1 to
        // 1.5 toward the target's 2.
        fsm.RunAction(rot);
        Player.Frame(0.5f);
        Vector3 d = rot.currentDirection.Value;
        Assert.Equal(45.0, Math.Atan2(d.y, d.x) * 180 / Math.PI, 2);
        Assert.Equal(1.5f, d.magnitude, 3);
        // Further half-second frames bring the direction exactly onto the target.
        Player.Run(1f, 0.5f);
        Assert.Equal(Vector3.up * 2, rot.currentDirection.Value);
    }

    // Scaled time follows the time scale, real time not; zero finishes at once.
    [Fact]
    public void WaitTiming()
    {
        PlayMakerFSM fsm = Fsm();
        Wait scaled = new Wait { time = 1f, finishEvent = new FsmEvent("Scaled") }, real = new Wait { time = 1f, finishEvent = new FsmEvent("Real"), realTime = true };
        fsm.RunAction(scaled);
        fsm.RunAction(real);
        // At scale 0.5, 1.1 s of real time is only 0.55 s of scaled time; the scaled wait finishes
        // once 2.1 s have passed.
        Time.timeScale = 0.5f;
        Player.Run(0.9f);
        Assert.False(scaled.Finished || real.Finished);
        Player.Run(0.2f);
        Assert.True(real.Finished && !scaled.Finished);
        Player.Run(1f);
        Assert.True(scaled.Finished);
        fsm.RunAction(new Wait { time = 0f, finishEvent = new FsmEvent("Now") });
        // Each wait sends its own event followed by FINISHED; the zero-time wait does so as soon
        // as it runs.
        Assert.Equal(new[] { "Real", "FINISHED", "Scaled", "FINISHED", "Now", "FINISHED" }, fsm.ReceivedEvents);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void Benchmark03SpawnsTexts(int spawnType)
    {
        GameObject go = new GameObject("Bench");
        // Kept inactive while configuring, so the component starts with SpawnType and TheFont
        // already set.
        go.SetActive(false);
        var bench = go.AddComponent<TMPro.Examples.Benchmark03>();
        bench.SpawnType = spawnType;
        bench.TheFont = new Font { material = new Material(Shader.Find("UI/Default")) };
        go.SetActive(true);
        Player.Frame();
        // Type 0 spawns TextMeshPro objects and type 1 plain TextMesh objects, twelve of each
        // showing "@".
        Assert.Equal(12, Player.AllObjects.Count(o => (spawnType == 0 ? o.GetComponent<TextMeshPro>()?.text : o.GetComponent<TextMesh>()?.text) == "@"));
    }

    [Theory]
    [InlineData(61234, "01:01.234", "01:01", "01:01")]
    [InlineData(5670, "00:05.670", "00:05", "5.67")]
    [InlineData(3723000, "02:03.000", "02:03", "01:02:03")]
    public void TimeFormats(int ms, string withMs, string plain, string shortForm)
    {
        Assert.Equal((withMs, plain, shortForm), (Util.GetFormattedTime(ms, true), Util.GetFormattedTime(ms, false), Util.GetFormattedTimeShort(ms)));
    }

    [Fact]
    public void UtilRules()
    {
        // Each part takes three decimal digits: 1 × 1,000,000 + 2 × 1,000 + 3 = 1002003, so 1.10.0
        // (1010000) beats 1.9.9 (1009009).
        Assert.Equal(1002003L, Util.VersionStringToLong("1.2.3"));
        Assert.True(Util.VersionStringToLong("1.10.0") > Util.VersionStringToLong("1.9.9"));
        // An offset of −1 yields the previous month in yyyyMM form.
        Assert.Equal(DateTime.Now.AddMonths(-1).ToString("yyyyMM"), Util.GetContentIdFromDate(-1));
        Assert.Equal("w7ZrIQ==", Util.Base64Encode("ök!"));
        string zeros = Convert.ToBase64String(new byte[16]);
        Assert.Null(Util.Decrypt(Convert.ToBase64String(new byte[256]) + ":" + zeros + ":" + zeros));
    }

    [Fact]
    public void ExtensionsAndRewards()
    {
        GameObject root = new GameObject("R"), a = new GameObject("A");
        a.transform.SetParent(root.transform);
        new GameObject("X").transform.SetParent(root.transform);
        new GameObject("X").transform.SetParent(a.transform);
        // The search is recursive, so it finds the X under A as well as the one directly under R.
        Assert.Equal(2, root.transform.FindChildren("X").Count);
        Assert.True((new Vector2(1, 0).Rotate(90) - new Vector2(0, 1)).magnitude < 1e-4f);
        var list = Enumerable.Range(0, 50).ToList();
        list.Shuffle();
        Assert.Equal(Enumerable.Range(0, 50), list.OrderBy(i => i));
        // Shuffling keeps all 50 values but changes their order; an unchanged order has a chance
        // of 1 in 50!.
        Assert.NotEqual(Enumerable.Range(0, 50), list);
        Assert.Equal((25, 0), (RewardItem.GetAmountForType(RewardItem.Type.EnergyLarge), RewardItem.GetAmountForType(RewardItem.Type.None)));
    }
}
