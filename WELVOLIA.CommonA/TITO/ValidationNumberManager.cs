using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using System.Data;
using Bralavia.Permissions.Application.Controllers;
using Bralavia.Constants.Legacy;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.CommonA.TITO
{
  public static class ValidationNumberManager
  {
    private static readonly long VALID_NUMBER_LEN16 = 10000000000000000L; // 16 digits to left
    private static readonly byte STANDARD_VALIDATION_NUMBER_LENGTH = 8;   // 8 digits to left
    private static readonly byte AMOUNT_LENGTH = 6;                       // 6 digits to left
    private static readonly int TITO_SHOW_ALL_DIGITS_PERMISSION = 688;          // Permission id
    private static readonly int TITO_SHOW_ALL_DIGITS_GUI_ID = 14;               // Tito Gui

    /// <summary>
    /// Generate 8 digit ValidationNumberSequence
    /// </summary>
    /// <param name="Amount">Ticket amount</param>
    /// <param name="TicketTime">Time at moment Ticket was created.</param>
    /// <param name="StandardValidationNumberSequence">8 digits long Validation Number</param>
    /// <returns>Return true if no error.</returns>
    public static Boolean EncryptStandard(Currency Amount, DateTime TicketTime, out Int64 StandardValidationNumberSequence)
    {
      Boolean _bool_res;
      int _int_amount;
      string _amount_16;

      String _str_result;
      int _ns, _m, _h;
      int _sumCheck, _bytes2, _bytes1;
      int _sumRemains, _bytes2Remains, _carry;

      _bool_res = false;
      StandardValidationNumberSequence = -1;

      _int_amount = 0;
      _amount_16 = null;
      _str_result = null;

      _bool_res = ConvertCurrencyToInt(Amount, out _int_amount);
      if (_bool_res)
      {

        // Convert Amount to String and get Amount length
        _amount_16 = _int_amount.ToString("D" + AMOUNT_LENGTH);
        
        // Extract 1st byte of amount (6 numbers)
        _bool_res = int.TryParse(_amount_16.Substring(4, 2), out _bytes2);
        if (_bool_res)
        {
          // Extract 2nd byte of amount (6 numbers)
          _bool_res = int.TryParse(_amount_16.Substring(2, 2), out _bytes1);

          if (_bool_res)
          {
            // Extract 3rd byte of amount (6 numbers)
            _bool_res = int.TryParse(_amount_16.Substring(0, 2), out _sumCheck);
            if (_bool_res)
            {
              // Get time as int.. 
              _ns = TicketTime.Second;
              _m = TicketTime.Minute;
              _h = TicketTime.Hour;

              // ...and add as sum in Decimal
              _sumRemains = Add(_sumCheck, _h, out _carry);
              _bytes1 += _carry;
              _bytes2Remains = Add(_bytes1, _m, out _carry);
              _bytes2 += _carry;
              _sumCheck = Add(_bytes2, _ns, out _carry);

              _str_result = _sumCheck.ToString("D2") + _sumRemains.ToString("D2") + _bytes2Remains.ToString("D2") + _sumCheck.ToString("D2");

            }// if (_bool_res)

            // Convert from hex to long number and cut 
            try
            {
              // The digit string is read as hexadecimal and then cut to its last 8 decimal digits.
              // For example, "84106784" read as hex is 2215667588, and cutting it leaves 15667588.
              // This step also runs when a TryParse above failed, so _bool_res here depends only
              // on whether the conversion threw.
              StandardValidationNumberSequence = Convert.ToInt64(_str_result, 16) % Convert.ToInt64(Math.Pow(10, STANDARD_VALIDATION_NUMBER_LENGTH));
              _bool_res = true;
            }
            catch (Exception)
            {
              _bool_res = false;
            }


          } // if (_bool_res)

        } // if (_bool_res)
      } // if (_bool_res)

      return _bool_res;
    }

    /// <summary>
    /// Decrypt Ticket Validation Number (only for standard mode) and extract MachineId and SequenceNumber
    /// </summary>
    /// <param name="TicketValidationNumber">Ticket validation number</param>
    /// <param name="MachineId">MachineId field in validation number</param>
    /// <param name="SequenceNumber">SequenceNumber field in validation number</param>
    /// <returns>true if conversion is successfull; otherwise (false).</returns>
    public static Boolean Decrypt(Int64 TicketValidationNumber, out Int32 MachineId, out Int32 SequenceNumber)
    {
      MachineId = -1;
      SequenceNumber = -1;

      Boolean _ok;
      String[] _valid_codes;
      String _V7;
      String _V15;

      _ok = false;

      try
      {
        // Only 0 to 16-digit values are tried. Anything else returns false with both outputs at
        // -1.
        if (CheckDecryptInputOk(TicketValidationNumber))
        {
          _valid_codes = new String[] { "00", "01", "10", "11" };

          // Each candidate gives the leading digit that the 7-digit halves lost. The first pair
          // that passes the check against the recomputed number is kept. If none passes, the
          // outputs keep the last attempt's values and the method returns false.
          foreach (String _valid_code in _valid_codes)
          {
            _V7 = _valid_code.Substring(0, 1);
            _V15 = _valid_code.Substring(1, 1);
            GetMachineAndSeqNumbers(TicketValidationNumber, _V7, _V15, out MachineId, out SequenceNumber);
            _ok = CheckDecryptResultOk(TicketValidationNumber, MachineId, SequenceNumber);
            if (_ok)
            {
              break;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _ok = false;
      }

      return _ok;
    } // Decrypt

    /// <summary>
    /// Calculate ValidationNumber 16 digits by game system is running and TITO mode.
    /// </summary>
    /// <param name="SystemId">Game System Id.</param>
    /// <param name="SequenceNumber">Sequence Number.</param>
    /// <returns>Calculated sequence number.</returns>
    public static Int64 GetCalculatedValidationNumber(Int32 SystemId, Int64 SequenceNumber)
    {
      // Only the last two digits of SystemId are kept, placed above the 16-digit sequence. For
      // example, SystemId 112 and sequence 345 give 120000000000000345.
      return SystemId % 100 * VALID_NUMBER_LEN16 + SequenceNumber % VALID_NUMBER_LEN16;
    } // GetCalculatedValidationNumber

    /// <summary>
    /// Get 16 digits of validation number.
    /// </summary>
    /// <param name="ValidationNumber">Original Sequence Number.</param>
    /// <returns>Sequence number.</returns>
    public static Int64 GetValidationNumber16(Int64 ValidationNumber)
    {
      // Keeps the low 16 digits, which drops the system prefix added by
      // GetCalculatedValidationNumber.
      return ValidationNumber % VALID_NUMBER_LEN16;
    } //GetValidationNumber16

    /// <summary>
    /// Hide Validation Number
    /// </summary>
    /// <param name="ValidationType">Standard/advanced validation number</param>
    /// <param name="number">Validation number</param>
    /// <returns>New string valida number</returns>
    private static String HideValidationNumber(Int32 ValidationType, Int64 number)
    {
      StringBuilder _sb;
      Int32 _I;
      Int32 _counter;

      _I = 0;
      // This is how many trailing digits stay visible. A value of 0 shows every digit.
      _counter = GeneralParam.GetInt32("TITO", "Tickets.ShowLastNNumbers", 0);


      String _validation_number_mask;
      Int32 _number_string_length;
      if (ValidationType == (Int32)TITO_VALIDATION_TYPE.STANDARD)
      {
        _validation_number_mask = "00000000";
        _number_string_length = 8 - _counter;
      }
      else
      {
        _validation_number_mask = "000000000000000000";
        _number_string_length = 18 - _counter;
      }

      if (_counter == 0)
      {
        // Show always all numbers
        return number.ToString();

      }

      // Masking runs from the left and skips '-', so a negative sign is never replaced. For
      // example, with 4 digits visible, 12345678 becomes "****5678". If the setting is larger than
      // the mask length, the count is negative and nothing is masked.
      _sb = new StringBuilder(number.ToString(_validation_number_mask));

      while (_number_string_length > 0 && _I < _sb.Length)
      {
        if (_sb[_I] != '-')
        {
          _sb[_I] = '*';
          _number_string_length--;
        }

        _I++;
      }

      return _sb.ToString();
    }



    /// <summary>
    /// Format Validation number.
    /// </summary>
    /// <param name="ValidationNumberSequence">8 digits validation number.</param>
    /// <param name="ValidationType">Type of the validation.</param>
    /// <param name="UseCashierFormat">Indicates if it is the cashier format</param>
    /// <returns></returns>
    public static String FormatValidationNumber(Int64 ValidationNumberSequence, Int32 ValidationType, Boolean HideNumber, Boolean UseCashierFormat = true)
    {

      String _numbersFormat = "0000-0000";
      String _validationFormat = "00-0000-0000-0000-0000";



      String _FormatString;
      StringBuilder _sb;
      Int32 _numbers_in_string;
      Int32 _circulant_position;
      Int32 _number_of_num_from_left;
      Boolean _tito_cashier_number_format_bool;

      _circulant_position = 0;
      _number_of_num_from_left = GeneralParam.GetInt32("TITO", "Tickets.ShowLastNNumbers", 0);
      _tito_cashier_number_format_bool = GeneralParam.GetBoolean("TITO", "Tickets.CashierFormatNumber", true);

      _FormatString = _numbersFormat;
      // Standard numbers always use the 0000-0000 layout. Only other types depend on the cashier
      // format flags.
      if (ValidationType == (Int32)TITO_VALIDATION_TYPE.STANDARD)
      {
        _numbers_in_string = 8 - _number_of_num_from_left;
      }
      else
      {
        if (UseCashierFormat)
        {
          if (_tito_cashier_number_format_bool)
          {
            _FormatString = _validationFormat;
          } else {
            _FormatString = "000000000000000000";
          }
        }
        else
        {
          _FormatString = _validationFormat;
        }

        _numbers_in_string = 18 - _number_of_num_from_left;
      }

      // HideNumber false shows every digit, whatever the setting says.
      if (_number_of_num_from_left == 0 || !HideNumber)
      {
        // Show always all numbers
        return ValidationNumberSequence.ToString(_FormatString);
      }

      _sb = new StringBuilder(ValidationNumberSequence.ToString(_FormatString));

      // Dashes are skipped and not counted. For example, with 4 digits visible, an 18-digit number
      // becomes "**-****-****-****-5678".
      while (_numbers_in_string > 0 && _circulant_position < _sb.Length)
      {
        if (_sb[_circulant_position] != '-')
        {
          _sb[_circulant_position] = '*';
          _numbers_in_string--;
        }
        _circulant_position++;
      }

      return _sb.ToString();
    }

    /// <summary>
    /// Unformat validation number received.
    /// </summary>
    /// <param name="ValidationNumber">Field for ValidationNumberSequence.</param>
    /// <param name="ValidationType">Field for ValidationType.</param>
    /// <returns>Return Validation number unformatted.</returns>
    public static Int64 UnFormatValidationNumber(String ValidationNumber, out TITO_VALIDATION_TYPE ValidationType)
    {
      Int64 _validation_numer;

      _validation_numer = 0;

      // Dashes are removed before parsing. If parsing fails, the method returns 0 with the type
      // still STANDARD. A null input throws here.
      ValidationNumber = ValidationNumber.Replace("-", "");
      ValidationType = TITO_VALIDATION_TYPE.STANDARD;

      // Convert string to number
      if (Int64.TryParse(ValidationNumber, out _validation_numer))
      {
        // If the ValidationType begins by 00, it's an offline ticket
        // Else, it's an Online ticket
        if (_validation_numer.ToString().Length > 8)
        {
          // Add 0 until we get the right number of characters
          ValidationNumber = ValidationNumber.PadLeft(18, '0');

          if (String.Compare(ValidationNumber.Substring(0, 2), "00") == 0)
          {
            ValidationType = TITO_VALIDATION_TYPE.OFFLINE;
          }
          else
          {
            ValidationType = TITO_VALIDATION_TYPE.ONLINE;
          }
        }
      }

      return _validation_numer;
    } // UnFormatValidationNumber


    /// <summary>
    /// Method used for format validation number
    /// </summary>
    /// <param name="ValidationNumberSequence">Validation number to be formatted</param>
    /// <param name="ValidationType">Type of the validation</param>
    /// <param name="ProfileId">Profile id from user</param>
    /// <returns>Validation number formattted</returns>
    public static String GUIFormatValidationNumber(Int64 ValidationNumberSequence, Int32 ValidationType, Boolean HideNumber, Int32 ProfileId)
    {
      // The permission lookup runs on every call, even when the result is not used.
      Boolean _permission = CheckPermissionTito(ProfileId);

      //We don't need to format
      if (!GeneralParam.GetBoolean("TITO", "Tickets.GUIFormatNumber", false))
      {
        // A user with the permission always sees every digit, whichever branch runs.
        if (_permission)
        {
          return ValidationNumberSequence.ToString();
        }

        if (HideNumber)
        {
          return HideValidationNumber(ValidationType, ValidationNumberSequence);
        }

        return ValidationNumberSequence.ToString();
      }

      if (_permission)
      {
        return FormatValidationNumber(ValidationNumberSequence, ValidationType, false, false);
      }

      return FormatValidationNumber(ValidationNumberSequence, ValidationType, HideNumber, false);
    }

    public static String GUIFormatValidationNumberByStatusAndPermission(Int64 ValidationNumberSequence, Int32 ValidationType, Boolean Permission, Int32 TicketStatus, Int64 TicketId = -1)
    {
      // The database is read only when an id is given and no status was passed. A missing ticket
      // yields -1, which is not one of the hiding statuses, so the number is shown in full.
      if (TicketId > -1 && TicketStatus == -1)
      {
        TicketStatus = GetTitoTicketStatus(TicketId);
      }

      // Numbers are masked only for tickets in these four statuses, and only for callers without
      // the permission.
      Boolean _hide = !Permission && (TicketStatus == (Int32)TITO_TICKET_STATUS.NEW
                                     || TicketStatus == (Int32)TITO_TICKET_STATUS.ISSUED 
                                     || TicketStatus == (Int32)TITO_TICKET_STATUS.PENDING_CANCEL
                                     || TicketStatus == (Int32)TITO_TICKET_STATUS.EXPIRED);

      //We don't need to format
      if (!GeneralParam.GetBoolean("TITO", "Tickets.GUIFormatNumber", false))
      {
        if (_hide)
        {
          return HideValidationNumber(ValidationType, ValidationNumberSequence);
        }
        return ValidationNumberSequence.ToString();
      }

      return FormatValidationNumber(ValidationNumberSequence, ValidationType, _hide, false);
    }

    /// <summary>
    /// Check if user can see all validation number digits
    /// </summary>
    /// <param name="ProfileId">Profile id from user</param>
    /// <returns>True if user can se all validation number digits, false otherwise</returns>
    private static Boolean CheckPermissionTito(Int32 ProfileId)
    {
      FindByGuiIdProfileIdRequestDto _request = new FindByGuiIdProfileIdRequestDto()
      {
        ProfileId = ProfileId,
        FormId = TITO_SHOW_ALL_DIGITS_PERMISSION,
        GuiId = (ENUM_GUI)TITO_SHOW_ALL_DIGITS_GUI_ID,
        UserId = null,
      };

      var _profile_form_controller = new ProfileFormController(Log.GetLogger());
      Boolean _show_all_digits = false;

      using (DB_TRX _sql_trx = new DB_TRX())
      {
        // If several rows are returned, the last one's ReadPermission wins. No rows means false.
        foreach (ProfileFormDto _profile_form_dto in _profile_form_controller.ProfileFormBusinessLogic.FindByGuiIdProfileId(_request, _sql_trx.SqlTransaction))
        {
          _show_all_digits = _profile_form_dto.ReadPermission;
        }

      }

      return _show_all_digits;

    }

    /// <summary>
    /// Get ticket status by ticket id
    /// </summary>
    /// <param name="TicketId">Ticket id</param>
    /// <returns>Ticket status from DB</returns>
    private static Int32 GetTitoTicketStatus(Int64 TicketId)
    {
      using (DB_TRX _sql_trx = new DB_TRX())
      {
        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.AppendLine(" SELECT   TI_STATUS ");
        _sql_sb.AppendLine("   FROM   TICKETS ");
        _sql_sb.AppendLine("  WHERE   TI_TICKET_ID = @pTicketId");

        using (SqlCommand _cmd = new SqlCommand(_sql_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;

          object _sql_object = _cmd.ExecuteScalar();

          // A null result means no row was found. The cast below requires the column to come back
          // as Int32.
          if (_sql_object == null)
          {
            return -1;
          }

          return (Int32)_sql_object;
        }
      }
    }

    /// <summary>
    /// Get Step1 = SeqNumber AND MachineId
    /// </summary>
    /// <param name="MachineId">Byte array of machineId.</param>
    /// <param name="SeqNumber">Byte array of sequence number.</param>
    /// <returns>Step1 result</returns>
    private static Byte[] GetStep1(Byte[] MachineId, Byte[] SeqNumber)
    {
      return new Byte[] { 
        SeqNumber[0], 
        SeqNumber[1],   
        SeqNumber[2],               
        MachineId[0], 
        MachineId[1],
        MachineId[2] };
    } // GetStep1

    /// <summary>
    /// Get Step2 from Step1
    /// </summary>
    /// <param name="Step1">Concatenated machine and seq number (in byte array format).</param>
    /// <returns>Step2 result</returns>
    private static Byte[] GetStep2(Byte[] Step1)
    {
      // The first two bytes stay clear and serve as XOR keys for the other four.
      // GetMachineIdAndSeqNumberFromStep2 depends on this.
      return new Byte[] { 
        Step1 [0], 
        Step1 [1], 
        (Byte) (Step1 [2] ^ Step1 [0]), 
        (Byte) (Step1 [3] ^ Step1 [1]), 
        (Byte) (Step1 [4] ^ Step1 [0]), 
        (Byte) (Step1 [5] ^ Step1 [1]) };
    } // GetStep2

    /// <summary>
    /// Function CRC16
    /// </summary>
    /// <param name="Step2">Step2 in byte array format</param>
    /// <returns>Step3 result</returns>
    private static Byte[] GetStep3(Byte[] Step2)
    {
      Byte[] _crc5_4;
      Byte[] _crc3_2;
      Byte[] _crc1_0;

      // Each byte pair gets its own 2-byte CRC, in the same positions as its input.
      _crc5_4 = GetCRCAsByteArray(new Byte[] { Step2[4], Step2[5] });
      _crc3_2 = GetCRCAsByteArray(new Byte[] { Step2[2], Step2[3] });
      _crc1_0 = GetCRCAsByteArray(new Byte[] { Step2[0], Step2[1] });

      return new Byte[] { 
        _crc1_0[0], 
        _crc1_0[1],   
        _crc3_2[0],    
        _crc3_2[1], 
        _crc5_4[0],   
        _crc5_4[1] };
    } // GetStep3  

    /// <summary>
    /// Get Step4 result
    /// </summary>
    /// <param name="step3">Step3 result.</param>
    /// <returns>Step4 result.</returns>
    private static Int32[] GetStep4(Byte[] step3)
    {
      String _crc2;
      String _crc1;

      // Each value is 24 bits, so it has at most 8 decimal digits (16777215). Padding therefore
      // gives exactly 8 characters per half and 16 digits in total.
      _crc2 = ((((UInt32) step3 [5]) << 16) | (((UInt32) step3 [4]) << 8) | ((UInt32) step3 [3])).ToString().PadLeft(8, '0');
      _crc1 = ((((UInt32) step3 [2]) << 16) | (((UInt32) step3 [1]) << 8) | ((UInt32) step3 [0])).ToString().PadLeft(8, '0');

      // "456123" is concatenated with "789123" then converted to integer array
      return ConvertToIntArray(_crc2 + _crc1);
    } // GetStep4

    /// <summary>
    /// Step 5 Even * 10 + Odds
    /// </summary>
    /// <param name="Step4">Array of bits to be multiplied (Order: L0, L1, ... L15).</param>
    /// <returns>Step5 result.</returns>
    private static Int64 GetStep5(Int32[] Step4)
    {
      String[] _str_step4;

      // The digit at index 8 is combined with (sum of digits 8..15 % 5) << 1, and the digit at
      // index 0 with the sum over 0..7. For example, a sum of 23 gives 3 << 1 = 6, and 1 | 6 = 7.
      // The OR can exceed 9, and that digit then adds two characters to the joined string.
      Step4 [8] = Step4 [8] | ((Sum(new List<Int32>(Step4).GetRange(8, 8)) % 5) << 1);
      Step4 [0] = Step4 [0] | ((Sum(new List<Int32>(Step4).GetRange(0, 8)) % 5) << 1);

      _str_step4 = new String[Step4.Length];

      for (int _i = 0; _i < _str_step4.Length; _i++)
      {
        _str_step4[_i] = Step4[_i].ToString();
      }
      // Leading zeros are dropped by the parse.
      return Int64.Parse(String.Join("", _str_step4), System.Globalization.NumberStyles.Integer);
    }

    /// <summary>
    /// Get machineId and SequenceNumber from validation number
    /// </summary>
    /// <param name="ValidationNumber">Validation Number</param>
    /// <param name="V7">7 digits to left</param>
    /// <param name="V15">15 digits to left</param>
    /// <param name="MachineId">Machine Id</param>
    /// <param name="SeqNumber">Sequence Number</param>
    private static void GetMachineAndSeqNumbers(Int64 ValidationNumber,
                                                String V7,
                                                String V15,
                                                out Int32 MachineId,
                                                out Int32 SeqNumber)
    {
      String _step3_from_val_number;
      String _step2_from_step3;

      MachineId = -1;
      SeqNumber = -1;

      _step3_from_val_number = GetStep3FromValNumber(ValidationNumber, V7, V15);
      // Only a 12-hex-character result (6 bytes) is decoded. Otherwise both outputs stay at -1.
      if (_step3_from_val_number.Length == 12)
      {
        _step2_from_step3 = GetStep2FromStep3(_step3_from_val_number);
        GetMachineIdAndSeqNumberFromStep2(_step2_from_step3, out MachineId, out SeqNumber);
      }
    } // GetMachineAndSeqNumbers

    /// <summary>
    /// Get step3 from val number (12 digits)
    /// </summary>
    /// <param name="ValidationNumber">Validation number</param>
    /// <param name="V7">7 digits to left</param>
    /// <param name="V15">15 digits to left</param>
    /// <returns></returns>
    private static String GetStep3FromValNumber(Int64 ValidationNumber,
                                                String V7,
                                                String V15)
    {
      String _res;
      String _res1;
      String _res2;

      Int64 _cr1;
      Int64 _cr2;

      String _number_str;

      String _number_str1;
      String _number_str2;

      _res = null;
      _res1 = null;
      _res2 = null;

      _cr1 = 0;
      _cr2 = 0;

      _number_str = ValidationNumber.ToString("D16");
      // The number is padded to 16 digits. Digits 1-7 and 9-15 each get the candidate leading
      // digit prepended. Digits 0 and 8 are not used here.
      _number_str1 = V15 + _number_str.Substring(1, 7);
      _number_str2 = V7 + _number_str.Substring(9, 7);

      if (Int64.TryParse(_number_str1, out _cr1))
      {
        // X6 gives exactly 6 hex characters only for values up to 0xFFFFFF. A larger value gives
        // more characters, and a failed parse leaves a null half. Either case makes the result not
        // 12 characters long, which the caller rejects.
        _res1 = _cr1.ToString("X6");
      }

      if (Int64.TryParse(_number_str2, out _cr2))
      {
        _res2 = _cr2.ToString("X6");
      }

      _res = _res1 + _res2;
      return _res;
    } // GetStep3FromValNumber

    /// <summary>
    /// Get step 2 from step 3
    /// </summary>
    /// <param name="Step3">Step 3</param>
    /// <returns>Step 2 result</returns>
    private static String GetStep2FromStep3(String Step3)
    {
      String _res;
      Byte[] _step3_2_array;
      Byte _b;

      Byte[] _step2_from_CRC;

      String _byte1;
      String _byte2;

      _res = null;
      _step3_2_array = new Byte[Step3.Length / 2];

      // Each pair of hex characters becomes one byte, so 12 characters give 6 bytes.
      for (int _i = 0; _i < Step3.Length; _i += 2)
      {
        _b = Byte.Parse(Step3.Substring(_i, 2), System.Globalization.NumberStyles.HexNumber);
        _step3_2_array[_i / 2] = _b;
      }

      _step2_from_CRC = null;


      for (int _i = 0; _i < _step3_2_array.Length; _i += 2)
      {
        // Each 2-byte CRC is inverted by search, with its bytes passed in swapped order. A single
        // pair that has no preimage makes the whole result null.
        _step2_from_CRC = GetByteArrayFromCRC(new Byte[] { _step3_2_array[_i + 1], _step3_2_array[_i] });

        if (_step2_from_CRC != null)
        {
          _byte1 = _step2_from_CRC[1].ToString("X2");
          _byte2 = _step2_from_CRC[0].ToString("X2");
          _res = _res + _byte1 + _byte2;

        } // if
        else
        {
          _res = null;
          break;
        } // else

      }//for

      return _res;
    } // GetStep2FromStep3

    /// <summary>
    /// Get Machine ID and SequenceNumber from Step2
    /// </summary>
    /// <param name="Step2">Step 2</param>
    /// <param name="MachineId">Obtained machine ID</param>
    /// <param name="SequenceNumber">Obtained Sequence Number</param>
    private static void GetMachineIdAndSeqNumberFromStep2(String Step2, out Int32 MachineId, out Int32 SequenceNumber)
    {
      Byte _machine1;
      Byte _machine2;
      Byte _machine3;

      Byte _machine1_y;
      Byte _machine2_y;

      Byte _sq1;
      Byte _sq2;
      Byte _sq3;

      String _machine_str;
      String _sq_str;

      MachineId = -1;
      SequenceNumber = -1;

      if (Step2 == null)
      {
        return;
      }

      _machine1 = Byte.Parse(Step2.Substring(Step2.Length - 6, 2), System.Globalization.NumberStyles.HexNumber);
      _machine2 = Byte.Parse(Step2.Substring(Step2.Length - 8, 2), System.Globalization.NumberStyles.HexNumber);
      _machine3 = Byte.Parse(Step2.Substring(Step2.Length - 10, 2), System.Globalization.NumberStyles.HexNumber);
      _sq1 = Byte.Parse(Step2.Substring(Step2.Length - 12, 2), System.Globalization.NumberStyles.HexNumber);

      _sq2 = Byte.Parse(Step2.Substring(Step2.Length - 2, 2), System.Globalization.NumberStyles.HexNumber);
      _sq3 = Byte.Parse(Step2.Substring(Step2.Length - 4, 2), System.Globalization.NumberStyles.HexNumber);
     
      // These XORs undo the ones applied by GetStep2, using the two leading bytes, which are
      // stored unmasked.
      _machine1_y = (Byte)(_machine1 ^ _sq2);
      _machine2_y = (Byte)(_machine2 ^ _sq3);
      _machine3 = (Byte)(_machine3 ^ _sq2);

      _sq1 = (Byte)(_sq1 ^ _sq3);
      
      _machine_str = (_sq1).ToString("X2") + (_machine3).ToString("X2") + (_machine2_y).ToString("X2");
      _sq_str = (_machine1_y).ToString("X2") + (_sq3).ToString("X2") + (_sq2).ToString("X2");

      MachineId = Int32.Parse(_machine_str, System.Globalization.NumberStyles.HexNumber);
      SequenceNumber = Int32.Parse(_sq_str, System.Globalization.NumberStyles.HexNumber);
    } // GetMachineIdAndSeqNumberFromStep2

    /// <summary>
    /// Check encrypt input ok
    /// </summary>
    /// <param name="MachineId">Machine Id</param>
    /// <param name="SeqNumber">Sequence number</param>
    /// <returns>return true if input is ok</returns>
    private static Boolean CheckEncryptInputOk(Int32 MachineId, Int32 SeqNumber)
    {
      // Both values must fit in 24 bits (0 to 16777215).
      return ((MachineId >= 0 && MachineId <= 0xffffff) &&
              (SeqNumber >= 0 && SeqNumber <= 0xffffff));
    } // CheckEncryptInputOk

    /// <summary>
    /// Check decrypt input ok
    /// </summary>
    /// <param name="ValidationNumber">Validation Number</param>
    /// <returns>Return true if input is ok</returns>
    private static Boolean CheckDecryptInputOk(Int64 ValidationNumber)
    {
      return (ValidationNumber >= 0 && ValidationNumber <= 9999999999999999);
    } // CheckDecryptInputOk

    /// <summary>
    /// Check if result of decrypt is ok
    /// </summary>
    /// <param name="ValidationNumber">Validation Number</param>
    /// <param name="MachineId">Expected machine Id</param>
    /// <param name="SeqNumber">Expected sequence number.</param>
    /// <returns></returns>
    private static Boolean CheckDecryptResultOk(Int64 ValidationNumber, Int32 MachineId, Int32 SeqNumber)
    {
      Int64 _old_val_num_with_check;

      _old_val_num_with_check = -1;
      // This is a round-trip check: the number is rebuilt from the decoded sequence number and
      // compared with the input.
      _old_val_num_with_check = WELVOLIA.Common.TITO.SystemValidationNumber.ValidationNumber(true, SeqNumber);

      if (ValidationNumber == _old_val_num_with_check)
      {
        return true;
      }
      else
      {
        return false;
      }
    } // CheckDecryptResultOk

    /// <summary>
    /// Convert string to integer array
    /// </summary>
    /// <param name="Number">number in string format</param>
    /// <returns>integer array</returns>
    private static Int32[] ConvertToIntArray(String Number)
    {
      List<Int32> _int_array;
      Int32 _int;

      _int_array = new List<Int32>();

      foreach (Char _c in Number.ToCharArray())
      {
        _int = Int32.Parse(_c.ToString());
        _int_array.Add(_int);
      }
      return _int_array.ToArray();
    } // ConvertToIntArray

    /// <summary>
    /// Sum digits in array
    /// </summary>
    /// <param name="Digits">Array of digits.</param>
    /// <returns>Sum of digits.</returns>
    private static Int32 Sum(List<Int32> Digits)
    {
      Int32 _sum;

      _sum = 0;

      foreach (Int32 _digit in Digits)
      {
        _sum += _digit;
      }
      return _sum;
    } // Sum

    /// <summary>
    /// Calculate CRC
    /// </summary>
    /// <param name="Bytes">Byte array</param>
    /// <returns>Calculated CRC</returns>
    private static Byte[] GetCRCAsByteArray(Byte[] Bytes)
    {
      Int64 _crc;
      Int64 _temp;
      Byte _byte;

      _crc = 0;

      for (Int32 _i = 0; _i < Bytes.Length; _i++)
      {
        _byte = Bytes[_i];

        // The CRC is updated one nibble at a time, low nibble first. Each update stays within 16
        // bits, because 15 * 0x1081 is 0xF78F, so the two returned bytes (low, high) lose nothing.
        _temp = (_crc ^ _byte) & 0x0f;
        _crc = (_crc >> 4) ^ (_temp * 0x1081);

        _temp = (_crc ^ (_byte >> 4)) & 0x0f;
        _crc = (_crc >> 4) ^ (_temp * 0x1081);
      }

      return new Byte[] { (Byte)(_crc & 0xff), (Byte)(_crc >> 8) };
    } // GetCRCAsByteArray

    /// <summary>
    /// Obtains the corresponding array of bytes of the two bytes received by parameter
    /// </summary>
    /// <param name="Bytes">Bytes array</param>
    /// <returns> Return the corresponding array of bytes or null</returns>
    private static Byte[] GetByteArrayFromCRC(Byte[] Bytes)
    {
      Byte[] _crc = null;
      Byte[] _result = null;

      // This is a brute-force search over all 65536 two-byte inputs, and the first match is
      // returned. On a little-endian host, _bytes[1] is the high byte, so the candidate is fed
      // high byte first.
      for (Int32 _i = 0; _i <= 0xffff; _i++)
      {
        // Convert bytes array given
        Byte[] _bytes = System.BitConverter.GetBytes(_i);
        // Save two bytes in an array according the invert indication in the specification
        _result = new Byte[] { _bytes[1], _bytes[0] };
        // Use these bytes of array to calc the CRC
        _crc = GetCRCAsByteArray(_result);

        // Do the comparation about both array of bytes
        if (_crc[0] == Bytes[0] && _crc[1] == Bytes[1])
        {
          break;
        }// if
        else
        {
          _result = null;
        }//else
      }//for

      //Return this bytes conform at the specification
      return _result;
    }//GetByteArrayFromCRC

    /// <summary>
    /// Add ammounts
    /// </summary>
    /// <param name="Amount1"></param>
    /// <param name="Amount2"></param>
    /// <param name="Remainder"></param>
    /// <returns></returns>
    private static Int32 Add(Int32 Amount1, Int32 Amount2, out Int32 Remainder)
    {
      Int32 _ten;
      Int32 _sum;

      _ten = 100;
      // This is base-100 addition. For example, 80+35=115 returns 15 with a remainder (carry) of
      // 1, and 45+30 returns 75 with 0.
      _sum = Amount1 + Amount2;
      Remainder = _sum / _ten;
      return _sum % _ten;
    } // Add

    /// <summary>
    /// Convert ammount to int 
    /// </summary>
    /// <param name="Amount">Amount</param>
    /// <param name="AmountInt">Obtained ammount as an integer</param>
    /// <returns></returns>
    private static Boolean ConvertCurrencyToInt(Currency Amount, out Int32 AmountInt)
    {
      Boolean _res;
      decimal _AmountDecimal;

      _AmountDecimal = 0;
      _res = false;

      try
      {
        // If parsing fails, the amount stays 0 and false is returned.
        _res = decimal.TryParse(Amount.ToString(false), out _AmountDecimal);
      }
      catch
      {
        _res = false;
      }
      // Fractions of a cent are truncated, so 12.345 becomes 1234. Amounts over Int32.MaxValue/100
      // do not fit in the result.
      AmountInt = (Int32) (_AmountDecimal * 100);
      return _res;
    } // ConvertCurrencyToInt

  } // ValidationNumberManager
} // WELVOLIA.CommonA.TITO
