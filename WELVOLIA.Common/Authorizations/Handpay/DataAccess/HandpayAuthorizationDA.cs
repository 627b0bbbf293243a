/*
 * Reads and maintains per-profile handpay authorization limits in the authorization_limits table.
 * A profile may own several limit rows, and the readers treat the row with the highest al_id as
 * the current one. AddProfileLimit appends a row, while UpdateProfileLimit changes one row in
 * place. The al_limit column is used when the ISO code equals the national currency, and al_limit2
 * for any other code. The two lookups log and rethrow errors. The listing and the two write
 * methods log errors and return the DataSet as it stands or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.Authorizations.Constants;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
    public class HandpayAuthorizationDA : IHandpayAuthorizationDA
    {
        /// <summary>
        /// Returns the ids of profiles whose current limit covers the amount in the given currency,
        /// or whose current limit is 0, which this query treats as unlimited. Example with amount
        /// 500: current limits of 1000, 200 and 0 yield the first and third profiles. An empty list
        /// means no profile qualifies.
        /// </summary>
        public List<long> GetAuthorizedProfilesByAmount(decimal amount, string isoCode)
        {
            List<long> authorizedProfiles;
            String limitCurrency;
            SqlCommand sqlComm;
            SqlDataReader sqlReader;

            authorizedProfiles = new List<long>();
            limitCurrency = "AL_LIMIT";

            // Any ISO code other than the national currency, null included, switches to the
            // al_limit2 column.
            if (isoCode != CurrencyExchange.GetNationalCurrency())
            {
                limitCurrency = limitCurrency + "2";
            }


            // The column name is concatenated into the SQL text because a column cannot be a
            // parameter. It is only ever one of two fixed strings, while the amount stays
            // parameterised. The correlated MAX(AL2.AL_ID) subquery keeps one row per profile.
            string _sql_sentence = " SELECT AL_ID, AL_PROFILE_ID, " + limitCurrency + @"
                                    FROM AUTHORIZATION_LIMITS 
                               WHERE (" + limitCurrency + @">=@pAmount OR " + limitCurrency + @"=0)
                                 AND AL_ID = (SELECT MAX(AL2.AL_ID) FROM AUTHORIZATION_LIMITS AL2
                                               WHERE AL2.AL_PROFILE_ID = AUTHORIZATION_LIMITS.AL_PROFILE_ID)
							    ORDER BY AL_LIMIT DESC";

            try
            {
                using (DB_TRX _trx = new DB_TRX())
                {
                    using (sqlComm = new SqlCommand(_sql_sentence, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                    {
                        sqlComm.Parameters.AddWithValue("@pAmount", amount);

                        using (sqlReader = sqlComm.ExecuteReader())
                        {

                            while (sqlReader.Read())
                            {
                                // Only the newest limit row of each profile is considered.
                                authorizedProfiles.Add(Convert.ToInt64(sqlReader["AL_PROFILE_ID"]));
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                throw;
            }

            return authorizedProfiles;
        }

        /// <summary>
        /// Returns the limit from the profile's newest row (highest AL_ID), in the column chosen by
        /// currency, or 0 when the profile has no row. HandpayUserValidation treats 0 as no limit,
        /// so a missing row and an explicit 0 behave the same there.
        /// </summary>
        public decimal GetLimitByProfile(long profileId, string isoCode)
        {
            decimal amount;
            String limitCurrency;
            SqlCommand sqlComm;
            SqlDataReader sqlReader;

            amount = 0;
            limitCurrency = "AL_LIMIT";

            if (isoCode != CurrencyExchange.GetNationalCurrency())
            {
                limitCurrency = limitCurrency + "2";
            }


            string _sql_sentence = "   SELECT TOP (1) AL_ID, AL_PROFILE_ID, " + limitCurrency + @" AS LIMIT
                                    FROM AUTHORIZATION_LIMITS 
                                WHERE AL_PROFILE_ID = @pID  ORDER BY AL_ID DESC ";

            try
            {
                using (DB_TRX _trx = new DB_TRX())
                {
                    using (sqlComm = new SqlCommand(_sql_sentence, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                    {
                        sqlComm.Parameters.AddWithValue("@pId", profileId);

                        using (sqlReader = sqlComm.ExecuteReader())
                        {
                            if (sqlReader.Read())
                            {
                                amount = Convert.ToDecimal(sqlReader["LIMIT"]);
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                throw;
            }

            return amount;
        }

        /// <summary>
        /// Lists every profile with an id above 0 together with its current limits. The LEFT JOIN
        /// keeps profiles that have no limit row; for those, al_id is NULL and both limits show as
        /// 0. Each row also carries a constant change column set to 0.
        /// </summary>
        public DataSet GetAllAuthorizedProfilesLimits(String profileName)
        {
            var strSQL = @"  SELECT  0 as change, al_id, gup_profile_id, gup_name, ISNULL(al_limit, 0) AS al_limit,  
                                  ISNULL(al_limit2, 0) AS al_limit2
                               FROM  gui_user_profiles 
                                     LEFT JOIN authorization_limits ON (gup_profile_id = al_profile_id
                                               AND al_id = (SELECT MAX(al2.al_id) FROM authorization_limits al2
                                                             WHERE al2.al_profile_id = gup_profile_id))
                                WHERE gup_profile_id > 0";

            // A non-empty name filter adds a LIKE test. The value is wrapped in % below, so it
            // matches the text anywhere in gup_name.
            if (!string.IsNullOrEmpty(profileName))
            {
                strSQL += @"       AND   gup_name like @pProfileName";
            }

            // Unless this is a multisite center or a multisite member, only profiles with a NULL
            // GUP_MASTER_ID are listed.
            if(!WELVOLIA.CommonA.Misc.IsMultisiteCenter() && !GeneralParam.GetBoolean("Site", "MultiSiteMember"))
            {
                strSQL += @"       AND   GUP_MASTER_ID IS NULL";
            }

            strSQL += " ORDER BY gup_profile_id DESC";

            DataSet dataSet = new DataSet();
            try
            {
                using (DB_TRX _trx = new DB_TRX())
                {
                    using (SqlCommand sqlComm = new SqlCommand(strSQL, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                    {
                        if (!string.IsNullOrEmpty(profileName))
                        {
                            sqlComm.Parameters.AddWithValue("@pProfileName", "%" + profileName + "%");
                        }

                        SqlDataAdapter sqlDa = new SqlDataAdapter(sqlComm);
                        sqlDa.Fill(dataSet);
                    }
                }
            }
            catch (Exception _ex)
            {
                // Errors are logged but not rethrown. The caller gets the DataSet as it stands,
                // possibly with no tables.
                Log.Exception(_ex);
            }

            return dataSet;
        }

        /// <summary>
        /// Overwrites both limits of the row with the given al_id. Returns true only when at least
        /// one row changed and the commit ran; an unknown id or an error yields false.
        /// </summary>
        public bool UpdateProfileLimit(int id, decimal limitValue, decimal limitValue2)
        {
            bool result = false;
            String strSQL = @"  UPDATE authorization_limits
                                SET al_limit = @pLimit,
                                    al_limit2 = @pLimit2
                              WHERE al_id = @pId";

            try
            {
                using (DB_TRX _trx = new DB_TRX())
                {
                    using (SqlCommand sqlComm = new SqlCommand(strSQL, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                    {
                        sqlComm.Parameters.AddWithValue("@pId", id);
                        sqlComm.Parameters.AddWithValue("@pLimit", limitValue);
                        sqlComm.Parameters.AddWithValue("@pLimit2", limitValue2);

                        if (sqlComm.ExecuteNonQuery() > 0)
                        {
                            _trx.Commit();
                            result = true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return result;
        }

        /// <summary>
        /// Appends a new handpay limit row for the profile, stamped with the database server's time
        /// through GETDATE(). The lookups above take the row with the highest al_id as current, so
        /// this row supersedes older ones only if it receives a higher al_id.
        /// </summary>
        public bool AddProfileLimit(int profileId, decimal limitValue, decimal limitValue2)
        {
            bool result = false;
            String strSQL = @"  INSERT INTO authorization_limits (al_profile_id, al_limit, al_limit2, al_type, al_created)
                                  VALUES (@pProfileId, @pLimitValue, @pLimitValue2, @pType, GETDATE())";

            try
            {
                using (DB_TRX _trx = new DB_TRX())
                {
                    using (SqlCommand sqlComm = new SqlCommand(strSQL, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                    {
                        sqlComm.Parameters.AddWithValue("@pType", AuthorizationType.Handpay);
                        sqlComm.Parameters.AddWithValue("@pProfileId", profileId);
                        sqlComm.Parameters.AddWithValue("@pLimitValue", limitValue);
                        sqlComm.Parameters.AddWithValue("@pLimitValue2", limitValue2);
                        if (sqlComm.ExecuteNonQuery() > 0)
                        {
                            _trx.Commit();
                            result = true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return result;
        }

    }

}
