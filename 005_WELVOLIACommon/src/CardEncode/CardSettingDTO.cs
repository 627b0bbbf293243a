/*
 * Plain data holders with no logic. CardSettingDTO carries card reading, encoding and printing
 * settings, such as a regular expression, track selection, coercivity, print coordinates, font
 * size and printer name. CashierPrinterDTO links a cashier ID to a card printer name and is built
 * by CashierPrinterDTOFactory.
 */
namespace WELVOLIA.Common.CardEncode
{
  #region CardSettingDTO
  public class CardSettingDTO
  {
    public bool AnyCardEnabled { get; set; }

    public string RegularExpression { get; set; }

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

    public bool CardPrintBold {get;set;}

    public int PrintMode { get; set; }

  }
  #endregion

  #region CashierPrinterDTO
  public class CashierPrinterDTO 
  {
    public int CashierID { get; set; }

    public string CardPrinterName { get; set; }
  }

  #endregion



}
