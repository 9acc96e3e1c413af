using System.Collections.Generic;
using GoogleARCore;
using GoogleARCore.HelloAR;
using UnityEngine;
using UnityEngine.UI;

public class ARCoreController : MonoBehaviour {
    /// <summary>
    /// A prefab for visualizing an TrackedPlane.
    /// </summary>
    [SerializeField]
    GameObject TrackedPlanePrefab;

    [SerializeField]
    MenuSwitchButton quitButton;

    /// <summary>
    /// True if the app is in the process of quitting due to an ARCore connection error, otherwise false.
    /// </summary>
    private bool m_IsQuitting = false;

    private List<TrackedPlane> m_NewPlanes = new List<TrackedPlane>();
    private List<TrackedPlane> m_AllPlanes = new List<TrackedPlane>();

    private float enabledTime;
    void OnEnable() {
        enabledTime = Time.time;
    }
    /// <summary>
    /// The Unity Update() method.
    /// </summary>
    public void Update() {
        // Error checks wait one second after enabling, giving the session time to start before its
        // status is trusted.
        if (Time.time > enabledTime + 1) _QuitOnConnectionErrors();


        // Check that motion tracking is tracking.
        if (Session.Status != SessionStatus.Tracking)
        {
            // While not tracking, the screen may sleep after 15 seconds. Tracking keeps it awake.
            // The early return skips plane handling until tracking resumes.
            Screen.sleepTimeout = 15;
            Debug.LogErrorFormat("Session status is {0}", Session.Status);
            return;
        } else {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        // The New filter returns only planes first seen since the last query, so each plane gets
        // exactly one visualizer.
        Session.GetTrackables<TrackedPlane>(m_NewPlanes, TrackableQueryFilter.New);

        // Create visualizers for any new planes that have been or could be detected.
        for (int i = 0; i < m_NewPlanes.Count; i++)
        {
            // Visualizers are parented under this controller.
            GameObject planeObject = Instantiate(TrackedPlanePrefab, Vector3.zero, Quaternion.identity,
                                                transform);
            planeObject.GetComponent<TrackedPlaneVisualizer>().Initialize(m_NewPlanes[i]);
        }
    }

    /// <summary>
    /// Quits the application if there was a connection error for the ARCore session.
    /// </summary>
    private void _QuitOnConnectionErrors() {
        // Only handle exit logic once.
        if (m_IsQuitting) {
            return;
        }

        // Quit if ARCore was unable to connect and give Unity some time for the toast to appear.
        if (Session.Status == SessionStatus.ErrorPermissionNotGranted){
            _ShowAndroidToastMessage("Camera permission is needed to run this application.");
            m_IsQuitting = true;
            // The 0.5 s delay lets the toast appear before leaving AR.
            Invoke("DoQuit",  0.5f);
        } else if (Session.Status.IsError()) {
            _ShowAndroidToastMessage(
                "ARCore encountered a problem connecting.  Please start the app again.");
            m_IsQuitting = true;
            Invoke("DoQuit", 0.5f);
        }
    }

    /// <summary>
    /// Turns AR mode off, returns to the menu through the quit button, then calls StartSession with
    /// false.
    /// </summary>
    private void DoQuit() {
        GameController.arMode = false;
        quitButton.OnClick();
            ArSupportWrapper.Instance().StartSession(false);
    }

    /// <summary>
    /// Show an Android toast message.
    /// </summary>
    /// <param name="message">Message string to show in the toast.</param>
    private void _ShowAndroidToastMessage(string message) {

        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            // Toasts must be created on the Android UI thread. Duration 0 is Toast.LENGTH_SHORT.
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity, message, 0);
                toastObject.Call("show");
            }));
        }
    }
}
