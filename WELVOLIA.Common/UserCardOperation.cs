/*
 * Queries the CARDS table by track data to find who else a card is linked to.
 * CardLinkedToAnotherUsers lists the other holders and takes each holder name from accounts,
 * mobile banks or GUI users according to the card's linked type. IsCardUseToCorporate counts links
 * to GUI users that have a master id. Each method opens its own DB_TRX. On an exception the first
 * method returns false, while the second returns true.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Database;
  using Bralavia.Logger;

  public class UserCardOperation
  {
    /// <summary>
    /// Function to check if Card is asociated to other Player or Card is asociated too
    /// </summary>
    /// <param name="TrackData"></param>
    /// <param name="NewLinkedID"></param>
    /// <param name="CurrentUsersLinked"></param>
    /// <returns></returns>
    public bool CardLinkedToAnotherUsers(String TrackData, Int64 NewLinkedID, out List<UserCard> CurrentUsersLinked)
    {
      // Returns true whenever the query completes, even with no rows. Callers must check the list,
      // which is empty when only NewLinkedID holds the card.
      CurrentUsersLinked = new List<UserCard>();

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.Append("   SELECT   CA_LINKED_TYPE                                                                   ");
        _sb.Append("          , CA_LINKED_ID                                                                     ");
        // All three LEFT JOINs match on CA_LINKED_ID, so the CASE picks the joined name by linked
        // type. A type not listed gives a null name, which is read as an empty string below.
        _sb.Append("          , CASE                                                                             ");
        _sb.Append("              WHEN CA_LINKED_TYPE = @pTypePlayer THEN                                        ");
        _sb.Append("                AC_HOLDER_NAME                                                               ");
        _sb.Append("              WHEN CA_LINKED_TYPE =  @pTypeMobileBank THEN                                   ");
        _sb.Append("                MB_HOLDER_NAME                                                               ");
        _sb.Append("              WHEN CA_LINKED_TYPE IN (@pTypeChangeStacker, @pTypeTech, @pTypeEmployee) THEN  ");
        _sb.Append("                GU_FULL_NAME                                                                 ");
        _sb.Append("            END AS HOLDER_NAME                                                               ");
        _sb.Append("     FROM   CARDS C                                                                          ");
        _sb.Append("LEFT JOIN   ACCOUNTS AC                                                                      ");
        _sb.Append("       ON   C.CA_LINKED_ID = AC.AC_ACCOUNT_ID                                                ");
        _sb.Append("LEFT JOIN   MOBILE_BANKS MB                                                                  ");
        _sb.Append("       ON   C.CA_LINKED_ID = MB.MB_ACCOUNT_ID                                                ");
        _sb.Append("LEFT JOIN   GUI_USERS GU                                                                     ");
        _sb.Append("       ON   C.CA_LINKED_ID = GU.GU_USER_ID                                                   ");
        _sb.Append("    WHERE   C.CA_TRACKDATA = @pTrackData                                                     ");
        // A row whose CA_LINKED_ID equals NewLinkedID is excluded, and in SQL a null CA_LINKED_ID
        // also fails the <> test.
        _sb.Append("      AND   C.CA_LINKED_ID <> @pCurrentLinkedID                                              ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pTrackData", SqlDbType.NVarChar, 50).Value = TrackData;
            _sql_command.Parameters.Add("@pCurrentLinkedID", SqlDbType.BigInt).Value = NewLinkedID;
            _sql_command.Parameters.Add("@pTypePlayer", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_PLAYER;
            _sql_command.Parameters.Add("@pTypeMobileBank", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_MBSMARTCARD;
            _sql_command.Parameters.Add("@pTypeChangeStacker", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_PROMOBOX;
            _sql_command.Parameters.Add("@pTypeTech", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_TECH;
            _sql_command.Parameters.Add("@pTypeEmployee", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_EMPLOYEE;

            using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                if (_sql_reader.IsDBNull(1)) continue;

                // CA_LINKED_TYPE is read as Int32 and cast straight to WCP_CardTypes.
                WCP_CardTypes _user_type = (WCP_CardTypes)_sql_reader.GetInt32(0);
                // Convert.ToInt32 throws OverflowException for an id above Int32.MaxValue. The
                // catch then returns false, with the users read so far left in the list.
                UserCard _user = new UserCard(Convert.ToInt32(_sql_reader.GetInt64(1)), TrackData, _user_type);
                _user.HolderName = _sql_reader.IsDBNull(2) ? string.Empty : _sql_reader.GetString(2);
                
                CurrentUsersLinked.Add(_user);
              }
            }
          }
        }
        
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }


    /// <summary>
    /// Check if the card is asigned to a corporate user
    /// </summary>
    /// <param name="TrackData"></param>
    /// <returns></returns>
    public bool IsCardUseToCorporate(String TrackData)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.Append("   SELECT   COUNT(*)                                        ");
        _sb.Append("     FROM   CARDS C                                         ");
        _sb.Append("   LEFT JOIN   GUI_USERS GU                                 ");
        _sb.Append("       ON   C.CA_LINKED_ID = GU.GU_USER_ID                  ");
        _sb.Append("    WHERE   C.CA_TRACKDATA = @pTrackData                    ");
        // A card without a matching GUI user gets a null master id, which ISNULL turns into 0, so
        // that card is not counted.
        _sb.Append("      AND   ISNULL(GU.GU_MASTER_ID,0) > 0                   ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pTrackData", SqlDbType.NVarChar, 50).Value = TrackData;

            // COUNT(*) comes back as an int, so any matching card makes the result true.
            return (((int)_sql_command.ExecuteScalar()) > 0) ? true : false;
          }
        }
      }
      catch (Exception)
      {
        // Any failure is reported as true, as if the card were corporate, and the exception is not
        // logged.
        return true;
      }
    }

  }
}
