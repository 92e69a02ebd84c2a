/*
 * Fills a player's name and avatar from a UserProfile, using child transforms that Awake looks up
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

// A player's name and avatar. Children: "Name" (text), "Avatar" (Image or SpriteRenderer).
public class PlayerProfileView : MonoBehaviour
{
    private Transform theName;
    private Transform theAvatar;

    private void Awake()
    {
        theName = transform.Find("Name");
        theAvatar = transform.Find("Avatar");
    }

    public void ShowInfo(UserProfile profile)
    {
        theName.gameObject.SetTMPComponentText(profile.name);

        // The same sprite goes to whichever of Image or SpriteRenderer the avatar has, so the view
        // works both on a UI canvas and as a scene object.
        Sprite sprite = Util.GetAvatarSpriteForId(profile.iconId);
        Image image = theAvatar.GetComponent<Image>();
        if (image != null)
            image.sprite = sprite;
        SpriteRenderer spriteRenderer = theAvatar.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
            spriteRenderer.sprite = sprite;
    }
}
