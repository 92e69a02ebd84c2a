/*
 * On start, logs an analytics event for the current offer, where values other than 1 to 3 log
 * nothing, and plays a medium vibration.
 */
using UnityEngine;
using TMPro;

public class StarterPack : MonoBehaviour {
	public TextMeshProUGUI 		timerLabel;

	private void Start()
	{
		switch (Toolbox.Shared.StarterPackManager.currentOffer)
		{
			case 1: Toolbox.Shared.Analytics.CustomEvent("starter_pack_show_1"); break;
			case 2: Toolbox.Shared.Analytics.CustomEvent("starter_pack_show_2"); break;
			case 3: Toolbox.Shared.Analytics.CustomEvent("starter_pack_show_3"); break;
		}

		Toolbox.Shared.Vibration.Vibrate(Vibration.Medium);
	}
}
