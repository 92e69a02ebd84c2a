using UnityEngine;

// The quick note. Children: "Label" (text), "Symbol" (shown, blinking, when the flag is set).
public class NotePopup : MonoBehaviour
{
    private Transform theLabel;
    private Transform theSymbol;

    private void Awake()
    {
        theLabel = transform.Find("Label");
        theSymbol = transform.Find("Symbol");
    }

    public void Set(string label, bool blinkSymbol)
    {
        theLabel.gameObject.SetTMPComponentText(label);
        if (theSymbol != null)
        {
            theSymbol.gameObject.SetActive(blinkSymbol);
            Animator animator = theSymbol.GetComponent<Animator>();
            if (blinkSymbol && animator != null)
                animator.Play("Blink");
        }
    }
}
