using System;

// CurrencyIsoType (part): Bralavia.CommonExtended.CurrencyIsoType and this one hold the same currency key
// (ISO code and exchange type); code of one side hands it to code of the other (the voucher factories, the cage and
// gaming hall code), so each converts to the other with the same ISO code and type.
namespace WELVOLIA.Common
{
  public partial class CurrencyIsoType
  {
    public static implicit operator CurrencyIsoType(Bralavia.CommonExtended.CurrencyIsoType IsoType)
    {
      if (IsoType == null)
      {
        return null;
      }

      return new CurrencyIsoType(IsoType.IsoCode, IsoType.Type);
    } // operator CurrencyIsoType

    public static implicit operator Bralavia.CommonExtended.CurrencyIsoType(CurrencyIsoType IsoType)
    {
      if (IsoType == null)
      {
        return null;
      }

      return new Bralavia.CommonExtended.CurrencyIsoType(IsoType.IsoCode, IsoType.Type);
    } // operator Bralavia.CommonExtended.CurrencyIsoType
  } // CurrencyIsoType
}
