/*
 * Keeps an on/off state that Button clicks flip, raising OnToggle after each flip. Off and Disable
 * change the state without raising it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// On an object with a Button: each click flips isOn and raises OnToggle.
public class ToggleButton : MonoBehaviour
{
    public UnityEvent OnToggle = new UnityEvent();

    private bool theOnFlag;
    private bool theDisabledFlag;

    public bool isOn { get { return theOnFlag; } }

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (theDisabledFlag)
            return;

        theOnFlag = !theOnFlag;
        OnToggle.Invoke();
    }

    public void Off()
    {
        theOnFlag = false;
    }

    public void Disable()
    {
        // Nothing here enables the button again, so from now on clicks are ignored.
        theDisabledFlag = true;
        theOnFlag = false;
    }
}
