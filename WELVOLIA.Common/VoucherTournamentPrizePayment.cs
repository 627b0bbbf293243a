/*
 * Builds the voucher printed when a tournament prize is paid to an account. The constructor stores
 * the tournament and the prize amount, loads the prize-payment template, fills it, and then loads
 * general data. LoadVoucherResources records the account and pay-prize operation type and loads
 * the header and footer from tournament configuration. It adds the title, account lines and
 * tournament name, then inserts one prize row. The prize comes straight from the caller, and no
 * free flag zeroes it.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class VoucherTournamentPrizePayment : WELVOLIA.CommonA.Voucher
  {
    #region Fields
    /// <summary>
    /// Tournament that supplies the name shown on the voucher. It is assigned once, in the
    /// constructor.
    /// </summary>
    private eGamingTablesTournament m_tournament;
    /// <summary>
    /// Prize shown on the voucher exactly as passed in; no value is derived from the tournament.
    /// </summary>
    private Currency m_prize_amount;
    #endregion

    #region Constructors
    /// <summary>
    /// This convenience overload forwards to the full constructor with operation ID 0.
    /// </summary>
    public VoucherTournamentPrizePayment(String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, Currency PrizeAmount, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, AccountId, Tournament, PrizeAmount, Mode, SQLTransaction)
    {}

    public VoucherTournamentPrizePayment(Int64 OperationId, String[] VoucherAccountInfo, Int64 AccountId, eGamingTablesTournament Tournament, Currency PrizeAmount, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      // Both fields are set before LoadVoucherResources, which reads them through its getters.
      m_tournament = Tournament;
      m_prize_amount = PrizeAmount;

      LoadVoucher("VoucherTournamentPrizePayment");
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
      SetValue("CV_ACCOUNT_ID", AccountId);
      // Records the pay-prize operation type, as an Int32, with the account ID.
      SetValue("CV_TYPE", (Int32)OperationType.TOURNAMENT_PAY_PRIZE);

      //HEADER
      LoadHeader(GetVoucherHeader());

      //FOOTER
      LoadFooter(GetVoucherFooter(), String.Empty);
      // Tags the voucher with the prize-payment sequence before the body fields are added.
      VoucherSequenceId = SequenceId.TournamentPrizePayment;

      //TITLE
      AddString("VOUCHER_TOURNAMENT_PRIZE_PAYMENT_TITLE", GetVoucherTitle());

      //ACCOUNT INFO
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      //TOURNAMENT NAME
      AddString("VOUCHER_TOURNAMENT_NAME", GetTournamentName());

      //TOTAL PRIZE AMOUNT
      SetPrizeAmount();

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
      return Resource.String("STR_TOURNAMENT_VOUCHER_PRIZE_PAYMENT_TITLE");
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
      return m_tournament.EventStartDate;
    }

    /// <summary>
    /// Get Total Prize
    /// </summary>
    /// <returns></returns>
    private String GetTournamentTotalPrizeText()
    {
      String _total_prize;

      _total_prize = Resource.String("STR_TOURNAMENT_TOTAL_PRIZE");

      return _total_prize;
    }

    /// <summary>
    /// Get Total Prize
    /// </summary>
    /// <returns></returns>
    private Currency GetTournamentTotalPrizeValue()
    {
      return m_prize_amount;
    }

    /// <summary>
    /// Set print line for Prize Amount
    /// </summary>
    private void SetPrizeAmount()
    {
      // Inserts an HTML row at the total-prize placeholder. Its @STR_ tokens match the next two
      // keys, so the row is set before the title text and the prize value are added.
      SetParameterValue("@VOUCHER_TOURNAMENT_TOTAL_PRIZE", "<tr><td align='left'  width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_TOTAL_PRIZE_TITLE:</td><td align='right' width='50%' style='height: 16px'>@STR_VOUCHER_TOURNAMENT_TOTAL_PRIZE_VALUE</td></tr>");
      AddString("STR_VOUCHER_TOURNAMENT_TOTAL_PRIZE_TITLE", GetTournamentTotalPrizeText());
      AddCurrency("STR_VOUCHER_TOURNAMENT_TOTAL_PRIZE_VALUE", GetTournamentTotalPrizeValue());
    }

    #endregion

  } //VoucherTournamentPrizePayment
}
