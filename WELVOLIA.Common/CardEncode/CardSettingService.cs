/*
 * Loads and stores the card validation, card encoding and card printing settings kept as
 * group/subject general parameters, and reads or writes a per-cashier card printer name in the
 * CASHIER_TERMINALS table. Read fills a CardSettingDTO from the parameter dictionary, passing a
 * default for each value. Update writes the same settings back one by one on a single database
 * transaction. The printer-name pair works on one terminal row keyed by cashier ID and does not
 * touch the general parameters. Each method catches exceptions and reports them as a false value
 * in its response instead of throwing.
 */
using System;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.CommonExtended;
using System.Collections.Generic;

namespace WELVOLIA.Common.CardEncode
{
	public class CardSettingService : ICardSettingService
	{
		/// <summary>
		/// Each setting is read with its own default; for example, a missing AnyCard.MinimumSize
		/// gives 13 and a missing PrintNameArea_TopY gives 155. If any read throws, Success is
		/// false, but the fields read before the failure keep their values, and this path logs
		/// nothing.
		/// </summary>
		public BaseReponse<CardSettingDTO> Read()
		{
			var request = new BaseReponse<CardSettingDTO>();
			try
			{				
				var generalParams = GeneralParamDictionaryFactory.Create();
				request.Result.AnyCardEnabled = generalParams.GetBoolean("Site", "AnyCard.Enabled", false);
				request.Result.RegularExpression = generalParams.GetString("Site", "AnyCard.RegEx", "");
				request.Result.DigitsMinium = generalParams.GetInt32("Site", "AnyCard.MinimumSize", 13);
				request.Result.EncodeEnabled = generalParams.GetBoolean("Site", "AnyCard.Encode.Enabled", false);
				request.Result.ReadTrackNumber = generalParams.GetInt32("Site", "AnyCard.Encode.ReadTrackNumber", 1);
				request.Result.ReadFirstNonEmptyTrack = generalParams.GetBoolean("Site", "AnyCard.Encode.ReadFirstNonEmptyTrack", true);
				request.Result.PrefixNumberCard = generalParams.GetString("Site", "AnyCard.Encode.CardNumberPrefix", "");
				request.Result.Coercivity = generalParams.GetString("Site", "AnyCard.Encode.Coercivity", "H");

				// TrackDataVisibleChars is read with the extra arguments 0 and 20, and a result of
				// 0 is then forced to 6. So after Read, ShowLastDigits is never 0: a stored 0 and
				// the default both come out as 6.
				request.Result.ShowLastDigits = generalParams.GetInt32("Cashier", "TrackDataVisibleChars", 6, 0, 20);
				if (request.Result.ShowLastDigits == 0)
				{
					request.Result.ShowLastDigits = 6;
				}

				request.Result.CardPrintTopX = generalParams.GetInt32("Cashier.CardPrint", "PrintNameArea_TopX", 80);
				request.Result.CardPrintTopY = generalParams.GetInt32("Cashier.CardPrint", "PrintNameArea_TopY", 155);
				request.Result.CardPrintBottomX = generalParams.GetInt32("Cashier.CardPrint", "PrintNameArea_BottomX", 0);
				request.Result.CardPrintBottomY = generalParams.GetInt32("Cashier.CardPrint", "PrintNameArea_BottomY", 0);
				request.Result.CardPrintFontSize = generalParams.GetInt32("Cashier.CardPrint", "PrintNameArea_FontSize", 11);
				request.Result.CardPrinterName = generalParams.GetString("Cashier.CardPrint", "QueueName", "Magicard Pronto");
				request.Result.CardPrintBold = generalParams.GetBoolean("Cashier.CardPrint", "PrintNameArea_Bold", true);
				request.Result.PrintMode = generalParams.GetInt32("Cashier.CardPrint", "Mode", 0);
				request.Success = true;

			}
			catch
			{ 
				request.Success = false;
			}							
			return request;
		}

