/*
 * Three usage levels valued 0 to 2, with Disabled as the default.
 */
namespace LorreNix.PlatformPackage
{
    public enum Usage
    {
        Disabled = 0,
        Optionnal = 1,
        Needed = 2
    }
}
