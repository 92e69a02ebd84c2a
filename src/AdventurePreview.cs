/*
 * Plays a map preview. It builds the path line from a world already placed under it, numbers the
 * buttons, starts an ambient sound set and fires preview triggers as the camera passes them.
 * Screen commands are forwarded to the preview screen's FSM.
 */
using UnityEngine;
using System.Collections.Generic;


public class AdventurePreview : AdventurePath 
{
	public Transform 			triggerContainer;
	public Camera 				targetCamera;

	private List<PreviewTrigger> triggers;


	private void Awake()
	{
		triggers = new List<PreviewTrigger>();
		// Only direct children of triggerContainer that carry a PreviewTrigger are collected.
		for (int i = 0; i < triggerContainer.childCount; ++i)
		{
			PreviewTrigger trigger = triggerContainer.GetChild(i).GetComponent<PreviewTrigger>();
			if (trigger != null)
			{
				triggers.Add(trigger);
			}
		}
	}

	void Start()
	{
		PreviewPathLine();
		int levelIdCounter = 0;
		foreach (LevelButton button in buttons)
			button.SetData(levelIdCounter++);

		Toolbox.Shared.Audio.LoadAmbientSounds(2, () => {
			Toolbox.Shared.Audio.StartAmbient(2);
		});
	}
	
	void Update()
	{
		foreach (PreviewTrigger trigger in triggers)
		{
			if (!trigger.isTriggered)
			{
				// A trigger fires once the camera reaches its x and is snapped to the camera's x.
				// The break limits firing to one trigger per frame.
				if (trigger.transform.position.x <= targetCamera.transform.position.x)
				{
					trigger.transform.position = new Vector3(targetCamera.transform.position.x, trigger.transform.position.y, trigger.transform.position.z);
					trigger.Trigger();
					break;
				}
			}
		}
	}

	private void SendFSMEvent(string eventName)
	{
		// Does nothing if no object is tagged PreviewScreen or that object has no FSM.
		GameObject preview = GameObject.FindWithTag("PreviewScreen");
		if (preview != null)
		{
			PlayMakerFSM fsm = preview.GetComponent<PlayMakerFSM>();
			if (fsm != null)
			{
				fsm.SendEvent(eventName);
			}
		}
	}

	public void ShowContentSelector()
	{
		SendFSMEvent("ShowContentSelector");
	}

	public void ShowDailyGame()
	{
		SendFSMEvent("ShowDailyGame");
	}

	public void OpenShop()
	{
		PlayMakerFSM.BroadcastEvent("OpenShop");
	}
}
