/*
 * Decides whether a player must enter a PIN for a kiosk process, and remembers per account when a
 * PIN was last accepted so that later requests within the configured timeout can skip it. All
 * state is static and shared: the master flag, the per-process flags and the timeout come from
 * general parameters, and a dictionary maps account ids to their last accepted time under
 * syncLock. ValidatePin drives the flow. It asks ProcessPinRequired, then IsAccountLoggedIn, and
 * only then checks the PIN in the database, recording a success with SetAccountLoggedIn.
 * Parameters are reloaded and stale entries purged at class initialization and later at most every
 * 30 seconds, and only when IsAccountLoggedIn runs.
 */
namespace WELVOLIA.Common
{


using global::System;
using global::System.Collections.Generic;
using global::System.Diagnostics;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Models;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common;
using WELVOLIA.Common.Enums;
using Bralavia.Constants.Legacy;

public static class WCPPlayerPinRequest
  {
    /// <summary>
    /// Single lock for accountsLogged and the refresh; Monitor locks are reentrant, so
    /// InsertAccountLogged can hold it while IsAccountLoggedIn and SetAccountLoggedIn take it
    /// again.
    /// </summary>
    private static object syncLock = new object();
    /// <summary>
    /// Expression-bodied property: every read builds a new AccountsController with a fresh logger,
    /// so nothing is kept between ValidatePin calls.
    /// </summary>
    private static IAccountsController _accountsController => new AccountsController(Bralavia.Logger.Log.GetLogger());


    /// <summary>
    /// Account id mapped to the WGDB.Now time its PIN was last accepted; changed under syncLock,
    /// apart from the purge during static initialization.
    /// </summary>
    private static Dictionary<Int64, DateTime> accountsLogged = new Dictionary<Int64, DateTime>();
    /// <summary>
    /// Measures time since the last refresh; InitOrRefresh replaces it with a newly started
    /// stopwatch after each reload.
    /// </summary>
    private static Stopwatch lastRefresh = Stopwatch.StartNew();


    /// <summary>
    /// Master switch: when false, every process except the three SaveAndWin ones needs no PIN, and
    /// the timeout is forced to 0.
    /// </summary>
    private static Boolean requestPin;


    private static Boolean requestPinPlaySession;      // Not implemented yet
    private static Boolean requestPinAccountInfo;
    private static Boolean requestPinExchangePointsForCredit;
    private static Boolean requestPinTransferCredit;
    private static Boolean requestPinMovibank;
    private static Boolean requestPinTerminalReservation;
    private static Boolean requestPinFoodAndBeverage;

    /// <summary>
    /// Minutes a PIN login stays valid; it is subtracted from WGDB.Now to get the cutoff time.
    /// </summary>
    private static Int32 requestPinValidPinTimeOut;


    /// <summary>
    /// Static field initializers run in declaration order, so syncLock, accountsLogged and
    /// lastRefresh already exist here and initialized is still false, which forces the first
    /// refresh.
    /// </summary>
    private static Boolean initialized = InitOrRefresh();

