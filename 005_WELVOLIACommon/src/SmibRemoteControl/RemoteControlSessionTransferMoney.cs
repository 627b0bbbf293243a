/*
 * Money-transfer command carrying a play session id, a transaction id and a three-part balance,
 * each written as its own Param. The ids are read-only from outside and change only through the
 * constructor or LoadXml. Balance is the object handed to the constructor, not a copy, so loading
 * XML zeroes and refills that same instance in place.
 */
using System;
using System.Text;

namespace WELVOLIA.Common.SmibRemoteControl
{
    /// <summary>
    /// Payload for transfers
    /// </summary>
    public class RemoteControlSessionTransferMoney : RemoteControlSessionCommand
    {
        #region Members

        private long _transactionId;
        private long _playSessionId;

        #endregion

        #region Properties

        public long PlaySessionId
        {
            get
            {
                return _playSessionId;
            }
        }

        public long TransactionId
        {
            get
            {
                return _transactionId;
            }
        }

        public WalletApp_Balance Balance { get; }

        #endregion

        #region Xml


        /// <summary>
        /// Example: session 5, transaction 7 and a balance of 100 cashable, 20 NR and 30 RE produce
        /// Params in the order PlaySessionId=5, TransactionId=7, CashableCents=100,
        /// PromoRECents=30, PromoNRCents=20.
        /// </summary>
        protected override string AddPropertiesToXml()
        {
            var xmlMessage = new StringBuilder();
            xmlMessage.Append(AddPropertyToXml("PlaySessionId", PlaySessionId.ToString()));
            xmlMessage.Append(AddPropertyToXml("TransactionId", _transactionId.ToString()));
            xmlMessage.Append(AddPropertyToXml("CashableCents", Balance.CashableCents.ToString()));
            xmlMessage.Append(AddPropertyToXml("PromoRECents", Balance.PromoRECents.ToString()));
            xmlMessage.Append(AddPropertyToXml("PromoNRCents", Balance.PromoNRCents.ToString()));
            return xmlMessage.ToString();
        }

        protected override void Initialize()
        {
            _playSessionId = 0;
            _transactionId = 0;
            // Zeroed in place because Balance has no setter; any other holder of this instance
            // sees the reset.
            Balance.Zero();
        }

        protected override void SetPropertyFromXml(string propertyName, string propertyValue)
        {
            // Values must be integer text, since Convert.ToInt64 throws FormatException otherwise;
            // unknown names are ignored.
            switch (propertyName)
            {
                case "PlaySessionId":
                    _playSessionId = Convert.ToInt64(propertyValue);
                    break;
                case "TransactionId":
                    _transactionId = Convert.ToInt64(propertyValue);
                    break;
                case "CashableCents":
                    Balance.CashableCents = Convert.ToInt64(propertyValue);
                    break;
                case "PromoRECents":
                    Balance.PromoRECents = Convert.ToInt64(propertyValue);
                    break;
                case "PromoNRCents":
                    Balance.PromoNRCents = Convert.ToInt64(propertyValue);
                    break;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The parameterless form builds a fresh zero balance, which the factory relies on before
        /// LoadXml.
        /// </summary>
        public RemoteControlSessionTransferMoney() : this(0, 0, new WalletApp_Balance())
        {

        }
        public RemoteControlSessionTransferMoney(long playSessionId, long transactionId, WalletApp_Balance balance)
            : base(WCP_RemoteControlType.RCT_CODE_TRANSFER_MONEY)
        {
            _playSessionId = playSessionId;
            _transactionId = transactionId;
            Balance = balance;
        }
        #endregion
    }
}
