using System;
using System.Data.SqlClient;

namespace Bralavia.Vouchers.Application
{
  // Draws the next value of a sequence inside the caller's transaction (Sequences.GetValue).
  public delegate Boolean GetSequenceValue(SqlTransaction SqlTrx, WELVOLIA.Common.SequenceId SequenceId, out Int64 Value);
}
