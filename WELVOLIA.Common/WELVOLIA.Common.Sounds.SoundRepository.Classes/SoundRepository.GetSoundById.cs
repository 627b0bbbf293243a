// SoundRepository's read of one sound by its id, which ISoundRepository asks for. Runs
// SoundSelectQueryString.SelectQueryById on the repository's transaction.
using System;
using WELVOLIA.Common.Sounds.SoundRepository.Queries;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Sounds.SoundEntity.Classes;
using WELVOLIA.Common.Sounds.SoundEntity.Interfaces;
using Bralavia.Logger;

namespace WELVOLIA.Common.Sounds.SoundRepository.Classes
{
  public partial class SoundRepository
  {
    /// <summary>
    /// The live sound with that id, or null when none.
    /// </summary>
    public ISound DB_GetSoundById(Int64 SoundId)
    {
      // Any failure is logged and rethrown, so null from this method only ever means that the
      // query found no row, never a database error.
      try
      {
        // The query text comes from m_select and runs on the repository's own connection and
        // transaction (m_db_trx), so it sees rows that transaction has written but not yet
        // committed.
        using (SqlCommand _cmd = new SqlCommand(this.m_select.SelectQueryById(), m_db_trx.SqlConnection, m_db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pSoundId", SqlDbType.BigInt).Value = SoundId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is used; any further rows for the same id are ignored.
            if (!_reader.Read())
            {
              return null;
            }

            // Columns are read by the ordinal constants of SoundSelectQueryString, which must
            // match the column order of SelectQueryById. A NULL name or extension becomes an empty
            // string, NULL data or hash becomes null, and a NULL length becomes 0; a NULL id
            // throws in GetInt64 and is rethrown.
            return new Sound(_reader.GetInt64(SoundSelectQueryString.CONST_SOUND_ID),
                             _reader.IsDBNull(SoundSelectQueryString.CONST_SOUND_NAME) ? String.Empty : _reader.GetString(SoundSelectQueryString.CONST_SOUND_NAME),
                             _reader.IsDBNull(SoundSelectQueryString.CONST_SOUND_EXTENSION) ? String.Empty : _reader.GetString(SoundSelectQueryString.CONST_SOUND_EXTENSION),
                             _reader.IsDBNull(SoundSelectQueryString.CONST_SOUND_DATA) ? null : (Byte[])_reader[SoundSelectQueryString.CONST_SOUND_DATA],
                             _reader.IsDBNull(SoundSelectQueryString.CONST_SOUND_HASH) ? null : (Byte[])_reader[SoundSelectQueryString.CONST_SOUND_HASH],
                             _reader.IsDBNull(SoundSelectQueryString.CONST_SOUND_LENGTH) ? 0 : _reader.GetInt64(SoundSelectQueryString.CONST_SOUND_LENGTH));
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw;
      }
    } // DB_GetSoundById
  } // SoundRepository
}
