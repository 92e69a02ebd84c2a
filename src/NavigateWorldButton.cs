using UnityEngine;

// The map's button to the previous or the next content (next: to the premium content, else to the
// free one): it makes that content the active one and loads the map ("Adventure") again.
public class NavigateWorldButton : MonoBehaviour
{
    public bool next = true;

    private void OnMouseUp()
    {
        if (!Util.IsShowingNotification())
        {
            Swiper swiper = GameObject.Find("Swiper").GetComponent<Swiper>();
            if (swiper.isUIEnabled)
                SelectButton();
        }
    }

    public void SelectButton()
    {
        Toolbox.Shared.Audio.Play("ButtonClick");

        Adventure adventure = GetComponentInParent<Adventure>();
        if (adventure != null)
            adventure.PreExitWorld();

        Toolbox.Shared.ContentManager.ActivateMode(next ? ContentMode.Premium : ContentMode.Free);
        // the level chosen or focused on the old map is not one of the new content's
        Toolbox.Shared.TempData.selectedLevel = null;
        Toolbox.Shared.TempData.focusLevel = null;

        if (adventure != null)
        {
            // The old map goes out of sight at once, so the new one finds only its own level buttons
            Transform parent = adventure.transform.parent;
            adventure.gameObject.SetActive(false);
            Destroy(adventure.gameObject);
            Instantiate(Resources.Load<GameObject>("Adventure"), parent);
        }
    }
}
