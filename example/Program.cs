using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Research.Kinect.Nui;
using KinectUserManager;
using KinectXNATools;
namespace Example
{
    /// <summary>
    /// Does a game's part: makes the GraphicsDevice and the Runtime, then calls Texture2DHelper
    /// </summary>
    public static class Program
    {
        // x and y of each joint in metres from the hip centre, in JointID order.
        private static readonly float[,] Pose = {
            {0, 0}, {0, 0.2f}, {0, 0.55f}, {0, 0.75f},
            {-0.2f, 0.5f}, {-0.35f, 0.25f}, {-0.45f, 0.05f}, {-0.5f, -0.02f},
            {0.2f, 0.5f}, {0.35f, 0.25f}, {0.45f, 0.05f}, {0.5f, -0.02f},
            {-0.12f, -0.05f}, {-0.15f, -0.5f}, {-0.17f, -0.9f}, {-0.22f, -0.95f},
            {0.12f, -0.05f}, {0.15f, -0.5f}, {0.17f, -0.9f}, {0.22f, -0.95f}};

        public static void Main()
        {
            // No game loop runs: the device is made once and the program ends when it is done.
            using Game game = new Game();
            new GraphicsDeviceManager(game);
            ((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
            GraphicsDevice device = game.GraphicsDevice;
            Runtime runtime = new Runtime();

            // A floor rising away from the camera, in millimetres, with a patch of no reading.
            int[,] depth = new int[320, 240];
            for (int y = 0; y < 240; y++)
                for (int x = 0; x < 320; x++)
                    depth[x, y] = x > 40 && x < 100 && y > 40 && y < 100 ? 0 : 800 + 4 * y;
            Save(Texture2DHelper.DepthToTexture2D(device, depth, 320, 240), "depth.png");

            Rectangle size = new Rectangle(0, 0, 640, 480);
            SkeletonData[] bodies = { Body(-0.6f), Body(0.6f) };
            Save(Texture2DHelper.SkelletonImage(bodies, runtime, size, device, Color.Yellow, Color.Red, 3, Color.Cyan, Color.Blue, 4, Color.DarkSlateGray), "skeleton.png");

            Vector head = bodies[0].Joints[JointID.Head].Position;
            VectorXY position = Texture2DHelper.getDisplayPosition(new VectorXYZ() { X = head.X, Y = head.Y, Z = head.Z }, device, runtime, size);
            Console.WriteLine("The first body's head is at pixel " + position.X + ", " + position.Y + " of 640x480");
        }

        // A body standing 2.5 m from the camera, its hip centre x metres to the side.
        private static SkeletonData Body(float x)
        {
            SkeletonData body = new SkeletonData();
            for (int i = 0; i < Pose.GetLength(0); i++)
                body.Joints[(JointID)i] = new Joint() { Position = new Vector() { X = x + Pose[i, 0], Y = Pose[i, 1], Z = 2.5f } };
            return body;
        }

        private static void Save(Texture2D texture, string file)
        {
            using (Stream stream = File.Create(file))
                texture.SaveAsPng(stream, texture.Width, texture.Height);
            Console.WriteLine("Wrote " + file);
        }
    }
}
