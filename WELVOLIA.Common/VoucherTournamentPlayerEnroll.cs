/*
 * Builds the voucher printed when a player joins a gaming-table tournament. The constructor stores
 * the tournament and the free flag, loads the voucher template, fills it from the account lines
 * and tournament data, and then loads general data. LoadVoucherResources sets the account and
 * operation values, the header and footer from tournament configuration, the title, the account
 * lines, the tournament name and the start date, and then inserts the entry-amount row. That row
 * shows the tournament's admission amount, or zero when the enrollment is free.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class VoucherTournamentPlayerEnroll : WELVOLIA.CommonA.Voucher
  {
    #region Fields
    /// <summary>
    /// Tournament whose name, start date and admission amount are read while the voucher is filled.
    /// It is assigned once, in the constructor.
    /// </summary>
    private eGamingTablesTournament m_tournament;
    /// <summary>
    /// When true, the amount getters return zero instead of the tournament's admission amount.
    /// </summary>
    private Boolean TournamentFree;
    #endregion

    #region Constructors
    /// <summary>
    /// This convenience overload forwards to the full constructor with operation ID 0.
    /// </summary>
    public VoucherTournamentPlayerEnroll(String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, PrintMode Mode, Boolean Free, SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, AccountId, Tournament, Mode, Free, SQLTransaction)
    {
    }

    public VoucherTournamentPlayerEnroll(Int64 OperationId, String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, PrintMode Mode, Boolean Free, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      // Both fields are assigned before LoadVoucherResources runs, because the getters it calls
      // read them. If m_tournament were still null, reading Name would throw
      // NullReferenceException.
      m_tournament = Tournament;
      TournamentFree = Free;

      LoadVoucher("VoucherTournamentPlayerEnroll");
      LoadVoucherResources(VoucherAccountInfo, AccountId);
      LoadVoucherGeneralData(true, false);
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Load resources in Voucher
    /// </summary>
    /// <returns></returns>
    private Boolean LoadVoucherResources(String[] VoucherAccountInfo, Int64 AccountId)
    {
      //SPECIFIC FOR GP_MOV_CARD_USER - LOGIN
      this.SetValue("CV_ACCOUNT_ID", AccountId);
      // The operation type is stored as its Int32 value next to the account ID.
      this.SetValue("CV_TYPE", (Int32)OperationType.TOURNAMENT_JOIN);

      //HEADER
      this.LoadHeader(GetVoucherHeader());

      //FOOTER
      this.LoadFooter(GetVoucherFooter(), String.Empty);

      // Tags the voucher with the tournament-enroll sequence before the body fields are added.
      VoucherSequenceId = SequenceId.TournamentPlayerEnroll;

      //TITLE
      this.AddString("VOUCHER_TOURNAMENT_PLAYER_ENROLL_TITLE", this.GetVoucherTitle());

      //ACCOUNT INFO
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);
      
      //TOURNAMENT NAME
      this.AddString("VOUCHER_TOURNAMENT_NAME", this.GetTournamentName());
      
      //EVENT START DATE
      this.AddDateTime("VOUCHER_TOURNAMENT_START_DATE", this.GetTournamentStartDate());

      //TOTAL ENTRY AMPUNT
      this.SetTotalEntryAmount();

      // Returns true in every case, and the constructor ignores the result.
      return true;
    } // LoadVoucherResources

    /// <summary>
    /// Get Header from Table.GeneralParam
    /// </summary>
    /// <returns></returns>
    private string GetVoucherHeader()
    {
      return GamingTablesTournamentsManageConfig.VoucherHeader;
    }

    /// <summary>
    /// Get Footer from Table.GeneralParam
    /// </summary>
    /// <returns></returns>
    private string GetVoucherFooter()
    {
      return GamingTablesTournamentsManageConfig.VoucherFooter;
    }

    /// <summary>
    /// Get Title
    /// </summary>
    /// <returns></returns>
    private string GetVoucherTitle()
    {
      return Resource.String("STR_TOURNAMENT_VOUCHER_PLAYER_ENROLL_TITLE");
    }


    /// <summary>
    /// Get Tournament Name
    /// </summary>
    /// <returns></returns>
    private string GetTournamentName()
    {
      return m_tournament.Name;
    }

    /// <summary>
    /// Get Start Date
    /// </summary>
    /// <returns></returns>
    private DateTime GetTournamentStartDate()
    {
      return m_tournament.EventStartDate;
    }

    /// <summary>
    /// Get Total Entry Amount
    /// </summary>
    /// <returns></returns>
    private string GetTournamentEnrollTotalEntryAmountText()
    {
      string _total_entry_amount;

      _total_entry_amount = Resource.String("STR_TOURNAMENT_TOTAL_AMOUNT");

      return _total_entry_amount;
    }

    /// <summary>
    /// Get Total Entry Amount from the tournament
    /// </summary>
    /// <returns></returns>
    private Currency GetTournamentEnrollTotalEntryAmountValue()
    {
      Currency _total_entry_amount;

      // Get admission charge
      _total_entry_amount = this.m_tournament.AdmissionAmount;

      // The free flag overrides the tournament amount. With AdmissionAmount 50 and Free true the
      // result is 0.00; with Free false it is 50.
      if (TournamentFree)
      {
        _total_entry_amount = (Currency)0.00m;
      }

      return _total_entry_amount;
    }

    /// <summary>
    /// Get Admission Charge
    /// </summary>
    /// <returns></returns>
    private string GetTournamentEnrollAdmissionChargeText()
    {
      string _admission_charge;

      _admission_charge = Resource.String("STR_TOURNAMENT_ADMISSION_CHARGE");

      return _admission_charge;
    }

    /// <summary>
    /// Get Admission Charge from the tournament
    /// </summary>
    /// <returns></returns>
    private Currency GetTournamentEnrollAdmissionChargeValue()
    {
      Currency _admission_charge;

      // Get admission charge
      _admission_charge = this.m_tournament.AdmissionAmount;

      // Follows the same rule as the total entry value: the admission amount, or 0.00 when free.
      if (TournamentFree)
      {
        _admission_charge = (Currency)0.00m;
      }

      return _admission_charge;
    }

    /// <summary>
    /// Set print line for Total Entry Amount
    /// </summary>
    private void SetTotalEntryAmount()
    {
      // Inserts an HTML table row at the total-entry placeholder. The row holds @STR_ tokens that
      // match the keys of the next two calls, so the row is set before those values are added. The
      // title cell takes the admission-charge resource text, and the row markup appends the colon.
      this.SetParameterValue("@VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT", "<tr><td align='left'  width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_TITLE:</td><td align='right' width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_VALUE</td></tr>");
      this.AddString("STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_TITLE", GetTournamentEnrollAdmissionChargeText());
      this.AddCurrency("STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_VALUE", GetTournamentEnrollTotalEntryAmountValue());
    }

    private void SetAdmissionCharge()
    {
      // Uses the same row pattern as SetTotalEntryAmount, with the admission-charge placeholder
      // and its own title and value keys.
      this.SetParameterValue("@VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE", "<tr><td align='left'  width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_TITLE:</td><td align='right' width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_VALUE</td></tr>");
      this.AddString("STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_TITLE", GetTournamentEnrollAdmissionChargeText());
      this.AddCurrency("STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_VALUE", GetTournamentEnrollAdmissionChargeValue());
    }

    #endregion

  } //VoucherTournamentPlayerEnroll
}
