/*
 * Plain data holders for card reading, encoding and printing settings, plus a
 * cashier-to-card-printer pairing and a factory that fills one from its two arguments. No
 * validation happens here: ranges for digit counts, coordinates, font size or print mode are
 * whatever the code reading these objects enforces.
 */
using System;

namespace WELVOLIA.Common.CardEncode
{
    public class CardSettingDTO
    {
        public Boolean AnyCardEnabled { get; set; }
        public String RegularExpression { get; set; }
        public Int32 DigitsMinium { get; set; }
        public Boolean EncodeEnabled { get; set; }
        public Int32 ReadTrackNumber { get; set; }
        public Boolean ReadFirstNonEmptyTrack { get; set; }
        public String PrefixNumberCard { get; set; }
        public String Coercivity { get; set; }
        public Int32 ShowLastDigits { get; set; }
        public Int32 CardPrintTopX { get; set; }
        public Int32 CardPrintTopY { get; set; }
        public Int32 CardPrintBottomX { get; set; }
        public Int32 CardPrintBottomY { get; set; }
        public Int32 CardPrintFontSize { get; set; }
        public String CardPrinterName { get; set; }
        public Boolean CardPrintBold { get; set; }
        public Int32 PrintMode { get; set; }
    }
    /// <summary>
    /// Returns a new object on every call and stores the name as passed, including null.
    /// </summary>
    public static class CashierPrinterDTOFactory
    {
        public static CashierPrinterDTO Create(int cashierID, string cardPrinterName)
        {
            return new CashierPrinterDTO()
            {
                CashierID = cashierID,
                CardPrinterName = cardPrinterName
            };
        }
    }
    public class CashierPrinterDTO
    {
        public Int32 CashierID { get; set; }
        public String CardPrinterName { get; set; }
    }
}
