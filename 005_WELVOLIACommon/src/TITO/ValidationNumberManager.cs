/*
 * Hides and reveals TITO validation numbers when configuration enables it, by XOR-scrambling their
 * low 60 bits and marking the result with bit 60; otherwise every method passes numbers through.
 * FormatTicketNumber builds on Decrypt and VisibleTicketNumber to print numbers as dashed digit
 * groups.
 */
using System;
using WELVOLIA.Common.TITO;

//Bit        Value               Meaning
//60         1152921504606846976 Encrypted number flag
//0-59       1152921504606846975 Random part number
//18 digits  1000000000000000000 Total digit number
namespace WELVOLIA.Common.TITO
{
  public static class ValidationNumberManager
  {
    const long XOR = 913281617284082850L;
    const long MSK = 1152921504606846975L; // doesn't include the encryption flag
    const long FLG = 1152921504606846976L;

    const long MAX = 1000000000000000000L; // 18 digits

    public static long Encrypt (long PublicValidationNumber)
    {
      if (!Misc.IsTITOEncryptEnabled ())
      {
        return PublicValidationNumber;
      }

      long value;

      value = PublicValidationNumber;
      // Any 18-digit number is below 2^60, so all plain validation numbers are scrambled, while
      // values already at or above the flag pass through unchanged, making a second Encrypt
      // harmless.
      if (PublicValidationNumber < FLG) // supposed to only encrypt public numbers
      {
        value ^= XOR;
        value &= MSK;
        value |= FLG;
      }

      return value;
    }

    public static long Decrypt (long PrivateValidationNumber)
    {
      if (!Misc.IsTITOEncryptEnabled ())
      {
        return PrivateValidationNumber;
      }

      long value;

      value = PrivateValidationNumber;
      if (PrivateValidationNumber >= FLG) // supposed to only decrypt encrypted numbers
      {
        value &= MSK;
        value ^= XOR;
        // Masking after the XOR makes Decrypt(Encrypt(x)) return x for every x from 0 to 2^60 - 1,
        // whatever bits the key holds above bit 59.
        value &= MSK;
      }

      return value;
    }

    // returns the last six digits of the decrypted number
    public static int VisibleTicketNumber (Int64 ValidationNumber)
    {
      return (int)(Decrypt (ValidationNumber) % 1000000);
    }

    public static string FormatTicketNumber (Int64 ValidationNumber, int TicketStatus)
    { 
      string _str;
      bool _is_voucher;
      Int64 _aux_num;

      _is_voucher = TicketStatus < (int)TITO_TICKET_STATUS.VALID;
      if (_is_voucher)
      {
        _aux_num = VisibleTicketNumber (ValidationNumber);
      }
      else if (Misc.IsTITOEncryptEnabled ()) 
      { 
        _aux_num = Decrypt (ValidationNumber); 
      }
      else
      { 
        _aux_num = ValidationNumber; 
      }


      _str = _aux_num.ToString ();
      _str = _str.PadLeft (18, '0');

      if (_is_voucher)
      {
        // Vouchers keep only the six visible digits, right-aligned among spaces, so 345678 prints
        // as '  -    -    -  34-5678'.
        _str = _str.Substring (12, 6);
        _str = _str.PadLeft (18, ' ');
      }

      return _str.Substring (0, 2) + "-"
           + _str.Substring (2, 4) + "-"
           + _str.Substring (6, 4) + "-"
           + _str.Substring (10, 4) + "-"
           + _str.Substring (14, 4);
    }

  }
}
