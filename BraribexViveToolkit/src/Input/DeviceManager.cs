using System.Linq;
using UnityEngine;
using UnityEngine.XR;

namespace Braribex.ViveToolkit.Input
{
  /// <summary>
  /// What the engine can tell about the headset and the input: the platform gives the headset
  /// family, the connected controllers give the input device and mode.
  /// </summary>
  public static class DeviceManager
  {
    public enum ModelFamily
    {
      Unknown,
      Tethered,
      Standalone,
    }

    public enum InputDevice
    {
      Unknown,
      KeyboardMouse,
      Controller,
    }

    public enum InputMode
    {
      Unknown,
      Gaze,
      OneController,
      TwoControllers,
    }

    /// <summary>
    /// Unknown without a headset; Standalone on Android, Tethered elsewhere.
    /// </summary>
    public static ModelFamily modelFamily
    {
      get
      {
        if (!XRDevice.isPresent)
        {
          return ModelFamily.Unknown;
        }
        return Application.platform == RuntimePlatform.Android ? ModelFamily.Standalone : ModelFamily.Tethered;
      }
    }

    /// <summary>
    /// Controller when one is connected, else keyboard and mouse off mobile, else Unknown.
    /// </summary>
    public static InputDevice inputDevice
    {
      get
      {
        if (controllerCount > 0)
        {
          return InputDevice.Controller;
        }
        return Application.isMobilePlatform ? InputDevice.Unknown : InputDevice.KeyboardMouse;
      }
    }

    /// <summary>
    /// By the number of connected controllers; none with a headset is Gaze.
    /// </summary>
    public static InputMode inputMode
    {
      get
      {
        switch (controllerCount)
        {
          case 0: return XRDevice.isPresent ? InputMode.Gaze : InputMode.Unknown;
          case 1: return InputMode.OneController;
          default: return InputMode.TwoControllers;
        }
      }
    }

    /// <summary>
    /// The engine lists a disconnected controller as an empty name.
    /// </summary>
    private static int controllerCount
    {
      get { return UnityEngine.Input.GetJoystickNames().Count(n => !string.IsNullOrEmpty(n)); }
    }
  }
}
