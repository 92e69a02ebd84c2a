/*
 * Inspector settings for one sound resource, plus a loaded flag that can be set but is never
 * cleared here.
 */
using UnityEngine;

public class SoundClip : MonoBehaviour {
	public string 				resourceName;
	public bool 				loadAtStart;
	public bool 				managed;
	public bool 				ambient;
	public bool					loop;
	public float 				volume = 1.0F;

	private bool 				theLoadedFlag;

	public bool IsLoaded()
	{
		return theLoadedFlag;
	}

	public void SetLoadedFlag()
	{
		theLoadedFlag = true;
	}
}
