/*
 * Fades a looping ambient clip in and out in decibels and, while playing, adds random one-shot
 * sounds. It is a state machine that Update must advance every frame. Start takes a config and
 * begins fading in, and Stop fades out, then stops the loop. The volume is sent to the audio
 * system on each Update, in every state.
 */
using UnityEngine;

public class AmbientSfx
{
	private enum State
	{
		Stopped,
		Starting, // look for new loop clip
		FadeIn,
		FadeOut,
		Playing
	}

	// From "scriptable object" AmbientConfig
	private AmbientConfig theConfig;

	private Transform theCurrentLoopSfx;

	private State theState = State.Stopped;


	private float theNextRandomTime = 0f;

	private float theFadeStartTime = 0f;
	private float theFadeStartVolume = VolumeSilent;

	private int theLoopClipId = -1; // unique ID to our instance of the clip sound

	private const float VolumeSilent = -50f; // dB
	private const float VolumeNormal = -20f; // dB

	private const float FadeInDuration = 1f;
	private const float FadeOutDuration = 2f;

	private float theVolume = AmbientSfx.VolumeSilent;

	public AmbientSfx()
	{
		// theConfig is still null here, so a new instance stays Stopped until Start is given a
		// config.
		Start(theConfig);
	}

	public void Stop()
	{
		FadeOut();
	}

	public void Start(AmbientConfig config)
	{
		theConfig = config;
		if (theConfig != null)
		{
			theState = State.Starting;
		}
		else
		{
			theState = State.Stopped;
		}
	}

	private void FadeIn()
	{
		theFadeStartTime = Time.unscaledTime;
		theFadeStartVolume = theVolume;

		theState = State.FadeIn;
	}

	private void FadeOut()
	{
		theFadeStartTime = Time.unscaledTime;
		theFadeStartVolume = theVolume;

		theState = State.FadeOut;
	}

	private void StopLoop()
	{
		if (theLoopClipId != -1)
		{
			Toolbox.Shared.Audio.Stop(theCurrentLoopSfx.name, theLoopClipId);
			theLoopClipId = -1;
			theCurrentLoopSfx = null;
			theVolume = VolumeSilent;
		}
	}

	public void Update()
	{
		switch (theState)
		{
			case State.Stopped:
				break;
			case State.Starting:
				// The loop restarts only when the config's loop clip differs, so starting again
				// with the same config fades up the clip already playing.
				if (theCurrentLoopSfx != theConfig.loopSfx)
				{
					StopLoop();
					theCurrentLoopSfx = theConfig.loopSfx;
					theLoopClipId = Toolbox.Shared.Audio.Play(theCurrentLoopSfx.name);
				}
				FadeIn();
				break;
			case State.FadeIn:
				// Fades start from the current volume. Fading in from -50 dB reaches -35 dB after
				// 0.5 s, and a fade out from -20 dB reaches -35 dB after 1 s of its 2 s.
				float fadeInPercent = Mathf.Min((Time.unscaledTime - theFadeStartTime) / AmbientSfx.FadeInDuration, 1f);
				theVolume = Mathf.Lerp(theFadeStartVolume, AmbientSfx.VolumeNormal, fadeInPercent);

				if (Mathf.Approximately(fadeInPercent, 1f))
				{
					theVolume = AmbientSfx.VolumeNormal;
					theState = State.Playing;
				}
				break;
			case State.FadeOut:
				float fadeOutPercent = Mathf.Min((Time.unscaledTime - theFadeStartTime) / AmbientSfx.FadeOutDuration, 1f);
				theVolume = Mathf.Lerp(theFadeStartVolume, AmbientSfx.VolumeSilent, fadeOutPercent);

				if (Mathf.Approximately(fadeOutPercent, 1f))
				{
					StopLoop();
					theState = State.Stopped;
				}
				break;
			case State.Playing:

				// Uses scaled time, while the fades use unscaled time. theNextRandomTime starts at
				// 0, so the first random sound plays as soon as Playing is reached, and then every
				// 4 to 6 s.
				if (Time.time >= theNextRandomTime)
				{
					Toolbox.Shared.Audio.Play(theConfig.randomSfx[Random.Range(0, theConfig.randomSfx.Length)].name);
					theNextRandomTime = Time.time + Random.Range(4f, 6f);
				}
				break;
		}

		Toolbox.Shared.Audio.SetAmbientVolume(theVolume);
	}
}
