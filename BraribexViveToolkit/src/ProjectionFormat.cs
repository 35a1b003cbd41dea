/*
 * Names how video is mapped: flat plane, half sphere or full sphere.
 */
namespace Braribex.ViveToolkit
{
  public enum ProjectionFormat
  {
    Planar,
    Sphere180,
    Sphere360,
  }
}
