/*
 * Enums naming the controller buttons and pad kinds that controller queries take.
 */
using UnityEngine;

namespace Braribex.ViveToolkit.Input
{
  public static class Controller
  {
    public enum Button
    {
      Trigger = 0,
      Menu = 1,
      Axis = 2,
      Grip = 3,
    }

    public enum AxisType
    {
      Trackpad,
      Joystick,
    }
  }
}
