/*
 * Records and reverses money movements of gaming-table tournament accounts, all within a
 * SqlTransaction supplied by the caller. InsertMovement maps an entity into an insert command and
 * reads back the new movement id through an output parameter. UndoTournamentMovements first calls
 * GetAmountToReturn to get what is to be repaid for an operation and account, then runs the undo
 * statement with that amount negated, so both steps share the same transaction. GetOperationID
 * finds the buy-in or rebuy operation of an account in a tournament. Errors are logged and
 * signalled by a false return.
 */
namespace WELVOLIA.Common.GamingTablesTournament.DAO
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using WELVOLIA.Common;
  using WELVOLIA.Common.GamingTablesTournament.Entities;
  using WELVOLIA.Common.GamingTablesTournament.SQL;
  using Bralavia.Database;
  using Bralavia.Logger;
  using Bralavia.Constants.Legacy.GamingTablesTournament;

  public class GamingTablesTournamentMovementsDAO
  {
    /// <summary>
    /// Insert movement of the tournament
    /// </summary>
    /// <param name="Movement"></param>
    /// <param name="Trx"></param>
    /// <param name="MessageError"></param>
    /// <returns></returns>
    public Boolean InsertMovement(eGamingTablesTournamentMovement Movement, SqlTransaction Trx, out String MessageError)
    {
      MessageError = String.Empty;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(SQL_GamingTablesTournamentMovements.GetSQLInsertMovement(), Trx.Connection, Trx))
        {
          SqlParameter _sql_param;

          if (!MapperToBD(Movement, _sql_cmd))
          {
            return false;
          }

          // The output parameter is added after MapperToBD because that method clears the
          // parameter collection first; adding it earlier would remove it.
          _sql_param = _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt);
          _sql_param.Direction = ParameterDirection.Output;

          // Exactly one affected row counts as success; any other count returns false with
          // MessageError still empty, since only an exception fills it.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            // The value written back into the output parameter becomes the entity's MovementId, so
            // the caller's object carries the new id after a true return.
            Movement.MovementId = Convert.ToInt64(_sql_param.Value);
            return true;
          }
        }
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
        MessageError = _ex.Message;
      }

      return false;
    }//InsertMovement
    
    /// <summary>
    /// Undo the tournament movements for buy-in and rebuys
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="AccountId"></param>
    /// <param name="UndoOperationId"></param>
    /// <param name="ReturnAll"></param>
    /// <param name="TypeMovement"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="Amount"></param>
    /// <returns></returns>
    public Boolean UndoTournamentMovements(Int64 OperationId, Int64 AccountId, Int64 UndoOperationId , Boolean ReturnAll, GAMING_TABLES_TOURNAMENT_MOVEMENT TypeMovement, SqlTransaction SqlTrx, out Currency Amount)
    {
      Amount = 0;

      try
      {
        // The amount is read before the undo statement runs; if that lookup fails, the undo is not
        // attempted and Amount stays 0.
        if (!this.GetAmountToReturn(OperationId, AccountId, TypeMovement, SqlTrx, out Amount))
        {
          return false;
        }

        using (SqlCommand _cmd = new SqlCommand(SQL_GamingTablesTournamentMovements.GetSQLUndoTournamentMovements(ReturnAll), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value       = OperationId;
          _cmd.Parameters.Add("@pUndoOperationId", SqlDbType.BigInt).Value   = UndoOperationId;
          _cmd.Parameters.Add("@pdate", SqlDbType.DateTime).Value            = WGDB.Now;
          _cmd.Parameters.Add("@pUndoStatus", SqlDbType.Int).Value           = (Int32)UNDO_STATUS.DELETED;
          // The repaid amount is sent negated: an amount of 50 becomes -50.
          _cmd.Parameters.Add("@pAmount", SqlDbType.Decimal).Value           = (Decimal)Amount * -1;
          // Both the status to set (DELETED) and the prior status value (NOT_SET) are passed to
          // the statement.
          _cmd.Parameters.Add("@pUndoStatusOld", SqlDbType.Int).Value        = (Int32)UNDO_STATUS.NOT_SET;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value         = AccountId;

          // Success needs at least one affected row; zero rows returns false while Amount still
          // holds the value read above.
          if (_cmd.ExecuteNonQuery() > 0)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // UndoTournamentMovements

    /// <summary>
    /// Gets the amount to return
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="AccountId"></param>
    /// <param name="TypeMovement"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="Amount"></param>
    /// <returns></returns>
    public Boolean GetAmountToReturn(Int64 OperationId, Int64 AccountId, GAMING_TABLES_TOURNAMENT_MOVEMENT TypeMovement, SqlTransaction SqlTrx, out Currency Amount)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_GamingTablesTournamentMovements.GetSQLAmountToRepay(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)TypeMovement;

          // With no row ExecuteScalar returns null, and a NULL value comes back as DBNull; either
          // makes the decimal cast throw, which is logged and turns into false with Amount reset
          // to 0.
          Amount=(Decimal)_cmd.ExecuteScalar();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      Amount = 0;

      return false;

    }//GetAmountToReturn

    /// <summary>
    /// Get the Operation Id for the tournment movements
    /// </summary>
    /// <param name="TournamentId"></param>
    /// <param name="AccountID"></param>
    /// <param name="Operation"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="OperationID"></param>
    /// <returns></returns>
    public Boolean GetOperationID(Int64 TournamentId, Int64 AccountID, GAMING_TABLES_TOURNAMENT_OPERATION Operation,  SqlTransaction SqlTrx, out Int64 OperationID)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(SQL_GamingTablesTournamentMovements.GetsQLOperationID(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pTournamentId",  SqlDbType.BigInt).Value =TournamentId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value      = AccountID;
          // Only BUYIN maps to the buy-in operation code; every other
          // GAMING_TABLES_TOURNAMENT_OPERATION value is looked up as a rebuy.
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value              = (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.BUYIN) ? (Int32)OperationCode.TOURNAMENT_BUY_IN : (Int32)OperationCode.TOURNAMENT_REBUY;

          // When no operation matches, the cast of the null scalar throws, so the method returns
          // false with OperationID set to 0.
          OperationID = (Int64)_cmd.ExecuteScalar();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      OperationID = 0;

      return false;

    }//GetOperationID

    #region Private

    /// <summary>
    /// Add the values from object to sqlcommand
    /// </summary>
    /// <param name="Object"></param>
    /// <param name="SqlCmd"></param>
    /// <returns></returns>
    private Boolean MapperToBD(eGamingTablesTournamentMovement Object, SqlCommand SqlCmd)
    {
      try
      {
        SqlCmd.Parameters.Clear();
        SqlCmd.Parameters.Add("@pTournamentId", SqlDbType.BigInt).Value   = Object.TournamentId;
        SqlCmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value      = Object.AccountId;
        SqlCmd.Parameters.Add("@pType", SqlDbType.Int).Value              = Object.Type;
        SqlCmd.Parameters.Add("@pSubAmount", SqlDbType.Money).Value       = Object.SubAmount;
        SqlCmd.Parameters.Add("@pAddAmount", SqlDbType.Money).Value       = Object.AddAmount;
        SqlCmd.Parameters.Add("@pDatetime", SqlDbType.DateTime).Value     = Object.Date;
        // Null or non-positive operation ids are stored as database NULL: null becomes 0 and then
        // DBNull, -1 also gives DBNull, while 42 is passed as 42.
        SqlCmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value    = ((Object.OperationId ?? 0) <= 0 ? DBNull.Value : (Object) Object.OperationId);
        // A missing undo status is written as 0.
        SqlCmd.Parameters.Add("@pUndoStatus", SqlDbType.BigInt).Value     = (Int32)(Object.UndoStatus ?? 0);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    #endregion Private
  }
}
