/*
 * Draws an animated rectangular outline from four bar transforms and fades it in and out with
 * iTween. Show widens the given corners, lays the bars along the edges and fades alpha toward 1.
 * Hide fades alpha toward 0 and deactivates the object when the fade completes. Update scrolls the
 * texture of both shared materials every frame. The current alpha is kept in theAlpha, so each
 * fade starts from wherever the previous one stopped.
 */
using UnityEngine;

public class HintDecoration : MonoBehaviour
{
    public Transform left;
    public Transform top;
    public Transform right;
    public Transform bottom;

    public Material horizontalMaterial;
    public Material verticalMaterial;

    public Color color;

    private float theOffset;
    private float theAlpha;
    private float theMoveSpeed = 2f;

    public void Show(Vector3 topLeft, Vector3 bottomRight)
    {
        gameObject.SetActive(true);

        // Widening by half a bar thickness on every side centres each bar just outside the
        // requested box, so the bars' inner edges line up with it.
        float halfThickness = top.localScale.y / 2;
        topLeft.x -= halfThickness;
        topLeft.y += halfThickness;
        bottomRight.x += halfThickness;
        bottomRight.y -= halfThickness;

        transform.position = topLeft;

        float width = bottomRight.x - topLeft.x;
        float height = topLeft.y - bottomRight.y;

        bottom.localScale = top.localScale = new Vector3(width, top.localScale.y, 1);
        right.localScale = left.localScale = new Vector3(height, left.localScale.y, 1);

        top.localPosition = new Vector3(width / 2, 0, 0);
        bottom.localPosition = new Vector3(width / 2, -height, 0);
        left.localPosition = new Vector3(0, -height / 2, 0);
        right.localPosition = new Vector3(width, -height / 2, 0);

        // The texture repeats once per two bar thicknesses of length; e.g. a width of 4 with a
        // thickness of 0.5 gives a scale of 4 / 0.5 / 2 = 4.
        horizontalMaterial.SetTextureScale("_MainTex", new Vector2(width / top.localScale.y / 2, 0));
        verticalMaterial.SetTextureScale("_MainTex", new Vector2(height / top.localScale.y / 2, 0));

        color.a = theAlpha;
        horizontalMaterial.color = color;
        verticalMaterial.color = color;

        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", theAlpha,
            "to", 1f,
            "time", 0.3f,
            "ignoretimescale", true,
            "easeType", iTween.EaseType.easeOutSine,
            "onUpdate", "OnFadeUpdate"
        ));
    }

    private void OnFadeUpdate(float value)
    {
        theAlpha = value;
        Color c = color;
        c.a = theAlpha;
        horizontalMaterial.color = c;
        verticalMaterial.color = c;
    }

    public void Hide()
    {
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", theAlpha,
            "to", 0f,
            "time", 0.3f,
            "ignoretimescale", true,
            "easeType", iTween.EaseType.easeOutExpo,
            "onUpdate", "OnFadeUpdate",
            "onComplete", "OnFadeOutComplete"
        ));
    }

    private void OnFadeOutComplete()
    {
        gameObject.SetActive(false);
    }

    public void Update()
    {
        theOffset += theMoveSpeed * Time.deltaTime;
        horizontalMaterial.SetTextureOffset ("_MainTex", new Vector2(theOffset, 0));
        verticalMaterial.SetTextureOffset ("_MainTex", new Vector2(theOffset, 0));
    }
}
