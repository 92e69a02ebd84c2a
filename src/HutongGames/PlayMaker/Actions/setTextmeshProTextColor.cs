/*
 * Sets the text color of a TextMeshPro component on the owner or on a chosen GameObject. It does
 * this either once on entry or every frame while the state runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("TextMesh Pro Basic")]
	[Tooltip("Set Text Mesh Pro text color.")]
	public class setTextmeshProTextColor : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(TextMeshPro))]
		[Tooltip("Textmesh Pro component is required.")]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[Title("Text Color")]
        [Tooltip("The color for Textmesh Pro text.")]
		public FsmColor textColor;

		[Tooltip("Check this box to preform this action every frame.")]
		public FsmBool everyFrame;

		private TextMeshPro meshproScript;

		public override void Reset()
		{
			gameObject = null;
			textColor = null;
			everyFrame = false;

		}

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			// The component is looked up once on entry and reused by every later update.
			meshproScript = go != null ? go.GetComponent<TextMeshPro>() : null;

			// In one-shot mode the color is applied and the action finishes; in every-frame mode
			// OnUpdate applies it instead, starting on the next update.
			if (!everyFrame.Value)
            {
				DoMeshChange();
				Finish();
            }
		}

		public override void OnUpdate()
		{
			if (everyFrame.Value)
            {
				DoMeshChange();
            }
		}

		void DoMeshChange()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			
			if (go == null)
			{
				return;
			}
			meshproScript.color = textColor.Value;
		}
	}
}
