/*
 * Declares a public class that has no members and no behaviour.
 */
namespace Braribex.ViveToolkit
{
    public class DragHandler
    {
    }
}
