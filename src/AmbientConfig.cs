using UnityEngine;

// An ambient sound set: one loop and the sounds played at random over it (SoundClip objects).
public class AmbientConfig : ScriptableObject
{
    public Transform loopSfx;
    public Transform[] randomSfx;
}
