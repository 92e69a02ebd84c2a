/*
 * Fills a popup's title, body and action buttons, then routes presses to the stored callbacks.
 * OnApprove runs the first callback, OnDecline the second, and OnClose the separate close
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class AlertPopup : MonoBehaviour
{
	public GameObject	titleLabel;
	public GameObject	bodyLabel;
	public GameObject[] actionButtons;

	private UnityAction[]	theCallbacks;
	private UnityAction		theCloseCallback;

	public void Set(string title, string body, string[] buttonNames = null, UnityAction[] callbacks = null, UnityAction closeCallback = null)
	{
		theCallbacks		= callbacks;
		theCloseCallback 	= closeCallback;

		titleLabel.SetTMPComponentText(title);
		bodyLabel.SetTMPComponentText(body);

		for (int i = 0; i < actionButtons.Length; ++i)
		{
			// Button i is shown only when both a name and a callback exist at index i, e.g. two
			// names with one callback show only the first button.
			if (buttonNames != null && callbacks != null && i < buttonNames.Length && i < callbacks.Length)
			{
				actionButtons[i].SetActive(true);
				actionButtons[i].transform.GetChild(0).gameObject.SetTMPComponentText(buttonNames[i]);
			}
			else
			{
				actionButtons[i].SetActive(false);
			}
		}
	}

	public void OnApprove()
	{
		if (theCallbacks != null && theCallbacks.Length >= 1)
			theCallbacks[0]();
	}
	
	public void OnDecline()
	{
		if (theCallbacks != null && theCallbacks.Length >= 2)
			theCallbacks[1]();
	}

	public void OnClose()
	{
		if (theCloseCallback != null)
		{
			theCloseCallback();
		}
	}
}
