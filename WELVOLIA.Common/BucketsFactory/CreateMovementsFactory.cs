/*
 * Creates account and cashier movement requests and the methods that persist them. Each
 * CreateCreateAccountMovementsRequestDto overload copies the same operation, account and amount
 * fields and sets exactly one callback field: SessionInfo, UpdateReason, WithoutSession or
 * Terminal. That field is bound to the CreateAccountMovements overload matching its delegate type,
 * so the field that is set decides how the movement is later written. Every CreateAccountMovements
 * and CreateCashierMovements overload adds a single row to a movements table, saves it on the
 * given transaction and returns false when the save fails.
 */
using System.Data;
using System.Data.SqlClient;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Enums;

namespace WELVOLIA.Common.BucketsFactory
{
    public static class CreateMovementsFactory
    {
        /// <summary>
        /// Builds a request for the session-aware path, whose callback later receives a cashier
        /// session DTO, or null to fall back to the SYS_SYSTEM system session. The reason defaults
        /// to an empty string.
        /// </summary>
        public static CreateAccountMovementsRequestDto CreateCreateAccountMovementsRequestDto(
            MovementType movementType,
            CashierSessionInfo CashierSession,
            long operationId,
            decimal initBalance,
            decimal addAmount,
            decimal subAmount,
            decimal finalBalance,
            long accountId,
            string reason = "")
        {
            return new CreateAccountMovementsRequestDto
            {
                MovementType = movementType,
                OperationId = operationId,
                InitBalance = initBalance,
                AddAmount = addAmount,
                AccountId = accountId,
                FinalBalance = finalBalance,
                SubAmount = subAmount,
                Reason = reason,
                CreateAccountMovementsSessionInfo = CreateAccountMovements
            };
        }

        /// <summary>
        /// Builds a request for the update-reason path. reasonDescription becomes Reason, which
        /// that path writes as the detail description.
        /// </summary>
        public static CreateAccountMovementsRequestDto CreateCreateAccountMovementsRequestDto(
            MovementType movementType,
            long operationId,
            decimal initBalance,
            decimal addAmount,
            decimal subAmount,
            decimal finalBalance,
            long accountId,
            BucketsUpdateReason? bucketUpdateReason,
            string reasonDescription)
        {
            return new CreateAccountMovementsRequestDto
            {
                MovementType = movementType,
                OperationId = operationId,
                InitBalance = initBalance,
                AddAmount = addAmount,
                AccountId = accountId,
                FinalBalance = finalBalance,
                SubAmount = subAmount,
                Reason = reasonDescription,
                CreateAccountMovementsUpdateReason = CreateAccountMovements
            };
        }

        /// <summary>
        /// Builds a request for the path without a cashier session, whose movements table is
        /// constructed from zero and empty-string arguments.
        /// </summary>
        public static CreateAccountMovementsRequestDto CreateCreateAccountMovementsRequestDto(
            MovementType movementType,
            long operationId,
            decimal initBalance,
            decimal addAmount,
            decimal subAmount,
            decimal finalBalance,
            long accountId,
            string reason = "")
        {
            return new CreateAccountMovementsRequestDto
            {
                MovementType = movementType,
                OperationId = operationId,
                InitBalance = initBalance,
                AddAmount = addAmount,
                AccountId = accountId,
                FinalBalance = finalBalance,
                SubAmount = subAmount,
                Reason = reason,
                CreateAccountMovementsWithoutSession = CreateAccountMovements
            };
        }

        /// <summary>
        /// Builds a request for the terminal path, which writes Reason as the other description and
        /// leaves the detail description empty.
        /// </summary>
        public static CreateAccountMovementsRequestDto CreateCreateAccountMovementsRequestDto(
            MovementType movementType,
            long operationId,
            decimal initBalance,
            decimal addAmount,
            decimal subAmount,
            decimal finalBalance,
            long accountId,
            BucketsUpdateReason? bucketUpdateReason,
            string reasonDescription,
            int terminalId,
            string terminalName)
        {
            return new CreateAccountMovementsRequestDto
            {
                MovementType = movementType,
                OperationId = operationId,
                InitBalance = initBalance,
                AddAmount = addAmount,
                AccountId = accountId,
                FinalBalance = finalBalance,
                SubAmount = subAmount,
                Reason = reasonDescription,
                CreateAccountMovementsTerminal = CreateAccountMovements
            };
        }

        /// <summary>
        /// Builds a cashier movement request whose callback resolves the session itself, using the
        /// SYS_SYSTEM system session when it receives null.
        /// </summary>
        public static CreateCashierMovementsRequestDto CreateCreateCashierMovementsRequestDto(
            CASHIER_MOVEMENT cashierMovement,
            CashierSessionInfo cashierSession,
            long operationId,
            decimal amount,
            long accountId,
            string trackData,
            string reason = "")
        {
            return new CreateCashierMovementsRequestDto
            {
                CreateCashierMovements = CreateCashierMovements,
                AccountId = accountId,
                TrackData = trackData,
                Amount = amount,
                OperationId = operationId,
                CashierMovement = cashierMovement,
                Reason = reason
            };
        }

