/*
 * Writes an FsmString into the TextMeshProUGUI component on the action's target GameObject in a
 * PlayMaker state. OnEnter looks up the component and caches it in meshproScript. Without
 * everyFrame it writes the text once and finishes the state; with everyFrame, OnUpdate rewrites
 * the text each frame using the cached component.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Ecosystem;
using UnityEngine;
using TMPro;


namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("TextMesh Pro UGUI Basic")]
	[Tooltip("Set Text Mesh Pro Text UGUI.")]
	public class setTextmeshProUGUIText : FsmStateAction
	{
	
	    [RequiredField]
		[CheckForComponent(typeof(TMPro.TextMeshProUGUI))]
        [Tooltip("Textmesh Pro component is required.")]
		public FsmOwnerDefault gameObject;
		[UIHint(UIHint.TextArea), Title("Textmesh Pro Text"), Tooltip("The text for Textmesh Pro.")]
		public FsmString textString;
		[Tooltip("Check this box to preform this action every frame.")]
		public FsmBool everyFrame;

		/// <summary>
		/// Set in OnEnter and reused by DoMeshChange, so the component is fetched once per state
		/// entry rather than every frame.
		/// </summary>
		private TextMeshProUGUI meshproScript; 
    
		public override void Reset()
		{
			gameObject = null;
			textString = null;
			everyFrame = false;
		}
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
				meshproScript = go.GetComponent<TMPro.TextMeshProUGUI>();
			}
        
        	// Finish is called only in the one-shot case; in every-frame mode the state stays
        	// active so OnUpdate keeps writing.
        	if(!everyFrame.Value)
        	{
            	DoMeshChange();
            	Finish();
        	}
        }
        public override void OnUpdate()
    	{
        	if(everyFrame.Value)
        	{
            	DoMeshChange();
        	}
    	}
    	private void DoMeshChange()
    	{
        	GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
		
        	// Only the target object is checked again here; the component comes from OnEnter.
        	if (go == null)
		    {
			  return;
		    }
           meshproScript.text = textString.Value;
        }
	}
}