    /// <summary>
    /// Initialize parameters and remove expired accounts the first time and every 30 seconds
    /// </summary>
    private static Boolean InitOrRefresh()
    {
      Boolean _refresh;

       // Example: 31000 ms after the last reload the condition is true; at 29000 ms nothing is
       // reloaded and the cached flags stay in use.
       _refresh = !initialized || lastRefresh.ElapsedMilliseconds > (30 * 1000);

      if (_refresh)
      {
        RefreshParameters();
        RemoveExpiredAccounts();

        initialized = true;
        // The stopwatch is restarted only after a reload, so the 30 second window always counts
        // from the last refresh.
        lastRefresh = Stopwatch.StartNew();
      }

      return initialized;
    } // InitOrRefresh
    /// <summary>
    /// Check if specified player is logged(ok in pin playerRquest)
    /// </summary>
    /// <param name="accountId"></param>
    /// <returns>Return bool:True(player is logged).False(player isnt logged)</returns>
    private static Boolean IsAccountLoggedIn(Int64 accountId)
    {
      // SourceProcess.None is not one of the SaveAndWin values, so this overload only checks the
      // stored timestamp.
      return IsAccountLoggedIn(accountId, RequestPin.SourceProcess.None);
    } // IsAccountLoggedIn
    /// <summary>
    /// Check if specified player is logged(ok in pin playerRquest)
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="sourceProcess"></param>
    /// <returns>Return bool:True(player is logged).False(player isnt logged)</returns>
    private static Boolean IsAccountLoggedIn(Int64 accountId, RequestPin.SourceProcess sourceProcess)
    {
      DateTime _lastLogged;
      Boolean _isLogged;
      _isLogged = false;

      // Save and win processes do not reuse a previous Pin login
      if ((sourceProcess == RequestPin.SourceProcess.RechargeSaveAndWin)
          || (sourceProcess == RequestPin.SourceProcess.CashierSaveAndWin )
          || (sourceProcess == RequestPin.SourceProcess.CashierSaveAndWinMb))
        return false;

      // The refresh runs inside the lock so the timeout and the purge cannot change under another
      // thread while this entry is checked.
      lock (syncLock)
      {
        InitOrRefresh();

        if (accountsLogged.TryGetValue(accountId, out _lastLogged))
        {
          DateTime _allowBefore;
          // Example: timeout 5 and login at 10:00; at 10:04 the cutoff is 09:59 and the login
          // counts, at 10:06 the cutoff is 10:01 and the entry is dropped. With timeout 0 the
          // cutoff is now, so no earlier login counts.
          _allowBefore = WGDB.Now.AddMinutes(-requestPinValidPinTimeOut);
          _isLogged = _lastLogged > _allowBefore;

          if (!_isLogged)
          {
            // Expired entries are also removed on lookup, not only by the periodic purge.
            accountsLogged.Remove(accountId);
          }
        }
      }

      return _isLogged;
    } // IsAccountLoggedIn
    /// <summary>
    /// Refresh parameters is always neccesary to refresh this settings because there is not preconfigured
    /// </summary>
    private static void RefreshParameters()
    {
      // Read on every refresh, so parameter changes take effect at the first IsAccountLoggedIn
      // call made more than 30 seconds after the last reload.
      requestPin = GeneralParam.GetBoolean("DisplayTouch", "RequestPin");

      requestPinPlaySession = GeneralParam.GetBoolean("DisplayTouch", "RequestPin.PlaySession");
      requestPinAccountInfo = GeneralParam.GetBoolean("DisplayTouch", "RequestPin.AccountInfo");
      requestPinExchangePointsForCredit = GeneralParam.GetBoolean("DisplayTouch", "RequestPin.ExchangePointsForCredit");
      requestPinTransferCredit = GeneralParam.GetBoolean("DisplayTouch", "RequestPin.TransferCredit");
      requestPinMovibank = GeneralParam.GetBoolean("DisplayTouch", "RequestPin.Movibank");
      requestPinTerminalReservation = GeneralParam.GetBoolean("DisplayTouch", "RequestPin.TerminalReservation");
      requestPinFoodAndBeverage = GeneralParam.GetBoolean("DisplayTouch", "RequestPin.FoodAndBeverage");

      // The timeout is read only when PIN requests are on; otherwise 0 makes every stored login
      // expire at the next check.
      requestPinValidPinTimeOut = requestPin
                                  ? GeneralParam.GetInt32("DisplayTouch", "RequestPin.ValidPinTimeOut")
                                  : 0;
    } // RefreshParameters
    /// <summary>
    /// clearing logged user 
    /// </summary>
    private static void RemoveExpiredAccounts()
    {
      List<Int64> _toRemove;
      _toRemove = new List<Int64>();
      DateTime _allowBefore;

      // An entry exactly at the cutoff survives this purge (strict less-than) but counts as
      // expired in IsAccountLoggedIn, which needs a strictly later time.
      _allowBefore = WGDB.Now.AddMinutes(-requestPinValidPinTimeOut);
      foreach (KeyValuePair<Int64, DateTime> _account in accountsLogged)
      {
        if (_account.Value < _allowBefore)
        {
          _toRemove.Add(_account.Key);
        }
      }

      // Keys are collected first and removed here so the dictionary is not changed while the first
      // loop enumerates it.
      foreach (Int64 _account in _toRemove)
      {
        accountsLogged.Remove(_account);
      }
    } // RemoveExpiredAccounts


    /// <summary>
    /// Marks an account as PIN-verified from outside ValidatePin; IsAccountLoggedIn is called only
    /// for its refresh and for dropping an expired entry, its result is ignored, and
    /// SetAccountLoggedIn then stamps the current time.
    /// </summary>
    public static void InsertAccountLogged(Int64 accountId)
    {
      lock (syncLock)
      {
        IsAccountLoggedIn(accountId);
        SetAccountLoggedIn(accountId);
      }
    } // InsertAccountLogged
    /// <summary>
    /// remove player from logged list
    /// </summary>
    /// <param name="accountId"></param>
    public static void RemoveAccountLogged(Int64 accountId)
    {
      lock (syncLock)
      {
        // Removing an id that is not present does nothing, so this can be called for accounts that
        // never logged in.
        accountsLogged.Remove(accountId);
      }
    } // RemoveAccountLogged

    private static void SetAccountLoggedIn(Int64 accountId)
    {
      lock (syncLock)
      {
        // An existing entry is overwritten with the new time, so each accepted PIN restarts the
        // timeout window.
        if (accountsLogged.ContainsKey(accountId))
        {
          accountsLogged[accountId] = WGDB.Now;

          return;
        }
        accountsLogged.Add(accountId, WGDB.Now);
      }
    } // SetAccountLoggedIn

