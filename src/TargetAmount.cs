using UnityEngine;
using Vuforia;

/// <summary>
/// Counts, every frame, the image targets that the tracker has found. With only one counted the
/// characters leave fight mode.
/// </summary>
public class TargetAmount : MonoBehaviour
{
    public int numImageTargets;

    void Update()
    {
        numImageTargets = 0;
        foreach (TrackableBehaviour trackable in TrackerManager.Instance.GetStateManager().GetActiveTrackableBehaviours())
        {
            if (trackable.CurrentStatus == TrackableBehaviour.Status.DETECTED ||
                trackable.CurrentStatus == TrackableBehaviour.Status.TRACKED ||
                trackable.CurrentStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                numImageTargets++;
            }
        }
    }
}