        /// <summary>
        /// Writes one movement through a table built from zero and empty-string arguments instead
        /// of a cashier session. The DTO's MovementType is cast back to the enum, and the result is
        /// exactly Save's result.
        /// </summary>
        public static bool CreateAccountMovements(CreateAccountMovementsRequestDto request, IDbTransaction transaction)
        {
            AccountMovementsTable accountMovementsTable = new AccountMovementsTable(0, "", 0L, "");
            accountMovementsTable.Add(
                operation_id: request.OperationId,
                account_id: request.AccountId,
                type: (MovementType)request.MovementType,
                initial_balance: request.InitBalance,
                sub_amount: request.SubAmount,
                add_amount: request.AddAmount,
                final_balance: request.FinalBalance,
                detail_description: request.Reason);

            // Nothing is rolled back here; undoing earlier work on the transaction is up to its
            // owner.
            if (!accountMovementsTable.Save((SqlTransaction)transaction))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as the session-less write, plus an optional update reason. Null stays null, and a
        /// value such as 2 becomes (BucketsUpdateReason)2 by a plain cast, which C# allows even for
        /// numbers the enum does not define.
        /// </summary>
        public static bool CreateAccountMovements(CreateAccountMovementsRequestDto request, int? bucketUpdateReason,  IDbTransaction transaction)
        {
            AccountMovementsTable accountMovementsTable = new AccountMovementsTable(0, "", 0L, "");
            BucketsUpdateReason? updateReason = null;
            if (bucketUpdateReason != null)
            {
                updateReason = (BucketsUpdateReason)bucketUpdateReason.Value;
            }
            accountMovementsTable.Add(
                operation_id: request.OperationId,
                account_id: request.AccountId,
                type: (MovementType)request.MovementType,
                initial_balance: request.InitBalance,
                sub_amount: request.SubAmount,
                add_amount: request.AddAmount,
                final_balance: request.FinalBalance,
                detail_description: request.Reason,
                m_reason: updateReason);

            if (!accountMovementsTable.Save((SqlTransaction)transaction))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the movement tied to a cashier session. A null DTO means the SYS_SYSTEM system
        /// session is fetched; otherwise the DTO is mapped back to a CashierSessionInfo.
        /// </summary>
        public static bool CreateAccountMovements(CreateAccountMovementsRequestDto request,
            Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto cashierSessionInfo,
            IDbTransaction transaction)
        {
            CashierSessionInfo cashierSesion;
            if(cashierSessionInfo == null)
            {
                // Only the user type is given here, with no transaction or terminal name.
                cashierSesion = Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_SYSTEM);
            }
            else
            {
                cashierSesion = CommonBucketsMapper.Map(cashierSessionInfo);
            }
            
            // Unlike the session-less writes, the table is built from the chosen session.
            AccountMovementsTable accountMovementsTable = new AccountMovementsTable(cashierSesion);
            accountMovementsTable.Add(
                operation_id: request.OperationId,
                account_id: request.AccountId,
                type: (MovementType)request.MovementType,
                initial_balance: request.InitBalance,
                sub_amount: request.SubAmount,
                add_amount: request.AddAmount,
                final_balance: request.FinalBalance,
                detail_description: request.Reason);

            if (!accountMovementsTable.Save((SqlTransaction)transaction))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Terminal variant: stores the terminal id and name, converts the optional update reason
        /// as the overload above does, and passes 0 as the movement id.
        /// </summary>
        public static bool CreateAccountMovements(CreateAccountMovementsRequestDto request,
           int? bucketUpdateReason,
           int terminalId,
           string terminalName,
           IDbTransaction transaction)
        {
            BucketsUpdateReason? updateReason = null;
            if (bucketUpdateReason != null)
            {
                updateReason = (BucketsUpdateReason)bucketUpdateReason.Value;
            }
            long accountMovementId = 0;
            AccountMovementsTable accountMovementsTable = new AccountMovementsTable(0, "", 0L, "");

            // detail_description is empty and request.Reason goes to other_description, unlike the
            // other overloads here.
            accountMovementsTable.Add(
                operation_id: request.OperationId,
                account_id: request.AccountId,
                type: (MovementType)request.MovementType,
                initial_balance: request.InitBalance,
                sub_amount: request.SubAmount,
                add_amount: request.AddAmount,
                final_balance: request.FinalBalance,
                detail_description: string.Empty,
                sys_terminal_id: terminalId,
                sys_terminal_name: terminalName,
                other_description: request.Reason,
                account_movement_id: accountMovementId,
                m_reason: updateReason);

            if (!accountMovementsTable.Save((SqlTransaction)transaction))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors the session-aware account write for cashier movements. A null session means the
        /// SYS_SYSTEM system session, the request's movement value is cast to CASHIER_MOVEMENT, and
        /// Save's result is returned.
        /// </summary>
        public static bool CreateCashierMovements(CreateCashierMovementsRequestDto request,
            Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos.CashierSessionInfoDto cashierSessionInfo,
            IDbTransaction transaction)
        {
            CashierSessionInfo cashierSession;
            if (cashierSessionInfo == null)
            {
                cashierSession = Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_SYSTEM);
            }
            else
            {
                cashierSession = CommonBucketsMapper.Map(cashierSessionInfo);
            }

            // The table is bound to the chosen session, and the amount, account, track data and
            // reason go into its single row.
            var cashierMovementsTable = new CashierMovementsTable(cashierSession);
            cashierMovementsTable.Add(
                operation_id: request.OperationId,
                type:  (CASHIER_MOVEMENT)request.CashierMovement,
                amount: request.Amount,
                account_id: request.AccountId,
                track_data: request.TrackData,
                other_description: request.Reason);

            if (!cashierMovementsTable.Save((SqlTransaction)transaction))
            {
                return false;
            }

            return true;
        }
    }
}
