namespace TokenizerZ80
{
    /// <summary>
    /// Flag definitions for TI-83 family functions.
    /// </summary>
    public abstract class TI83FamilyFunctionFlags
    {
        /// <summary>
        /// This function requires a 83+ or better calculator.
        /// </summary>
        public const int Requires83PlusFlag = 0x00000001;

        /// <summary>
        /// This function requires chameleon OS flash versions.
        /// </summary>
        public const int RequiresChameleonFlag = 0x00000002;

        /// <summary>
        /// The item requires clock support.
        /// </summary>
        public const int RequiresClockFlag = 0x00000020;

        protected TI83FamilyFunctionFlags()
        {
        }
    }
}
