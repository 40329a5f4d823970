/*
 * Chooses between automatic and manual navigation.
 */
namespace UnityEngine.UI.Extensions
{
    public enum NavigationMode
    {
        Auto,
        Manual
    }
}
