/*
 * Builds the request for expiring buckets by inactivity. It captures two cashier session inputs,
 * the multisite-center status, the manual study-period setting and callbacks for writing account
 * and cashier movements. Both session inputs are read within one DB_TRX and stored as mapped DTOs.
 */
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using Bralavia.LoyaltyProgram.Application.CoreFramework;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common.BucketsFactory
{
    public static class BucketsExpirationByInactivityDaysFactory
    {
        public static BucketsExpirationByInactivityDaysRequestDto Create()
        {
            ILoyaltyProgramLevelsController loyaltyProgramLevelsController = new LoyaltyProgramLevelsController(Bralavia.Logger.Log.GetLogger());

            CashierSessionInfoDto cashierSessionInfoDtoInput1 = null;
            CashierSessionInfoDto cashierSessionInfoDtoInput2 = null;

            using (Bralavia.Database.DB_TRX dbTrx = new Bralavia.Database.DB_TRX())
            {
                CashierSessionInfo cashierSessionInfo = CommonCashierInformation.CashierSessionInfo();
                CashierSessionInfo cashierSessionInfo2 = cashierSessionInfo;
                
                // Outside a multisite center, the current session is re-read by id, and if that
                // read fails the current session is kept. In a center, both inputs are the same
                // session.
                if (!WELVOLIA.CommonA.Misc.IsMultisiteCenter())
                {
                    if (!Cashier.GetCashierSessionById(cashierSessionInfo.CashierSessionId, out cashierSessionInfo2, dbTrx.SqlTransaction))
                    {
                        cashierSessionInfo2 = cashierSessionInfo;
                    }
                }
                
                cashierSessionInfoDtoInput1 = OperationsMapper.Map(cashierSessionInfo);
                cashierSessionInfoDtoInput2 = OperationsMapper.Map(cashierSessionInfo2);
            }

            // CashierSessionInfo holds only an id: 0 in a multisite center, otherwise the
            // SYS_SYSTEM system session's id. The three account-movement entries all name
            // CreateAccountMovements, and the compiler picks the overload whose signature matches
            // each delegate type.
            return new BucketsExpirationByInactivityDaysRequestDto
            {
                IsStudyPeriodManual = loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.IsStudyPeriodManual(),
                CashierSessionInfo =  new CashierSessionInfoDto { CashierSessionId = WELVOLIA.CommonA.Misc.IsMultisiteCenter() ? 0 : Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_SYSTEM).CashierSessionId },
                CreateAccountMovementsSessionInfo = CreateMovementsFactory.CreateAccountMovements,
                CreateAccountMovementsUpdateReason = CreateMovementsFactory.CreateAccountMovements,
                CreateAccountMovementsWithoutSession = CreateMovementsFactory.CreateAccountMovements,
                CreateCashierMovements = CreateMovementsFactory.CreateCashierMovements,
                ExistsAccount = ExistsAccount,
                IsCenter = WELVOLIA.CommonA.Misc.IsMultisiteCenter(),
                CashierSessionInfoInput1 = cashierSessionInfoDtoInput1,
                CashierSessionInfoInput2GetById = cashierSessionInfoDtoInput2
            };
        }

        /// <summary>
        /// Returns only the exists flag that Accounts.ExistsAccount fills, working on the caller's
        /// transaction cast to SqlTransaction.
        /// </summary>
        private static bool ExistsAccount(long accountId, System.Data.IDbTransaction transaction)
        {
            Accounts.ExistsAccount(accountId, out bool exists, (System.Data.SqlClient.SqlTransaction)transaction);
            return exists;
        }
    }
}
