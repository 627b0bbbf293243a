using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Reads a staff user together with their optional mobile bank, and creates an empty mobile bank
  /// when none is linked.
  /// </summary>
  public class MobileBankUserInfo
  {
    #region Fields Constants

    // Column indexes of the user / mobile bank query
    private const Int16 FIELD_USERID                                = 0;
    private const Int16 FIELD_USERNAME                              = 1;
    private const Int16 FIELD_USER_HOLDERNAME                       = 2;
    private const Int16 FIELD_MOBILE_BANK_ID                        = 3;
    private const Int16 FIELD_MOBILE_BANK_HOLDERNAME                = 4;
    private const Int16 FIELD_MOBILE_TRACKDATA                      = 5;
    private const Int16 FIELD_MOBILE_BLOCKED                        = 6;
    private const Int16 FIELD_MOBILE_PIN                            = 7;

    /// <summary>
    /// 0 marks "no mobile bank" and "no user". A missing mobile bank also reads as 0 because of the
    /// left join.
    /// </summary>
    private const Int64 MOBILE_BANK_ID_EMPTY                        = 0L;
    private const Int32 USER_ID_EMPTY                               = 0;

    #endregion

    #region Public Members

    /// <summary>
    /// Gets the mobile bank and user info data
    /// </summary>
    /// <param name="MobileBankUserId">User of the account</param>
    /// <param name="MBUserInfoData">OUTPUT user info</param>
    /// <returns></returns>
    public Boolean GetMobileBankUserInfo(Int32 MobileBankUserId, out MobileBankUserInfoData MBUserInfoData)
    {
      return DB_GetMobileBankUserInfo(MobileBankUserId, out MBUserInfoData);
    }

    /// <summary> Creates an empty Mobile Bank associated with the user indicated in MBUserInfoData.
    /// </summary>
    /// <param name="MBUserInfoData">User info</param>
    /// <returns>Returns true if an empty Mobile Bank has been created, false otherwise</returns>
    public Boolean CreateMobileBankForUser(ref MobileBankUserInfoData MBUserInfoData)
    {
      return DB_CreateMobileBankForUser(ref MBUserInfoData);
    }

    /// <summary>Return true if the received userid has empty value / empty id
    /// </summary>
    /// <param name="UserId"></param>
    /// <returns></returns>
    public static Boolean IsUserIdEmpty(Int32 UserId)
    {
      return UserId == USER_ID_EMPTY;
    }

    /// <summary>
    /// Return the user empty value / empty id
    /// </summary>
    /// <returns></returns>
    public static Int32 GetEmptyUserId()
    {
      return USER_ID_EMPTY;
    }

    /// <summary>Return true if the received mobilebank has empty value / empty id
    /// </summary>
    /// <param name="MobileBankId"></param>
    /// <returns></returns>
    public static Boolean IsMobileBankIdEmpty(Int64 MobileBankId)
    {
      return MobileBankId == MOBILE_BANK_ID_EMPTY;
    }

    /// <summary>
    /// Return the mobilde bank empty value / empty id
    /// </summary>
    /// <returns></returns>
    public static Int64 GetEmptyMobileBankId()
    {
      return MOBILE_BANK_ID_EMPTY;
    }

    #endregion

    #region Private Members
    //------------------------------------------------------------------------------
    // PURPOSE: Get mobile bank / user information data for the received user
    //
    //  PARAMS:
    //      - INPUT:
    //          - MobileBankUserId: user to look up
    //
    //      - OUTPUT:
    //          - Mobile bank user info data
    //
    //  RESULT:
    //      - false if the received user don't exists
    //      - true, otherwise.
    //
    private Boolean DB_GetMobileBankUserInfo(Int64 MobileBankUserId, out MobileBankUserInfoData MBUserInfoData)
    {
      MBUserInfoData = new MobileBankUserInfoData();

      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(GetMobileBankAndUserInfoDataQuery(), trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = MobileBankUserId;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                // False here means the user does not exist. A user without a mobile bank still
                // returns a row and has MobileBankId 0.
                return false;
              }

              // NULL columns become 0, empty strings or false, so a user with no mobile bank gets
              // empty mobile fields rather than nulls.
              MBUserInfoData.UserId = (_reader[FIELD_USERID] == DBNull.Value) ? 0 : Convert.ToInt32(_reader[FIELD_USERID]);
              MBUserInfoData.UserName = (_reader[FIELD_USERNAME] == DBNull.Value) ? string.Empty : Convert.ToString(_reader[FIELD_USERNAME]).Trim();
              MBUserInfoData.UserHolderName = (_reader[FIELD_USER_HOLDERNAME] == DBNull.Value) ? string.Empty : Convert.ToString(_reader[FIELD_USER_HOLDERNAME]).Trim();
            	MBUserInfoData.MobileBankId = (_reader[FIELD_MOBILE_BANK_ID] == DBNull.Value) ? 0L : Convert.ToInt64(_reader[FIELD_MOBILE_BANK_ID]);
              MBUserInfoData.MobileBankHolderName = (_reader[FIELD_MOBILE_BANK_HOLDERNAME] == DBNull.Value) ? string.Empty : Convert.ToString(_reader[FIELD_MOBILE_BANK_HOLDERNAME]).Trim();
              MBUserInfoData.MobileBlocked = (_reader[FIELD_MOBILE_BLOCKED] != DBNull.Value) && (Boolean)_reader[FIELD_MOBILE_BLOCKED];
              MBUserInfoData.MobilePin = (_reader[FIELD_MOBILE_PIN] == DBNull.Value) ? string.Empty : Convert.ToString(_reader[FIELD_MOBILE_PIN]).Trim();
              // The internal track data must be read before GetExternalTrackDataAndVirtualCard,
              // which derives the external form from it.
              MBUserInfoData.MobileInternalTrackData = (_reader[FIELD_MOBILE_TRACKDATA] == DBNull.Value) ? string.Empty : Convert.ToString(_reader[FIELD_MOBILE_TRACKDATA]).Trim();
            }

            // A failed track data conversion does not fail the lookup. It only blanks the external
            // data and clears the virtual-card flag.
            if (!GetExternalTrackDataAndVirtualCard(MBUserInfoData, trx.SqlTransaction))
            {
              MBUserInfoData.MobileExternalTrackData = string.Empty;
              MBUserInfoData.IsVirtualCard = false;
            }

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // Only the message is logged and the result is false. Callers cannot tell an exception
        // from a missing user.
        Log.Error(_ex.Message);
      }

      return false;
    }//DB_GetMobileBankUserInfo

    /// <summary>
    /// Fills the external track data member variable and sets the IsVirtualCard property
    /// </summary>
    /// <param name="MBUserInfoData"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    private Boolean GetExternalTrackDataAndVirtualCard(MobileBankUserInfoData MBUserInfoData, SqlTransaction Trx)
    {
      MBUserInfoData.MobileExternalTrackData = String.Empty;

      Boolean _track_data_transformation_succes;

      if (!MobileBankConfig.IsMobileBankLinkedToADevice)
      {
        String _mobile_external_track_data;
        Int32 _account_type = (Int32)MobileBankConfig.MOBILE_BANK_NEW_ACCOUNT_TYPE;

        _track_data_transformation_succes = CardNumber.TrackDataToExternal(out _mobile_external_track_data, MBUserInfoData.MobileInternalTrackData, _account_type);
        MBUserInfoData.MobileExternalTrackData = _mobile_external_track_data;
        MBUserInfoData.IsVirtualCard = false;
      }
      else
      {
        // The database read path cannot report a conversion failure, so it always counts as
        // success.
        _track_data_transformation_succes = true;
        MBUserInfoData.MobileExternalTrackData = MobileBank.DB_GetMBExternalTrackdata(MBUserInfoData.MobileBankId, Trx);
        MBUserInfoData.IsVirtualCard = String.IsNullOrEmpty(MBUserInfoData.MobileExternalTrackData);
      }

      return _track_data_transformation_succes;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Create an empty Mobile Bank for the received user
    //
    //  PARAMS:
    //      - INPUT:
    //          - Mobile bank user info data being the userid the user where creates a new empty Mobile Bank
    //
    //      - OUTPUT:
    //          - None
    //
    //  RESULT:
    //      - true, if Mobile Bank was successfully inserted in the database
    //      - false, otherwise.
    //
    private Boolean DB_CreateMobileBankForUser(ref MobileBankUserInfoData MBUserInfoData)
    {
      // Both a null object and the empty user id 0 are refused, because the new bank would have no
      // owner.
      if (MBUserInfoData == null || IsUserIdEmpty(MBUserInfoData.UserId))
      {
        return false;
      }

      // A user who already has a mobile bank is left as is and the call counts as success. This
      // makes the method safe to repeat.
      if (!IsMobileBankIdEmpty(MBUserInfoData.MobileBankId))
      {
        return true;
      }

      try
      {
        using (DB_TRX _trx = new DB_TRX())
        {
          MBCardData _card_data = new MBCardData();
          _card_data.UserId = MBUserInfoData.UserId;
          _card_data.HolderName = MBUserInfoData.UserHolderName;

          // Insert the empty Mobile Bank
          if (!MobileBank.DB_CreateEmptyMobileBank(_card_data, _trx.SqlTransaction))
          {
            return false;
          }

          // Update the user info data
          MBUserInfoData.MobileBankId = _card_data.CardId;
          MBUserInfoData.MobileExternalTrackData = _card_data.TrackData;
          MBUserInfoData.IsVirtualCard = _card_data.IsVirtualCard;
          MBUserInfoData.MobilePin = _card_data.Pin;
          _trx.Commit();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }

    private string GetMobileBankAndUserInfoDataQuery()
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
      // The left join keeps users with no mobile bank, with NULL mobile columns. More than one
      // bank per user would give several rows, and only the first is read.
      _sb.AppendLine(" LEFT OUTER JOIN   MOBILE_BANKS               ");
      _sb.AppendLine("              ON   GU_USER_ID  =  MB_USER_ID  ");
      _sb.AppendLine("           WHERE   GU_USER_ID  =  @pUserId    ");

      return _sb.ToString();
    }

    #endregion
  }
}
