/*
 * Starts the Facebook SDK when the object wakes, or logs an app activation at once if it is
 * already initialised; the init callback activates the app only when the SDK reports success.
 */
using Facebook.Unity;
using UnityEngine;

public class FacebookManager : MonoBehaviour {
    #region Unity events
    private void Awake() {
        Debug.Log("---- FacebookManager::Awake ----");

        if(!FB.IsInitialized) {
            Debug.Log("Initializing Facebook SDK");
            FB.Init(InitCallback);
        } else {
            Debug.Log("Facebook SDK was already initialized");
            FB.ActivateApp();
        }
    }
    #endregion

    #region Facebook Commands
    private void InitCallback() {
        Debug.Log("---- FacebookManager::InitCallback ----");

        if(FB.IsInitialized) {
            FB.ActivateApp();
            Debug.Log("Facebook SDK is initialized");
        } else {
            Debug.Log("Facebook SDK is NOT initialized");
        }
    }
    #endregion
}
