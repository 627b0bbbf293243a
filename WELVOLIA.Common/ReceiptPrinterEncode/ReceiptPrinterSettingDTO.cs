/*
 * Its seventeen properties carry the same names that CardSettingService sets on its card setting
 * result, so values map across by name. None has a default beyond its type's own, so a new
 * instance holds false, zero and null values until filled.
 */
using System;

namespace WELVOLIA.Common.ReceiptPrinterEncode
{

    public class ReceiptPrinterSettingDTO
    {
        public Boolean AnyCardEnabled { get; set; }
        public String RegularExpression { get; set; }
        public int DigitsMinium { get; set; }
        public bool EncodeEnabled { get; set; }
        public int ReadTrackNumber { get; set; }
        public bool ReadFirstNonEmptyTrack { get; set; }
        public string PrefixNumberCard { get; set; }
        public string Coercivity { get; set; }
        public int ShowLastDigits { get; set; }
        public int CardPrintTopX { get; set; }
        public int CardPrintTopY { get; set; }
        public int CardPrintBottomX { get; set; }
        public int CardPrintBottomY { get; set; }
        public int CardPrintFontSize { get; set; }
        public string CardPrinterName { get; set; }
        public bool CardPrintBold { get; set; }
        public int PrintMode { get; set; }
    }
}
