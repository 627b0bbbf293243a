// CashierInfo.GetDefaultExpirationDate (part of CashierInfo): the default expiration of a customer's reception
// record, which Customers asks of CashierInfo.
namespace Bralavia.CommonExtended
{
  using System;
  using Bralavia.Database;
  using WELVOLIA.Common;

  public static partial class CashierInfo
  {
    private const String GP_RECEPTION_GROUP = "Reception";
    private const String GP_EXPIRATION_DAYS = "Record.ExpirationDays";

    /// <summary>
    /// Returns the earlier of now + Reception.Record.ExpirationDays (default 90) and the given document
    /// date. A null date yields the default.
    /// </summary>
    public static DateTime GetDefaultExpirationDate(DateTime? DocumentDateExpiration)
    {
      Int32 _expiration_days;
      DateTime _expiration;

      _expiration_days = GeneralParam.GetInt32(GP_RECEPTION_GROUP, GP_EXPIRATION_DAYS, 90);
      _expiration = WGDB.Now.AddDays(_expiration_days);

      // Expiration is the min between the expiration calculated and the document's expiration
      if (DocumentDateExpiration != null && _expiration > (DateTime)DocumentDateExpiration)
      {
        return (DateTime)DocumentDateExpiration;
      }

      return _expiration;
    } // GetDefaultExpirationDate
  } // CashierInfo
}