		/// <summary>
		/// Builds one group/subject/value array per setting from request.MetaDTO, then writes them
		/// in list order through GenerateGeneralParam on the same transaction. Booleans are stored
		/// as "1" or "0" and numbers through ToString, matching the GetBoolean and GetInt32 reads
		/// in Read.
		/// </summary>
		public BaseReponse<bool> Update(BaseRequest<CardSettingDTO> request)
		{
			var generalParamsList = new List<String[]>();
			var result = new BaseReponse<Boolean>();
			try
			{
				using (DB_TRX dbTrx = new DB_TRX())
				{
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.Enabled", request.MetaDTO.AnyCardEnabled ? "1" : "0"));
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.RegEx", request.MetaDTO.RegularExpression));
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.MinimumSize", request.MetaDTO.DigitsMinium.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.Encode.Enabled", request.MetaDTO.EncodeEnabled ? "1" : "0"));
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.Encode.ReadTrackNumber", request.MetaDTO.ReadTrackNumber.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.Encode.ReadFirstNonEmptyTrack", request.MetaDTO.ReadFirstNonEmptyTrack ? "1" : "0"));
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.Encode.CardNumberPrefix", request.MetaDTO.PrefixNumberCard));
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.Encode.Coercivity", request.MetaDTO.Coercivity));
					// ShowLastDigits is saved under two keys, Site/AnyCard.Encode.ShowLastNumbers
					// and Cashier/TrackDataVisibleChars. Read takes its value only from the
					// Cashier key.
					generalParamsList.Add(GeneralParam.AddToList("Site", "AnyCard.Encode.ShowLastNumbers", request.MetaDTO.ShowLastDigits.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Cashier", "TrackDataVisibleChars", request.MetaDTO.ShowLastDigits.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "PrintNameArea_TopX", request.MetaDTO.CardPrintTopX.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "PrintNameArea_TopY", request.MetaDTO.CardPrintTopY.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "PrintNameArea_BottomX", request.MetaDTO.CardPrintBottomX.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "PrintNameArea_BottomY", request.MetaDTO.CardPrintBottomY.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "PrintNameArea_FontSize", request.MetaDTO.CardPrintFontSize.ToString()));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "QueueName", request.MetaDTO.CardPrinterName));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "PrintNameArea_Bold", request.MetaDTO.CardPrintBold ? "1" : "0"));
					generalParamsList.Add(GeneralParam.AddToList("Cashier.CardPrint", "Mode", request.MetaDTO.PrintMode.ToString()));

					
					// The GetHashCode of each COLUMN_NAME member serves as the array position for
					// group, subject and value. The first write that returns false ends the method
					// with Result and Success false before Commit, and nothing is logged on that
					// path.
					foreach (String[] param in generalParamsList)
					{
						if (!GeneralParamService.GenerateGeneralParam(param[GeneralParam.COLUMN_NAME.GROUP_KEY.GetHashCode()], param[GeneralParam.COLUMN_NAME.SUBJECT_KEY.GetHashCode()], param[GeneralParam.COLUMN_NAME.VALUE.GetHashCode()], dbTrx.SqlTransaction))
		                        {
							result.Result = false;
							result.Success = false;
							return result;                          
		                        }
					}

					// Commit runs once, only after every parameter in the list has been written
					// successfully.
					dbTrx.Commit();
				}
				result.Result = true;
				result.Success = true;
				return result;
			}
			catch (Exception ex){
				result.Result = false;
				result.Success = false;
				Log.Exception(ex);
				return result;
			}
		}

		/// <summary>
		/// Sets CT_CARD_PRINTER_NAME on the CASHIER_TERMINALS row whose CT_CASHIER_ID equals
		/// MetaDTO.CashierID, using typed parameters for both values. The outcome is carried by
		/// Result alone; Success is left at its initial value. The affected-row count is not read,
		/// so a cashier ID with no matching row still yields true.
		/// </summary>
		public BaseReponse<bool> SetCardPrinterName(BaseRequest<CashierPrinterDTO> request)
		{
			var result = new BaseReponse<bool>();
			var scriptBuilder = new System.Text.StringBuilder();
			scriptBuilder.AppendLine("UPDATE CASHIER_TERMINALS                        ");
			scriptBuilder.AppendLine("  SET CT_CARD_PRINTER_NAME = @pCardPrinterName  ");
			scriptBuilder.AppendLine("WHERE CT_CASHIER_ID = @pCashierID               ");
			try
			{
				using (DB_TRX dbTrx = new DB_TRX())
				{
					using (System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand(scriptBuilder.ToString(), dbTrx.SqlTransaction.Connection, dbTrx.SqlTransaction))
					{
						sqlCmd.Parameters.Add("@pCardPrinterName", System.Data.SqlDbType.NVarChar).Value = request.MetaDTO.CardPrinterName;
						sqlCmd.Parameters.Add("@pCashierID", System.Data.SqlDbType.Int).Value = request.MetaDTO.CashierID;
						sqlCmd.ExecuteNonQuery();
						result.Result = true;
					}
					// Result is already true here. If Commit throws, the catch sets it back to
					// false.
					dbTrx.Commit();
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
				result.Result = false;
			}
			return result;
		}

		/// <summary>
		/// CashierID is copied into the result before the query, so it is present even on failure.
		/// ISNULL turns a NULL column into an empty string. When no row matches, however,
		/// ExecuteScalar returns null and the cast leaves CardPrinterName null with Success true.
		/// The transaction is only read from and is never committed. On an exception the name
		/// becomes String.Empty, Success becomes false and the error is logged.
		/// </summary>
		public BaseReponse<CashierPrinterDTO> GetCardPrinterName(Int32 cashierID)
		{
			var result = new BaseReponse<CashierPrinterDTO>();
			var scriptBuilder = new System.Text.StringBuilder();
			result.Result.CashierID = cashierID;
			scriptBuilder.AppendLine("SELECT ISNULL(CT_CARD_PRINTER_NAME,'')  ");
			scriptBuilder.AppendLine("FROM CASHIER_TERMINALS                  ");
			scriptBuilder.AppendLine("WHERE CT_CASHIER_ID = @pCashierID       ");
			try
			{
				using (DB_TRX dbTrx = new DB_TRX())
				{
					using (System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand(scriptBuilder.ToString(), dbTrx.SqlTransaction.Connection, dbTrx.SqlTransaction))
					{
						sqlCmd.Parameters.Add("@pCashierID", System.Data.SqlDbType.Int).Value = cashierID;
						result.Result.CardPrinterName = (String)sqlCmd.ExecuteScalar();
						result.Success = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
				result.Result.CardPrinterName = String.Empty;
				result.Success = false;
			}
			return result;
		}
	}
}
