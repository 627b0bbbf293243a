/*
 * Loads every BUCKETS row into an in-memory list ordered by id, and answers name lookups by id
 * from that list. GetBucketName only searches what GetList loaded and never queries the database.
 * A separate dictionary keeps one won-amount record per bucket id, along with its play session,
 * account and terminal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlTypes;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Buckets = Bralavia.Constants.Legacy.Buckets;

namespace WELVOLIA.Common
{
  public class BucketsList: List<Bucket_Data>
  {
    private const string EXCEPTION_BUCKETSLIST = "Exception in class BucketsList";
    private const string EXCEPTION_MESSAGE = ". Message: ";

    /// <summary>
    /// Ordinals into the SELECT below, so they must follow its column order.
    /// </summary>
    private const Int32 SQL_COLUMN_BU_BUCKET_ID = 0;
    private const Int32 SQL_COLUMN_BU_NAME = 1;
    private const Int32 SQL_COLUMN_BU_EXPIRATION_DAYS = 2;
    private const Int32 SQL_COLUMN_BU_EXPIRATION_DATE = 3;

    /// <summary>
    /// Logs a warning and returns false on failure. Because the list is cleared first, any rows
    /// read before the failure stay in it.
    /// </summary>
    public Boolean GetList()
    {
      String _str_sql;

      // <BucketId>, <Name>, <ExpirationDays>, <ExpirationDate>   

      this.Clear();

      _str_sql = "SELECT BU_BUCKET_ID, BU_NAME, BU_EXPIRATION_DAYS, BU_EXPIRATION_DATE FROM BUCKETS ORDER BY BU_BUCKET_ID ";
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_str_sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _reader = _sql_command.ExecuteReader())
            {
              Bucket_Data _bucket_row;

              while (_reader.Read())
              {
                _bucket_row = new Bucket_Data();

                // Unboxing needs BU_BUCKET_ID to be bigint and BU_EXPIRATION_DAYS to be int; other
                // column types throw, and GetList returns false.
                _bucket_row.Id = (Int64)_reader[SQL_COLUMN_BU_BUCKET_ID];
                // Name comes from the bucket type whose value equals the id.
                _bucket_row.Name = Buckets.GetBucketNameByType((Bralavia.Constants.Legacy.Buckets.BucketType)(Int32)(Int64)_reader[SQL_COLUMN_BU_BUCKET_ID]);
                // NULL days become 0, and NULL dates become an empty string.
                _bucket_row.ExpirationDays = _reader.IsDBNull(SQL_COLUMN_BU_EXPIRATION_DAYS) ? 0 : (Int32)_reader[SQL_COLUMN_BU_EXPIRATION_DAYS];
                _bucket_row.ExpirationDate = _reader.IsDBNull(SQL_COLUMN_BU_EXPIRATION_DATE) ? String.Empty : _reader[SQL_COLUMN_BU_EXPIRATION_DATE].ToString();

                this.Add(_bucket_row);
              }
            } // SqlDataReader
          } // SqlCommand
        } // DB_TRX
      }
      catch (Exception _ex)
      {
        Log.Warning(String.Format("{0}.GetList{1}{2} - {3} .", EXCEPTION_BUCKETSLIST, EXCEPTION_MESSAGE, _ex.Message, WGDB.Now));

        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns the name of the first loaded match, or an empty string if the id is absent or
    /// nothing is loaded.
    /// </summary>
    public String GetBucketName(Int32 BucketId)
    {
      List<Bucket_Data> list = FindAll(_element => _element.Id == BucketId);

      if (list.Count > 0)
      {
        return list[0].Name;
      }

      return String.Empty;
    }


  } // BucketsList

  public class WonBucket
  {
          public Decimal WonValue;
          public Int64 PlaySessionId;
          public Int64 AccountId;
          public Int64 TerminalId;
          public String TerminalName;
          public Boolean ValueHaveToBeAwarded;

  }

  public class WonBucketDict
  {
    private Dictionary<Bralavia.Constants.Legacy.Buckets.BucketId, WonBucket> m_dict = new Dictionary<Bralavia.Constants.Legacy.Buckets.BucketId, WonBucket>();
     
    /// <summary>
    /// An existing entry for the bucket is replaced, so the last call wins; TerminalName stays
    /// null.
    /// </summary>
    public void Add(Bralavia.Constants.Legacy.Buckets.BucketId BucketId, Decimal WonValue, Int64 PlaySessionId, Int64 AccountId, Int64 TerminalId, Boolean ValueHaveToBeAwarded)
    {
      WonBucket bucket = new WonBucket();
      bucket.WonValue = WonValue;
      bucket.AccountId = AccountId;
      bucket.PlaySessionId = PlaySessionId;
      bucket.TerminalId = TerminalId;
      bucket.ValueHaveToBeAwarded = ValueHaveToBeAwarded;

      if (m_dict.ContainsKey(BucketId))
        m_dict.Remove(BucketId);

      m_dict.Add(BucketId, bucket);
    }

    /// <summary>
    /// Returns the live dictionary; the setter replaces it, and later Add calls fill the new one.
    /// </summary>
    public Dictionary<Bralavia.Constants.Legacy.Buckets.BucketId, WonBucket> Dict
    {
      get { return m_dict; }
      set { m_dict = value; }
    }
  }

} // WELVOLIA.Common
