/*
 * Shows a localized info text above or below this object when Trigger is called and records that
 * it fired. In the editor it draws a white sphere gizmo at the object's position.
 */
using UnityEngine;
using DG.Tweening;


public class PreviewTrigger : MonoBehaviour {
	bool theTriggeredFlag = false;

	public bool isTriggered { get { return theTriggeredFlag; } }

	public string text = string.Empty;

	public InfoText.Layout layout = InfoText.Layout.Below;

	public float lifeTime = 5f;

	public void Trigger () {
		theTriggeredFlag = true;

		InfoTextElement anElement = null;
		switch (layout) {
			case InfoText.Layout.Above:
				anElement = InfoText.ShowAbove ( text.Localized (), this.gameObject, lifeTime: lifeTime );
				break;
			case InfoText.Layout.Below:
				anElement = InfoText.ShowBelow ( text.Localized (), this.gameObject, lifeTime: lifeTime );
				break;
		}

		if ( anElement != null ) {
			// Tap-to-close is turned off, so a tap does not dismiss the shown text.
			anElement.allowTapToClose = false;
		}
	}

	void OnDrawGizmos () {
		Gizmos.color = Color.white;
		Gizmos.DrawSphere ( transform.position, 0.2f );
	}
}
