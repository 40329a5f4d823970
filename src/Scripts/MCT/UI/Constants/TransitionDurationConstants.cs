/*
 * Shared transition lengths from 0.2 to 1; Continuous uses the same value, 1, as Long.
 */
namespace MCT.UI.Constants
{
    public static class TransitionDuration
    {
        public const float Short = 0.2f;
        public const float ShortMedium = 0.35f;
        public const float Medium = 0.5f;
        public const float MediumLong = 0.75f;
        public const float Long = 1f;
        public const float Continuous = 1f;
    }
}
