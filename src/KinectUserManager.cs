namespace KinectUserManager
{
    /// <summary>
    /// A point in texture2D coords, in whole pixels
    /// </summary>
    public struct VectorXY
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
    /// <summary>
    /// A point in skeleton space
    /// </summary>
    public struct VectorXYZ
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}
