/*
 * Corner-group masks equal to PlatformWeightFlag's combined values, from Front 3 to Total 15.
 */
namespace LorreNix.PlatformPackage
{
    public enum WeightFlag
    {
        Front = 3,
        Right = 6,
        Rear = 12,
        Left = 9,
        Total = 15
    }
}
