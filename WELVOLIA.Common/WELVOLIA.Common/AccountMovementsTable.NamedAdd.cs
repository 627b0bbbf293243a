// AccountMovementsTable (part): the Add that the bucket movement factories call with named arguments
// (operation_id, account_id, ..., m_reason); it adds the row through the full Add (play
// session 0; DataBefore given so that the call reaches that Add and not this one). sys_terminal_id
// is Int64 so that positional calls with an Int32 terminal keep binding to the other Add overloads.
using System;
using System.Data;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public partial class AccountMovementsTable
  {
    /// <summary>
    /// Adds one account movement. detail_description goes to AM_DETAILS, other_description to
    /// AM_REASONS and m_reason to AM_MODIFIED_BUCKET_REASON; sys_terminal_id -1 stores no terminal.
    /// account_movement_id 0 keeps the table's own temporary id, which Save replaces.
    /// </summary>
    public Boolean Add(Int64 operation_id
                     , Int64 account_id
                     , MovementType type
                     , Decimal initial_balance
                     , Decimal sub_amount
                     , Decimal add_amount
                     , Decimal final_balance
                     , String detail_description
                     , Int64 sys_terminal_id = -1
                     , String sys_terminal_name = ""
                     , String other_description = ""
                     , Int64 account_movement_id = 0
                     , BucketsUpdateReason? m_reason = null)
    {
      if (!Add(operation_id
             , account_id
             , type
             , initial_balance
             , sub_amount
             , add_amount
             , final_balance
             , detail_description
             , (Int32)sys_terminal_id
             , sys_terminal_name
             , other_description
             , 0
             , m_reason
             , null))
      {
        return false;
      }

      if (account_movement_id != 0)
      {
        m_table.Rows[m_table.Rows.Count - 1]["AM_MOVEMENT_ID"] = account_movement_id;
      }

      return true;
    } // Add

  } // AccountMovementsTable
}
