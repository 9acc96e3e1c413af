// Stand-in for UnityEngine.SpatialTracking's TrackedPoseDriver (no device pose here): the camera keeps the pose the scene gives it.
namespace UnityEngine.SpatialTracking
{
	public class TrackedPoseDriver : MonoBehaviour { }
}
