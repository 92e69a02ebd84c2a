/*
 * Each frame moves the cord's first point to cordYPosition and rebuilds the cord.
 */
using UnityEngine;

public class Spaceman : MonoBehaviour {
	public float 			cordYPosition;
	public SpaceLine		animatedCord;

	private void Update()
	{
		if (animatedCord != null)
		{
			animatedCord.SetPointY(0, cordYPosition);
		}
	}
}
