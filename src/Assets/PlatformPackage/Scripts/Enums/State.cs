/*
 * Device states: three negative values, then Initializing at 0 and Running at 1.
 */
namespace LorreNix.PlatformPackage
{
    public enum State
    {
        Disabled = -4,
        Disconnected = -2,
        Searching = -1,
        Initializing = 0,
        Running = 1
    }
}
