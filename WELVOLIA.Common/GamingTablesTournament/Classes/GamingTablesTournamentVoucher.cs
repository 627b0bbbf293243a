using System;
using System.Data.SqlClient;
using Bralavia.Enums;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  // The vouchers built here are the CommonA vouchers this class derives from (Save by operation id).
  using Voucher = WELVOLIA.CommonA.Voucher;

  /// <summary>
  /// Builds tournament receipts (enroll, unenroll, rebuy, prize payment) for one account, reading
  /// the account's card data and optionally saving the voucher under an operation id.
  /// </summary>
  public class GamingTablesTournamentVoucher : WELVOLIA.CommonA.Voucher
  {
    // THE ORDER SHOULD NOT CHANGE
    public enum GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE
    {
      NONE = 0,
      ENROLL = 1,
      REBUY = 2,
      PRIZEPAYMENT = 3,
      UNENROLL = 4
    }

    private Entities.eGamingTablesTournament m_tournament;
    private GamingTablesTournamentsBusinessLogic m_tournaments_business_logic;
    public decimal RefundAmount { get; set; }

    /// <summary>
    /// Loads the tournament lazily on first use and caches it; when the read does not return OK,
    /// null is returned and the field stays null, so the next access retries the read.
    /// </summary>
    private Entities.eGamingTablesTournament Tournament
    {
      get
      {
        if (m_tournaments_business_logic == null)
        {
          m_tournaments_business_logic = new GamingTablesTournamentsBusinessLogic();
        }

        if (m_tournament == null)
        {
          if (m_tournaments_business_logic.ReadTournament(TournamentId, out m_tournament) != Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION_RESULT.OK)
          {
            return null;
          }
        }

        return m_tournament;
      }
    }
    private Int64 AccountId { get; set; }
    private Int64 TournamentId { get; set; }
    private Currency? PrizeAmount { get; set; }
    private CurrencyExchangeType PaymentType { get; set; }

    // CONSTRUCTOR FOR REBUY (need to know the tournament id to obtain the Tournament object and its sale chips amount)
    public GamingTablesTournamentVoucher(Int64 AccountId, Int64 TournamentId, Currency? PrizeAmount = null)
    {
      this.AccountId = AccountId;
      this.TournamentId = TournamentId;
      this.PrizeAmount = PrizeAmount;
    }

    // CONSTRUCTOR FOR ENROLL (we already have the Tournament object)
    public GamingTablesTournamentVoucher(Int64 AccountId, Entities.eGamingTablesTournament Tournament, CurrencyExchangeType PaymentType, Currency? PrizeAmount = null)
    {
      this.AccountId = AccountId;
      // TournamentId is assigned from itself here, so on this path it keeps its default of zero
      // and the tournament comes only from the object passed in.
      this.TournamentId = this.TournamentId;
      this.PrizeAmount = PrizeAmount;
      this.PaymentType = PaymentType;

      this.m_tournament = Tournament;
    }

    // CONSTRUCTOR WITHOUT TOURNAMENT OBJECT (the tournaments and prizes business logic build the voucher from the
    // account, the payment type and the prize only): the enroll constructor with no tournament.
    public GamingTablesTournamentVoucher(Int64 AccountId, CurrencyExchangeType PaymentType, Currency? PrizeAmount = null)
      : this(AccountId, (Entities.eGamingTablesTournament)null, PaymentType, PrizeAmount)
    {
    }

    // The form the prizes business logic calls with the DTO of VoucherGamingTableTournamentFactory: its type,
    // print mode, operation and free flag handed on; a voucher made without a tournament takes the tournament
    // the DTO's config describes, which the vouchers print.
    public Voucher Get(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.GamingTablesTournamentVoucherGetDto VoucherInformation, SqlTransaction SqlTrx)
    {
      if (m_tournament == null)
      {
        m_tournament = new Entities.eGamingTablesTournament
        {
          Name = VoucherInformation.GamingTablesTournamentsConfig.TournamentName,
          EventStartDate = VoucherInformation.GamingTablesTournamentsConfig.TournamentStartDate,
          AdmissionAmount = VoucherInformation.GamingTablesTournamentsConfig.AdmissionAmount,
          RebuyAmount = VoucherInformation.GamingTablesTournamentsConfig.RebuyAmount
        };
      }

      return Get((GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE)VoucherInformation.VoucherType, VoucherInformation.Mode, VoucherInformation.OperationId, VoucherInformation.Free, SqlTrx);
    }

    /// <summary>
    /// When the account's card data cannot be read, an empty Voucher is returned and nothing is
    /// saved. A voucher is saved under OperationId only in Print mode, inside the caller's
    /// transaction.
    /// </summary>
    public Voucher Get(GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE VoucherType, PrintMode printMode, long OperationId, Boolean Free, SqlTransaction SqlTrx)
    {
      CardData _card_data;
      Voucher _voucher;

      _card_data = new CardData();
      if (!CardData.DB_CardGetAllData(AccountId, _card_data, SqlTrx))
      {
        _voucher = new Voucher();

        return _voucher;
      }

      _voucher = this.GenerateVoucher(OperationId, VoucherType, _card_data.VoucherAccountInfo(), printMode, Free, SqlTrx);
      if (printMode == PrintMode.Print)
      {
        _voucher.Save(OperationId, SqlTrx);
      }

      return _voucher;
    }

    /// <summary>
    /// Every branch goes through the Tournament property, so the tournament is loaded here when
    /// it is not already known. A type with no case, such as NONE, gives an empty
    /// Voucher.
    /// </summary>
    private Voucher GenerateVoucher(Int64 OperationId, GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE VoucherType, String[] VoucherAccountInfo, PrintMode printMode, Boolean Free, SqlTransaction SqlTrx)
    {
      switch (VoucherType)
      {
        case GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.ENROLL:
          return new VoucherTournamentPlayerEnroll(OperationId, VoucherAccountInfo, this.AccountId, this.Tournament, printMode, Free, SqlTrx);

        case GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.UNENROLL:
          return new VoucherTournamentPlayerUnenroll(OperationId, VoucherAccountInfo, this.AccountId, this.Tournament, printMode, Free, this.RefundAmount, SqlTrx);

        case GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.REBUY:
          return new VoucherTournamentPlayerRebuy(OperationId, VoucherAccountInfo, this.AccountId, this.Tournament, printMode, Free, SqlTrx);

        case GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE.PRIZEPAYMENT:
          // Prize payment throws ArgumentException if no prize amount was given to the
          // constructor.
          Currency PrizeAmount = this.GetPrizeAmount();
          return new VoucherTournamentPrizePayment(OperationId, VoucherAccountInfo, this.AccountId, this.Tournament, PrizeAmount, printMode, SqlTrx);
      }

      return new Voucher();
    }

    /// <summary>
    /// The first check throws whenever PrizeAmount is empty, so in practice the method only ever
    /// returns PrizeAmount.Value.
    /// </summary>
    private Currency GetPrizeAmount()
    {
      if (!PrizeAmount.HasValue)
      {
        throw new ArgumentException("GetPrizeAmount. PrizeAmount must have a value.");
      }

      if (PrizeAmount.HasValue)
      {
        return (Currency)PrizeAmount.Value;
      }

      return (Currency)0;
    }
  }
}
