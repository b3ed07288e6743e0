namespace Photooptimizer.classes.cut
{
    /// <summary>
    /// The aspect ratio modes of the cut tool, as plain ints in the order of CCutEditor's
    /// aspectRatio enum, which takes them back from Reset and UpdateCuttingAction.
    /// </summary>
    public static class AspectRatioMode
    {
        public const int NONE = 0;
        public const int ORIGINAL_IMAGE_RATIO = 1;
        public const int ASPECT_1_1 = 2;
        public const int ASPECT_2_3 = 3;
        public const int ASPECT_4_5 = 4;
        public const int ASPECT_16_9 = 5;
        public const int ASPECT_4_3 = 6;
    }
}
