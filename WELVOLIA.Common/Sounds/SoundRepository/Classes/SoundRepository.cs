/*
 * Stores, finds, deletes and lists sounds in the database. Query text comes from three
 * query-string objects created in the constructor, and the commands run on the DB_TRX passed in,
 * so committing or rolling back is left to the caller. Each method logs any exception and rethrows
 * it. Insert and delete also throw when the affected row count is not exactly one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Sounds.SoundEntity.Classes;
using WELVOLIA.Common.Sounds.SoundEntity.Interfaces;
using WELVOLIA.Common.Sounds.SoundRepository.Interfaces;
using WELVOLIA.Common.Sounds.SoundRepository.Queries;
using WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.Sounds.SoundRepository.Classes
{
  public partial class SoundRepository : WELVOLIA.Common.Sounds.SoundRepository.Interfaces.ISoundRepository
  {
    /// <summary>
    /// Caller-owned transaction shared by every command; this class never commits it.
    /// </summary>
    DB_TRX m_db_trx;
    private WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces.ISoundSelectQueryString m_select;
    private WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces.ISoundInsertQueryString m_insert;
    private WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces.ISoundDeleteQueryString m_delete;


    public SoundRepository(DB_TRX Trx)
    {
      this.m_db_trx = Trx;

      this.m_insert = new WELVOLIA.Common.Sounds.SoundRepository.Queries.SoundInsertQueryString();
      this.m_select = new WELVOLIA.Common.Sounds.SoundRepository.Queries.SoundSelectQueryString();
      this.m_delete = new WELVOLIA.Common.Sounds.SoundRepository.Queries.SoundDeleteQueryString();
    }

    /// <summary>
    /// Retrieve the identifier of a sound from DB by its hash
    /// </summary>
    /// <param name="HashId">Sound hash</param>
    /// <returns>Sound identifier, or -1 if not found</returns>
    public Int64 DB_GetSoundByHash(Byte[] HashId)
    {
      try
      {

        using (SqlCommand _cmd = new SqlCommand(this.m_select.SelectQueryByHashId(), m_db_trx.SqlConnection, m_db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pSoundHash", SqlDbType.VarBinary).Value = HashId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first column of the first row is read, as Int64; no row gives -1.
            if (_reader.Read())
            {
              return _reader.GetInt64(0);
            }
          }

        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
      return -1;
    }

    public Int64 DB_InsertSound(ISound Sound)
    {
      Int64 _inserted_id;
      Int32 _rc;
      SqlParameter _outcome_parameter;
      string _message;

      _outcome_parameter = new SqlParameter();

      _message = string.Empty;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(this.m_insert.InsertSoundQuery(), m_db_trx.SqlConnection, m_db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pSoundName", SqlDbType.NVarChar, 100).Value = Sound.SoundName;
          _cmd.Parameters.Add("@pSoundExtension", SqlDbType.NVarChar, 50).Value = Sound.SoundExtension;
          _cmd.Parameters.Add("@pSoundData", SqlDbType.VarBinary).Value = Sound.SoundData;
          _cmd.Parameters.Add("@pSoundHash", SqlDbType.VarBinary).Value = Sound.SoundHash;
          _cmd.Parameters.Add("@pSoundLengthMsec", SqlDbType.BigInt).Value = Sound.SoundLenghtMSeconds;
          // The new id comes back through this output parameter rather than a result set.
          _outcome_parameter = _cmd.Parameters.Add("@pSoundId", SqlDbType.BigInt);
          _outcome_parameter.Direction = ParameterDirection.Output;

          _rc = _cmd.ExecuteNonQuery();

          // Exactly one affected row is required. Any other count is logged and thrown, then
          // logged again by the catch below.
          if (_rc != 1)
          {
            _message = string.Format("DB_InsertSound(). Error inserting Sound. Rows affected: {0}", _rc);
            Log.Error(_message);

            throw new Exception(_message);
          }

          // The unboxing cast needs an Int64 value; a NULL output would throw InvalidCastException
          // here.
          _inserted_id = (Int64)_outcome_parameter.Value;
        }

        return _inserted_id;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
    }

    /// <summary>
    /// Deletes a Sound
    /// </summary>
    /// <param name="SoundId"></param>
    public void DB_DeleteSound(Int64 SoundId)
    {

      int _num_rows_inserted = 0;
      string _message;

      _message = string.Empty;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(this.m_delete.DeleteQuery(), m_db_trx.SqlTransaction.Connection, m_db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pSoundId", SqlDbType.BigInt).Value = SoundId;

          _num_rows_inserted = _cmd.ExecuteNonQuery();

          // Deleting an id that does not exist affects 0 rows and therefore throws.
          if (_num_rows_inserted != 1)
          {
            _message = string.Format("DB_DeleteSound() Not performed correctly: SoundId:{0}, NumrowsAffected:{1}", SoundId.ToString(), _num_rows_inserted.ToString());
            Log.Error(_message);

            throw new Exception(_message);
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }
    }

    public List<ISound> DB_GetAllSounds()
    {
      try
      {
        List<ISound> _list = new List<ISound>();

        DataTable _sounds_data_table = new DataTable();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(this.m_select.SelectQueryAllItems(), m_db_trx.SqlConnection, m_db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
            {
              _adapter.Fill(_sounds_data_table);

              // Only columns 0 (id), 3 (data) and 5 (length) are mapped. Name and extension become
              // empty strings, the hash becomes null, and a NULL length becomes 0. Columns 0 and 5
              // must hold bigint values for the Int64 casts, and no rows give an empty list.
              foreach (DataRow _row in _sounds_data_table.Rows)
                _list.Add(new Sound((Int64)_row[0], string.Empty, string.Empty, (Byte[])_row[3], (Byte[])null, (_row.IsNull(5)) ? 0 : (Int64)_row[5]));

            }
          }
        }

        return _list;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw _ex;
      }

    }
  }
}
