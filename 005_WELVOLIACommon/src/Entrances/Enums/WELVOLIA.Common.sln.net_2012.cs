namespace WELVOLIA.Common.Entrances.Enums
{
    /// <summary>
    /// Represents source of blacklist data
    /// </summary>
    public enum ENUM_BLACKLIST_ORIGIN
    {
        /// <summary>
        /// Origin of blacklist data is a MS Excel book
        /// </summary>
        [System.ComponentModel.Description("Excel")]
        Excel = 1,
        /// <summary>
        /// Origin of blacklist data is the ONU System
        /// </summary>
        [System.ComponentModel.Description("ONU")]
        ONU = 2,
        /// <summary>
        /// Origin of blacklist data is the UE System
        /// </summary>
        [System.ComponentModel.Description("UE")]
        UE = 3,
        /// <summary>
        /// Origin of blacklist data is SAT System
        /// </summary>
        [System.ComponentModel.Description("SAT")]
        SAT = 4
    }
}
