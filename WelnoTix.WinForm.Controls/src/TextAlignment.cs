/*
 * Lists the left, right and centre text alignments with fixed values.
 */
namespace WelnoTix.WinForm.Controls
{
    public enum TextAlignment
    {
        Left = 0,
        Right = 1,
        Center = 2
    }
}
