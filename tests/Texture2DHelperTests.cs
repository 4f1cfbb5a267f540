/*
 * Checks Texture2DHelper's drawing and projection against pixel arrays built by hand. A background
 * thread drains a queue of actions, so the GraphicsDevice is created and used on a single thread.
 * OnGraphicsThread hands that thread work and blocks until the result or exception comes back. At
 * places a point so that the Runtime's projection lands on the centre of a chosen pixel. Body puts
 * every joint of a skeleton on that one point, and Square paints the expected joint marks, so each
 * test compares a whole image with its expected colours.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Research.Kinect.Nui;
using KinectUserManager;
using KinectXNATools;
using Xunit;
namespace KinectXNATools.Tests
{
    public class Texture2DHelperTests
    {
        // MonoGame binds its UI thread to the first thread that touches it, so all graphics work
        // of the run goes through this one thread.
        private static readonly BlockingCollection<Action> GraphicsWork = new BlockingCollection<Action>();
        /// <summary>
        /// Created once, by the static constructor, on the graphics thread.
        /// </summary>
        private static readonly GraphicsDevice Device;
        private static readonly Runtime Kinect = new Runtime();

        static Texture2DHelperTests()
        {
            // The thread reads a local: a static field would wait for this constructor to end.
            BlockingCollection<Action> queue = GraphicsWork;
            // A background thread, so the run can end while it still waits on the empty queue; it
            // must start before the device call below, which blocks until this thread runs it.
            new Thread(() => { foreach (Action work in queue.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
            Device = OnGraphicsThread(() =>
            {
                Game game = new Game();
                new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
                return game.GraphicsDevice;
            });
        }

        private static T OnGraphicsThread<T>(Func<T> work)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            GraphicsWork.Add(() =>
            {
                // The exception is stored in the task rather than lost on the graphics thread, and
                // GetResult below rethrows it on the caller's thread, so a failing draw fails the
                // calling test.
                try { result.SetResult(work()); }
                catch (Exception e) { result.SetException(e); }
            });
            // Blocks until the queued work has run; work that itself called OnGraphicsThread would
            // wait on its own thread forever.
            return result.Task.GetAwaiter().GetResult();
        }

        private static Color[] Pixels(Texture2D texture)
        {
            // GetData fills the array row by row, so pixel (x, y) ends up at y * Width + x.
            Color[] pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);
            return pixels;
        }

        // The skeleton-space point, 1 m from the camera, that maps to the centre of pixel (x, y)
        // of a width by height image.
        private static Vector At(int x, int y, int width, int height)
        {
            // Inverts the projection: with Z = 1, SkeletonToDepthImage turns X into (x + 0.5) /
            // width, e.g. 10.5 / 32 for x = 10 of 32, the middle of that column; Y likewise
            // becomes (y + 0.5) / height.
            return new Vector() { X = ((x + 0.5f) / width - 0.5f) * 320 / 285.63f, Y = (0.5f - (y + 0.5f) / height) * 240 / 285.63f, Z = 1 };
        }

        private static SkeletonData Body(Vector allJoints)
        {
            SkeletonData body = new SkeletonData();
            foreach (JointID id in Enum.GetValues<JointID>())
                body.Joints[id] = new Joint() { Position = allJoints };
            return body;
        }

        private static void Square(Color[] colors, int width, int x, int y, int scale, Color color)
        {
            // Fills a square 2 * scale pixels wide whose top-left is (x - scale, y - scale), e.g.
            // columns and rows 8..11 for x = y = 10 and scale 2; scale 0 paints nothing, and
            // positions are not range-checked.
            for (int dy = -scale; dy < scale; dy++)
                for (int dx = -scale; dx < scale; dx++)
                    colors[(y + dy) * width + x + dx] = color;
        }

        [Fact]
        public void DepthToTexture2DPaintsDepthMod256AsGreyAndNoReadingRed()
        {
            int[,] depth = { { 0, 300 }, { 44, 7 }, { 1000, 255 } };   // [x, y]: 3 wide, 2 high
            Color[] pixels = OnGraphicsThread(() => Pixels(Texture2DHelper.DepthToTexture2D(Device, depth, 3, 2)));
            // Row-major, depth mod 256: row 0 is 0 (red), 44, and 1000 giving 232; row 1 is 300
            // giving 44, then 7 and 255.
            Assert.Equal(new[] { Color.Red, new Color(44, 44, 44), new Color(232, 232, 232), new Color(44, 44, 44), new Color(7, 7, 7), new Color(255, 255, 255) }, pixels);
        }

        [Fact]
        public void SkelletonImageOfTwoBodiesDrawsTheSecondOverTheFirstOnBackGround()
        {
            Rectangle size = new Rectangle(0, 0, 32, 24);
            Color[] none = OnGraphicsThread(() => Pixels(Texture2DHelper.SkelletonImage(null, Kinect, size, Device, Color.Yellow, Color.Red, 2, Color.Cyan, Color.Blue, 2, Color.Gray)));
            // With no bodies, every pixel is the background colour.
            Assert.All(none, c => Assert.Equal(Color.Gray, c));

            SkeletonData[] bodies = { Body(At(10, 10, 32, 24)), Body(At(12, 10, 32, 24)) };
            Color[] two = OnGraphicsThread(() => Pixels(Texture2DHelper.SkelletonImage(bodies, Kinect, size, Device, Color.Yellow, Color.Red, 2, Color.Cyan, Color.Blue, 2, Color.Gray)));
            Color[] expected = Enumerable.Repeat(Color.Gray, 32 * 24).ToArray();
            // All joints of a body share one point, so only the joint marks show; the squares at
            // columns 8..11 and 10..13 overlap in 10..11, where the second body's blue wins.
            Square(expected, 32, 10, 10, 2, Color.Red);
            Square(expected, 32, 12, 10, 2, Color.Blue);
            Assert.Equal(expected, two);
        }

        [Theory]
        [InlineData(3)]
        [InlineData(0)]
        public void SkelletonImageOfOneBodyDrawsLinesThenJointSquares(int jointScale)
        {
            SkeletonData body = Body(At(5, 5, 32, 24));
            body.Joints[JointID.Head] = new Joint() { Position = At(20, 5, 32, 24) };
            Color[] colors = Texture2DHelper.SkelletonImage(body, new Color[32 * 24], Kinect, new Rectangle(0, 0, 32, 24), Device, Color.Yellow, Color.Red, jointScale, Color.Gray);

            // The spine runs from the head at x = 20 to just short of the shoulder centre at x = 5.
            Color[] expected = new Color[32 * 24];
            for (int x = 6; x <= 20; x++)
                expected[5 * 32 + x] = Color.Yellow;
            // With scale 3 the squares cover columns 2..7 and 17..22 of rows 2..7, overwriting
            // both ends of the line; with scale 0 only the line is left.
            Square(expected, 32, 5, 5, jointScale, Color.Red);
            Square(expected, 32, 20, 5, jointScale, Color.Red);
            Assert.Equal(expected, colors);
        }

        [Fact]
        public void SkelletonImageOfABodyPartlyOffTheImageWritesInsideTheArray()
        {
            SkeletonData body = Body(At(5, 5, 32, 24));
            // Lines run past both ends of the array, and the foot's square past its last row.
            body.Joints[JointID.HandLeft] = new Joint() { Position = At(-40, 0, 32, 24) };
            body.Joints[JointID.HandRight] = new Joint() { Position = At(60, 23, 32, 24) };
            // With scale 2 this foot's square spans rows 21..24, and row 24 is one past the last.
            body.Joints[JointID.FootLeft] = new Joint() { Position = At(28, 23, 32, 24) };
            Color[] colors = Texture2DHelper.SkelletonImage(body, new Color[32 * 24], Kinect, new Rectangle(0, 0, 32, 24), Device, Color.Yellow, Color.Red, 2, Color.Gray);
            // Passing needs no exception from the out-of-range points and at least one line pixel
            // painted inside the image.
            Assert.Contains(Color.Yellow, colors);
        }

        [Fact]
        public void GetDisplayPositionScalesTheMappedPointToWholePixels()
        {
            // 0.5 m at 2 m maps to 0.5 + 0.25 * 285.63 / 320, about 0.7231, across and 0.5 - 0.25
            // * 285.63 / 240, about 0.2025, down; times 640 and 480 that is 462.8 and 97.2, which
            // the asserts expect cut to 462 and 97.
            VectorXY position = Texture2DHelper.getDisplayPosition(new VectorXYZ() { X = 0.5f, Y = 0.5f, Z = 2 }, Device, Kinect, new Rectangle(0, 0, 640, 480));
            Assert.Equal(462, position.X);
            Assert.Equal(97, position.Y);
        }
    }
}
