/*
 * Builds the data object for a terminal draw voucher from a recharge's input and output
 * parameters. Three Create overloads chain together. The first sets the status check flag to true,
 * and the second adds a Buffet that does not apply and has an undefined draw type. The third
 * obtains the inherited voucher, maps the recharge parameters into their voucher forms, and stores
 * the winner, loser, status-check and Buffet values.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Database;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherBuilderGetVoucherTerminalDrawFactory : VoucherInformationFactory<VoucherBuilderGetVoucherTerminalDrawDto>
    {
        /// <summary>
        /// Mappers built once in the constructor and reused by each Create call.
        /// </summary>
        RechargeInputParametersMapper _rechargeInputParametersMapper;
        RechargeOutputParametersMapper _rechargeOutputParametersMapper;

        public VoucherBuilderGetVoucherTerminalDrawFactory()
        {
            _rechargeInputParametersMapper = new RechargeInputParametersMapper();
            _rechargeOutputParametersMapper = new RechargeOutputParametersMapper();
        }

        public VoucherBuilderGetVoucherTerminalDrawDto Create(
            long operationId,
            PrintMode mode,
            string[] voucherAccountInfo,
            RechargeInputParameters inputParams,
            RechargeOutputParameters outputParams, 
            bool isWinner,
            bool loserVoucher,
            SqlTransaction sqlTransaction
           )
        {
            // Fills checkPsStatus with true for callers that do not choose.
            return Create(
                operationId,
                mode, 
                voucherAccountInfo, 
                inputParams, 
                outputParams, 
                isWinner, 
                loserVoucher,
                checkPsStatus: true,
                sqlTransaction
            );
        }
        
        public VoucherBuilderGetVoucherTerminalDrawDto Create(
            long operationId,
            PrintMode mode,
            string[] voucherAccountInfo,
            RechargeInputParameters inputParams,
            RechargeOutputParameters outputParams, 
            bool isWinner,
            bool loserVoucher,
            bool checkPsStatus,
            SqlTransaction sqlTransaction
           )
        {

            // Default Buffet for callers without one: Apply is false and DrawType is Undefined.
            WELVOLIA.Common.TerminalDraw.Buffet buffet = new WELVOLIA.Common.TerminalDraw.Buffet();
            buffet.Apply = false;
            buffet.DrawType = TerminalDraw.DrawType.Undefined;
            
            return Create(
                operationId,
                mode, 
                voucherAccountInfo, 
                inputParams, 
                outputParams, 
                isWinner, 
                loserVoucher,
                checkPsStatus,
                buffet,
                sqlTransaction
            );
        }
        
        public VoucherBuilderGetVoucherTerminalDrawDto Create(
            long operationId,
            PrintMode mode,
            string[] voucherAccountInfo,
            RechargeInputParameters inputParams,
            RechargeOutputParameters outputParams, 
            bool isWinner,
            bool loserVoucher,
            bool checkPsStatus,
            WELVOLIA.Common.TerminalDraw.Buffet buffet,
            SqlTransaction sqlTransaction
           )
        {

            // Called without an operation code. The assignments below write onto
            // VoucherInformation, so they follow this call.
            base.Create(
               operationId,
               mode,
               sqlTransaction);

           // The account text goes to AccountInfo here, not to VoucherAccountInfo as in the other
           // voucher types.
           VoucherInformation.AccountInfo = voucherAccountInfo;
           VoucherInformation.InputParams = _rechargeInputParametersMapper.Map(inputParams);
           VoucherInformation.OutputParams = _rechargeOutputParametersMapper.Map(outputParams);
           VoucherInformation.IsWinner = isWinner;
           VoucherInformation.LoserVoucher = loserVoucher;
           VoucherInformation.CheckPsStatus = checkPsStatus;
           VoucherInformation.Buffet = buffet;
           return VoucherInformation;
        }
    }
}
