/*
 * Fills a cashier session statistics structure for one session, a list of sessions, or a time
 * interval. ReadCashierSessionData first settles which currency the floor reports in and stores it
 * in the static fields m_floor_dual_currency and m_floor_dual_currency_enabled. It then loads
 * split and prize-tax settings and runs a grouped movements stored procedure, whose rows are
 * filtered and handed to the report code that fills the structure. On a non-center site it next
 * runs two ad-hoc SQL queries, one for external kiosk totals and one for withdrawal-card prize
 * payments, and ends with RecalculateDropForGamingTables for chip, drop and gaming-table figures.
 * BuildVenueInClause turns a comma-separated venue list into bound parameters for those ad-hoc
 * queries, and CashierSessionData is passed by ref so later sections add to or overwrite what
 * earlier ones filled.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.Enums;
using WELVOLIA.Common.PinPad;
using WELVOLIA.Common.ExtentionMethods;
using System.Collections.Generic;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.Structs;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// ReadType picks how sessions are selected. CurrentSession uses CurrentSessionId,
    /// MultipleSessionInList passes SessionsQuery as the session id parameter, and the three
    /// time-interval filters use DateFrom and DateTo, where DateTime.MinValue and DateTime.MaxValue
    /// mean an open end. CurrentSessionId also switches the kiosk and withdrawal queries: a nonzero
    /// id filters by that session, and zero filters by gaming day. filteredVenue is a
    /// comma-separated venue list, and reportCageType is compared to the names of
    /// ReportCageTypeEnum members.
    /// </summary>
    private static void ReadCashierSessionData(SqlTransaction SQLTransaction,
                                               CashierMovementsFilter ReadType,
                                               Int64 CurrentSessionId,
                                               String SessionsQuery,
                                               DateTime DateFrom,
                                               DateTime DateTo,
                                               String SiteId,
                                               Boolean HideChipsAndCurrenciesConcepts,
                                               String IsoCode,
                                               DataTable CurrenciesTable,
                                               ref TYPE_CASHIER_SESSION_STATS CashierSessionData,
                                               String FloorDualCurrencyIsoCode,
                                               string filteredVenue = "",
                                               string reportCageType = "")
    {
      // Times the whole read. The meter is disposed only when this using block ends, after every
      // section below, including the gaming-table recalculation.
      using (PerformanceLog.PerformanceMeter l_read_cashier_session_data = new PerformanceLog.PerformanceMeter("readCashierSessionData", false, true))
      {
        DataTable _dt;
        string _where;
        Decimal _num;
        bool _multisite_center;
        Currency _input_chips;
        Currency _output_chips;
        Currency _total_drop;

        // These start empty so that the gaming-table lists stored at the end are empty rather than
        // null on a multisite center, where the recalculation is skipped.
        List<string> _gt_currencies_enabled= new List<string>();
        List<TYPE_CASHIER_SESSION_GT_STATS> _gt_stats = new List<TYPE_CASHIER_SESSION_GT_STATS>() ;
        _where = String.Empty;
        // This flag switches the whole method. A center uses a different stored procedure and
        // filters by site instead of session, and it skips the pinpad, kiosk, withdrawal-card and
        // gaming-table sections.
        _multisite_center = WELVOLIA.CommonA.Misc.IsCenter();

        // A center stores these zero start values into CashierSessionData at the end, because only
        // non-center sites overwrite them.
        _input_chips = (Currency)0;
        _output_chips = (Currency)0;
        _total_drop = (Currency)0;

        // On a non-center site with either dual-currency check on and no code from the caller, the
        // cashier's current code is used, taken from the session info when the static current code
        // is null, and dual currency is marked on.
        if (!_multisite_center && (CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT()) && string.IsNullOrEmpty(FloorDualCurrencyIsoCode))
        {
          FloorDualCurrencyIsoCode = CommonCashierInformation.CurrentIsoCode == null ? CommonCashierInformation.CashierSessionInfo().CurrentIsoCode : CommonCashierInformation.CurrentIsoCode;
          m_floor_dual_currency_enabled = true;
        }

        else if (!String.IsNullOrEmpty(FloorDualCurrencyIsoCode) && Bralavia.Database.WGDB.GetApplicationName.Equals("BralaviaGUI", StringComparison.OrdinalIgnoreCase))
        {
          // A code passed in by the caller turns dual currency on only when the running
          // application's name matches the name checked above, compared case-insensitively.
          m_floor_dual_currency_enabled = true;
        }
        else
        {
          // Otherwise dual currency is not switched on here, and an empty code becomes the
          // national currency, so the row filter below always has a code to compare with. Nothing
          // in this method sets m_floor_dual_currency_enabled back to false.
          FloorDualCurrencyIsoCode = String.IsNullOrEmpty(FloorDualCurrencyIsoCode) ? CurrencyExchange.GetNationalCurrency() : FloorDualCurrencyIsoCode;
        }

        // The report fill call further down receives this value as its currency.
        m_floor_dual_currency = FloorDualCurrencyIsoCode;

        // Split company names and tax settings are copied only when the read succeeds. On failure,
        // the split fields keep whatever the caller's structure already held.
        ISplitController _split_controller = new SplitController(Bralavia.Logger.Log.GetLogger());
        ResponseDto<TypeSplitsDto> response = _split_controller.SplitBusinessLogic.ReadSplitParameters();
        if (response.Success)
        {
          TypeSplitsDto split_parameters = response.DataOut;
          CashierSessionData.split_a_company_name = split_parameters.CompanyA.CompanyName;
          CashierSessionData.split_a_name = split_parameters.CompanyA.Name;
          CashierSessionData.split_a_tax_name = split_parameters.CompanyA.TaxName;
          CashierSessionData.split_a_tax_pct = split_parameters.CompanyA.TaxPct;
          CashierSessionData.split_enabled_b = split_parameters.EnabledB;
          CashierSessionData.split_b_company_name = split_parameters.CompanyB.CompanyName;
          CashierSessionData.split_b_name = split_parameters.CompanyB.Name;
          CashierSessionData.split_b_tax_name = split_parameters.CompanyB.TaxName;
          CashierSessionData.split_b_tax_pct = split_parameters.CompanyB.TaxPct;
        }

        CashierSessionData.cash_in_tax_pct = GeneralParam.GetDecimal("Cashier", "CashInTax.Pct");

        CashierSessionData.prize_taxes_1_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.1.Name", SQLTransaction);
        CashierSessionData.prize_taxes_2_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.2.Name", SQLTransaction);
        CashierSessionData.prize_taxes_3_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.3.Name", SQLTransaction);

        // _where serves as a scratch string for each percentage setting. An empty setting leaves
        // the field unchanged. A value that fails to parse stores 0, because Decimal.TryParse sets
        // its out value to zero on failure.
        _where = WELVOLIA.CommonA.Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.1.Pct", SQLTransaction);
        if (!String.IsNullOrEmpty(_where))
        {
          Decimal.TryParse(Format.DBNumberToLocalNumber(_where), out _num);
          CashierSessionData.report_prize_tax_1_pct = _num;
        }

        _where = WELVOLIA.CommonA.Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.2.Pct", SQLTransaction);
        if (!String.IsNullOrEmpty(_where))
        {
          Decimal.TryParse(Format.DBNumberToLocalNumber(_where), out _num);
          CashierSessionData.report_prize_tax_2_pct = _num;
        }

        _where = WELVOLIA.CommonA.Misc.ReadGeneralParams("Cashier", "Tax.OnPrize.3.Pct", SQLTransaction);
        if (!String.IsNullOrEmpty(_where))
        {
          Decimal.TryParse(Format.DBNumberToLocalNumber(_where), out _num);
          CashierSessionData.report_prize_tax_3_pct = _num;
        }

        // The grouped read is a stored procedure, and which parameters it receives depends on
        // ReadType and on whether this is a center. A ReadType outside the listed cases adds no
        // selection parameters at all.
        using (SqlCommand _sql_sel = new SqlCommand(String.Empty, SQLTransaction.Connection, SQLTransaction))
        {
          _sql_sel.CommandTimeout = 60;
          switch (ReadType)
          {
            case CashierMovementsFilter.CurrentSession:
              // The single session id is sent as text, in the same NVarChar parameter that carries
              // a session list for MultipleSessionInList. Both date parameters are null.
              _sql_sel.Parameters.Add("@pCashierSessionId", SqlDbType.NVarChar).Value = CurrentSessionId.ToString();
              _sql_sel.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DBNull.Value;
              _sql_sel.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DBNull.Value;
              break;

            case CashierMovementsFilter.MultipleSessionInList:
              _sql_sel.Parameters.Add("@pCashierSessionId", SqlDbType.NVarChar).Value = SessionsQuery;
              _sql_sel.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DBNull.Value;
              _sql_sel.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DBNull.Value;
              break;

            case CashierMovementsFilter.TimeInterval:
            case CashierMovementsFilter.TimeIntervalGroupByOther:
            case CashierMovementsFilter.TimeIntervalGroupByOtherAndVendor:

              // On a site, the two grouped-by variants pass SessionsQuery, or the current session
              // id when SessionsQuery is empty, while plain TimeInterval sends a null session id.
              // A center sends @pSiteId instead, which is null when SiteId is empty.
              if (_multisite_center == false)
              {
                if (ReadType == CashierMovementsFilter.TimeIntervalGroupByOtherAndVendor || ReadType == CashierMovementsFilter.TimeIntervalGroupByOther)
                {
                  if (String.IsNullOrEmpty(SessionsQuery))
                  {
                    _sql_sel.Parameters.Add("@pCashierSessionId", SqlDbType.NVarChar).Value = CurrentSessionId.ToString();
                  }
                  else
                  {
                    _sql_sel.Parameters.Add("@pCashierSessionId", SqlDbType.NVarChar).Value = SessionsQuery;
                  }
                }
                else
                {
                  _sql_sel.Parameters.Add("@pCashierSessionId", SqlDbType.NVarChar).Value = DBNull.Value;
                }
              }
              else
              {
                if (SiteId == "")
                {
                  _sql_sel.Parameters.Add("@pSiteId", SqlDbType.NVarChar).Value = DBNull.Value;
                }
                else
                {
                  _sql_sel.Parameters.Add("@pSiteId", SqlDbType.NVarChar).Value = SiteId;
                }
              }

              // Each cage-type flag is added only when reportCageType equals that enum member's
              // name. For any other value, neither bit parameter is sent.
              if (!string.IsNullOrEmpty(reportCageType) && reportCageType == CommonDefinitions.ReportCageTypeEnum.GAMING_TABLES_CAGE.ToString())
              {
                _sql_sel.Parameters.Add("@pIsGamingTable", SqlDbType.Bit).Value = true;
              }

              if (!string.IsNullOrEmpty(reportCageType) && reportCageType == CommonDefinitions.ReportCageTypeEnum.EGM_CAGE.ToString())
              {
                _sql_sel.Parameters.Add("@pIsEGM", SqlDbType.Bit).Value = true;
              }

              // TimeIntervalGroupByOtherAndVendor always sends null for both dates, and the other
              // interval types send null for an open end. Example: DateFrom = DateTime.MinValue
              // with a real DateTo gives a null @pDateFrom and @pDateTo set to that date.
              if (ReadType != CashierMovementsFilter.TimeIntervalGroupByOtherAndVendor && DateFrom != DateTime.MinValue)
              {
                _sql_sel.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
              }
              else
              {
                _sql_sel.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DBNull.Value;
              }
              if (ReadType != CashierMovementsFilter.TimeIntervalGroupByOtherAndVendor && DateTo != DateTime.MaxValue)
              {        
                _sql_sel.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;
              }
              else
              {
                _sql_sel.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DBNull.Value;
              }

              // The procedure gets the venue list as one comma-separated string, unlike the ad-hoc
              // queries below, which bind each venue separately.
              if (!string.IsNullOrEmpty(filteredVenue))
              {
                _sql_sel.Parameters.Add("@pVenueIdList", SqlDbType.NVarChar).Value = filteredVenue;
              }
              // Liabilities are read at both ends of the interval, into liabilities_from and
              // liabilities_to, except for the gaming-tables cage report. Session-based ReadTypes
              // never read them.
              if (string.IsNullOrEmpty(reportCageType) || reportCageType != CommonDefinitions.ReportCageTypeEnum.GAMING_TABLES_CAGE.ToString())
              {
                ReadLiabilityData(SiteId, DateFrom, ref CashierSessionData.liabilities_from, CurrenciesTable, HideChipsAndCurrenciesConcepts, FloorDualCurrencyIsoCode, SQLTransaction);
                ReadLiabilityData(SiteId, DateTo, ref CashierSessionData.liabilities_to, CurrenciesTable, HideChipsAndCurrenciesConcepts, FloorDualCurrencyIsoCode, SQLTransaction);
              }
              break;
          }

          // The selected floor currency is sent only from a non-center site that has either
          // dual-currency check on.
          if (!_multisite_center)
          {
            if (CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT())
            {
              _sql_sel.Parameters.Add("@pDualCurrencySelected", SqlDbType.NVarChar).Value = FloorDualCurrencyIsoCode;
            }
          }

          if (!_multisite_center)
          {
            _sql_sel.CommandText = "CashierMovementsGrouped_Read";
          }
          else
          {
            _sql_sel.CommandText = "MultiSite_CashierMovementsGroupedByHour";
          }

          // The timeout that applies to the procedure is 900 seconds. It replaces the 60 seconds
          // set when the command was created.
          _sql_sel.CommandType = CommandType.StoredProcedure;
          _sql_sel.CommandTimeout = 900;
          _sql_sel.Connection = SQLTransaction.Connection;
          _sql_sel.Transaction = SQLTransaction;

          // The procedure's rows land in this single table, and all later filtering works on it.
          _dt = new DataTable("CASHIER_MOVEMENTS_GROUPED");
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_sel))
          {
            _sql_da.Fill(_dt);
          }
        }

        // Hide Chips & Currencies concepts
        if (HideChipsAndCurrenciesConcepts)
        {
          // When chips and currencies concepts are hidden, these five amount columns are passed
          // with CurrenciesTable to ApplyExchangeRatesToDtatable, and its output table replaces
          // _dt.
          ArrayList _columns = new ArrayList();
          _columns.Add("CM_SUB_AMOUNT");
          _columns.Add("CM_ADD_AMOUNT");
          _columns.Add("CM_AUX_AMOUNT");
          _columns.Add("CM_INITIAL_BALANCE");
          _columns.Add("CM_FINAL_BALANCE");

          ApplyExchangeRatesToDtatable(_dt, CurrenciesTable, _columns, out _dt);
        }

        // Row filter for the report. When the floor currency differs from the national one, the
        // two dealer-copy chip movement types are left out; otherwise only CHIPS_CHANGE is left
        // out.
        if (!String.IsNullOrEmpty(FloorDualCurrencyIsoCode) && FloorDualCurrencyIsoCode != CurrencyExchange.GetNationalCurrency())
        {
          _where = "CM_TYPE NOT IN (" + (int)CASHIER_MOVEMENT.CHIPS_SALE_DEALER_COPY + ", " + (int)CASHIER_MOVEMENT.CHIPS_PURCHASE_DEALER_COPY + ")";
        }
        else
        {
          _where = "CM_TYPE NOT IN (" + (int)CASHIER_MOVEMENT.CHIPS_CHANGE + ")";
        }
        // With dual currency on, rows are further limited to the selected currency code, which is
        // placed between quotes in the DataTable.Select expression.
        if (m_floor_dual_currency_enabled)
        {
          _where += " AND CM_CURRENCY_ISO_CODE = '" + FloorDualCurrencyIsoCode + "'";
        }

        // An empty result skips the pinpad check and the report fill, so the movement figures stay
        // as they came in. The sections after this one still run.
        if (_dt.Rows.Count > 0)
        {
          if (!_multisite_center)
          {
            // Pinpad activity is looked up by session id or session list, and only on a site.
            CashierSessionData.m_cashier_session_has_pinpad_operations = PinPadTransactions.GetCashierSessionHasPinPadOperation(CurrentSessionId, SessionsQuery, SQLTransaction, filteredVenue);
          }

          // Fills CashierSessionData from the filtered rows. The withdrawal-card query further
          // down adds to the prize_payment_total set here, so this call must stay before that
          // query.
          CSReports.CashierSessionsReports.FillCashierSessionDataFromDt(_dt.Select(_where), ref CashierSessionData, m_floor_dual_currency);
        }

        // The card withdrawal summary runs on center and site alike. At this point DateFrom still
        // holds the caller's value.
        if (WELVOLIA.CommonA.Misc.IsBankCardCloseCashEnabled())
        {
          Withdrawal.GetPinpanMovementsSummaryCashDesk(CurrentSessionId, DateFrom, DateTo, ref CashierSessionData);
        }

        if (!_multisite_center)
        {
          // External kiosk total: sums the amounts of external-kiosk account operations that a
          // countr transaction links to a cashier session, and filters on that linked session.
          using (SqlCommand _sql_cmd_00 = ((SqlCommand)SQLTransaction.CreateIDbCommand("")))
          {
            _sql_cmd_00.CommandTimeout = 60;
            _sql_cmd_00.CommandType = CommandType.Text;
            string _where_00 = string.Empty;

            // A nonzero CurrentSessionId filters by the linked session. The currency condition
            // here follows CashierInfo.IsFloorDualCurrencyEnabled, while the gaming-day branch
            // follows m_floor_dual_currency_enabled.
            if (CurrentSessionId != 0)
            {
              _where_00 = "Select isnull(sum(ao.ao_amount),0) from ACCOUNT_OPERATIONS ao ";
              _where_00 += "inner join countr_transaction ct on ao.ao_operation_id = ct.crt_operation_id ";
              _where_00 += "and ao.ao_cashier_session_id = ct.crt_cashier_session_id ";
              _where_00 += "inner join cashier_sessions cs on cs.cs_session_id = ct.crt_linked_cashier_session_id ";

              if (CashierInfo.IsFloorDualCurrencyEnabled())
              {
                _where_00 += " and cs.cs_current_iso_code = @pIsoCode ";
                _sql_cmd_00.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = FloorDualCurrencyIsoCode;
              }

              _where_00 += @" where ao.ao_code = " + (int)OperationCode.EXTERNAL_KIOSK_MOVEMENT;
              _where_00 += @" and cs.cs_session_id = @pCashierSessionId";

              if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && !string.IsNullOrEmpty(filteredVenue))
              {
                // The venue filter applies only in gaming hall mode, and each venue becomes its
                // own bound parameter.
                _where_00 += @" and ao.ao_venue_id IN (" + BuildVenueInClause(_sql_cmd_00, filteredVenue) + ")";
              }

              _sql_cmd_00.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CurrentSessionId;
            }
            else
            {
              // A zero session id filters by gaming day in the half-open range from DateFrom up to
              // but not including DateTo. A year below 1000, as in DateTime.MinValue, becomes
              // 1900-01-01, since SQL Server datetime holds no year before 1753. The new DateFrom
              // carries into every later section.
              if (DateFrom.Year < 1000)
              {
                DateFrom = DateTime.Parse("1900/01/01 00:00");
              }

              _where_00 = "Select isnull(sum(ao.ao_amount),0) from ACCOUNT_OPERATIONS ao ";
              _where_00 += "inner join countr_transaction ct on ao.ao_operation_id = ct.crt_operation_id ";
              _where_00 += "and ao.ao_cashier_session_id = ct.crt_cashier_session_id ";
              _where_00 += "inner join cashier_sessions cs on cs.cs_session_id = ct.crt_linked_cashier_session_id ";

              if (m_floor_dual_currency_enabled)
              {
                _where_00 += " and cs.cs_current_iso_code = @pIsoCode ";
                _sql_cmd_00.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = FloorDualCurrencyIsoCode;
              }

              _where_00 += @" where ao.ao_code = " + (int)OperationCode.EXTERNAL_KIOSK_MOVEMENT;
              _where_00 += @" and cs.CS_GAMING_DAY >= @datefrom And cs.CS_GAMING_DAY < @dateto";

              if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && !string.IsNullOrEmpty(filteredVenue))
              {
                _where_00 += @" and ao.ao_venue_id IN (" + BuildVenueInClause(_sql_cmd_00, filteredVenue) + ")";
              }

              _sql_cmd_00.Parameters.Add("@datefrom", SqlDbType.DateTime).Value = DateFrom;
              _sql_cmd_00.Parameters.Add("@dateto", SqlDbType.DateTime).Value = DateTo;
            }

            _sql_cmd_00.CommandText = _where_00;
            _sql_cmd_00.CommandTimeout = 60;
            _sql_cmd_00.Connection = SQLTransaction.Connection;
            _sql_cmd_00.Transaction = SQLTransaction;

            // The query returns one aggregate wrapped in isnull. A DBNull value prints as an empty
            // string and is stored as 0, and so is a missing row.
            using (SqlDataReader _odr = _sql_cmd_00.ExecuteReader())
            {
              if (_odr.HasRows)
              {
                _odr.Read();
                if (_odr[0].ToString() != string.Empty)
                {
                  CashierSessionData.external_kiosk_total = (Decimal)_odr[0];
                }
                else
                {
                  CashierSessionData.external_kiosk_total = 0;
                }
              }
              else
              {
                CashierSessionData.external_kiosk_total = 0;
              }

              _odr.Close();
            }
          }
        }

        if (!_multisite_center)
        {
          // Withdrawal-card prize payments: sums the sub amount of cash-out, devolution and
          // cancellation movements. When another movement of the same operation has type 2, its
          // sub amount is added as well.
          using (SqlCommand _sql_cmd_02 = ((SqlCommand)SQLTransaction.CreateIDbCommand("")))
          {
            _sql_cmd_02.CommandTimeout = 60;
            _sql_cmd_02.CommandType = CommandType.Text;
            string _where_02 = string.Empty;

            if (CurrentSessionId != 0)
            {
              _where_02 += " select isnull(sum(am.am_sub_amount + case when amo.am_type = 2 then amo.am_sub_amount else 0 end),0)am_sub_amount ";
              _where_02 += " from account_movements am ";
              // The self join pairs each movement with every other movement of the same operation.
              // A movement with no partner gets null columns on the amo side.
              _where_02 += " left join account_movements amo on am.am_operation_id = amo.am_operation_id and am.am_movement_id<> amo.am_movement_id ";          
              _where_02 += " inner join account_operations ao on am.am_operation_id = ao.ao_operation_id ";
              _where_02 += " inner join cashier_sessions cs on cs.cs_session_id = ao.ao_cashier_session_id ";

              if (CashierInfo.IsFloorDualCurrencyEnabled())
              {
                _where_02 += " and cs.cs_current_iso_code = @pIsoCode ";
                _sql_cmd_02.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = FloorDualCurrencyIsoCode;
              }
              _where_02 += " where am.am_type in (@pCashOut, @pDevolution, @pCancellation) ";

              // The cage type limits operations to the fixed operation codes 13 to 16, or excludes
              // exactly those codes.
              if (!string.IsNullOrEmpty(reportCageType) && reportCageType == CommonDefinitions.ReportCageTypeEnum.GAMING_TABLES_CAGE.ToString())
              {
                _where_02 += " and ao.ao_code IN (13,14,15,16) ";
              }

              if (!string.IsNullOrEmpty(reportCageType) && reportCageType == CommonDefinitions.ReportCageTypeEnum.EGM_CAGE.ToString())
              {
                _where_02 += " and ao.ao_code NOT IN (13,14,15,16) ";
              }
              
              // A cash-out counts only when its operation has no other movement. The other two
              // types count when they have no partner or when the partner's type is outside the
              // excluded list.
              _where_02 += @" and( ";
              _where_02 += " 		(am.am_type = @pCashOut and amo.am_type is null) ";
              _where_02 += " 		or ";
              _where_02 += " 		(am.am_type <> @pCashOut and (amo.am_type is null or amo.am_type not in (@pTaxOnPrize1, @pTaxOnPrize2, @pManualHandpay, @pDecimalRounding, @pTITO_TicketCashierPaidCashable, @pTITO_TicketCashierPrintedPromoNotRedeemable, @pTITO_TicketCashierPaidHandpay, @pTITO_TicketCashierPaidJackpot, @pTITO_TicketCashierPaidPromoRedeemable, @pTITO_TicketCashierExpiredPaidCashable, @pTITO_TicketCashierExpiredPaidPromoRedeemable, @pTITO_TicketCashierExpiredPaidJackpot, @pTITO_TicketCashierExpiredPaidHandpay, @pChipsPurchaseTotal))) ";
              _where_02 += " 	) ";
              _where_02 += @" and ao_cashier_session_id = @pCashierSessionId ";
              _sql_cmd_02.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CurrentSessionId;
              _sql_cmd_02.Parameters.Add("@pCashOut", SqlDbType.BigInt).Value = MovementType.CashOut;
              _sql_cmd_02.Parameters.Add("@pDevolution", SqlDbType.BigInt).Value = MovementType.Devolution;
              _sql_cmd_02.Parameters.Add("@pTaxOnPrize1", SqlDbType.BigInt).Value = MovementType.TaxOnPrize1;
              _sql_cmd_02.Parameters.Add("@pTaxOnPrize2", SqlDbType.BigInt).Value = MovementType.TaxOnPrize2;
              _sql_cmd_02.Parameters.Add("@pManualHandpay", SqlDbType.BigInt).Value = MovementType.ManualHandpay;
              _sql_cmd_02.Parameters.Add("@pDecimalRounding", SqlDbType.BigInt).Value = MovementType.ManualDecimalRounding;
              _sql_cmd_02.Parameters.Add("@pCancellation", SqlDbType.BigInt).Value = MovementType.Cancellation;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidCashable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidCashable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPrintedPromoNotRedeemable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPrintedPromoNotRedeemable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidHandpay", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidHandpay;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidJackpot", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidJackpot;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidPromoRedeemable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidPromoRedeemable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidCashable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidCashable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidPromoRedeemable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidPromoRedeemable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidJackpot", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidJackpot;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidHandpay", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidHandpay;
              _sql_cmd_02.Parameters.Add("@pChipsPurchaseTotal", SqlDbType.BigInt).Value = MovementType.CHIPS_PURCHASE_TOTAL;
            }
            else
            {
              // Uses the same gaming-day range and year adjustment as the kiosk query above, with
              // the same parameter set except that the session id is replaced by the two dates.
              if (DateFrom.Year < 1000)
              {
                DateFrom = DateTime.Parse("1900/01/01 00:00");
              }

              _where_02 += " select isnull(sum(am.am_sub_amount + case when amo.am_type = 2 then amo.am_sub_amount else 0 end),0)am_sub_amount ";
              _where_02 += " from account_movements am ";
              _where_02 += " left join account_movements amo on am.am_operation_id = amo.am_operation_id and am.am_movement_id<> amo.am_movement_id ";
              _where_02 += " inner join account_operations ao on am.am_operation_id = ao.ao_operation_id ";
              _where_02 += " inner join cashier_sessions cs on cs.cs_session_id = ao.ao_cashier_session_id ";

              if (m_floor_dual_currency_enabled)
              {
                _where_02 += " and cs.cs_current_iso_code = @pIsoCode ";
                _sql_cmd_02.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = FloorDualCurrencyIsoCode;
              }
              _where_02 += " where am.am_type in (@pCashOut, @pDevolution, @pCancellation) ";

              if (!string.IsNullOrEmpty(reportCageType) && reportCageType == CommonDefinitions.ReportCageTypeEnum.GAMING_TABLES_CAGE.ToString())
              {
                _where_02 += " and ao.ao_code IN (13,14,15,16) ";
              }

              if (!string.IsNullOrEmpty(reportCageType) && reportCageType == CommonDefinitions.ReportCageTypeEnum.EGM_CAGE.ToString())
              {
                _where_02 += " and ao.ao_code NOT IN (13,14,15,16) ";
              }

              _where_02 += @" and( ";
              _where_02 += " 		(am.am_type = @pCashOut and amo.am_type is null) ";
              _where_02 += " 		or ";
              _where_02 += " 		(am.am_type <> @pCashOut and (amo.am_type is null or amo.am_type not in (@pTaxOnPrize1, @pTaxOnPrize2, @pManualHandpay, @pDecimalRounding, @pTITO_TicketCashierPaidCashable, @pTITO_TicketCashierPrintedPromoNotRedeemable, @pTITO_TicketCashierPaidHandpay, @pTITO_TicketCashierPaidJackpot, @pTITO_TicketCashierPaidPromoRedeemable, @pTITO_TicketCashierExpiredPaidCashable, @pTITO_TicketCashierExpiredPaidPromoRedeemable, @pTITO_TicketCashierExpiredPaidJackpot, @pTITO_TicketCashierExpiredPaidHandpay, @pChipsPurchaseTotal))) ";
              _where_02 += " 	) ";

              _where_02 += @" and cs.cs_gaming_day >= @datefrom And cs.cs_gaming_day < @dateto";

              _sql_cmd_02.Parameters.Add("@datefrom", SqlDbType.DateTime).Value = DateFrom;
              _sql_cmd_02.Parameters.Add("@dateto", SqlDbType.DateTime).Value = DateTo;
              _sql_cmd_02.Parameters.Add("@pCashOut", SqlDbType.BigInt).Value = MovementType.CashOut;
              _sql_cmd_02.Parameters.Add("@pDevolution", SqlDbType.BigInt).Value = MovementType.Devolution;
              _sql_cmd_02.Parameters.Add("@pTaxOnPrize1", SqlDbType.BigInt).Value = MovementType.TaxOnPrize1;
              _sql_cmd_02.Parameters.Add("@pTaxOnPrize2", SqlDbType.BigInt).Value = MovementType.TaxOnPrize2;
              _sql_cmd_02.Parameters.Add("@pManualHandpay", SqlDbType.BigInt).Value = MovementType.ManualHandpay;
              _sql_cmd_02.Parameters.Add("@pDecimalRounding", SqlDbType.BigInt).Value = MovementType.ManualDecimalRounding;
              _sql_cmd_02.Parameters.Add("@pCancellation", SqlDbType.BigInt).Value = MovementType.Cancellation;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidCashable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidCashable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPrintedPromoNotRedeemable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPrintedPromoNotRedeemable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidHandpay", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidHandpay;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidJackpot", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidJackpot;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierPaidPromoRedeemable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierPaidPromoRedeemable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidCashable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidCashable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidPromoRedeemable", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidPromoRedeemable;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidJackpot", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidJackpot;
              _sql_cmd_02.Parameters.Add("@pTITO_TicketCashierExpiredPaidHandpay", SqlDbType.BigInt).Value = MovementType.TITO_TicketCashierExpiredPaidHandpay;
              _sql_cmd_02.Parameters.Add("@pChipsPurchaseTotal", SqlDbType.BigInt).Value = MovementType.CHIPS_PURCHASE_TOTAL;
            }

            _sql_cmd_02.CommandText = _where_02;
            _sql_cmd_02.CommandTimeout = 60;
            _sql_cmd_02.Connection = SQLTransaction.Connection;
            _sql_cmd_02.Transaction = SQLTransaction;

            using (SqlDataReader _odr = _sql_cmd_02.ExecuteReader())
            {
              if (_odr.HasRows)
              {
                _odr.Read();
                // A DBNull prints as an empty string, so it and a missing row both store 0 instead
                // of failing the decimal cast.
                if (_odr[0].ToString() != string.Empty)
                {
                  CashierSessionData.prize_payment_withdrawal_card = (Decimal)_odr[0];
                }
                else
                {
                  CashierSessionData.prize_payment_withdrawal_card = 0;
                }
              }
              else
              {
                CashierSessionData.prize_payment_withdrawal_card = 0;
              }

              // Adds the card amount to prize_payment_total as filled by the report call, or as it
              // came in when no rows were read.
              CashierSessionData.prize_payment_total = CashierSessionData.prize_payment_total + CashierSessionData.prize_payment_withdrawal_card;

              _odr.Close();
            }
          }
        }

        if (!_multisite_center)
        {
          // Chip, drop and gaming-table statistics come only from sites. When CurrentSessionId is
          // 0, DateFrom may already be the 1900-01-01 value set above.
          RecalculateDropForGamingTables(
            SQLTransaction,
            DateFrom,
            DateTo,
            out _input_chips,
            out _output_chips,
            out _total_drop,
            out _gt_stats,
            out _gt_currencies_enabled,
           filteredVenue);
        }

        // These are copied in every case, so on a center the fields become zero and empty lists,
        // replacing any earlier values.
        CashierSessionData.input_chips = _input_chips;
        CashierSessionData.output_chips = _output_chips;
        CashierSessionData.total_drop = _total_drop;
        
        CashierSessionData.gt_currencies_enabled = _gt_currencies_enabled;
        CashierSessionData.gt_stats = _gt_stats;

      } // using l_read_cashier_session_data

    } // ReadCashierSessionData

    private static string BuildVenueInClause(SqlCommand Command, String VenueList)
    {
      List<string> _names = new List<string>();

      foreach (string _venue in VenueList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string _name = "@pVenueId" + _names.Count;
        Command.Parameters.Add(_name, SqlDbType.NVarChar).Value = _venue.Trim();
        _names.Add(_name);
      }

      return _names.Count > 0 ? String.Join(", ", _names) : "NULL";
    }

    /// <summary>
    /// Runs the gaming-table helpers in order over one table list and one date range and returns
    /// their results through out parameters. Any exception is logged and swallowed, so the caller
    /// never sees a failure.
    /// </summary>
    private static void RecalculateDropForGamingTables(
      SqlTransaction sqlTransaction,
      DateTime dateFrom,
      DateTime dateTo,
      out Currency inputChips,
      out Currency outputsChips,
      out Currency totalDrop,
      out List<TYPE_CASHIER_SESSION_GT_STATS> gt_stats,
      out List<string> gt_currencies_enabled,
      string filterVenues="")
    {
      // Outputs start at zero or empty, so the caller has values even when a helper throws. Values
      // a helper wrote before a failure are kept.
      inputChips = 0;
      outputsChips = 0;
      totalDrop = 0;
      gt_currencies_enabled = new List<string>();
      gt_stats = new List<TYPE_CASHIER_SESSION_GT_STATS>();

      try
      {
        // The gaming table list is read once and passed to every helper below.
        string _gaming_tables = GetGamingTables(sqlTransaction);

        // Open ends become the current time: MinValue for the start and MaxValue for the end.
        // Example: with both ends open, the range runs from now to now.
        if (dateFrom.Equals(DateTime.MinValue))
        {
          dateFrom = DateTime.Now;
        }

        if (dateTo.Equals(DateTime.MaxValue))
        {
          dateTo = DateTime.Now;
        }

        GetIntputOutputChips(
          sqlTransaction, 
          dateFrom, 
          dateTo, 
          _gaming_tables, out inputChips,
          out outputsChips,
          filterVenues);

        GetDropForGammingTables(
          sqlTransaction,
          dateFrom,
          dateTo,
          _gaming_tables,
          out totalDrop,
          filterVenues);

        // Enabled currencies must be read before the stats, because GetGTStats takes that list as
        // input.
        GetGTCurrenciesEnabled(
          sqlTransaction,
          dateFrom,
          dateTo,
          _gaming_tables,
          out gt_currencies_enabled,
          filterVenues);

        GetGTStats(
          sqlTransaction,
          dateFrom,
          dateTo,
          _gaming_tables,
          out gt_stats,
          gt_currencies_enabled,
          filterVenues);
    }
      catch(Exception ex)
      {
        // Only the exception message goes to the log, without the exception type or stack.
        Bralavia.Logger.Log.Error(String.Format("WELVOLIA.Common.Cashier > RecalculateDropForGamingTables: Error calculating drop for gaming tables. Ex:{0}", ex.Message));
      }
    }
  }
}
