/*
 * Exposes four GameObject fields for other components to reference; the class adds no behaviour of
 * its own.
 */
using UnityEngine;

namespace Braribex.Luceo
{
    public class ControllerOverlay : MonoBehaviour
    {
        public GameObject okOverlay;

        public GameObject horizontalMoveOverlay;

        public GameObject moveOverlay;

        public GameObject yesNoOverlay;
    }
}
