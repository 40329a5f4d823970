/*
 * Platform kinds, with None at zero as the enum's default.
 */
namespace LorreNix.PlatformPackage
{
    public enum PlatformModel
    {
        None = 0,
        StaticVR = 1,
        MotionVR = 2,
        MotionVRPlus = 3
    }
}
