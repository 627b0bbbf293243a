namespace WELVOLIA.Common.ReservedTerminal
{
    /// <summary>
    /// Describes status for a valid reservation.
    /// </summary>
    public enum ReservedStatusType
    {
        /// <summary>
        ///  Reserved
        /// </summary>
        Reserved = 1,

        /// <summary>
        /// Lapsed
        /// </summary>
        Lapsed = 2,

        /// <summary>
        /// Completed
        /// </summary>
        Completed = 3
    }
}
