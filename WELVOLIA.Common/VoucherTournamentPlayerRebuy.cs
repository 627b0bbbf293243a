/*
 * Builds the voucher printed when a player rebuys into a gaming-table tournament. The constructor
 * stores the tournament and the free flag, loads the rebuy template, fills it, and then loads
 * general data. LoadVoucherResources records the account and rebuy operation type, loads the
 * header and footer from tournament configuration, and adds the title, account lines, tournament
 * name and start date. It then inserts the amount row. The amount shown is the tournament's rebuy
 * amount, or zero when the rebuy is free.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class VoucherTournamentPlayerRebuy : WELVOLIA.CommonA.Voucher
  {
    #region Fields

    /// <summary>
    /// Tournament that supplies the name, start date and rebuy amount. It is assigned once, in the
    /// constructor.
    /// </summary>
    private eGamingTablesTournament m_tournament;
    /// <summary>
    /// When true, the rebuy amount getters return zero.
    /// </summary>
    private Boolean TournamentFree;

    #endregion


    #region Constructors

    /// <summary>
    /// This convenience overload forwards to the full constructor with operation ID 0.
    /// </summary>
    public VoucherTournamentPlayerRebuy(String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, PrintMode Mode, Boolean Free, SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, AccountId, Tournament, Mode, Free, SQLTransaction)
    {}

    public VoucherTournamentPlayerRebuy(Int64 OperationId, String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, PrintMode Mode, Boolean Free, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      // Both fields are set before LoadVoucherResources, whose getters read them. A null
      // tournament there would throw when Name is read.
      m_tournament = Tournament;
      TournamentFree = Free;

      LoadVoucher("VoucherTournamentPlayerRebuy");
      LoadVoucherResources(VoucherAccountInfo, AccountId);
      LoadVoucherGeneralData(true, false);
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Load resources in Voucher
    /// </summary>
    private Boolean LoadVoucherResources(String[] VoucherAccountInfo, Int64 AccountId)
    {
      //SPECIFIC FOR GP_MOV_CARD_USER - LOGIN
      SetValue("CV_ACCOUNT_ID", AccountId);
      // Records the rebuy operation type, as an Int32, together with the account ID.
      SetValue("CV_TYPE", (Int32)OperationType.TOURNAMENT_REBUY);

      //HEADER
      LoadHeader(GetVoucherHeader());

      //FOOTER
      LoadFooter(GetVoucherFooter(), String.Empty);
      // Tags the voucher with the tournament-rebuy sequence before the body fields are added.
      VoucherSequenceId = SequenceId.TournamentPlayerRebuy;

      //TITLE
      AddString("VOUCHER_TOURNAMENT_PLAYER_REBUY_TITLE", GetVoucherTitle());

      //ACCOUNT INFO
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      //TOURNAMENT NAME
      AddString("VOUCHER_TOURNAMENT_NAME", GetTournamentName());

      //EVENT START DATE
      AddDateTime("VOUCHER_TOURNAMENT_START_DATE", GetTournamentStartDate());

      //TOTAL ENTRY AMPUNT
      SetTotalEntryAmount();

      // Returns true in every case, and the constructor ignores the result.
      return true;
    } // LoadVoucherResources

    /// <summary>
    /// Get Header from Table.GeneralParam
    /// </summary>
    /// <returns></returns>
    private String GetVoucherHeader()
    {
      return GamingTablesTournamentsManageConfig.VoucherHeader;
    }

    /// <summary>
    /// Get Footer from Table.GeneralParam
    /// </summary>
    /// <returns></returns>
    private String GetVoucherFooter()
    {
      return GamingTablesTournamentsManageConfig.VoucherFooter;
    }

    /// <summary>
    /// Get Title
    /// </summary>
    /// <returns></returns>
    private String GetVoucherTitle()
    {
      return Resource.String("STR_TOURNAMENT_VOUCHER_PLAYER_REBUY_TITLE");
    }


    /// <summary>
    /// Get Tournament Name
    /// </summary>
    /// <returns></returns>
    private String GetTournamentName()
    {
      return m_tournament.Name;
    }

    /// <summary>
    /// Get Start Date
    /// </summary>
    /// <returns></returns>
    private DateTime GetTournamentStartDate()
    {
      return  m_tournament.EventStartDate;
    }

    /// <summary>
    /// Get Total Entry Amount
    /// </summary>
    /// <returns></returns>
    private String GetTournamentRebuyTotalEntryAmountText()
    {
      String _total_entry_amount;

      _total_entry_amount = Resource.String("STR_TOURNAMENT_TOTAL_AMOUNT");

      return _total_entry_amount;
    }

    /// <summary>
    /// Get Rebuy Amount from the tournament
    /// </summary>
    /// <returns></returns>
    private Currency GetTournamentRebuyTotalEntryAmountValue()
    {
      Currency _total_entry_amount;

      // Get rebuy amount
      _total_entry_amount = this.m_tournament.RebuyAmount; 

      // The free flag overrides the rebuy amount. With RebuyAmount 20 and Free true the result is
      // 0.00; otherwise it is 20.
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
    private String GetTournamentRebuyAdmissionChargeText()
    {
      String _admission_charge;

      _admission_charge = Resource.String("STR_TOURNAMENT_ADMISSION_CHARGE");

      return _admission_charge;
    }

    /// <summary>
    /// Get Rebuy Amount from the tournament
    /// </summary>
    /// <returns></returns>
    private Currency GetTournamentRebuyAdmissionChargeValue()
    {
      Currency _admission_charge;

      // Get rebuy amount
      _admission_charge = this.m_tournament.RebuyAmount;

      // Follows the same rule as the total entry value: the rebuy amount, or 0.00 when free.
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
      // Inserts an HTML row at the rebuy total-entry placeholder. Its @STR_ tokens match the keys
      // used by the next two calls, so the row goes in first. The title cell uses the
      // admission-charge resource text, and the value cell shows the rebuy amount.
      SetParameterValue("@VOUCHER_TOURNAMENT_REBUY_TOTAL_ENTRY_AMOUNT", "<tr><td align='left'  width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_REBUY_TOTAL_ENTRY_AMOUNT_TITLE:</td><td align='right' width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_REBUY_TOTAL_ENTRY_AMOUNT_VALUE</td></tr>");
      AddString("STR_VOUCHER_TOURNAMENT_REBUY_TOTAL_ENTRY_AMOUNT_TITLE", GetTournamentRebuyAdmissionChargeText());
      AddCurrency("STR_VOUCHER_TOURNAMENT_REBUY_TOTAL_ENTRY_AMOUNT_VALUE", GetTournamentRebuyTotalEntryAmountValue());
    }

    private void SetAdmissionCharge()
    {
      // Uses the same row pattern as SetTotalEntryAmount, with the rebuy admission-charge
      // placeholder and its own keys.
      SetParameterValue("@VOUCHER_TOURNAMENT_REBUY_ADMISSION_CHARGE", "<tr><td align='left'  width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_REBUY_ADMISSION_CHARGE_TITLE:</td><td align='right' width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_REBUY_ADMISSION_CHARGE_VALUE</td></tr>");
      AddString("STR_VOUCHER_TOURNAMENT_REBUY_ADMISSION_CHARGE_TITLE", GetTournamentRebuyAdmissionChargeText());
      AddCurrency("STR_VOUCHER_TOURNAMENT_REBUY_ADMISSION_CHARGE_VALUE", GetTournamentRebuyAdmissionChargeValue());
    }

    #endregion
  } //VoucherTournamentPlayerRebuy
}
