using LorreNix.PlatformPackage;
using UnityEngine;

namespace MCT.UI
{
    /// <summary>
    /// Draws the front-back COP of one foot, each frame while recording, on the graph bound to it
    /// </summary>
    public class UILineRendererDrawer : MonoBehaviour
    {
        public bool LeftFoot;
        public StaticVR_Controller.LineRenderer Line;

        public bool Recording;

        void Update()
        {
            if (!Recording || !Line.lineRenderer)
                return;

            Vector2 cop = LeftFoot ? StaticVR_Manager.GetClampedRawLeftCoG() : StaticVR_Manager.GetClampedRawRightCoG();
            Line.AddValue(cop.y);
        }
    }
}
