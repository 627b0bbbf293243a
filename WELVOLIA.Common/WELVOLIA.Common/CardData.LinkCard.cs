// CardData.DB_LinkCard: links an external card
// number to a user or account through the LinkCard procedure; UserCard calls it.
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData
  {
    public static Boolean DB_LinkCard(String CardNumber, WCP_CardTypes CardType, Int32 UserId, SqlTransaction SqlTrx)
    {
      try
      {
        // The caller owns the transaction. This method neither commits nor rolls back.
        using (SqlCommand _cmd = new SqlCommand("LinkCard", SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;

          _cmd.Parameters.Add("@pExternalTrackData", SqlDbType.NVarChar, 50).Value = CardNumber;
          _cmd.Parameters.Add("@pLinkedType", SqlDbType.Int).Value = CardType;
          _cmd.Parameters.Add("@pLinkedId", SqlDbType.Int).Value = UserId;

          // Success means only that the procedure ran without an exception. The number of affected
          // rows is not checked.
          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        // Only an exception gives false. The caller decides whether to roll back.
        return false;
      }

      return true;
    } // DB_LinkCard
  } // CardData
}
