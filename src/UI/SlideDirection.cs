/*
 * Lists the four directions a UI slide animation can move.
 */
namespace Teltevel.UI
{
    public enum SlideDirection { Left, Right, Up, Down }
}
