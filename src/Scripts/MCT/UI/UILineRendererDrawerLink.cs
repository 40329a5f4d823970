/*
 * Attaches a foot's drawer to this condition's graph: binding first clears the drawer's values,
 * then sets this graph as its line renderer; unbinding detaches it.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace MCT.UI
{
    public class UILineRendererDrawerLink : MonoBehaviour
    {
        public UILineRendererDrawer Drawer;
        public UILineRenderer Graph;

        public void BindToLineRenderer()
        {
            Drawer.Line.values.Clear();
            Drawer.Line.lineRenderer = Graph;
        }

        public void UnbindToLineRenderer()
        {
            Drawer.Line.lineRenderer = null;
        }
    }
}
