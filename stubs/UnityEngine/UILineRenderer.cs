// Stand-in for Unity UI Extensions' UILineRenderer: keeps its points, draws nothing.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MonoBehaviour
    {
        public Vector2[] Points;
    }
}
