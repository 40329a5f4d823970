/*
 * Offers two ways to run autocomplete searching: array sorting or LINQ.
 */
namespace UnityEngine.UI.Extensions
{
    public enum AutoCompleteSearchType
    {
        ArraySort,
        Linq
    }
}
