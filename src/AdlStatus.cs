namespace QuavaNex.VisualStudio.ADLProvider
{
    /// <summary>
    /// Static class containing a set of constants
    /// </summary>
    public static class AdlStatus
    {
        /// <summary>
        /// Constant value
        /// </summary>
        public const int AdlStatusNotcontrolled = 0;

        /// <summary>
        /// Constant value
        /// </summary>
        public const int AdlStatusControlled = 1;

        /// <summary>
        /// Constant value
        /// </summary>
        public const int AdlStatusCheckedout = 2;

        /// <summary>
        /// Constant value
        /// </summary>
        public const int AdlStatusCheckedpriv = 4;
    }
}
