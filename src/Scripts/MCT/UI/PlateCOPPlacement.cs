using UnityEngine;

namespace MCT.UI
{
    /// <summary>
    /// COP marker on its plate picture: (-1, -1)..(1, 1) is placed on ±HalfSize around the plate centre
    /// </summary>
    public class PlateCOPPlacement : MonoBehaviour
    {
        public float HalfSize = 50;

        public void Set(Vector2 cop)
        {
            transform.localPosition = cop * HalfSize;
        }
    }
}
