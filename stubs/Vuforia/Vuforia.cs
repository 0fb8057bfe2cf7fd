// Stand-in for the Vuforia AR SDK: the image tracker (TrackableBehaviour, ITrackableEventHandler,
// TrackerManager, StateManager) and the phone's camera device (VuforiaBehaviour, CameraDevice). Only
// what the scripts call, plus the tracker's report that the example plays (OnTrackerUpdate) and
// the focus mode the camera holds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    /// <summary>
    /// An image target. Its handlers are told of each change of status.
    /// </summary>
    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NO_POSE,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED
        }

        readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public Status CurrentStatus { get; private set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
        {
            handlers.Add(trackableEventHandler);
        }

        /// <summary>
        /// The tracker's report: the target is found (DETECTED, TRACKED, EXTENDED_TRACKED) or
        /// lost (NO_POSE).
        /// </summary>
        public void OnTrackerUpdate(Status newStatus)
        {
            Status previousStatus = CurrentStatus;
            CurrentStatus = newStatus;
            if (previousStatus != newStatus)
            {
                foreach (ITrackableEventHandler handler in handlers.ToList())
                {
                    handler.OnTrackableStateChanged(previousStatus, newStatus);
                }
            }
        }
    }

    public class StateManager
    {
        /// <summary>
        /// The targets the tracker holds a pose for now.
        /// </summary>
        public IEnumerable<TrackableBehaviour> GetActiveTrackableBehaviours()
        {
            return Object.FindObjectsOfType<TrackableBehaviour>().Where(t => t.CurrentStatus != TrackableBehaviour.Status.NO_POSE);
        }
    }

    public class TrackerManager
    {
        readonly StateManager stateManager = new StateManager();

        public static TrackerManager Instance { get; } = new TrackerManager();

        public StateManager GetStateManager()
        {
            return stateManager;
        }
    }

    /// <summary>
    /// The AR camera's behaviour. Vuforia starts in the first frame, once every Start has run,
    /// and tells its pause callbacks of each pause and resume.
    /// </summary>
    public class VuforiaBehaviour : MonoBehaviour
    {
        readonly List<System.Action> startedCallbacks = new List<System.Action>();
        readonly List<System.Action<bool>> pauseCallbacks = new List<System.Action<bool>>();
        bool running;

        public static VuforiaBehaviour Instance
        {
            get { return FindObjectsOfType<VuforiaBehaviour>().FirstOrDefault(); }
        }

        public void RegisterVuforiaStartedCallback(System.Action callback)
        {
            startedCallbacks.Add(callback);
        }

        public void RegisterOnPauseCallback(System.Action<bool> callback)
        {
            pauseCallbacks.Add(callback);
        }

        void Update()
        {
            if (!running)
            {
                running = true;
                startedCallbacks.ForEach(callback => callback());
            }
        }

        void OnApplicationPause(bool pause)
        {
            pauseCallbacks.ForEach(callback => callback(pause));
        }
    }

    public class CameraDevice
    {
        public enum FocusMode
        {
            FOCUS_MODE_NORMAL,
            FOCUS_MODE_CONTINUOUSAUTO,
            FOCUS_MODE_MACRO
        }

        public static CameraDevice Instance { get; } = new CameraDevice();

        /// <summary>
        /// The focus mode the camera holds now.
        /// </summary>
        public FocusMode CurrentFocusMode { get; private set; }

        public bool SetFocusMode(FocusMode focusMode)
        {
            CurrentFocusMode = focusMode;
            return true;
        }
    }
}
