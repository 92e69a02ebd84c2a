/*
 * Turns currentDirection toward targetDirection by one step per update and writes the result back.
 * With no OnEnter and no Finish, it runs for as long as its state is active.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip("Rotates a Vector3 direction from Current towards Target.")]
	public class Vector3RotateTowards : FsmStateAction
	{
		[RequiredField]
		public FsmVector3 currentDirection;
		[RequiredField]
		public FsmVector3 targetDirection;
		[RequiredField][Tooltip("Rotation speed in degrees per second")]
		public FsmFloat rotateSpeed;
		[RequiredField][Tooltip("Max Magnitude per second")]
		public FsmFloat maxMagnitude;
		
		public override void Reset()
		{
			currentDirection = new FsmVector3 { UseVariable = true };
			targetDirection = new FsmVector3 { UseVariable = true };
			rotateSpeed = 360f;
			maxMagnitude = 1f;
		}

		public override void OnUpdate()
		{
			// Degrees per second become radians per frame: 360 at deltaTime 0.02 is 7.2 degrees,
			// about 0.126 radians. maxMagnitude is passed on without deltaTime scaling.
			currentDirection.Value = Vector3.RotateTowards(currentDirection.Value, targetDirection.Value, rotateSpeed.Value * Mathf.Deg2Rad * Time.deltaTime, maxMagnitude.Value);
		}
	}
}
