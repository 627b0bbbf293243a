/*
 * Builds the collection summary voucher for a venue from plain values. Create calls the base setup
 * with PrintHtml and the int operation code cast to OperationCode. It then fills the collected
 * terminal count and the amounts, copies session, terminal and user details into
 * CashierInformation, and adds a new VenueInfo. The DTO handed to the base constructor is a new
 * VoucherCollectionResultDto.
 */
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherVenueCollectionSummaryFactory : VoucherInformationFactory<VoucherCollectionResultDto>
    {
        #region Constructors

        public VoucherVenueCollectionSummaryFactory() : base(new VoucherCollectionResultDto())
        {
        }

        #endregion

        #region Public Methods

        public VoucherCollectionResultDto Create(long operationId,
                                                 int operationCode,
                                                 int numTerminalsCollected,
                                                 decimal grossAmount,
                                                 decimal kioskRefillAmount,
                                                 decimal conceptInAmount,
                                                 decimal conceptOutAmount,
                                                 decimal netAmount,
                                                 int venueId,
                                                 string externalVenueId,
                                                 string shortName,
                                                 string fullName,
                                                 CashierSessionInfo cashierSessionInfo,
                                                 int userId,
                                                 string userName,
                                                 string userFullName,
                                                 int userType,
                                                 bool isCollectorUser,
                                                 SqlTransaction sqlTransaction)
        {
            // Print mode is fixed to PrintHtml. This cast to OperationCode, like the one to
            // GU_USER_TYPE below, does not check that the number matches a defined member, so an
            // unknown code passes through as is.
            VoucherCollectionResultDto dto = Create(operationId,
                                                    Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.PrintHtml,
                                                    (OperationCode) operationCode,
                                                    sqlTransaction);

            dto.NumCollectedTerminals = numTerminalsCollected;
            // The amounts are stored as given; netAmount is not recomputed from the gross, refill
            // and concept amounts, so the caller must keep them consistent.
            dto.GrossAmount = grossAmount;
            dto.KioskRefillAmount = kioskRefillAmount;
            dto.ConceptInAmount = conceptInAmount;
            dto.ConceptOutAmount = conceptOutAmount;
            dto.NetAmount = netAmount;
            // cashierSessionInfo is dereferenced for these fields, so a null session throws here.
            // Only its authorizer, session id and terminal fields are used; the venue id comes
            // from the separate argument.
            dto.CashierInformation.AuthorizedByUserId = cashierSessionInfo.AuthorizedByUserId;
            dto.CashierInformation.AuthorizedByUserName = cashierSessionInfo.AuthorizedByUserName;
            dto.CashierInformation.SessionId = cashierSessionInfo.CashierSessionId;
            dto.CashierInformation.TerminalId = cashierSessionInfo.TerminalId;
            dto.CashierInformation.TerminalName = cashierSessionInfo.TerminalName;
            dto.CashierInformation.VenueId = venueId;
            // Both gaming table flags are forced false for this voucher, whatever the session.
            dto.CashierInformation.IsGamingTable = false;
            dto.CashierInformation.UserInfo.Id = userId;
            dto.CashierInformation.UserInfo.Name = userName;
            dto.CashierInformation.UserInfo.FullName = userFullName;
            dto.CashierInformation.UserInfo.Type = (GU_USER_TYPE) userType;
            dto.CashierInformation.UserInfo.IsUserGamingTable = false;
            dto.CashierInformation.UserInfo.IsCollectorUser = isCollectorUser;
            // dto.UserInfo takes the user info just filled in, so it carries the same id, names,
            // type and collector flag.
            dto.UserInfo = dto.CashierInformation.UserInfo;
            dto.VenueInfo = new VenueInfo
            {
                Id = venueId,
                ExternalVenueId = externalVenueId,
                ShortName = shortName,
                FullName = fullName
            };

            return dto;
        }

        #endregion
    }
}
