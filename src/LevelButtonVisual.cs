/*
 * Visible part of a level button. It forwards state events to its PlayMakerFSM, writes one text
 * into every label, holds the completion, difficulty and assist data set by LevelButton, and runs
 * OnSelectCallback when SelectLevel is called. SpawnGoldCoin launches a flying coin from the
 * difficulty marker.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelButtonVisual : MonoBehaviour 
{
    public const string EVENT_LOCK = "Lock";
    public const string EVENT_UNLOCK = "Unlock";
    public const string EVENT_COMPLETE = "Complete";
    public const string EVENT_PLAY = "PlayLevel";
    public const string EVENT_LEVEL_SELECT = "LevelSelect";

    public delegate void OnSelectLevel();

    private PlayMakerFSM            theFSM;
    public  TextMeshPro[]           labels;
    public  Transform               difficulty;

    [HideInInspector]
    public bool isCompleted;
    [HideInInspector]
    public string difficultyText = string.Empty;
    [HideInInspector]
    public bool assistModeUsed = true;

    public OnSelectLevel           OnSelectCallback;

	void Awake () 
    {
        theFSM = GetComponent<PlayMakerFSM>();
    }

    public void SpawnGoldCoin(int sequenceId = 0)
    {
        GameObject doozyUI = GameObject.Find("DoozyUI");
        GameObject cameraObject = GameObject.FindWithTag("MainCamera");
        Camera camera = cameraObject.GetComponent<Camera>();
        Canvas canvas = doozyUI.GetComponent<Canvas>();

        // Viewport coordinates run from 0 to 1 with 0.5 at the centre, so subtracting 0.5 and
        // scaling by canvas size over scale factor gives a position relative to the canvas centre;
        // e.g. x 0.75 on a 1080-pixel canvas at scale 1 gives 270.
        Vector3 coinPosition = camera.WorldToViewportPoint(difficulty.position);
        GameObject coin = CoinFly.Spawn();
        coin.GetComponent<RectTransform>().anchoredPosition = new Vector2((coinPosition.x - 0.5f) * canvas.pixelRect.width / canvas.scaleFactor, (coinPosition.y - 0.5f) * canvas.pixelRect.height / canvas.scaleFactor);
        coin.GetComponent<CoinFly>().Init(-45, 90, 35, sequenceId);
    }

    public void SendEvent(string evt)
    {
        theFSM.SendEvent(evt);
    }

    public void SetLabel(string label)
    {
        foreach(TextMeshPro l in labels)
        {
            l.SetText(label);
        }
    }

    public void SelectLevel()
    {
        if (OnSelectCallback != null)
        {
            OnSelectCallback();
        }
    }
}
