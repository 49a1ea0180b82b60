namespace GarleVel.Atlas
{
    /// <summary>
    /// We do not need full floating point rect,
    /// and with integer coord rect is more friendly to atlasing routines
    /// </summary>
    struct Rect
    {
        /// <summary>
        /// Integer pixel coordinates of an atlas region.
        /// </summary>
        public int x;
        public int y;
        public int width;
        public int height;
    }
}
