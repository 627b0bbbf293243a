// FeatureChips.ChipsOperation (part of FeatureChips): one chips sale or purchase of a cashier
// session, with the chip units it moved (CM_CHIP_ID / CM_AUX_AMOUNT of its CASHIER_MOVEMENTS rows).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.CommonExtended
{
  public static partial class FeatureChips
  {
    /// <summary>
    /// One chips sale or purchase: the amounts are given to the constructor, and the chip units are
    /// read once from the operation's CASHIER_MOVEMENTS rows. Both dictionaries are filled by the
    /// constructor and are not changed elsewhere in the class.
    /// </summary>
    public class ChipsOperation
    {
      public enum Operation
      {
        NONE = 0,
        SALE = 1,
        PURCHASE = 2,
      } // Operation

      /// <summary>
      /// Units summed per chip id over every chip row of the operation.
      /// </summary>
      private Dictionary<Int64, Int32> m_chips_units;
      /// <summary>
      /// The same units, keyed by the Chip objects that GetChip returned. Ids with no CHIPS row are
      /// left out, so this can hold fewer entries than m_chips_units. Chip does not override
      /// Equals, so a lookup needs the same instance.
      /// </summary>
      private Dictionary<Chips.Chip, Int32> m_chips_items_units;

      public Operation OperationType { get; set; }
      public String IsoCode { get; set; }
      public CurrencyExchangeType CurrencyExchangeType { get; set; }
      public Currency ChipsAmount { get; set; }
      public Currency FillChipsAmount { get; set; }
      public Boolean IsChipsSaleRegister { get; set; }
      public LinkedGamingTable SelectedGamingTable { get; set; }
      public RoundingSaleChips RoundingSaleChips { get; set; }
      public Decimal DevolutionRoundingSaleChips { get; set; }

      /// <summary>
      /// Units of each chip, by chip id
      /// </summary>
      public Dictionary<Int64, Int32> ChipsUnits
      {
        get { return m_chips_units; }
      }

      /// <summary>
      /// Units of each chip, by chip
      /// </summary>
      public Dictionary<Chips.Chip, Int32> ChipsItemsUnits
      {
        get { return m_chips_items_units; }
      }

      /// <summary>
      /// What is given back: the amount delivered less the chips sold (negative when the chips cost more)
      /// </summary>
      public Decimal ChipsDifference
      {
        // For example, FillChipsAmount 100 and ChipsAmount 85 give 15, while FillChipsAmount 100
        // and ChipsAmount 120 give -20.
        get { return (Decimal)FillChipsAmount - (Decimal)ChipsAmount; }
      }

      //------------------------------------------------------------------------------
      // PURPOSE: Builds the chips operation of a cashier session and reads the chip units it recorded.
      //          A zero ChipsAmount is taken from the recorded units and denominations; a NOT_SET
      //          movement takes the operation type from the recorded movements.
      //
      public ChipsOperation(Int64 CashierSessionId, Int64 OperationId, Decimal ChipsAmount, Decimal FillChipsAmount,
                            String IsoCode, CASHIER_MOVEMENT CashierMovement)
      {
        Decimal _recorded_amount;

        m_chips_units = new Dictionary<Int64, Int32>();
        m_chips_items_units = new Dictionary<Chips.Chip, Int32>();

        this.ChipsAmount = ChipsAmount;
        this.FillChipsAmount = FillChipsAmount;
        this.IsoCode = IsoCode;
        this.CurrencyExchangeType = CurrencyExchangeType.CASINO_CHIP_RE;
        // Set before the rows are read. ReadChipsUnits takes the type from a row only while this
        // is still NONE, so a chips movement given here wins over the rows.
        this.OperationType = GetOperationType(CashierMovement);
        this.SelectedGamingTable = LinkedGamingTable.UnknownSession();

        _recorded_amount = 0;

        // For an OperationId of 0 or less no rows are read: both dictionaries stay empty and the
        // recorded amount stays 0.
        if (OperationId > 0)
        {
          // A read failure is logged and swallowed. The recorded amount then stays 0, but
          // m_chips_units keeps any rows read before the failure.
          try
          {
            using (DB_TRX _db_trx = new DB_TRX())
            {
              _recorded_amount = ReadChipsUnits(CashierSessionId, OperationId, _db_trx.SqlTransaction);
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }

        // Only a ChipsAmount of 0 is replaced. For example, rows of 3 units at 25 and 2 units at
        // 100 give 275, while a caller amount of 50 stays 50 whatever the rows hold.
        if (ChipsAmount == 0)
        {
          this.ChipsAmount = _recorded_amount;
        }
      } // ChipsOperation

      //------------------------------------------------------------------------------
      // PURPOSE: Reads the chip rows of the operation; returns their amount (units by denomination).
      //
      private Decimal ReadChipsUnits(Int64 CashierSessionId, Int64 OperationId, SqlTransaction SqlTrx)
      {
        StringBuilder _sb;
        Decimal _amount;
        Int64 _chip_id;
        Int32 _units;
        Chips.Chip _chip;

        _amount = 0;

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   CM_CHIP_ID                         ");
        _sb.AppendLine("       , ISNULL(CM_AUX_AMOUNT, 0)           ");
        _sb.AppendLine("       , ISNULL(CM_CURRENCY_DENOMINATION, 0)");
        _sb.AppendLine("       , CM_CAGE_CURRENCY_TYPE              ");
        _sb.AppendLine("       , CM_CURRENCY_ISO_CODE               ");
        _sb.AppendLine("       , CM_TYPE                            ");
        _sb.AppendLine("  FROM   CASHIER_MOVEMENTS                  ");
        _sb.AppendLine(" WHERE   CM_SESSION_ID   = @pSessionId      ");
        _sb.AppendLine("   AND   CM_OPERATION_ID = @pOperationId    ");
        // Only rows tied to a chip count; other movements of the same operation are ignored.
        _sb.AppendLine("   AND   CM_CHIP_ID IS NOT NULL             ");
        _sb.AppendLine("   AND   CM_CHIP_ID > 0                     ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _chip_id = Convert.ToInt64(_reader[0]);
              _units = Convert.ToInt32(_reader[1]);
              // The amount uses the row's currency denomination, not the CHIPS denomination. A
              // NULL denomination adds 0 to the amount, while its units still count below.
              _amount += _units * Convert.ToDecimal(_reader[2]);

              // Several rows of one chip are summed; for example, rows of 4 and 6 units give 10.
              if (m_chips_units.ContainsKey(_chip_id))
              {
                m_chips_units[_chip_id] += _units;
              }
              else
              {
                m_chips_units.Add(_chip_id, _units);
              }

              // The exchange type and ISO code are overwritten by every row holding a value, so
              // the last such row read decides them, and the query fixes no row order.
              if (!_reader.IsDBNull(3))
              {
                this.CurrencyExchangeType = ConvertToCurrencyExchangeType((CageCurrencyType)Convert.ToInt32(_reader[3]));
              }

              if (!_reader.IsDBNull(4))
              {
                this.IsoCode = Convert.ToString(_reader[4]);
              }

              // The type comes from the first row whose CM_TYPE maps to SALE or PURCHASE; rows
              // that map to NONE leave it open for the next row.
              if (this.OperationType == Operation.NONE && !_reader.IsDBNull(5))
              {
                this.OperationType = GetOperationType((CASHIER_MOVEMENT)Convert.ToInt32(_reader[5]));
              }
            }
          }
        }

        // Chips are looked up only after the reader is disposed, because GetChip runs a second
        // command on the same connection, which SqlClient refuses while a reader is still open
        // unless MARS is on.
        foreach (KeyValuePair<Int64, Int32> _pair in m_chips_units)
        {
          _chip = Chips.GetChip(_pair.Key, SqlTrx);

          if (_chip != null)
          {
            m_chips_items_units.Add(_chip, _pair.Value);
          }
        }

        return _amount;
      } // ReadChipsUnits

      //------------------------------------------------------------------------------
      // PURPOSE: The operation a cashier movement belongs to: chips sales and purchases; NONE for the rest.
      //
      private static Operation GetOperationType(CASHIER_MOVEMENT CashierMovement)
      {
        // Any movement not listed maps to NONE, which lets the recorded rows decide the type.
        switch (CashierMovement)
        {
          case CASHIER_MOVEMENT.CHIPS_SALE:
          case CASHIER_MOVEMENT.CHIPS_SALE_DEALER_COPY:
          case CASHIER_MOVEMENT.CHIPS_SALE_DIRECT_CASHIN:
          case CASHIER_MOVEMENT.CHIPS_SALE_TOTAL:
          case CASHIER_MOVEMENT.CHIPS_SALE_TOTAL_EXCHANGE:
          case CASHIER_MOVEMENT.CHIPS_SALE_TOTAL_EXCHANGE_WITH_CASH_IN:
          case CASHIER_MOVEMENT.CHIPS_SALE_WITH_CASH_IN:
          case CASHIER_MOVEMENT.MANUAL_CHIPS_SALE:
            return Operation.SALE;

          case CASHIER_MOVEMENT.CHIPS_PURCHASE:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_CHECK:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_DEALER_COPY:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_DEBIT_CARD:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_DIGITAL_CREDIT_CARD:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_TICKET_IN:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL_EXCHANGE:
          case CASHIER_MOVEMENT.CHIPS_PURCHASE_WITH_CASH_IN:
            return Operation.PURCHASE;

          default:
            return Operation.NONE;
        }
      } // GetOperationType
    } // ChipsOperation
  } // FeatureChips
}