    /// <summary>
    /// Uses the cached flags as of the last InitOrRefresh without reloading them. A listed process
    /// needs both the master flag and its own flag; e.g. TransferCredit with RequestPin true and
    /// RequestPin.TransferCredit false needs no PIN.
    /// </summary>
    private static Boolean ProcessPinRequired(WELVOLIA.Common.Enums.RequestPin.SourceProcess sourceProcess)
    {
      switch (sourceProcess)
      {
        case RequestPin.SourceProcess.AccountInfo:
          return requestPin && requestPinAccountInfo;

        case RequestPin.SourceProcess.ExchangePointsForCredit:
          return requestPin && requestPinExchangePointsForCredit;

        case RequestPin.SourceProcess.TransferCredit:
          return requestPin && requestPinTransferCredit;

        case RequestPin.SourceProcess.movimientobanco:
          return requestPin && requestPinMovibank;

        case RequestPin.SourceProcess.terminalreservation:
          return requestPin && requestPinTerminalReservation;

        case RequestPin.SourceProcess.serviciofd_r:
          return requestPin && requestPinFoodAndBeverage;

        // These three demand a PIN even when the master flag is off.
        case RequestPin.SourceProcess.RechargeSaveAndWin:
        case RequestPin.SourceProcess.CashierSaveAndWin:
        case RequestPin.SourceProcess.CashierSaveAndWinMb:

          return true;                                      // Always request Pin for SaveAndWin

        // Any process without its own case depends only on the master flag.
        default:
          return requestPin;
      }      
    } // ProcessPinRequired
    /// <summary>
    /// pin check.
    /// </summary>
    /// <param name="sourceProcess"></param>
    /// <param name="accountId"></param>
    /// <param name="pin"></param>
    /// <param name="responseCode"></param>
    /// <param name="responseMessage"></param>
    public static Boolean ValidatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess sourceProcess, Int64 accountId, String pin, out WCP_ResponseCodes responseCode, out string responseMessage)
    {
      String _message;


      // Show the source process
      _message = String.Format("ValidatePin (Account:{0}, Func:{1})", accountId, sourceProcess);

      responseCode = WCP_ResponseCodes.WCP_RC_ERROR;
      responseMessage = "Not checked.";

      try
      {
        // Function Check
        if (!ProcessPinRequired(sourceProcess))
        {
          // Success paths return before the Log.Message at the end, so only failures are logged.
          responseCode = WCP_ResponseCodes.WCP_RC_OK;
          responseMessage = _message + ", OK: Pin not required.";

          return true;
        }

        // A PIN accepted earlier within the timeout is enough, so pin may be empty here;
        // SaveAndWin processes never pass this check.
        if (IsAccountLoggedIn(accountId, sourceProcess))
        {
          responseCode = WCP_ResponseCodes.WCP_RC_OK;
          responseMessage = _message + ", OK: Already logged in.";

          return true;
        }

        // Returns before the final logging, and this message carries no account or process prefix,
        // unlike the other failures.
        if (String.IsNullOrEmpty(pin))
        {
          responseCode = WCP_ResponseCodes.WCP_RC_PLAYER_REQUESTED_PIN;
          responseMessage = "Pin is null or empty.";

          return false;
        } // Check Pin

        PinCheckStatus _pin_status;

        using(DB_TRX _db_trx = new DB_TRX())
        {
          Bralavia.Domain.BusinessLayer.Dtos.ResponseDto<PinCheckStatus> _pin_response;

          // The status comes from the accounts business logic inside its own DB_TRX; a response
          // with Success false becomes PinCheckStatus.ERROR and ends in the default branch.
          _pin_response = _accountsController.AccountsBusinessLogic.CheckAccountPin(accountId, pin,true,false, _db_trx.SqlTransaction);
          _pin_status = _pin_response.Success ? _pin_response.DataOut : PinCheckStatus.ERROR;
        }

        switch (_pin_status)
        {
          case PinCheckStatus.OK:
            // Only this status records the login, which opens the timeout window for later calls.
            SetAccountLoggedIn(accountId);
            responseCode = WCP_ResponseCodes.WCP_RC_OK;
            responseMessage = _message + ", OK: Pin checked.";

            return true;

          case PinCheckStatus.WRONG_PIN:
            responseCode = WCP_ResponseCodes.WCP_RC_WRONG_PIN;
            responseMessage = "Wrong PIN";

            break;

          case PinCheckStatus.BLOCKED:
            responseCode = WCP_ResponseCodes.WCP_RC_ACCOUNT_BLOCKED;
            responseMessage = "Account Blocked";

            break;

          case PinCheckStatus.EMPTY:
            responseCode = WCP_ResponseCodes.WCP_RC_ACCOUNT_NO_PIN;
            responseMessage = "Account no PIN";

            break;

          case PinCheckStatus.INVALID_FORMAT:
            responseCode = WCP_ResponseCodes.WCP_RC_INVALID_FORMAT_PIN;
            responseMessage = "Invalid format PIN";

            break;

          // Covers ERROR, including a failed business-logic response, and any status not listed
          // above.
          default:
            responseCode = WCP_ResponseCodes.WCP_RC_ERROR;
            responseMessage = "Error validating PIN";

            break;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        responseCode = WCP_ResponseCodes.WCP_RC_ERROR;
        responseMessage = "Exception occurred.";
      }

      // Show the source process
      responseMessage = _message + String.Format(", Code: {0}, {1}", responseCode, responseMessage);
      Log.Message(responseMessage);
      return false;
    } // ValidatePin
  }
}
