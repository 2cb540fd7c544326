namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Group box placed below a BoundPanel (its MyControlBeyondName). When the panel grows or
    /// shrinks and moves the box, the box keeps its bottom edge, so it still ends where the
    /// designer put it.
    /// </summary>
    public class BoundPanelGroupBox : GroupBox
    {
        private const int MinimumBoxHeight = 40;

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // Only a move by Top (as BoundPanel does) resizes; layouts that set the size keep it.
            if (IsHandleCreated && specified == BoundsSpecified.Y)
            {
                height = Math.Max(MinimumBoxHeight, Bottom - y);
                specified |= BoundsSpecified.Height;
            }
            base.SetBoundsCore(x, y, width, height, specified);
        }
    }
}
