/*
 * Multiplies an FSM Vector3 variable in place by the frame's deltaTime on entry, and again on each
 * update when everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip("Multiplies a Vector3 variable by Time.deltaTime. Useful for frame rate independent motion.")]
	public class Vector3PerSecond : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector3 vector3Variable;
		public bool everyFrame;
		
		public override void Reset()
		{
			vector3Variable = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			vector3Variable.Value = vector3Variable.Value * Time.deltaTime;
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			// This scales the value already stored, so repeats compound: (10,0,0) at deltaTime
			// 0.02 becomes (0.2,0,0) and then (0.004,0,0).
			vector3Variable.Value = vector3Variable.Value * Time.deltaTime;
		}
	}
}
