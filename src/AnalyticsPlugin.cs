/*
 * Forwards analytics calls from Unity to an Android Java class through JNI, keeping all state in
 * static fields shared by every instance. Start opens a session through the GA property, which
 * builds the Java class handle on first use and gives it the current activity as context. If that
 * fails, gaDisabled is set and later calls skip native work. SendScreen runs from FixedUpdate once
 * the timer passes, and also on pause and on destroy.
 */
using UnityEngine;
using System;

public class AnalyticsPlugin : MonoBehaviour {

    #region Hooks into Native GA O.S. functionality
    //replace with your Google Analytics Key
    private const string TRACKING_ID = "UA-00000000-0";

    private const string analyticsClassName = "com.bratania.tangame.AnalyticsPlugin";

    /// <summary>
    /// Added to Time.realtimeSinceStartup, which counts seconds, so a send at 10 s schedules the
    /// next at 1510 s.
    /// </summary>
    private const float waitingPeriod = 1500;

    public static bool gaDisabled;

    public static float nextActionTime;

    private static AndroidJavaClass mGoogleAnalyticsObject;
    
    #endregion


    #region Mono behaviours
    void Start()
    {
        gaDisabled = false;
        // Zero lets the first FixedUpdate send a screen at once.
        nextActionTime = 0f;

        try
        {
            GA.CallStatic("StartSession", TRACKING_ID);
        }
        catch (Exception e)
        {
            Debug.LogError("Cannot initialize GA object. Details: " + e.Message);
            // Every public method checks this flag, so no later call reaches the Java class.
            gaDisabled = true;
        }
    }

    void FixedUpdate()
    {
        if (Time.realtimeSinceStartup > nextActionTime)
        {
            SendScreen();
        }
    }

    void OnApplicationPause(bool pauseState)
    {
        SendScreen();
    }

    void OnDestroy()
    {
        // This runs before disposal because SendScreen reaches the handle through GA.
        SendScreen();
        if (mGoogleAnalyticsObject != null)
        {
            mGoogleAnalyticsObject.Dispose();
            mGoogleAnalyticsObject = null;
        }
    }


    #endregion

    #region Class properties

    private static AndroidJavaClass GA
    {
        get
        {
            // The handle is built once and cached until OnDestroy disposes it; a later access
            // builds it again.
            if (mGoogleAnalyticsObject == null)
            {
                mGoogleAnalyticsObject = new AndroidJavaClass(analyticsClassName);

                if (mGoogleAnalyticsObject == null)
                {
                    throw new MissingReferenceException(string.Format(analyticsClassName));
                }

                AndroidJavaObject currentActivity;
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
                // The context is set before the handle is returned, so the Java side has it for
                // its first call.
                mGoogleAnalyticsObject.SetStatic<AndroidJavaObject>("mContext", currentActivity);
                currentActivity.Dispose();

            }
            return mGoogleAnalyticsObject;
        }
    }
    #endregion

    #region Information methods

    public static void SendScreen()
    {
        if (!gaDisabled)
        {
            GA.CallStatic("SendScreen");
        }

        // The timer is pushed forward even when analytics is disabled.
        nextActionTime = Time.realtimeSinceStartup + AnalyticsPlugin.waitingPeriod;
    }

    public static void LogException(string exceptionLocation, string description, bool fatal)
    {
        if (!gaDisabled)
        {
            // Unlike SendScreen, this leaves the screen timer unchanged.
            GA.CallStatic("LogException", exceptionLocation, description, fatal);
        }
    }

    public static void LogEvent(string category, string action, string label = null, string value = null)
    {
        if (!gaDisabled)
        {
            GA.CallStatic("LogEvent", category, action, label, value);
        }
    }
    #endregion

}
