/*
 * Keeps a state from finishing until time has passed, counting scaled deltaTime by default or real
 * time when realTime is set. It then finishes and sends finishEvent; a time of zero or less ends
 * it on entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Delays a State from finishing by the specified time. NOTE: Other actions continue, but FINISHED can't happen before Time.")]
	public class Wait : FsmStateAction
	{
		[RequiredField]
		public FsmFloat time;
		public FsmEvent finishEvent;
		public bool realTime;
		
		private float startTime;
		private float timer;
		
		public override void Reset()
		{
			time = 1f;
			finishEvent = null;
			realTime = false;
		}

		public override void OnEnter()
		{
			if(time.Value <= 0.0f)
			{
				Fsm.Event(finishEvent);
				Finish();
				return;
			}

			startTime = FsmTime.RealtimeSinceStartup;

			timer = 0f;
		}
		
		public override void OnUpdate()
		{	
			if (realTime)
			{
				timer = FsmTime.RealtimeSinceStartup - startTime;
			}
			else
			{
				timer += Time.deltaTime;
			}

			// time.Value is read on every update, so changing it mid-wait moves the deadline. With
			// time 1 and deltaTime 0.25, the fourth update finishes the state.
			if (timer >= time.Value)
			{
				Finish();

				if (finishEvent != null)
				{
					Fsm.Event(finishEvent);
				}
			}

		}
	}
}
