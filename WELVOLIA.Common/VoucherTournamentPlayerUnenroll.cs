/*
 * Builds the voucher printed when a player leaves a gaming-table tournament, showing the amount
 * refunded. The class is internal. The constructor stores the tournament, the free flag and the
 * refund amount, then loads the template named VoucherTournamentPlayerEnroll. For that reason the
 * placeholders it fills carry the ENROLL names. LoadVoucherResources sets the account, operation
 * type and sequence, the header and footer, the title, the account lines, the name and the start
 * date. It then adds two amount rows, total entry and admission charge. Both rows show the refund
 * amount, or zero when free.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  [System.Runtime.InteropServices.ComVisible(false)]
  class VoucherTournamentPlayerUnenroll : WELVOLIA.CommonA.Voucher
  {
    #region Fields

    /// <summary>
    /// Tournament that supplies the name and start date. The amounts here come from RefundAmount
    /// instead.
    /// </summary>
    private eGamingTablesTournament m_tournament;
    /// <summary>
    /// When true, both amount rows show zero whatever the refund amount is.
    /// </summary>
    private Boolean TournamentFree;
    /// <summary>
    /// The caller supplies this refund as a decimal. It is converted to Currency when the rows are
    /// filled.
    /// </summary>
    private Decimal RefundAmount;

    #endregion

    #region Constructors
    /// <summary>
    /// This convenience overload forwards to the full constructor with operation ID 0.
    /// </summary>
    public VoucherTournamentPlayerUnenroll(String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, PrintMode Mode, Boolean Free, decimal RefundAmount, SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, AccountId, Tournament, Mode, Free, RefundAmount, SQLTransaction)
    {
    }

    public VoucherTournamentPlayerUnenroll(Int64 OperationId, String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, PrintMode Mode, Boolean Free, decimal RefundAmount, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      // All three fields are assigned before LoadVoucherResources, because its getters read them.
      this.m_tournament = Tournament;
      this.TournamentFree = Free;
      this.RefundAmount = RefundAmount;
      
      // Loads the enroll template, so the keys and placeholders below use the ENROLL names, which
      // that template defines.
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
      // Stores the operation type TOURNAMENT_JOIN and the enroll sequence for this voucher as
      // well.
      this.SetValue("CV_TYPE", (Int32)OperationType.TOURNAMENT_JOIN);

      //HEADER
      this.LoadHeader(GetVoucherHeader());

      //FOOTER
      this.LoadFooter(GetVoucherFooter(), String.Empty);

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
      ////ADMISSION CHARGE
      this.SetAdmissionCharge();      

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
      return Resource.String("STR_TOURNAMENT_VOUCHER_PLAYER_UNENROLL_TITLE");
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
    /// Get Remfund Amount
    /// </summary>
    /// <returns></returns>
    private Currency GetTournamentEnrollTotalEntryAmountValue()
    {
      Currency _total_entry_amount;

      // Get refund charge
      _total_entry_amount = RefundAmount;

      // With RefundAmount 25 and Free false the row shows 25; with Free true it shows 0.00.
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

      // Labels the admission-charge row with the refund text instead of the charge text.
      _admission_charge = Resource.String("STR_TOURNAMENT_ADMISSION_REFUND");

      return _admission_charge;
    }

    /// <summary>
    /// Get Remfund Amount
    /// </summary>
    /// <returns></returns>
    private Currency GetTournamentEnrollAdmissionChargeValue()
    {
      Currency _admission_charge;

      // Get refund charge
      _admission_charge = RefundAmount;

      // Applies the same rule as the total entry value, so with the same inputs both rows print
      // the same figure.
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
      // Inserts an HTML row at the total-entry placeholder, whose @STR_ tokens match the next two
      // keys. The title here comes from the total-amount resource.
      SetParameterValue("@VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT", "<tr><td align='left'  width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_TITLE:</td><td align='right' width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_VALUE</td></tr>");
      AddString("STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_TITLE", GetTournamentEnrollTotalEntryAmountText());
      AddCurrency("STR_VOUCHER_TOURNAMENT_ENROLL_TOTAL_ENTRY_AMOUNT_VALUE", GetTournamentEnrollTotalEntryAmountValue());
    }

    private void SetAdmissionCharge()
    {
      // Inserts the second row at the admission-charge placeholder, titled with the refund text
      // and valued with the refund amount.
      SetParameterValue("@VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE", "<tr><td align='left'  width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_TITLE:</td><td align='right' width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_VALUE</td></tr>");
      AddString("STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_TITLE", GetTournamentEnrollAdmissionChargeText());
      AddCurrency("STR_VOUCHER_TOURNAMENT_ENROLL_ADMISSION_CHARGE_VALUE", GetTournamentEnrollAdmissionChargeValue());
    }

    #endregion

  } //VoucherTournamentPlayerUnenroll
}
