/*
 * Base for map screens that hold a world object. Subclasses set theWorld, and these members
 * forward to its World component.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdventurePath : MonoBehaviour 
{
	protected GameObject	theWorld;

	protected List<LevelButton> 	buttons			 { get { return theWorld.GetComponent<World>().buttons; }}
	protected List<float> 			buttonPositions	 { get { return theWorld.GetComponent<World>().buttonPositions; }}

	protected void BuildPathLine(int maxHops = -1)
	{
		theWorld.GetComponent<World>().BuildPathLine(maxHops);
	}

	protected void RefreshButtons()
	{
		theWorld.GetComponent<World>().GetButtons();
	}

	/// <summary>
	/// Uses the first child with a World component. If there is none, theWorld keeps its previous
	/// value.
	/// </summary>
	public void PreviewPathLine()
	{
		foreach (Transform child in transform)
		{
			if (child.GetComponent<World>() != null)
			{
				theWorld = child.gameObject;
				break;
			}
		}

		RefreshButtons();
		BuildPathLine();
	}
}
