/*
 * Corner and side names with fixed explicit values; the enum has no Flags attribute.
 */
namespace UXForms
{
    public enum Corner
    {
        None = 1,
        TopLeft = 2,
        TopRight = 3,
        Top = 6,
        BottomRight = 5,
        Bottom = 35,
        BottomLeft = 7,
        Left = 14,
        Right = 15,
        All = 210,
    }
}
