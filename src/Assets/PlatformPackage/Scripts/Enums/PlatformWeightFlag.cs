/*
 * Bit flags for the four platform corners; Front, Right, Rear and Left each combine two corners,
 * and Total combines all four.
 */
namespace LorreNix.PlatformPackage
{
    public enum PlatformWeightFlag
    {
        FrontLeft = 1,
        FrontRight = 2,
        RearRight = 4,
        RearLeft = 8,
        Front = FrontLeft | FrontRight,
        Right = FrontRight | RearRight,
        Rear = RearRight | RearLeft,
        Left = FrontLeft | RearLeft,
        Total = Front | Rear
    }
}
