namespace WELVOLIA.Common
{
  public enum SYSTEM_MODE
  {
    /// <summary>
    /// The values are compared by number, so new modes should be added at the end with new numbers.
    /// </summary>
    CASHLESS = 0       // Cashless   (only one machine, currently 1st implementation).
    , TITO = 1         // TITO (Ticket In, Ticket Out, (machines disconnected).
    , WASS = 2         // Wide Area Site System (multiple machines (currently this means everything that doesn't meet any of the other modes).
    , GAMINGHALL = 3   // GAMING Hall (Gaming Halls implementation).
    , MICO2 = 4        // MICO2 (Mico2).
    , WIN = 5          // WIN (named by MultiPromos.ReadPlayableBalance with WASS; next in order).
  }; // WELVOLIA_Common.SYSTEM_MODE
}
