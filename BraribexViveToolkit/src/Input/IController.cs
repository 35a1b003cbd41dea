/*
 * Abstracts one controller: per-button down, held and up queries for presses and touches, the
 * pad's axis value and its kind, and a haptic pulse.
 */
using UnityEngine;

namespace Braribex.ViveToolkit.Input
{
  public interface IController
  {
    int id { get; }

    bool GetButtonDown(Controller.Button button);
    bool GetButton(Controller.Button button);
    bool GetButtonUp(Controller.Button button);

    bool GetTouchDown(Controller.Button button);
    bool GetTouch(Controller.Button button);
    bool GetTouchUp(Controller.Button button);

    Vector2 padAxis { get; }
    Controller.AxisType axisType { get; }

    void HapticPulse();
  }
}
