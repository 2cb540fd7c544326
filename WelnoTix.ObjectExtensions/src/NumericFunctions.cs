namespace WelnoTix.ObjectExtensions
{
    public static class NumericFunctions
    {
        /// <summary>
        /// Longest side plus twice the sum of the other two, e.g. 5,3,2 gives 5 + (3+2)*2 = 15.
        /// With ties for the longest side any of the tied sides may be used, which yields the same
        /// girth.
        /// </summary>
        public static decimal Girth(decimal length, decimal width, decimal height)
        {
            return length >= width && length >= height
                ? length + (width + height) * 2
                : width > length && width > height
                    ? width + (length + height) * 2
                    : height + (length + width) * 2;
        }
    }
}
