/*
 * Builds an 18-digit ticket validation number from a two-digit system id, a scrambled time stamp
 * and a scrambled sequence number mixed with the site id. ValidationNumber picks the system id
 * from configuration or from the year and cashier flag, then ValidationNumberPrimeBased turns the
 * time and the sequence into four groups of four digits.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using Bralavia.Utilities;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.TITO
{
  public class SystemValidationNumber
  {
    public const int MINIMUN_VALIDATION_NUMBER_SIZE = 18;

    Random m_random = new Random(Tools.GetTickCount());
    SHA1   m_sha1   = SHA1.Create();

    public static Int64 ValidationNumber(Boolean IsCashier, Int64 SequenceNumber)
    {
      DateTime _now;
      Int32    _site_id;
      Int32    _system_id;
      String   _str_validation_number;

      _now = DateTime.Now;

      _site_id = GeneralParam.GetInt32("Site", "Identifier", 0);
      if ( ! Int32.TryParse (GeneralParam.GetString ("TITO", "Tickets.SystemIdFormat", "YY").ToUpper().Trim(), out _system_id))
      {
         // When the configured format is not a number (the default text YY), the id comes from the
         // year's last digit: in 2024 it is 20 + 4 = 24, or 34 for a cashier.
         _system_id = (20 + _now.Year % 10) % 100;
         if (IsCashier)
         {
            _system_id = _system_id + 10;
         }
      }
      else
      {
         _system_id %= 100;
      }
      return ValidationNumberPrimeBased (_site_id, _system_id, _now, SequenceNumber, out _str_validation_number);
    }

    // Sample:
    //    YY-MMMM-MMMM-MMMM-MMMM
    //     YY = SystemId % 100
    private static Int64 ValidationNumberPrimeBased( Int32 SiteId, Int32 SystemId, DateTime When , Int64 SequenceNumber, out String StrValidationNumber)
    {

      TimeSpan _dt;
      DateTime _base_dt;
      Int64    _value;
      Int32    _sy = SystemId;
      Int32    _a,_b,c,d;

      _base_dt = new DateTime(2018, 1, 1);
      _dt = When - _base_dt;

      _value = (Int64)_dt.TotalSeconds;
      // Add a little salt
      _value *=987658241;
      _value %=99979993;

      // Each group is 1 plus a remainder of 9999, so for a non-negative value it lies in 1..9999
      // and never prints as 0000; e.g. 12345 gives 1 + 2346 = 2347, then 12345 / 9999 = 1 gives 2.
      _a = (Int32) ((1 + _value %  9999));
      _value /=9999;
      _b =(Int32)  ((1 + _value %  9999));
      _value /=9999;

      // Set out base value 
      _value = SequenceNumber;
      _value *=987658253;
      _value +=SiteId*31622467L;
      _value %=99979981;

      c =(Int32) ((1 + _value %  9999));
      _value /=9999;
      d = (Int32)((1 + _value %  9999));
      _value /=9999;


      //    YY-MMMM-MMMM-MMMM-MMMM
      //    YY = _sy % 100

      StrValidationNumber = _sy.ToString("00") + "-" + _a.ToString("0000")
                                            + "-" + _b.ToString("0000")
                                            + "-" + c.ToString("0000")
                                            + "-" + d.ToString("0000");
      // A system id below 10 loses its leading zero in long.Parse, giving a 17-digit number.
      return long.Parse(_sy.ToString("00") + _a.ToString("0000")
                                            + _b.ToString("0000")
                                            + c.ToString("0000")
                                            + d.ToString("0000"));
    }
}

}
