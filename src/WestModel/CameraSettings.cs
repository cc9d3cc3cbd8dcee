/*
 * Plain data holder for camera distance limits, pan bounds on four sides, pitch limits and the
 * look-at target.
 */
namespace WestModel
{
	public class CameraSettings
	{
        public float Distance;
        public float MinDistance;
        public float MaxDistance;
        public float BoundLeft;
        public float BoundRight;
        public float BoundTop;
        public float BoundBottom;
        public float MinPitch;
        public float MaxPitch;
        public Vector3S Target;
	}
}
