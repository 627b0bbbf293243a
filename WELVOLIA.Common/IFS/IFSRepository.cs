/*
 * Reads the day's entrances and records report activity through two stored procedures, opening a
 * separate DB_TRX for each call.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using WELVOLIA.Common.IFS.Entities;
using WELVOLIA.Common.IFS.Generators;
using System.Data.SqlClient;
using Bralavia.Database;
using WELVOLIA.Common.IFS.Interfaces;
using WELVOLIA.Common.IFS.Enums;

namespace WELVOLIA.Common.IFS
{
  public class IFSRepository : IIFSRepository
  {


    public DataTable GetEntrancesByWorkingDay(DateTime reportDate)
    {
      DataTable _data_table = new DataTable();
      StringBuilder _query = new StringBuilder();

      _query.AppendLine("EXEC SP_ExportFinancialReception_GetEntrancesByWorkingDay @pDate, @pPaymentOther");

      // This read never calls Commit on the transaction.
      using (DB_TRX db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_query.ToString(), db_trx.SqlTransaction.Connection, db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = reportDate.Date;
          _cmd.Parameters.Add("@pPaymentOther", SqlDbType.Int).Value = 4;

          using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
          {
            _adapter.Fill(_data_table);
          }
        }

      }
      return _data_table;
    }

    /// <summary>
    /// Writes one activity row and commits. It returns true whatever happens, because any
    /// exception, including a failed connection or procedure, is caught and discarded.
    /// </summary>
    public bool SaveActivity(DateTime reportDate, IFSFileType fileType, IFSStatus status, int? userId, DateTime generationDate, string filePath, string fileName, IFSGenerationType generationType)
    {
      try
      {
        StringBuilder _query = new StringBuilder();
        _query.Append("exec SP_ExportFinancialReception_SaveActivity ");
        _query.Append("@pFileType, ");
        _query.Append("@pUserId, ");
        _query.Append("@pGenerationDate, ");
        _query.Append("@pReportingDate, ");
        _query.Append("@pStatus, ");
        _query.Append("@pFilePath, ");
        _query.Append("@pFileName, ");
        // The EXEC text passes the values by position, so this order must match the procedure's
        // declared parameter order.
        _query.Append("@pGenerationType ");

        using (DB_TRX db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_query.ToString(), db_trx.SqlTransaction.Connection, db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pFileType", SqlDbType.Int).Value = (int)fileType;

            // A null user is sent as DBNull, giving SQL NULL.
            if (userId.HasValue)
            {
              _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = userId.Value;
            }
            else
            {
              _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = DBNull.Value;
            }

            _cmd.Parameters.Add("@pGenerationDate", SqlDbType.DateTime).Value = generationDate;
            _cmd.Parameters.Add("@pReportingDate", SqlDbType.DateTime).Value = reportDate.Date;
            _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (int)status;
            _cmd.Parameters.Add("@pFilePath", SqlDbType.VarChar).Value = filePath;
            _cmd.Parameters.Add("@pFileName", SqlDbType.VarChar).Value = fileName;
            _cmd.Parameters.Add("@pGenerationType", SqlDbType.Int).Value = (int)generationType;

            _cmd.ExecuteNonQuery();
          }
          // Commit runs only after ExecuteNonQuery returns; an exception skips it.
          db_trx.Commit();
        }
      }
      catch
      {
      }

      return true;
    }
  }
}
