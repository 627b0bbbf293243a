/*
 * Builds a gaming-table tournament voucher for one account. Create runs the base Create, then
 * gathers the tournament name, start date, admission and rebuy amounts plus the configured header
 * and footer into a config object. It loads the account's card data inside the caller's
 * transaction and picks two document settings by exchange type. Finally it asks the card data for
 * the voucher account lines.
 */
using System.Data.SqlClient;
using Bralavia.Enums;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherGamingTableTournamentFactory : VoucherInformationFactory<GamingTablesTournamentVoucherGetDto>
  {
    public GamingTablesTournamentVoucherGetDto Create(long operationId, PrintMode printMode, GamingTablesTournamentVoucherType voucherType, eGamingTablesTournament gamingTablesTournament, bool free, long accountId, SqlTransaction sqlTransaction, CurrencyExchangeType currencyExchangeType = CurrencyExchangeType.CASH)
    {
      base.Create(operationId, printMode, sqlTransaction);

      // Amounts and dates come from the tournament entity, while header and footer are read from
      // GamingTablesTournamentsManageConfig, so they are the same for every tournament.
      GamingTablesTournamentsConfig gamingTablesTournamentsConfig = new GamingTablesTournamentsConfig()
      {
        AdmissionAmount = gamingTablesTournament.AdmissionAmount,
        Footer = GamingTablesTournamentsManageConfig.VoucherFooter,
        Header = GamingTablesTournamentsManageConfig.VoucherHeader,
        TournamentName = gamingTablesTournament.Name,
        TournamentStartDate = gamingTablesTournament.EventStartDate,
        RebuyAmount = gamingTablesTournament.RebuyAmount
      };

      CardData cardData = new CardData();

      // This call fills the fresh CardData; it must run before VoucherAccountInfo is read from it
      // further down.
      CardData.DB_CardGetAllData(accountId, cardData, sqlTransaction);

      bool checkRechargeDefaultDoc;
      int checkRechargeTypeDocument;

      // Only CHECK and BANK_CARD read general parameters. Any other type, including the CASH
      // default, gets false and -1, the same values passed as fallbacks to the GeneralParam reads.
      // Both variables keep their checkRecharge names for bank cards too.
      switch (currencyExchangeType)
      {
        case CurrencyExchangeType.CHECK:
          checkRechargeDefaultDoc = GeneralParam.GetBoolean("Cashier.Voucher", "CheckRechargeDefaultDoc", false);
          checkRechargeTypeDocument = GeneralParam.GetInt32("Cashier.Voucher", "CheckRechargeTypeDocument", -1);
          break;
        case CurrencyExchangeType.BANK_CARD:
          checkRechargeDefaultDoc = GeneralParam.GetBoolean("Cashier.Voucher", "BankcardRechargeDefaultDoc", false);
          checkRechargeTypeDocument = GeneralParam.GetInt32("Cashier.Voucher", "BankcardRechargeTypeDocument", -1);
          break;
        default:
          checkRechargeDefaultDoc = false;
          checkRechargeTypeDocument = -1;
          break;
      }

      VoucherInformation.VoucherType = voucherType;
      VoucherInformation.Free = free;
      VoucherInformation.VoucherAccountInfo = cardData.VoucherAccountInfo(false, null, checkRechargeDefaultDoc, checkRechargeTypeDocument);
      VoucherInformation.GamingTablesTournamentsConfig = gamingTablesTournamentsConfig;
      VoucherInformation.CurrencyExchangeType = currencyExchangeType;

      return VoucherInformation;
    }
  }
}
