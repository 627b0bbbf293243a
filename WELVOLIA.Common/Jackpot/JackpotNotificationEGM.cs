/*
 * Pays out a site jackpot prize for a play session in one of three ways, chosen by the jackpot's
 * payout mode. For EGM and Automatic modes, NotificationAndHandpay looks up the site terminal and
 * inserts a pending HANDPAYS row through DB_InsertHandpay. In Automatic mode it pays that handpay
 * at once through Handpays, and it queues a WCP set-jackpot command to the winning terminal when
 * the winner's card data can be read. For EGMBonusing it records a bonus for the winning account
 * instead. Every database step runs in the caller's SqlTransaction, and failures come back as
 * false rather than exceptions, leaving commit or rollback to the caller.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using static WELVOLIA.Common.Handpays;
using WELVOLIA.Common.MultiPromos;
using WELVOLIA.Common.Jackpot;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.Jackpot
{
  public class JackpotNotificationEGM
  {
    #region PUBLIC METHODS

    /// <summary>
    /// Notification and Handpay
    /// </summary>
    public static bool NotificationAndHandpay(Jackpot JackpotInfo
                                            , InfoPlaySession InfoPlaySession
                                            , Int64 JackpotDetailIdx
                                            , Decimal Prize
                                            , Int64 DetailsSharedId
                                            , SqlTransaction SqlTrx)
    {
      Int32 _terminalId;
      String _providerId;
      String _terminalName;
      DateTime HandpayDate;
      Terminal.TerminalInfo _terminalInfo;

      try
      {
        // A zero prize does nothing and counts as success, so no handpay, notification or bonus is
        // written.
        if (Prize==0)
        {
          return true;
        }
        // Payout modes other than EGM, Automatic and EGMBonusing skip both blocks and still return
        // true.
        if (JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.EGM || JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.Automatic)
        {
          // Get terminal info
          if (!Terminal.Trx_GetTerminalInfo(InfoPlaySession.TerminalId, out _terminalInfo, SqlTrx))
          {
            // A failed terminal lookup does not stop the award; only the notification's machine
            // name is affected, ending up empty.
            _terminalInfo.Name = "";
          }

          // Get site data
          if (!DB_ReadSiteTerminal(SqlTrx, out _terminalId, out _providerId, out _terminalName))
          {
            // The handpay row is recorded against the site terminal rather than the winning
            // terminal, so without a site terminal the whole award fails.
            return false;
          }

          // Register handpay
          if (!DB_InsertHandpay(JackpotInfo
                              , _terminalId
                              , _providerId
                              , _terminalName
                              , Prize
                              , InfoPlaySession.TerminalId
                              , InfoPlaySession.AccountId
                              , 0 // MovementId(Not yet available: See Wcp_TITOProcessAskForRequestHandpay)
                              , SqlTrx
                              , out HandpayDate))
          {
            // The insert above passes MovementId 0, so the row is stored PENDING with a NULL
            // HP_MOVEMENT_ID. Its HandpayDate is reused below so that the payment and the
            // notification carry the same time.
            return false;
          }

          // Only Automatic mode pays the pending handpay here; in EGM mode it stays pending.
          if (JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.Automatic)
          {
            // The parameters describe the site terminal that owns the handpay, while
            // SiteJackpotAwardedOnTerminalId keeps the terminal where the jackpot was hit.
            Handpays.HandpayRegisterOrCancelParameters _parameters = new Handpays.HandpayRegisterOrCancelParameters();
            _parameters.TerminalId = _terminalId;
            _parameters.TerminalProvider = _providerId;
            _parameters.TerminalName = _terminalName;
            _parameters.HandpayType = HANDPAY_TYPE.JACKPOT_SITE;
            _parameters.HandpayAmount = Prize;
            _parameters.HandpayAmt0 = Prize;
            _parameters.HandpayCur0 = CurrencyExchange.GetNationalCurrency();
            _parameters.HandpayAmount = Prize;
            _parameters.HandpayDate = HandpayDate;
            _parameters.CancelHandpay = false;
            _parameters.SiteJackpotAwardedOnTerminalId = InfoPlaySession.TerminalId;
            
            // A failed automatic payment fails the whole award, so no notification is queued.
            if (!Handpays.AutomaticallyPayHandPay(InfoPlaySession.AccountId
                                                , _parameters
                                                , SqlTrx))
            {
              return false;
            }
          }

          SiteJackpotAwarded _jackpot_notification;
          _jackpot_notification = new SiteJackpotAwarded();
          _jackpot_notification.JackpotId = 0;
          _jackpot_notification.JackpotDatetime = HandpayDate;
          _jackpot_notification.JackpotLevelId = JackpotInfo.Id;
          _jackpot_notification.JackpotLevelName = JackpotInfo.Name;
          // Converting to Int64 drops fractions of a cent: a prize of 12.345 gives 1234 cents.
          _jackpot_notification.JackpotAmountCents = (Int64)(Prize * 100);
          _jackpot_notification.JackpotMachineName = "";
          _jackpot_notification.JackpotMachineName = _terminalInfo.Name;
          
          CardData _cardInfo;
          // DB_CardGetAllData fills this object in place; if that read fails, the terminal gets no
          // jackpot command, yet the award still returns true.
          _cardInfo = new CardData();
          // The notification is only sent when the winner info is available
          if (CardData.DB_CardGetAllData(InfoPlaySession.AccountId, _cardInfo, SqlTrx))
          {
            _jackpot_notification.WinnerTrackData = _cardInfo.TrackData;
            _jackpot_notification.WinnerHolderName = _cardInfo.PlayerTracking.HolderName3;

            _jackpot_notification.ParametersShowOnlyToWinner = 0;
            // Show times come from general parameters in the SasHost group, with 60 seconds passed
            // as the default.
            _jackpot_notification.ParametersWinnerShowTimeSeconds = GeneralParam.GetInt32("SasHost", "SiteJackpotWinnerShowTimeSeconds", 60);
            _jackpot_notification.ParametersNoWinnerShowTimeSeconds = GeneralParam.GetInt32("SasHost", "SiteJackpotNoWinnerShowTimeSeconds", 60);

            // The command is queued for the winning terminal, not the site terminal, with the
            // notification serialized to XML as its payload.
            WcpCommands.InsertWcpCommand(InfoPlaySession.TerminalId,
                                         WCP_CommandCode.WCP_CommandSetJackpot,
                                         _jackpot_notification.ToXml(),
                                         SqlTrx);
          }

        }
        // EGMBonusing skips the handpay path and credits the whole prize to the account as
        // redeemable, with both promotional parts at zero.
        if (JackpotInfo.PayoutMode == JackpotBase.PayoutModeType.EGMBonusing)
        {
          MultiPromos.AccountBalance accountBalance = new MultiPromos.AccountBalance();
          BonusAwardInfo bonusAward = new BonusAwardInfo();

          accountBalance.Redeemable = Prize;
          accountBalance.PromoRedeemable = 0;
          accountBalance.PromoNotRedeemable = 0;

          bonusAward.SourceType = 1;
          // The bonus targets the terminal and account of the play session; the remaining source
          // fields are fixed values.
          bonusAward.TargetTerminalId = InfoPlaySession.TerminalId;
          bonusAward.TargetType = 1;
          bonusAward.SourceBigInt1 = 0;
          bonusAward.SourceBigInt2 = 0;
          bonusAward.SourceInt1 = 0;
          bonusAward.SourceInt2 = 0;
          bonusAward.TargetAccountId = InfoPlaySession.AccountId;
          // A failed bonus insert makes the whole award return false.
          if (!Bonusing.JackpotDetailInsertToBonus(JackpotDetailIdx, JackpotInfo.Id, accountBalance, bonusAward, DetailsSharedId, SqlTrx))
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception is logged and turned into false; work already done in SqlTrx is not undone
        // here.
        Log.Error("JackpotAwardEvents.NotificationAndHandpay");
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Inserts a site-jackpot handpay with 0 as the index modifier, so HP_SITE_JACKPOT_INDEX holds
    /// the jackpot Id unchanged. A nonzero MovementId stores the row as PAID.
    /// </summary>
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
      return DB_InsertHandpay(JackpotInfo, TerminalId, ProviderId, TerminalName, JackpotPrize, AwardedOnTerminalId, AwardedToAccountId, MovementId, Trx, out HandpayDate, 0); 
      
    
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Inserts one HANDPAYS row of type JACKPOT_SITE in the given transaction and returns its
    /// timestamp through HandpayDate. JackpotIdModifier is added to the jackpot Id for the stored
    /// index: for Id 5, the default gives 1005 (the NotificationAndHandpay path), while the 0 from
    /// Jackpot_InsertHandPay gives 5.
    /// </summary>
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
      // Assigned before the try so that the out parameter is set even when the insert fails.
      HandpayDate = WGDB.Now;

      try
      {
        StringBuilder _sql = new StringBuilder();
        _sql.AppendLine("INSERT INTO HANDPAYS ( HP_TERMINAL_ID                         ");
        _sql.AppendLine("                     , HP_DATETIME                            ");
        _sql.AppendLine("                     , HP_AMOUNT                              ");
        _sql.AppendLine("                     , HP_TE_NAME                             ");
        _sql.AppendLine("                     , HP_TE_PROVIDER_ID                      ");
        _sql.AppendLine("                     , HP_TYPE                                ");
        _sql.AppendLine("                     , HP_SITE_JACKPOT_INDEX                  ");
        _sql.AppendLine("                     , HP_SITE_JACKPOT_NAME                   ");
        _sql.AppendLine("                     , HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID ");
        _sql.AppendLine("                     , HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID  ");
        _sql.AppendLine("                     , HP_MOVEMENT_ID                         ");
        _sql.AppendLine("                     , HP_STATUS                              ");
        _sql.AppendLine("                     , HP_PAYMENT_MODE                        ");
        _sql.AppendLine("                     , HP_AMT0                                ");
        _sql.AppendLine("                     , HP_CUR0                                ");
        _sql.AppendLine("                     )                                        ");
        _sql.AppendLine("             VALUES  ( @TerminalId                            ");
        _sql.AppendLine("                     , @Date                                  ");
        _sql.AppendLine("                     , @Amount                                ");
        _sql.AppendLine("                     , @TermName                              ");
        _sql.AppendLine("                     , @ProviderId                            ");
        _sql.AppendLine("                     , @HandpayType                           ");
        _sql.AppendLine("                     , @JackpotIdx                            ");
        _sql.AppendLine("                     , @JackpotName                           ");
        _sql.AppendLine("                     , @AwardedOnTerminalId                   ");
        _sql.AppendLine("                     , @AwardedToAccountId                    ");
        _sql.AppendLine("                     , @MovementId                            ");
        _sql.AppendLine("                     , @HpStatus                              ");
        _sql.AppendLine("                     , @HpPaymentMode                         ");
        _sql.AppendLine("                     , @Amt0                                  ");
        _sql.AppendLine("                     , @cur0                                  ");
        _sql.AppendLine("                    )                                         ");

        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@ProviderId", SqlDbType.NVarChar).Value = ProviderId; 
          _cmd.Parameters.Add("@TermName", SqlDbType.NVarChar).Value = TerminalName;
          _cmd.Parameters.Add("@Amount", SqlDbType.Money).Value = JackpotPrize;
          _cmd.Parameters.Add("@HandpayType", SqlDbType.Int).Value = (Int32)HANDPAY_TYPE.JACKPOT_SITE;
          _cmd.Parameters.Add("@JackpotIdx", SqlDbType.Int).Value = JackpotInfo.Id + JackpotIdModifier;
          _cmd.Parameters.Add("@JackpotName", SqlDbType.NVarChar).Value = JackpotInfo.Name;
          _cmd.Parameters.Add("@AwardedOnTerminalId", SqlDbType.Int).Value = AwardedOnTerminalId;
          _cmd.Parameters.Add("@AwardedToAccountId", SqlDbType.BigInt).Value = AwardedToAccountId;
          _cmd.Parameters.Add("@Date", SqlDbType.DateTime).Value = HandpayDate;
          // Status and movement go together: MovementId 0 stores PENDING with a NULL movement, and
          // any other value stores PAID with that movement.
          _cmd.Parameters.Add("@HpStatus", SqlDbType.Int).Value = MovementId == 0
                                                                  ? Bralavia.Constants.Legacy.HANDPAY_STATUS.PENDING
                                                                  : Bralavia.Constants.Legacy.HANDPAY_STATUS.PAID;
          _cmd.Parameters.Add("@HpPaymentMode", SqlDbType.Int).Value = (Int32)Handpays.SiteJackpotPaymentMode;
          _cmd.Parameters.Add("@MovementId", SqlDbType.BigInt).Value = MovementId == 0 ? (Object)DBNull.Value : MovementId;
          _cmd.Parameters.Add("@Amt0", SqlDbType.Money).Value = JackpotPrize;
          _cmd.Parameters.Add("@Cur0", SqlDbType.NVarChar).Value = CurrencyExchange.GetNationalCurrency();

          // Anything other than exactly one inserted row is treated as failure.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("JackpotAwardEvents.JackpotAward Insert Handpay Failed!");
            return false;
          }
        }
      }
      catch (Exception _ex)
      {
        // SQL errors are logged and reported as false; the transaction is left to the caller.
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Read site information
    /// </summary>
    private static Boolean DB_ReadSiteTerminal(SqlTransaction Trx, out Int32 TerminalId, out String ProviderId, out String TerminalName)
    {
      // Declared outside the try so that the finally block can close the reader however the method
      // exits.
      SqlDataReader _sql_reader = null;
      // Outputs get neutral values first, so callers see 0 and empty strings when no site terminal
      // is found or the query throws.
      TerminalId = 0;
      ProviderId = "";
      TerminalName = "";

      try
      {
        StringBuilder _sql = new StringBuilder();
        _sql.AppendLine("SELECT   TE_TERMINAL_ID                                                ");
        _sql.AppendLine("       , TE_PROVIDER_ID                                                ");
        _sql.AppendLine("       , TE_NAME                                                       ");
        _sql.AppendLine("  FROM   TERMINALS                                                     ");
        // Picks the lowest TE_TERMINAL_ID among SITE terminals, so the choice is stable when there
        // are several; if there are none, no row comes back and the method returns false.
        _sql.AppendLine(" WHERE   TE_TERMINAL_ID = (SELECT   MIN(TE_TERMINAL_ID)                ");
        _sql.AppendLine("                             FROM   TERMINALS                          ");
        _sql.AppendLine("                            WHERE   TE_TERMINAL_TYPE = @pTerminalType) ");
      
        using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalType", SqlDbType.SmallInt).Value = TerminalTypes.SITE;

          _sql_reader = _cmd.ExecuteReader();
          if (!_sql_reader.Read())
          {
            Log.Error("JackpotAwardEvents.NotificationAndHandpay (Read Terminals(Site) Failed!)");
            return false;
          }

          // Columns are looked up by name; a NULL provider or name makes GetString throw, which is
          // logged and returns false.
          TerminalId = _sql_reader.GetInt32(_sql_reader.GetOrdinal("TE_TERMINAL_ID"));
          ProviderId = _sql_reader.GetString(_sql_reader.GetOrdinal("TE_PROVIDER_ID"));
          TerminalName = _sql_reader.GetString(_sql_reader.GetOrdinal("TE_NAME")); 
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        if (_sql_reader != null)
        {
          _sql_reader.Close();
          _sql_reader.Dispose();
          _sql_reader = null;
        }
      }

      return false;
    }
    #endregion

  }
}
