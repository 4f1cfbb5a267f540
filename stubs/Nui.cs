// A stand-in for the Kinect for Windows SDK (Microsoft.Research.Kinect.Nui), a device and its
// driver that cannot run here. It holds only what KinectXNATools, its example and its tests call.
using System.Collections;
namespace Microsoft.Research.Kinect.Nui
{
    public struct Vector
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
    public struct Joint
    {
        public Vector Position { get; set; }
    }
    public enum JointID
    {
        HipCenter, Spine, ShoulderCenter, Head, ShoulderLeft, ElbowLeft, WristLeft, HandLeft, ShoulderRight, ElbowRight, WristRight, HandRight,
        HipLeft, KneeLeft, AnkleLeft, FootLeft, HipRight, KneeRight, AnkleRight, FootRight
    }
    /// <summary>
    /// One Joint for each JointID, enumerated in JointID order
    /// </summary>
    public class JointsCollection : IEnumerable
    {
        private readonly Joint[] joints = new Joint[(int)JointID.FootRight + 1];
        public Joint this[JointID id]
        {
            get { return joints[(int)id]; }
            set { joints[(int)id] = value; }
        }
        public int Count { get { return joints.Length; } }
        public IEnumerator GetEnumerator()
        {
            return joints.GetEnumerator();
        }
    }
    public class SkeletonData
    {
        public JointsCollection Joints { get; } = new JointsCollection();
    }
    public class SkeletonEngine
    {
        // The depth camera's nominal focal length, in pixels of its 320x240 image.
        private const float FocalLength = 285.63f;
        /// <summary>
        /// Projects a skeleton-space point (metres; camera at the origin, Z away from it, Y up) to
        /// depth-image coordinates normalised to 0..1. A point with Z &lt;= 0 (no reading) gives 0, 0.
        /// </summary>
        public void SkeletonToDepthImage(Vector position, out float depthX, out float depthY)
        {
            depthX = 0;
            depthY = 0;
            if (position.Z <= 0)
                return;
            depthX = 0.5f + position.X / position.Z * FocalLength / 320;
            depthY = 0.5f - position.Y / position.Z * FocalLength / 240;
        }
    }
    public class Runtime
    {
        public SkeletonEngine SkeletonEngine { get; } = new SkeletonEngine();
    }
}
