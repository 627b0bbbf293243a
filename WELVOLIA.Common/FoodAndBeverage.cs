/*
 * Sends an account's order update for a terminal and play session to a food and beverage web API
 * as a PUT request. ChangeTerminaLocationByAccount reads general parameters, the account and the
 * terminal within one database transaction, then builds the URL parameters and sends the request
 * while that transaction is still open.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class FoodAndBeverage
  {
    private const string PATH_API_OPERATION = "/v1/foodAndBeverage/Order/Account/{0}";
    private const string API_OPERATION_TRANSFER = "Transfer";
    private const string API_OPERATION_PARAMETER_ACCOUNT_ID = "AccountId";
    private const string API_OPERATION_PARAMETER_TERMINAL_ID = "TerminalId";
    private const string API_OPERATION_PARAMETER_PLAYSESSION_ID = "PlaySessionId";
    private const string API_OPERATION_PARAMETER_TERMINAL_LOCATION = "TerminalLocation";

    private const string GP_FOODANDBEVERAGE_GROUP = "FoodAndBeverage";
    private const string GP_FOODANDBEVERAGE_ENABLED = "Enabled";
    private const string GP_FOODANDBEVERAGE_SCHEDULE_FROM = "Schedule.From";
    private const string GP_FOODANDBEVERAGE_SCHEDULE_TO = "Schedule.To";
    private const string GP_FOODANDBEVERAGE_SCHEDULE_SECONDTIMEENABLED = "Schedule.SecondTimeEnabled";
    private const string GP_FOODANDBEVERAGE_SCHEDULE_SECONDFROM = "Schedule.SecondFrom";
    private const string GP_FOODANDBEVERAGE_SCHEDULE_SECONDTO = "Schedule.Schedule.SecondTo";
    private const string GP_FOODANDBEVERAGE_SCHEDULE_WEEK = "Schedule.Week";

    /// <summary>
    /// Returns true, meaning nothing had to be sent, when the feature parameter is not "1", the
    /// account does not exist, or the terminal information cannot be loaded. Otherwise it returns
    /// the API response's Success, or false when an exception occurred before a response was
    /// received.
    /// </summary>
    public static Boolean ChangeTerminaLocationByAccount(Int64 AccountId, Int32 TerminalId, Int64 PlaySessionId, String OperationApi)
    {
      ApiRestClientResponse _api_response = null;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          Boolean _shift_began;
          Boolean _anonymous;

          if (!WELVOLIA.CommonA.Misc.ReadGeneralParams(GP_FOODANDBEVERAGE_GROUP, GP_FOODANDBEVERAGE_ENABLED, _db_trx.SqlTransaction).Equals("1")
            || !Accounts.ExistsAccount(AccountId, out _anonymous, _db_trx.SqlTransaction, true, true))
          {
            return true;
          }

          // An empty or missing WebApi.FixedIP value falls back to a local server address.
          string webApiServer = WELVOLIA.CommonA.Misc.ReadGeneralParams(GP_FOODANDBEVERAGE_GROUP, "WebApi.FixedIP", _db_trx.SqlTransaction);
          if (String.IsNullOrEmpty(webApiServer))
            webApiServer = "http://localhost:8900";


          Terminal.TerminalInfo _terminal_info;
          // TITO mode loads the terminal together with its parameters. In either mode, the
          // loader's boolean result decides whether the request is sent.
          if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
          {
            _shift_began = Terminal.Trx_LoadTerminalInfoWithParams(TerminalId, out _terminal_info, _db_trx.SqlTransaction);
          }
          else
          {
            _shift_began = Terminal.Trx_GetTerminalInfo(TerminalId, out _terminal_info, _db_trx.SqlTransaction);
          }

          if (_shift_began)
          {
            ApiRestClient _apirest = new ApiRestClient(webApiServer);
            Dictionary<string, string> _urlParameters = new Dictionary<string, string>();
            _urlParameters.Add(API_OPERATION_PARAMETER_ACCOUNT_ID, AccountId.ToString());

            // Only the Transfer operation adds the play session, terminal and location; any other
            // operation sends just the account id.
            if (OperationApi == API_OPERATION_TRANSFER)
            {              
              _urlParameters.Add(API_OPERATION_PARAMETER_PLAYSESSION_ID, PlaySessionId.ToString());
              _urlParameters.Add(API_OPERATION_PARAMETER_TERMINAL_ID, TerminalId.ToString());
              _urlParameters.Add(API_OPERATION_PARAMETER_TERMINAL_LOCATION, WELVOLIA.CommonA.Misc.TerminalLocationString(_terminal_info.AreaName, _terminal_info.BankName, _terminal_info.Position));
            }
            // The operation name goes to Send together with the path template, which holds a {0}
            // placeholder.
            _api_response = _apirest.Send(_urlParameters, ApiRestClientHttpMethod.PUT, PATH_API_OPERATION, OperationApi);
          }
          else
            return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      if (_api_response != null)
        return _api_response.Success;
      else
        return false;
    }

  }
}
