using UnityEngine;

// A gold coin (prefab "CoinFly", a RectTransform under DoozyUI) that bursts out from where it is
// put, flies to the coin counter (the object named "CoinsButton", else the canvas' top right
// corner) and there shows one hidden coin in the counter.
public class CoinFly : MonoBehaviour
{
    private const float BurstTime = 0.3f;
    private const float FlyTime = 0.6f;
    private const float BurstDistance = 120f;

    private RectTransform theTransform;
    private Vector2 theStart;
    private Vector2 theBurst;
    private Vector2 theTarget;
    private float theStartTime;
    private bool theFlyingFlag = false;

    public static GameObject Spawn()
    {
        return Instantiate(Resources.Load<GameObject>("CoinFly"), GameObject.Find("DoozyUI").transform);
    }

    // The burst direction runs from minAngle by angleStep per coin of a sequence, within maxAngle
    public void Init(float minAngle, float maxAngle, float angleStep, int sequenceId)
    {
        theTransform = GetComponent<RectTransform>();

        float range = maxAngle - minAngle;
        float angle = (minAngle + (range > 0 ? (angleStep * sequenceId) % range : 0)) * Mathf.Deg2Rad;

        theStart = theTransform.anchoredPosition;
        theBurst = theStart + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * BurstDistance;
        theTarget = GetCounterPosition();
        theStartTime = Time.unscaledTime;
        theFlyingFlag = true;
    }

    private void Update()
    {
        if (!theFlyingFlag)
            return;

        float t = Time.unscaledTime - theStartTime;
        if (t < BurstTime)
        {
            float p = t / BurstTime;
            theTransform.anchoredPosition = Vector2.Lerp(theStart, theBurst, 1f - (1f - p) * (1f - p));
        }
        else if (t < BurstTime + FlyTime)
        {
            float p = (t - BurstTime) / FlyTime;
            theTransform.anchoredPosition = Vector2.Lerp(theBurst, theTarget, p * p);
        }
        else
        {
            theFlyingFlag = false;
            theTransform.anchoredPosition = theTarget;
            Toolbox.Shared.User.UnhideGoldCoin(1);
            Destroy(gameObject);
        }
    }

    private Vector2 GetCounterPosition()
    {
        GameObject canvasObject = GameObject.Find("DoozyUI");
        GameObject counter = GameObject.Find("CoinsButton");
        if (counter != null)
            return canvasObject.GetComponent<Canvas>().WorldToCanvas(counter);

        Rect rect = canvasObject.GetComponent<RectTransform>().rect;
        return new Vector2(rect.width / 2, rect.height / 2);
    }
}
