/*
 * Keeps the Vuforia camera in a chosen focus mode. Start registers callbacks that set continuous
 * autofocus when Vuforia starts and again whenever the app resumes. It also starts a coroutine
 * that switches to macro focus five seconds after Start. AUTO and MACRO are public so either mode
 * can be set directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class focusMode : MonoBehaviour {
    // Use this for initialization
    void Start () {
        Vuforia.VuforiaBehaviour.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
        Vuforia.VuforiaBehaviour.Instance.RegisterOnPauseCallback(OnPaused);
        StartCoroutine(MacroMode());
    }
    private void OnVuforiaStarted() {
        Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
    }

    private void OnPaused(bool paused) {
        if (!paused) { // resumed
                       // Set again autofocus mode when app is resumed
            Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        }
    }

    public void AUTO () {
        Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
    }
    public void MACRO () {
        Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_MACRO);
    }
    /// <summary>
    /// Runs once only; a later resume sets continuous autofocus again, replacing this macro
    /// setting.
    /// </summary>
    IEnumerator MacroMode () {
        yield return new
            WaitForSeconds(5);
        Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_MACRO);
    }
}
