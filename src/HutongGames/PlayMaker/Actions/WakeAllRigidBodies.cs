/*
 * Wakes every active 3D Rigidbody in the scene on entry, and again on each update when everyFrame
 * is set. Rigidbody2D components are not included.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Physics)]
	[Tooltip("Rigid bodies start sleeping when they come to rest. This action wakes up all rigid bodies in the scene. E.g., if you Set Gravity and want objects at rest to respond.")]
	public class WakeAllRigidBodies : FsmStateAction
	{
		public bool everyFrame;

		Rigidbody[] bodies;
		
		public override void Reset()
		{
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			bodies = Object.FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];

			DoWakeAll();

			if (!everyFrame)
				Finish();
		}
		
		public override void OnUpdate()
		{
			DoWakeAll();
		}

		/// <summary>
		/// Each call repeats the scene-wide search, a cost paid on every frame while everyFrame is
		/// set.
		/// </summary>
		void DoWakeAll()
		{
			// called here in case the bodies are added/destroyed after OnSceneLoaded
			bodies = Object.FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];

			if (bodies != null)
			{
				foreach (Rigidbody body in bodies)
				{
					body.WakeUp();
				}
			}
		}
	}
}
