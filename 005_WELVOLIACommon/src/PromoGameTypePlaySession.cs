/*
 * Records which promo game type a play session used by inserting one row into
 * PROMOGAME_TYPE_PLAY_SESSION. A new object starts with session id 0 and game type Unknown, so
 * callers set both properties before calling Insert. Insert runs in its own DB_TRX and reports
 * success as a Boolean, logging any exception instead of throwing it.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class PromoGameTypePlaySession : ICloneable
    {
    public long PlaySessionId { get; set; }
    public PromoGame.GameType GameType { get; set; }

    #region Constructor

    public PromoGameTypePlaySession() : base()
    {
      this.Initialize();
    }

    #endregion // Constructor

    #region ICLoneable

    public Object Clone()
    {
      return this.MemberwiseClone();
    }
    #endregion

    #region Public Methods

    public Boolean Insert()
    {
      return this.DB_Insert();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Initialize promo game type play session object
    /// </summary>
    private void Initialize()
    {
      this.PlaySessionId = 0;
      this.GameType = PromoGame.GameType.Unknown;
            
    } // Initialize

    /// <summary>
    /// Insert promo game type play session in database
    /// </summary>
    private Boolean DB_Insert()
    {
      StringBuilder _str_bld;

      try
      {
        _str_bld = new StringBuilder();
        _str_bld.AppendLine(" INSERT   PROMOGAME_TYPE_PLAY_SESSION       ");
        // With no column list, the values must match the table's column order: session id first,
        // then game type.
        _str_bld.AppendLine(" VALUES   (@pPlaySessionID, @pGameType)     ");


        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pPlaySessionID", SqlDbType.BigInt).Value = this.PlaySessionId;
            // The game type is stored as its numeric value.
            _sql_cmd.Parameters.Add("@pGameType", SqlDbType.BigInt).Value = (Int64)this.GameType;

            // The transaction is committed only when exactly one row was affected; any other count
            // returns false without committing.
            if (_sql_cmd.ExecuteNonQuery() == 1)
            {
              _db_trx.Commit();

              return true;
            }
            else
            {

              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Any exception is logged and falls through to return false.
        Log.Error("PromoGameTypePlaySession Error: DB_Insert()");
        Log.Exception(_ex);
      }

      return false;
    } //DB_Insert
    #endregion
  }
}
