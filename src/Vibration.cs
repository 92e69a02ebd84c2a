using UnityEngine;

/// <summary>
/// Cross platform vibration for both Android, iOS.
///
/// Available for both Android and iOS, iPods may not support vibration.
/// Vibration for Android requires the <uses-permission android:name="android.permission.VIBRATE"/>
/// permission in the application manifest (automatically included by Unity).
/// </summary>
public class Vibration : MonoBehaviour {
    public const int Light  = 1;
    public const int Medium = 2;
    public const int Heavy  = 3;

    /// <summary>
    /// Minimum gap in seconds between buzzes. Calls within 0.05 s (50 ms) of the last accepted one
    /// are dropped.
    /// </summary>
    private const float MinTimeBetweenVibrations = 0.05f;

	private AndroidJavaObject javaObject;
	
	/// <summary>
	/// Whether or not the phone is capable of vibrating.
	/// </summary>
	public bool IsSupported {
		get {
			return javaObject.Call<bool>("isSupported");
		}
	}

    /// <summary>
    /// Whether or not the vibration feature is enabled.
    /// Vibration is enabled by default. When vibration is disabled
    /// all method calls to Vibrate.vibrate will have no effect.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    public bool IsEnabled {
        get {
            return IsSupported && this.theEnabledFlag;
        }
    }

    private bool  theEnabledFlag;
    private float theLastVibrationTime;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake() {
        // A missing preference reads as 1, so vibration starts enabled on first launch.
        this.theEnabledFlag = PlayerPrefs.GetInt("SETTING_VIBRATION_ENABLED", 1) == 1;
        using (AndroidJavaClass	unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			AndroidJavaObject	activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            this.javaObject = new AndroidJavaObject("com.quarorix.game.vibration.Vibration");
            this.javaObject.Call("setContext", activity);
        }
        // Must run after javaObject is created, because IsSupported calls into it. On a device
        // that can't vibrate this also saves the setting as off.
        this.SetEnabled(this.theEnabledFlag && this.IsSupported);
    }

    /// <summary>
    /// Sets the enabled.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    public void SetEnabled(bool enabled) {
        this.theEnabledFlag = enabled;
        PlayerPrefs.SetInt("SETTING_VIBRATION_ENABLED", this.theEnabledFlag ? 1 : 0);
    }

    /// <param name="style">Can either be Light, Medium or Heavy style.</param>
    public void Vibrate(int style) {
        // Uses unscaled time, so the gap still applies while timeScale is 0. A dropped call does
        // not reset the timer.
        if (!this.IsEnabled || (Time.unscaledTime - this.theLastVibrationTime) < MinTimeBetweenVibrations) {
            return;
        }
        this.theLastVibrationTime = Time.unscaledTime;
        this.javaObject.Call("vibrate", style);
    }
}
