using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.Enums
{
    /// <summary>
    /// Describes the different HOLD MODE for the Reception
    /// </summary>
    public enum ENUM_RECEPTION_MODE
    {
        /// <summary>
        /// Represents input in lite mode
        /// </summary>
        Lite,

        /// <summary>
        /// Represents input in ticket mode
        /// </summary>
        TicketOnly,

        /// <summary>
        /// Represents input in ticket mode with price
        /// </summary>
        TicketWithPrice
    }
}
