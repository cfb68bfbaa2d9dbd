namespace TokenizerZ80
{
    /// <summary>
    /// Flag definitions for 86 functions.
    /// </summary>
    public abstract class TI86FunctionFlags
    {
        /// <summary>
        /// Always put a space separator before the text.
        /// </summary>
        public const int AlwaysPutSpaceBefore = 0x00000001;
        /// <summary>
        /// Always put a space separator after the text.
        /// </summary>
        public const int AlwaysPutSpaceAfter = 0x00000002;
        /// <summary>
        /// Never put spaces before the text even if needed for clarity.
        /// </summary>
        public const int DoNotNeedSpaceBefore = 0x00000004;
        /// <summary>
        /// Never put spaces after the text even if needed for clarity.
        /// </summary>
        public const int DoNotNeedSpaceAfter = 0x00000008;
        protected TI86FunctionFlags()
        {
        }
    }
}
