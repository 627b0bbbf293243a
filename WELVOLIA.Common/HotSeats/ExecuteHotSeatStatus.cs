namespace WELVOLIA.Common.HotSeats
{
    /// <summary>
    /// Represents the statuses of a hotseat
    /// </summary>
    public enum ExecuteHotSeatStatus
    {
        /// <summary>
        /// PendingValidation is 0, so a default-initialised status reads as pending validation.
        /// </summary>
        PendingValidation = 0,
        Validated = 1,
        Relaunched = 2
    }
}
