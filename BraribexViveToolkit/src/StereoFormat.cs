/*
 * Names how a video frame lays out left and right eye images.
 */
namespace Braribex.ViveToolkit
{
  public enum StereoFormat
  {
    Unknown,
    Mono,
    LeftRight,
    RightLeft,
    TopBottom,
    BottomTop,
  }
}
