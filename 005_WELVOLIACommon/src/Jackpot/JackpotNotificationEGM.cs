/*
 * Pays out a jackpot prize on the winning terminal in the way set by the jackpot's payout mode.
 * For Manual and Automatic modes, NotificationAndHandpay finds the site terminal (the lowest
 * terminal id of SITE type), inserts a handpay row against it and, in Automatic mode, pays that
 * handpay at once. It then queues a SiteJackpotAwarded command for the winning terminal when the
 * account's card data can be read. EGMBonusing mode instead sends the prize as a bonus through
 * Bonusing.JackpotDetailInsertToBonus. Every database step is given the caller's SqlTransaction,
 * and failures are reported by returning false after logging rather than by throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;


namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Holds only static methods and no fields, so no state is shared between calls.
  /// </summary>
  public class JackpotNotificationEGM
  {
    /// <summary>
    /// HandPays + SiteJackpotsAward on the site terminal
    /// </summary>
    /// <param name="JackpotInfo"></param>
    /// <param name="InfoPlaySession"></param>
    /// <param name="JackpotDetailIdx"></param>
    /// <param name="Prize"></param>
    /// <param name="DetailsSharedId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static bool NotificationAndHandpay(Jackpot JackpotInfo
                                              , InfoPlaySession InfoPlaySession
                                              , Int64 JackpotDetailIdx
                                              , decimal Prize
                                              , Int64 DetailsSharedId
                                              , SqlTransaction SqlTrx)
    {
      Handpays.HandpayRegisterOrCancelParameters _handpay_params;
      SiteJackpotAwarded _jackpot;
      CardData _card;
      Terminal.TerminalInfo _terminal_info;
      DateTime _date;
      Int32 _terminal_id;
      String _terminal_provider_id;
      String _terminal_name;

      try
      {
        // A zero prize counts as success and writes nothing: no handpay, no notification and no
        // bonus.
        if (Prize == 0)
        {
          return true;
        }

        // Manual and Automatic share the handpay insert and the terminal notification; Automatic
        // also pays the handpay within the same call.
        if (JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.Manual || JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.Automatic)
        {
          // If the winning terminal's info can't be read, its name is blanked and the award goes
          // on; that name is used only as the machine name in the notification.
          if (!Terminal.Trx_GetTerminalInfo (InfoPlaySession.TerminalId, out _terminal_info, SqlTrx))
          {
            _terminal_info.Name = "";
          }

          // The handpay row belongs to the site terminal, not the terminal that won; the winner is
          // kept in the awarded-on column. Without a site terminal, the award stops here.
          if (!DB_ReadSiteTerminal(SqlTrx, out _terminal_id, out _terminal_provider_id, out _terminal_name))
          {
            return false;
          }

          // Movement id 0 stores the row as PENDING with a NULL movement id, and the offset 1000
          // is added to the jackpot id for HP_SITE_JACKPOT_INDEX (jackpot 7 is stored as 1007).
          // _date receives the handpay timestamp, which the payment and the notification below
          // reuse so all three match.
          if (!DB_InsertHandpay(JackpotInfo
                                        , _terminal_id
                                        , _terminal_provider_id
                                        , _terminal_name
                                        , Prize
                                        , InfoPlaySession.TerminalId
                                        , InfoPlaySession.AccountId, 0
                                        , SqlTrx
                                        , out _date
                                        , 1000))
          {
            return false;
          }

          // Payout Automatic mode
          if (JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.Automatic)
          {
            // Describes the handpay just inserted (same site terminal, amount and date), with
            // CancelHandpay false so that it gets paid rather than cancelled.
            _handpay_params = new Handpays.HandpayRegisterOrCancelParameters();
            _handpay_params.TerminalId = _terminal_id;
            _handpay_params.TerminalProvider = _terminal_provider_id;
            _handpay_params.TerminalName = _terminal_name;
            _handpay_params.HandpayType = HANDPAY_TYPE.SITE_JACKPOT;
            _handpay_params.HandpayAmount = Prize;
            _handpay_params.HandpayAmt0 = Prize;
            _handpay_params.HandpayCur0 = CurrencyExchange.GetNationalCurrency();
            _handpay_params.HandpayAmount = Prize;
            _handpay_params.HandpayDate = _date;
            _handpay_params.CancelHandpay = false;

            // Records which terminal actually won, since the handpay itself is on the site
            // terminal.
            _handpay_params.SiteJackpotAwardedOnTerminalId = InfoPlaySession.TerminalId;

            // A failed automatic payment returns false with the handpay row already inserted in
            // the caller's transaction.
            if (!Handpays.AutomaticallyPayHandPay(InfoPlaySession.AccountId, _handpay_params, SqlTrx))
            {
              return false;
            }
          }

          // Notification payload for the winning terminal: JackpotId stays 0 and the jackpot's own
          // id goes in JackpotLevelId.
          _jackpot = new SiteJackpotAwarded();
          _jackpot.JackpotId = 0;
          _jackpot.JackpotDatetime = _date;
          _jackpot.JackpotLevelId = JackpotInfo.Id;
          _jackpot.JackpotLevelName = JackpotInfo.Name;
          // Casting to Int64 truncates fractions of a cent, e.g. a prize of 12.345 becomes 1234
          // cents.
          _jackpot.JackpotAmountCents = (Int64)(Prize * 100);
          _jackpot.JackpotMachineName = "";
          _jackpot.JackpotMachineName = _terminal_info.Name;

          _card = new CardData();
          // The notification is queued only when the account's card data loads; if it doesn't, the
          // handpay (and any automatic payment) still stands and the method returns true.
          if (CardData.DB_CardGetAllData(InfoPlaySession.AccountId, _card, SqlTrx))
          {
            _jackpot.WinnerTrackData = _card.TrackData;
            _jackpot.WinnerHolderName = _card.PlayerTracking.HolderName3;
            _jackpot.ParametersShowOnlyToWinner = 0;
            // Display times come from the SasHost general parameters and default to 60 seconds
            // when unset.
            _jackpot.ParametersWinnerShowTimeSeconds = GeneralParam.GetInt32("SasHost", "SiteJackpotWinnerShowTimeSeconds", 60);
            _jackpot.ParametersNoWinnerShowTimeSeconds = GeneralParam.GetInt32("SasHost", "SiteJackpotNoWinnerShowTimeSeconds", 60);

            // The command is addressed to the winning terminal and carries the award as XML.
            WcpCommands.InsertWcpCommand(InfoPlaySession.TerminalId, WCP.WCP_CommandCode.SiteJackpotAwarded, _jackpot.ToXml(), SqlTrx);
          }
        }

        // Separate from the handpay path: the prize is credited as redeemable bonus to the winning
        // terminal, with both promo parts zero. A payout mode other than Manual, Automatic or
        // EGMBonusing falls through to return true without paying anything.
        if (JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.EGMBonusing)
        {
          MultiPromos.AccountBalance _balance;
          BonusAwardInfo _awardInfo;

          _balance = new MultiPromos.AccountBalance();
          _awardInfo = new BonusAwardInfo();

          _balance.Redeemable = Prize;
          _balance.PromoRedeemable = 0;
          _balance.PromoNotRedeemable = 0;

          // The source is marked as a jackpot, and the unused source integers are set to zero.
          _awardInfo.SourceType = Bonusing.BONUS_SOURCE_TYPE.JACKPOT;
          _awardInfo.TargetTerminalId = InfoPlaySession.TerminalId;
          _awardInfo.TargetType = Bonusing.BONUS_TARGET_TYPE.TERMINAL;
          _awardInfo.SourceBigInt1 = 0;
          _awardInfo.SourceBigInt2 = 0;
          _awardInfo.SourceInt1 = 0;
          _awardInfo.SourceInt2 = 0;
          _awardInfo.TargetAccountId = InfoPlaySession.AccountId;
          // The jackpot detail index and shared detail id are passed on so that the bonus can be
          // tied back to this jackpot detail.
          if (!Bonusing.JackpotDetailInsertToBonus(JackpotDetailIdx, JackpotInfo.Id, _balance, _awardInfo, DetailsSharedId, SqlTrx))
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        // Exceptions are logged and turned into false instead of being rethrown to the caller.
        Log.Error("JackpotAwardEvents.NotificationAndHandpay");
        Log.Exception(ex);
      }

      return false;
    } // NotificationAndHandpay

    /// <summary>
    /// Database - Insert the HandPay
    /// </summary>
    /// <param name="JackpotInfo"></param>
    /// <param name="TerminalId"></param>
    /// <param name="ProviderId"></param>
    /// <param name="TerminalName"></param>
    /// <param name="JackpotPrize"></param>
    /// <param name="AwardedOnTerminalId"></param>
    /// <param name="AwardedToAccountId"></param>
    /// <param name="MovementId"></param>
    /// <param name="Trx"></param>
    /// <param name="HandpayDate"></param>
    /// <returns></returns>
    public static Boolean Jackpot_InsertHandPay(Jackpot JackpotInfo
                                                , Int32 TerminalId
                                                , String ProviderId
                                                , String TerminalName
                                                , Decimal JackpotPrize
                                                , Int32 AwardedOnTerminalId
                                                , Int64 AwardedToAccountId
                                                , Int64 MovementId
                                                , SqlTransaction Trx
                                                , out DateTime HandpayDate)
    {
      // Uses offset 0, so HP_SITE_JACKPOT_INDEX holds the jackpot id unchanged, unlike the offset
      // of 1000 used by NotificationAndHandpay. A nonzero MovementId stores the handpay as PAID.
      return DB_InsertHandpay(JackpotInfo, TerminalId, ProviderId, TerminalName, JackpotPrize
                                          , AwardedOnTerminalId, AwardedToAccountId, MovementId, Trx, out HandpayDate, 0);
    } // Jackpot_InsertHandPay

    /// <summary>
    /// DataBase - Insert HandPay
    /// </summary>
    /// <param name="JackpotInfo"></param>
    /// <param name="TerminalId"></param>
    /// <param name="ProviderId"></param>
    /// <param name="TerminalName"></param>
    /// <param name="JackpotPrize"></param>
    /// <param name="AwardedOnTerminalId"></param>
    /// <param name="AwardedToAccountId"></param>
    /// <param name="MovementId"></param>
    /// <param name="Trx"></param>
    /// <param name="HandpayDate"></param>
    /// <param name="JackpotIdModifier"></param>
    /// <returns></returns>
    private static Boolean DB_InsertHandpay(Jackpot JackpotInfo
                                            , Int32 TerminalId
                                            , String ProviderId
                                            , String TerminalName
                                            , Decimal JackpotPrize
                                            , Int32 AwardedOnTerminalId
                                            , Int64 AwardedToAccountId
                                            , Int64 MovementId
                                            , SqlTransaction Trx
                                            , out DateTime HandpayDate
                                            , Int32 JackpotIdModifier = 1000)
    {
      StringBuilder _sql_txt;
      SqlCommand _cmd;

      // Set before the try so the out date is assigned even on failure; this is the same value
      // that goes into HP_DATETIME.
      HandpayDate = WGDB.Now;
      try
      {
        // Every value is bound through a SqlParameter; the statement text holds no caller data.
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("INSERT INTO HANDPAYS ( HP_TERMINAL_ID                         ");
        _sql_txt.AppendLine("                     , HP_DATETIME                            ");
        _sql_txt.AppendLine("                     , HP_AMOUNT                              ");
        _sql_txt.AppendLine("                     , HP_TE_NAME                             ");
        _sql_txt.AppendLine("                     , HP_TE_PROVIDER_ID                      ");
        _sql_txt.AppendLine("                     , HP_TYPE                                ");
        _sql_txt.AppendLine("                     , HP_SITE_JACKPOT_INDEX                  ");
        _sql_txt.AppendLine("                     , HP_SITE_JACKPOT_NAME                   ");
        _sql_txt.AppendLine("                     , HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID ");
        _sql_txt.AppendLine("                     , HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID  ");
        _sql_txt.AppendLine("                     , HP_MOVEMENT_ID                         ");
        _sql_txt.AppendLine("                     , HP_STATUS                              ");
        _sql_txt.AppendLine("                     , HP_PAYMENT_MODE                        ");
        _sql_txt.AppendLine("                     , HP_AMT0                                ");
        _sql_txt.AppendLine("                     , HP_CUR0                                ");
        _sql_txt.AppendLine("                     )                                        ");
        _sql_txt.AppendLine("             VALUES  ( @TerminalId                            ");
        _sql_txt.AppendLine("                     , @Date                                  ");
        _sql_txt.AppendLine("                     , @Amount                                ");
        _sql_txt.AppendLine("                     , @TermName                              ");
        _sql_txt.AppendLine("                     , @ProviderId                            ");
        _sql_txt.AppendLine("                     , @HandpayType                           ");
        _sql_txt.AppendLine("                     , @JackpotIdx                            ");
        _sql_txt.AppendLine("                     , @JackpotName                           ");
        _sql_txt.AppendLine("                     , @AwardedOnTerminalId                   ");
        _sql_txt.AppendLine("                     , @AwardedToAccountId                    ");
        _sql_txt.AppendLine("                     , @MovementId                            ");
        _sql_txt.AppendLine("                     , @HpStatus                              ");
        _sql_txt.AppendLine("                     , @HpPaymentMode                         ");
        _sql_txt.AppendLine("                     , @Amt0                                  ");
        _sql_txt.AppendLine("                     , @cur0                                  ");
        _sql_txt.AppendLine("                    )                                         ");

        _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx);

        _cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
        _cmd.Parameters.Add("@ProviderId", SqlDbType.NVarChar).Value = ProviderId;
        _cmd.Parameters.Add("@TermName", SqlDbType.NVarChar).Value = TerminalName;
        _cmd.Parameters.Add("@Amount", SqlDbType.Money).Value = JackpotPrize;
        _cmd.Parameters.Add("@HandpayType", SqlDbType.Int).Value = (Int32)HANDPAY_TYPE.SITE_JACKPOT;
        // The index is the jackpot id plus the modifier, e.g. Id 12 with the default 1000 gives
        // 1012.
        _cmd.Parameters.Add("@JackpotIdx", SqlDbType.Int).Value = JackpotInfo.Id + JackpotIdModifier;
        _cmd.Parameters.Add("@JackpotName", SqlDbType.NVarChar).Value = JackpotInfo.Name;
        _cmd.Parameters.Add("@AwardedOnTerminalId", SqlDbType.Int).Value = AwardedOnTerminalId;
        _cmd.Parameters.Add("@AwardedToAccountId", SqlDbType.BigInt).Value = AwardedToAccountId;
        _cmd.Parameters.Add("@Date", SqlDbType.DateTime).Value = HandpayDate;
        // Movement id 0 means the handpay is still PENDING; any other value marks it PAID and is
        // stored as HP_MOVEMENT_ID.
        _cmd.Parameters.Add("@HpStatus", SqlDbType.Int).Value = (MovementId == 0) ? HANDPAY_STATUS.PENDING : HANDPAY_STATUS.PAID;
        // The payment mode is taken from the Handpays.SiteJackpotPaymentMode setting, not from the
        // jackpot.
        _cmd.Parameters.Add("@HpPaymentMode", SqlDbType.Int).Value = (Int32)Handpays.SiteJackpotPaymentMode;
        _cmd.Parameters.Add("@MovementId", SqlDbType.BigInt).Value = (MovementId == 0) ? (Object)DBNull.Value : MovementId;
        // The first amount/currency pair repeats the prize in the national currency.
        _cmd.Parameters.Add("@Amt0", SqlDbType.Money).Value = JackpotPrize;
        _cmd.Parameters.Add("@Cur0", SqlDbType.NVarChar).Value = CurrencyExchange.GetNationalCurrency();

        // Any outcome other than exactly one inserted row counts as failure.
        if (_cmd.ExecuteNonQuery() != 1)
        {
          Log.Error("JackpotAwardEvents.JackpotAward Insert Handpay Failed!");

          return false;
        }
      }
      catch (Exception ex)
      {
        // Insert errors are logged and returned as false; HandpayDate still holds the timestamp
        // set above.
        Log.Exception(ex);

        return false;
      }

      return true;
    } // DB_InsertHandpay

    /// <summary>
    /// Obtener valores de Terminals(Site)
    /// </summary>
    /// <param name="Trx"></param>
    /// <param name="TerminalId"></param>
    /// <param name="ProviderId"></param>
    /// <param name="TerminalName"></param>
    /// <returns></returns>
    private static Boolean DB_ReadSiteTerminal(SqlTransaction Trx
                                                , out Int32 TerminalId
                                                , out String ProviderId
                                                , out String TerminalName)
    {
      StringBuilder _sql_txt;
      SqlCommand _cmd;
      SqlDataReader _obj;

      // The out values default to 0 and empty strings so they are assigned even when the lookup
      // fails.
      TerminalId = 0;
      ProviderId = "";
      TerminalName = "";
      _obj = null;

      try
      {
        _sql_txt = new StringBuilder();
        _sql_txt.AppendLine("SELECT   TE_TERMINAL_ID                                                ");
        _sql_txt.AppendLine("       , TE_PROVIDER_ID                                                ");
        _sql_txt.AppendLine("       , TE_NAME                                                       ");
        _sql_txt.AppendLine("  FROM   TERMINALS                                                     ");
        // Picks the SITE terminal with the lowest id. If there is none, MIN yields NULL, no row
        // matches, and Read() returns false.
        _sql_txt.AppendLine(" WHERE   TE_TERMINAL_ID = (SELECT   MIN(TE_TERMINAL_ID)                ");
        _sql_txt.AppendLine("                             FROM   TERMINALS                          ");
        _sql_txt.AppendLine("                            WHERE   TE_TERMINAL_TYPE = @pTerminalType) ");

        _cmd = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx);
        _cmd.Parameters.Add("@pTerminalType", SqlDbType.SmallInt).Value = TerminalTypes.SITE;

        _obj = _cmd.ExecuteReader();
        if (!_obj.Read())
        {
          Log.Error("JackpotAwardEvents.NotificationAndHandpay (Read Terminals(Site) Failed!)");

          return false;
        }

        TerminalId = _obj.GetInt32(_obj.GetOrdinal("TE_TERMINAL_ID"));
        // A NULL provider id or name makes GetString throw, and the catch turns that into false.
        ProviderId = _obj.GetString(_obj.GetOrdinal("TE_PROVIDER_ID"));
        TerminalName = _obj.GetString(_obj.GetOrdinal("TE_NAME"));

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
      finally
      {
        // The finally block closes the reader on every path, including the early return when no
        // row is found.
        if (_obj != null)
        {
          _obj.Close();
          _obj.Dispose();
          _obj = null;
        }
      }
    } // DB_ReadSiteTerminal

  } // JackpotNotificationEGM
} // WELVOLIA.Common.Jackpot
