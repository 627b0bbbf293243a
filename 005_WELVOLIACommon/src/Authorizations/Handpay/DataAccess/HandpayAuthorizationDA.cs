/*
 * Reads and maintains per-profile handpay limits in AUTHORIZATION_LIMITS, where a profile may have
 * several rows and the one with the highest AL_ID counts as its current limit. The two lookups
 * serve amount validation and the list of profiles able to authorize an amount, and they rethrow
 * after logging. The grid query and the two writes only log failures, then return the DataSet as
 * filled or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Authorizations.Constants;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
  public class HandpayAuthorizationDA : IHandpayAuthorizationDA
  {
    /// <summary>
    /// Returns the ids of profiles whose current limit covers the amount or is 0, highest limit
    /// first, so unlimited profiles come last; e.g. amount 500 with current limits 1000, 0 and 200
    /// gives the first two, 1000 before 0.
    /// </summary>
    public List<long> GetAuthorizedProfilesByAmount(decimal amount)
    {
      List<long> profilesList = new List<long>();
      
      string sqlCommand = @" SELECT AL_ID, AL_PROFILE_ID, AL_LIMIT 
                                    FROM AUTHORIZATION_LIMITS 
                               WHERE (AL_LIMIT>=@pAmount OR AL_LIMIT=0)
                                 AND AL_ID = (SELECT MAX(AL2.AL_ID) FROM AUTHORIZATION_LIMITS AL2
                                               WHERE AL2.AL_PROFILE_ID = AUTHORIZATION_LIMITS.AL_PROFILE_ID)
							    ORDER BY AL_LIMIT DESC";

      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand command = new SqlCommand(sqlCommand, trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            command.Parameters.AddWithValue("@pAmount", amount);
            using (SqlDataReader reader = command.ExecuteReader())
            {
              while (reader.Read())
              {
                // Only the newest limit row of each profile is considered.
                profilesList.Add(Convert.ToInt64(reader["AL_PROFILE_ID"]));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        throw;
      }

      return profilesList;
    }

    /// <summary>
    /// Returns the AL_LIMIT of the profile's row with the highest AL_ID, or 0 when the profile has
    /// no row, which the validation then treats as no limit.
    /// </summary>
    public decimal GetLimitByProfile(long profileId)
    {
      decimal limit = 0.0M;
      
      string sqlCommand = @"   SELECT TOP (1) AL_ID, AL_PROFILE_ID, AL_LIMIT 
                                    FROM AUTHORIZATION_LIMITS 
                                WHERE AL_PROFILE_ID = @pID  ORDER BY AL_ID DESC ";

      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand command = new SqlCommand(sqlCommand, trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            command.Parameters.AddWithValue("@pId", profileId);
            using (SqlDataReader reader = command.ExecuteReader())
            {
              if (reader.Read())
              {
                limit = Convert.ToDecimal(reader["AL_LIMIT"]);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        throw;
      }

      return limit;
    }


    /// <summary>
    /// Builds one row per profile with an id above 0 for a limits grid; the constant change column
    /// starts at 0, and profiles without any limit row still appear, with a null al_id and an
    /// al_limit of 0 from ISNULL.
    /// </summary>
    public DataSet GetAllAuthorizedProfilesLimits(string profileName)
    {
      string sqlCommand = @"  SELECT  0 as change, al_id, gup_profile_id, gup_name, ISNULL(al_limit, 0) AS al_limit
                               FROM  gui_user_profiles 
                                     LEFT JOIN authorization_limits ON (gup_profile_id = al_profile_id
                                               AND al_id = (SELECT MAX(al2.al_id) FROM authorization_limits al2
                                                             WHERE al2.al_profile_id = gup_profile_id))
                                WHERE gup_profile_id > 0";

      // The name filter is a contains match, e.g. 'Cash' becomes LIKE '%Cash%'; a null or empty
      // name applies no filter.
      if (!string.IsNullOrEmpty(profileName))
      {
        sqlCommand += @"       AND   gup_name like @pProfileName";
      }

      sqlCommand += " ORDER BY gup_profile_id DESC";

      DataSet ds_profiles = new DataSet();

      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand command = new SqlCommand(sqlCommand, trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            if (!string.IsNullOrEmpty(profileName))
            {
              command.Parameters.AddWithValue("@pProfileName", "%" + profileName + "%");
            }

            new SqlDataAdapter(command).Fill(ds_profiles);
          }
        }
      }
      catch (Exception ex)
      {
        // Unlike the lookups above, the exception is not rethrown; the caller gets the DataSet as
        // filled so far, possibly with no tables.
        Log.Exception(ex);
      }

      return ds_profiles;
    }

    /// <summary>
    /// Overwrites the limit of one existing row chosen by AL_ID, not by profile; returns true only
    /// when a row was updated and committed, and false when no row matched or an exception was
    /// logged.
    /// </summary>
    public bool UpdateProfileLimit(int id, decimal limitValue)
    {
      bool result = false;

      string sqlCommand = @"  UPDATE authorization_limits
                                SET al_limit = @pLimit
                              WHERE al_id = @pId";

      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand command = new SqlCommand(sqlCommand, trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            command.Parameters.AddWithValue("@pId", id);
            command.Parameters.AddWithValue("@pLimit", limitValue);

            if(command.ExecuteNonQuery() > 0)
            {
              trx.Commit();
              result = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return result;
    }

    /// <summary>
    /// Adds a new limit row for the profile, stamped with the server's GETDATE() and the HANDPAY
    /// type, and leaves older rows in place; returns true only after the insert is committed.
    /// </summary>
    public bool AddProfileLimit(int profileId, decimal limitValue)
    {
      bool result = false;

      string sqlCommand = @"  INSERT INTO authorization_limits (al_profile_id, al_limit, al_type, al_created)
                                  VALUES (@pProfileId, @pLimitValue, @pType, GETDATE())";

      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand command = new SqlCommand(sqlCommand, trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            command.Parameters.AddWithValue("@pType", AuthorizationType.HANDPAY);
            command.Parameters.AddWithValue("@pProfileId", profileId);
            command.Parameters.AddWithValue("@pLimitValue", limitValue);


            if (command.ExecuteNonQuery() > 0)
            {
              trx.Commit();
              result = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return result;
    }

  }
}
