/*
 * Holds one condition's screen parts: its progress bar, one status per trial, both COP markers and
 * both graph links.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MCT.UI
{
    public class Condition : MonoBehaviour
    {
        public ProgressBar ProgressBar;
        public List<StatusChanger> StatusChangers;
        public GameObject COPLeft, COPRight;
        public UILineRendererDrawerLink UILineRendererDrawerLinkLeft, UILineRendererDrawerLinkRight;
    }
}
