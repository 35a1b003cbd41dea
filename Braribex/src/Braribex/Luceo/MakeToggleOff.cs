/*
 * Switches this GameObject's Toggle off once at Start, which also notifies its value-changed
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.Luceo
{
    public class MakeToggleOff : MonoBehaviour
    {
        void Start()
        {
            var toggle = GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = false;
            }
        }
    }
}
