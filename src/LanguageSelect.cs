/*
 * Language picker that vibrates lightly on start. Selecting a language uses the sender object's
 * name, then signals this object's FSM and broadcasts "RefreshLoca".
 */
using UnityEngine;

public class LanguageSelect : MonoBehaviour
{
    private void Start()
    {
        Toolbox.Shared.Vibration.Vibrate(Vibration.Light);
    }

    public void SelectLanguage(GameObject sender)
    {
        Toolbox.Shared.Audio.Play("ButtonClick");

        Toolbox.Shared.LocaManager.SetLanguage(sender.name);
        GetComponent<PlayMakerFSM>().SendEvent("Selected");
        PlayMakerFSM.BroadcastEvent("RefreshLoca");
    }
}
