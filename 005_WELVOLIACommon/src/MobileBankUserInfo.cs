/*
 * Reads one back-office user together with any mobile bank row linked to that user, and creates an
 * empty mobile bank for a user who has none. The lookup runs one SELECT whose column positions are
 * fixed by the FIELD_ constants and maps NULLs to empty values. It then fills the external track
 * data and the virtual-card flag in a second step on the same transaction. Creation first checks
 * that a user id is set and no mobile bank id is present, then hands the insert to MobileBank and
 * copies the generated values back before committing. Zero is the empty value for both user ids
 * and mobile bank ids.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;

namespace WELVOLIA.Common
{
  public class MobileBankUserInfo
  {
    // Constants
    private const short FIELD_USERID = 0;
    /// <summary>
    /// Each FIELD_ value is a column ordinal in the SELECT built by
    /// GetMobileBankAndUserInfoDataQuery, so any change to that column order needs these
    /// renumbered; MB_TRACK_DATA sits at 5, ahead of MB_BLOCKED at 6 and MB_PIN at 7.
    /// </summary>
    private const short FIELD_USERNAME = 1;
    private const short FIELD_USER_HOLDERNAME = 2;
    private const short FIELD_MOBILE_BANK_ID = 3;
    private const short FIELD_MOBILE_BANK_HOLDERNAME = 4;
    private const short FIELD_MOBILE_TRACKDATA = 5;
    private const short FIELD_MOBILE_BLOCKED = 6;
    private const short FIELD_MOBILE_PIN = 7;
    private const long MOBILE_BANK_ID_EMPTY = (long)0;
    private const Int32 USER_ID_EMPTY = (Int32)0;

    /// <summary>
    /// Returns false both for an unknown user id and for a query that throws; MBUserInfoData is
    /// never null on return, but on false its contents should not be relied on.
    /// </summary>
    public Boolean GetMobileBankUserInfo(Int32 MobileBankUserId, out MobileBankUserInfoData MBUserInfoData)
    {
      return this.DB_GetMobileBankUserInfo(MobileBankUserId, out MBUserInfoData);
    }

    /// <summary>
    /// Returns true with no database work when the data already carries a mobile bank id, so
    /// repeated calls do not create a second mobile bank.
    /// </summary>
    public Boolean CreateMobileBankForUser(ref MobileBankUserInfoData MBUserInfoData)
    {
      return this.DB_CreateMobileBankForUser(ref MBUserInfoData);
    }

    public static Boolean IsUserIdEmpty(Int32 UserId)
    {
      return (UserId == MobileBankUserInfo.USER_ID_EMPTY);
    }

    public static Int32 GetEmptyUserId()
    {
      return MobileBankUserInfo.USER_ID_EMPTY;
    }

    public static Boolean IsMobileBankIdEmpty(Int64 MobileBankId)
    {
      return (MobileBankId == MobileBankUserInfo.MOBILE_BANK_ID_EMPTY);
    }

    public static Int64 GetEmptyMobileBankId()
    {
      return MobileBankUserInfo.MOBILE_BANK_ID_EMPTY;
    }

    private Boolean DB_GetMobileBankUserInfo(Int64 MobileBankUserId, out MobileBankUserInfoData MBUserInfoData)
    {
      MBUserInfoData = new MobileBankUserInfoData();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(this.GetMobileBankAndUserInfoDataQuery(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pUserId", System.Data.SqlDbType.BigInt).Value = MobileBankUserId;

            // The reader is scoped to this block so that it closes before
            // GetExternalTrackDataAndVirtualCard sends its own command on the same connection;
            // SqlClient allows only one open reader per connection unless MARS is enabled.
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              // No row means the user id is unknown; a user without a mobile bank still yields a
              // row because of the LEFT OUTER JOIN, with its mobile bank columns NULL.
              if (!_reader.Read())
              {
                return false;
              }

              // Every column is NULL-checked because the outer join can leave the MB_ columns
              // NULL. Strings become empty and are trimmed, ids become 0 (the empty mobile bank
              // id), and MB_BLOCKED becomes false.
              MBUserInfoData.UserId = _reader[FIELD_USERID] == DBNull.Value ? 0 : Convert.ToInt32(_reader[FIELD_USERID]);
              MBUserInfoData.UserName = _reader[FIELD_USERNAME] == DBNull.Value ? string.Empty : Convert.ToString(_reader[FIELD_USERNAME]).Trim();
              MBUserInfoData.UserHolderName = _reader[FIELD_USER_HOLDERNAME] == DBNull.Value ? string.Empty : Convert.ToString(_reader[FIELD_USER_HOLDERNAME]).Trim();
              MBUserInfoData.MobileBankId = _reader[FIELD_MOBILE_BANK_ID] == DBNull.Value ? 0 : Convert.ToInt64(_reader[FIELD_MOBILE_BANK_ID]);
              MBUserInfoData.MobileBankHolderName = _reader[FIELD_MOBILE_BANK_HOLDERNAME] == DBNull.Value ? string.Empty : Convert.ToString(_reader[FIELD_MOBILE_BANK_HOLDERNAME]).Trim();
              MBUserInfoData.MobileBlocked = (_reader[FIELD_MOBILE_BLOCKED] != DBNull.Value) && (Boolean)(_reader[FIELD_MOBILE_BLOCKED]);
              MBUserInfoData.MobilePin = _reader[FIELD_MOBILE_PIN] == DBNull.Value ? string.Empty : Convert.ToString(_reader[FIELD_MOBILE_PIN]).Trim();
              MBUserInfoData.MobileInternalTrackData = _reader[FIELD_MOBILE_TRACKDATA] == DBNull.Value ? string.Empty : Convert.ToString(_reader[FIELD_MOBILE_TRACKDATA]).Trim();
            }

            // Check if a virtual card is available
            if (!GetExternalTrackDataAndVirtualCard(MBUserInfoData, _db_trx.SqlTransaction))
            {
              // A failed track-data conversion does not fail the lookup. The user data is still
              // returned, with no external track data and marked as not virtual.
              MBUserInfoData.MobileExternalTrackData = string.Empty;
              MBUserInfoData.IsVirtualCard = false;
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }

    /// <summary>
    /// When the mobile bank is not linked to a device, the external track data is derived from the
    /// internal track data using the configured new-account type, and a failed conversion returns
    /// false. Otherwise the stored value for the mobile bank id is read inside the caller's
    /// transaction, IsVirtualCard is set exactly when that value is null or empty, and this branch
    /// always returns true.
    /// </summary>
    private Boolean GetExternalTrackDataAndVirtualCard(MobileBankUserInfoData MBUserInfoData, SqlTransaction Trx)
    {
      String _external_track_data;

      MBUserInfoData.MobileExternalTrackData = string.Empty;
      if (!MobileBankConfig.IsMobileBankLinkedToADevice)
      {
        var _new_account_type = (Int32)MobileBankConfig.MOBILE_BANK_NEW_ACCOUNT_TYPE;
        if (!CardNumber.TrackDataToExternal(out _external_track_data, MBUserInfoData.MobileInternalTrackData, _new_account_type))
        {
          return false;
        }

        MBUserInfoData.MobileExternalTrackData = _external_track_data;
        MBUserInfoData.IsVirtualCard = false;

        return true;
      }

      // Read from DB virtual card
      MBUserInfoData.MobileExternalTrackData = MobileBank.DB_GetMBExternalTrackdata(MBUserInfoData.MobileBankId, Trx);

      MBUserInfoData.IsVirtualCard = (String.IsNullOrEmpty(MBUserInfoData.MobileExternalTrackData));

      return true;
    }

    private Boolean DB_CreateMobileBankForUser(ref MobileBankUserInfoData MBUserInfoData)
    {
      if (MBUserInfoData == null)
      {
        return false;
      }

      if (MobileBankUserInfo.IsUserIdEmpty(MBUserInfoData.UserId))
      {
        return false;
      }

      if (!MobileBankUserInfo.IsMobileBankIdEmpty(MBUserInfoData.MobileBankId))
      {
        return true;
      }

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          MBCardData _mb_data = new MBCardData();

          _mb_data.UserId = MBUserInfoData.UserId;
          _mb_data.HolderName = MBUserInfoData.UserHolderName;
          // The empty mobile bank takes the user's full name as holder name; if creation fails,
          // the transaction is never committed and false is returned.
          if (!MobileBank.DB_CreateEmptyMobileBank(_mb_data, _db_trx.SqlTransaction))
          {
            return false;
          }

          MBUserInfoData.MobileBankId = _mb_data.CardId;
          MBUserInfoData.MobileExternalTrackData = _mb_data.TrackData;
          MBUserInfoData.IsVirtualCard = _mb_data.IsVirtualCard;
          MBUserInfoData.MobilePin = _mb_data.Pin;

          _db_trx.Commit();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }

    /// <summary>
    /// The column order here defines the FIELD_ ordinals. GUI_USERS drives the query, so an
    /// existing user always produces a row, and only the first row is read.
    /// </summary>
    private String GetMobileBankAndUserInfoDataQuery()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("          SELECT   GU_USER_ID                 ");
      _sb.AppendLine("                 , GU_USERNAME                ");
      _sb.AppendLine("                 , GU_FULL_NAME               ");
      _sb.AppendLine("                 , MB_ACCOUNT_ID              ");
      _sb.AppendLine("                 , MB_HOLDER_NAME             ");
      _sb.AppendLine("                 , MB_TRACK_DATA              ");
      _sb.AppendLine("                 , MB_BLOCKED                 ");
      _sb.AppendLine("                 , MB_PIN                     ");
      _sb.AppendLine("            FROM   GUI_USERS                  ");
      _sb.AppendLine(" LEFT OUTER JOIN   MOBILE_BANKS               ");
      _sb.AppendLine("              ON   GU_USER_ID  =  MB_USER_ID  ");
      _sb.AppendLine("           WHERE   GU_USER_ID  =  @pUserId    ");

      return _sb.ToString();
    }

  } // MobileBankUserInfo

  public class MobileBankUserInfoData
  {
    // Properties
    public Int32 UserId { get; set; }
    public String UserName { get; set; }
    public String UserHolderName { get; set; }
    public Int64 MobileBankId { get; set; }
    public String MobileBankHolderName { get; set; }
    public String MobileInternalTrackData { get; set; }
    public String MobileExternalTrackData { get; set; }
    public Boolean MobileBlocked { get; set; }
    public String MobilePin { get; set; }
    public Boolean IsVirtualCard { get; set; }
  } // MobileBankUserInfoData

}
