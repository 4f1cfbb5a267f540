/*
 * Turns Kinect depth and skeleton data into XNA textures for display. DepthToTexture2D maps each
 * depth value to a grey level and marks zero readings red. The skeleton path runs from the
 * multi-skeleton SkelletonImage to the per-skeleton overload. That overload projects joints into
 * depth-image space and scales them to the target rectangle. It then draws limb polylines with
 * polyLineToColor and joint squares with paintJoints, all writing into one shared Color array.
 * Afterwards, every pixel not in one of the four line or joint colours becomes background before
 * upload, and getDisplayPosition applies the same projection and scaling to a single point.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Research.Kinect.Nui;
using KinectUserManager;
namespace KinectXNATools
{
    public static class Texture2DHelper
    {
        /// <summary>
        /// depthXY is indexed [x, y] and must cover at least width by height entries.
        /// </summary>
        public static Texture2D DepthToTexture2D(GraphicsDevice graphicsDevice, int[,] depthXY, int width, int height)
        {
            Texture2D DisplayTexture = new Texture2D(graphicsDevice, width, height);
            Color[] colorsArray = new Color[width * height];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // Brightness wraps every 256 depth units, so it repeats in bands instead of
                    // growing with distance; e.g. depth 300 gives grey 44, and 256 gives 0
                    // (black).
                    int i = depthXY[x, y] % 256;

                    Color c;
                    // A zero reading is painted red so it stands apart from values that wrap to
                    // black.
                    if (depthXY[x, y] == 0)
                        c = Color.Red;
                    else
                    {
                        c = new Color(i, i, i);
                    }
                    // Row-major index, the layout SetData expects for a width-by-height texture.
                    colorsArray[y * width + x] = c;
                }
            }
            DisplayTexture.SetData(colorsArray);
            return DisplayTexture;
        }
        /// <summary>
        /// This method is intended for visualization of the skeleton and only supports the first and the second Skeleton
        /// </summary>
        public static Texture2D SkelletonImage(SkeletonData[] skell, Runtime KinectSkelletonRuntime, Rectangle Size, GraphicsDevice graphicsDevice, Color firstlineColor, Color firstjointColor, int firstjointScale, Color secondlineColor, Color secondjointColor, int secondjointScale, Color BackGround)
        {
            int Length = Size.Width * Size.Height;
            // The array starts at the default Color for every element; the final pass replaces all
            // untouched pixels with the background.
            Color[] skellColors = new Color[Length];
            Texture2D onlySkelletton = new Texture2D(graphicsDevice, Size.Width, Size.Height);
            if (skell != null && skell.Length > 0)
            {
                
                skellColors = SkelletonImage(skell[0], skellColors, KinectSkelletonRuntime, Size, graphicsDevice, firstlineColor, firstjointColor, firstjointScale, BackGround);
            }
            if (skell != null && skell.Length > 1)
            {
                
                // The second skeleton is drawn after the first, so where they overlap its colours
                // win.
                skellColors = SkelletonImage(skell[1], skellColors, KinectSkelletonRuntime, Size, graphicsDevice, secondlineColor, secondjointColor, secondjointScale, BackGround);
            }
            for (int a = 0; a < skellColors.Length; a++)
            {
                // Pixels are classified purely by colour, so a background equal to any of the four
                // line or joint colours cannot be told apart from drawn pixels.
                if (skellColors[a] != firstlineColor && skellColors[a] != firstjointColor && skellColors[a] != secondlineColor && skellColors[a] != secondjointColor)
                {
                    skellColors[a] = BackGround;
                }
            }
            onlySkelletton.SetData(skellColors);
            return onlySkelletton;
        }
        /// <summary>
        /// A skelletton image creator
        /// </summary>
        public static Color[] SkelletonImage(SkeletonData skell, Color[] skellColors, Runtime KinectSkelletonRuntime, Rectangle Size, GraphicsDevice graphicsDevice, Color lineColor, Color jointColor, int jointScale, Color BackGround)
        {
            // Each chain runs from the extremity inward and ends at ShoulderCenter or HipCenter,
            // the joints the spine chain also passes through, so the limbs meet the spine.
            Joint[] HealthRightArm = new Joint[]{skell.Joints[JointID.HandRight], skell.Joints[JointID.WristRight],skell.Joints[JointID.ElbowRight],
                                                                           skell.Joints[JointID.ShoulderRight], skell.Joints[JointID.ShoulderCenter]};
            Joint[] HealthLeftArm = new Joint[]{skell.Joints[JointID.HandLeft],skell.Joints[JointID.WristLeft],skell.Joints[JointID.ElbowLeft],
                                                                              skell.Joints[JointID.ShoulderLeft],skell.Joints[JointID.ShoulderCenter]};

            Joint[] HealthRightLeg = new Joint[]{skell.Joints[JointID.FootRight],skell.Joints[JointID.AnkleRight],skell.Joints[JointID.KneeRight],
                                                                         skell.Joints[JointID.HipRight],skell.Joints[JointID.HipCenter]};
            Joint[] HealthLeftLeg = new Joint[]{skell.Joints[JointID.FootLeft],skell.Joints[JointID.AnkleLeft],skell.Joints[JointID.KneeLeft],
                                                                        skell.Joints[JointID.HipLeft],skell.Joints[JointID.HipCenter]};
            Joint[] HealthSpine = new Joint[]{skell.Joints[JointID.Head],skell.Joints[JointID.ShoulderCenter],skell.Joints[JointID.Spine],
                                                                      skell.Joints[JointID.HipCenter]};


            Vector2[] LineRightArm = new Vector2[HealthRightArm.Length];
            for (int i = 0; i < HealthRightArm.Length; i++)
            {
                // The projected coordinates are treated as fractions of the image; e.g. 0.5 in a
                // 640-wide rectangle becomes x = 320 on the next line.
                KinectSkelletonRuntime.SkeletonEngine.SkeletonToDepthImage(HealthRightArm[i].Position, out LineRightArm[i].X, out LineRightArm[i].Y);
                LineRightArm[i] = new Vector2(Size.Width * LineRightArm[i].X, Size.Height * LineRightArm[i].Y);
            }
            skellColors = polyLineToColor(skellColors, LineRightArm, Size, lineColor);

            Vector2[] LineLeftArm = new Vector2[HealthLeftArm.Length];
            for (int i = 0; i < HealthLeftArm.Length; i++)
            {
                KinectSkelletonRuntime.SkeletonEngine.SkeletonToDepthImage(HealthLeftArm[i].Position, out LineLeftArm[i].X, out LineLeftArm[i].Y);
                LineLeftArm[i] = new Vector2(Size.Width * LineLeftArm[i].X, Size.Height * LineLeftArm[i].Y);
            }
            skellColors = polyLineToColor(skellColors, LineLeftArm, Size, lineColor);

            Vector2[] LineRightLeg = new Vector2[HealthRightLeg.Length];
            for (int i = 0; i < HealthRightLeg.Length; i++)
            {
                KinectSkelletonRuntime.SkeletonEngine.SkeletonToDepthImage(HealthRightLeg[i].Position, out LineRightLeg[i].X, out LineRightLeg[i].Y);
                LineRightLeg[i] = new Vector2(Size.Width * LineRightLeg[i].X, Size.Height * LineRightLeg[i].Y);
            }
            skellColors = polyLineToColor(skellColors, LineRightLeg, Size, lineColor);

            Vector2[] LineLeftLeg = new Vector2[HealthLeftLeg.Length];
            for (int i = 0; i < HealthLeftLeg.Length; i++)
            {
                KinectSkelletonRuntime.SkeletonEngine.SkeletonToDepthImage(HealthLeftLeg[i].Position, out LineLeftLeg[i].X, out LineLeftLeg[i].Y);
                LineLeftLeg[i] = new Vector2(Size.Width * LineLeftLeg[i].X, Size.Height * LineLeftLeg[i].Y);
            }
            skellColors = polyLineToColor(skellColors, LineLeftLeg, Size, lineColor);

            Vector2[] LineSpine = new Vector2[HealthSpine.Length];
            for (int i = 0; i < HealthSpine.Length; i++)
            {
                KinectSkelletonRuntime.SkeletonEngine.SkeletonToDepthImage(HealthSpine[i].Position, out LineSpine[i].X, out LineSpine[i].Y);
                LineSpine[i] = new Vector2(Size.Width * LineSpine[i].X, Size.Height * LineSpine[i].Y);
            }
            skellColors = polyLineToColor(skellColors, LineSpine, Size, lineColor);

            // Joints are painted after all lines, so joint squares overwrite line pixels beneath
            // them.
            skellColors = paintJoints(KinectSkelletonRuntime, skell, skellColors, jointScale, Size, jointColor);
            return skellColors;
        }
        /// <summary>
        /// Walks each consecutive pair of dots as one segment, so n dots give n - 1 segments, and
        /// it writes into the passed array in place.
        /// </summary>
        private static Color[] polyLineToColor(Color[] colors, Vector2[] dots, Rectangle Size, Color lineColor)
        {
            for (int j = 0; j < dots.Length - 1; j++)
            {
                Vector2 dir = dots[j + 1] - dots[j];
                // When two dots coincide, distance is 0 and the inner loop never runs, so the
                // direction of a zero-length vector is never used.
                dir = Vector2.Normalize(dir);
                float distance = Vector2.Distance(dots[j + 1], dots[j]);

                // Samples one pixel step apart at i = 0 up to just below distance; e.g. distance
                // 3.5 draws i = 0, 1, 2, 3, leaving each segment's end point to the next segment's
                // start.
                for (int i = 0; i < distance; i++)
                {
                    Vector2 current = dots[j] + dir * i;
                    // Computed before the bounds test but only used once it passes.
                    int placement = Size.Width * (int)current.Y + (int)current.X;
                    if (current.X < 0 || current.X >= Size.Width || current.Y < 0 || current.Y > Size.Height)
                    {
                        continue;
                    }
                    // Only indices 1 through Width*Height - 1 are written; this guard keeps the
                    // index inside the array.
                    if (placement > 0 && placement < Size.Width * Size.Height)
                    {
                        colors[placement] = lineColor;
                    }
                }
            }
            return colors;
        }
        /// <summary>
        /// Returns a 2D vector in texture2D coords
        /// </summary>
        public static VectorXY getDisplayPosition(VectorXYZ joint, GraphicsDevice gDev, Runtime KinectSkelletonRuntime, Rectangle ImageSize)
        {
            // Projects one joint from the program's own VectorXYZ type and truncates the scaled
            // result to whole pixels.
            float x, y;
            // Copies the components into the Kinect Vector type that SkeletonToDepthImage accepts.
            Vector skeletonJointPosition = new Vector() { X = joint.X, Y = joint.Y, Z = joint.Z };
            KinectSkelletonRuntime.SkeletonEngine.SkeletonToDepthImage(skeletonJointPosition, out x, out y);
            //Resize them (got to be after the mapping!)
            return new VectorXY() { X = (int)(x * ImageSize.Width), Y = (int)(y * ImageSize.Height) };
        }

        private static Color[] paintJoints(Runtime KinectSkelletonRuntime, SkeletonData skell, Color[] colors, int jointScale, Rectangle Size, Color jointColor)
        {
            
            // The cache has one slot per joint, filled in the order the joint collection
            // enumerates.
            Vector2[] cache = new Vector2[skell.Joints.Count];
            //Convert joints
            int j = 0;
            foreach(Joint joint in skell.Joints)
            {
                KinectSkelletonRuntime.SkeletonEngine.SkeletonToDepthImage(joint.Position, out cache[j].X, out cache[j].Y);
                // The same fraction-to-pixel scaling used for the limb lines, so joint squares
                // line up with the lines.
                cache[j].X *= Size.Width;
                cache[j].Y *= Size.Height;
                j++;
            }

            // Each square spans -jointScale to jointScale - 1 on both axes; e.g. scale 2 gives a
            // 4x4 block, and a scale of 0 or less draws nothing.
            foreach (Vector2 xy in cache)
            {
                //Prevent 1x1 pixel drawing
                for (int y = -jointScale; y < jointScale; y++)
                    for (int x = -jointScale; x < jointScale; x++)
                    {
                        int placement = ((int)xy.Y + y) * Size.Width + ((int)xy.X + x);
                        // The x range test stops a square near the left or right edge from
                        // wrapping onto the adjacent row; the index range test drops pixels above
                        // or below the image.
                        if (placement > 0 && placement < colors.Length && (int)xy.X + x >= 0 && (int)xy.X + x < Size.Width)
                        {
                            colors[placement] = jointColor;
                        }
                    }
            }
            return colors;
        }
    }
}
