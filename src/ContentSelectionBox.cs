using UnityEngine;
using UnityEngine.UI;

// A box to pick a content by (free or premium): a click makes its content the active one.
public class ContentSelectionBox : MonoBehaviour
{
    public ContentMode mode;

    private void Awake()
    {
        Button button = GetComponent<Button>();
        if (button != null)
            button.onClick.AddListener(OnClick);
    }

    public virtual void OnClick()
    {
        Toolbox.Shared.Audio.Play("ButtonClick");
        Toolbox.Shared.ContentManager.ActivateMode(mode);
        PlayMakerFSM.BroadcastEvent("ContentSelected");
    }
}
