// General parameters grouped by subject; PinPad_Configuration is imported by PinPadTransactions.
namespace WELVOLIA.Common
{
  public static class CommonGeneralParams
  {
    public static class PinPad_Configuration
    {
    } // PinPad_Configuration
  } // CommonGeneralParams
}
