/*
 * Decides whether a cashier sale or payment must be checked by an external validation provider
 * and, when it must, passes the request to the provider class. All settings come from one
 * general-parameter group and are read through GeneralParam on every property access, with nothing
 * cached in this class. The authorization entry point reads the mode. HasToValidate then applies
 * three checks in order: operation code, cashless mode, and amount, where sale amounts are first
 * split between two companies. Each check that stops the call writes its own ValidationResult into
 * the output parameters. Helpers map operation codes to operation and business-line types, and
 * GetErrorMessageFromExternalProvider turns the stored provider result into cashier text.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
    /// <summary>
    /// Has no instance state; the only writable shared value is ExpedWCPLastActiveIP, which every
    /// caller in the process sees.
    /// </summary>
    public static class ExternalPaymentAndSaleValidationCommon
    {
        // Database Parameters
        private const string GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION = "ExternalPaymentAndSaleValidation";
        /// <summary>
        /// Read as an integer and cast to the mode enum by GetExternalPaymentValidationMode.
        /// </summary>
        private const string GP_SUBJECT_EPV_MODE = "Mode";
        private const string GP_SUBJECT_EPV_SERVER_ADDRESS1 = "ServerAddress1";
        private const string GP_SUBJECT_EPV_SERVER_ADDRESS2 = "ServerAddress2";
        private const string GP_SUBJECT_EPV_TIMEOUT_IN_MILLISECONDS = "TimeOutInMilliseconds";
        private const string GP_SUBJECT_EPV_DOMAIN = "Domain";
        private const string GP_SUBJECT_EPV_USERNAME = "Username";
        private const string GP_SUBJECT_EPV_PASSWORD = "Password";
        /// <summary>
        /// The three limit subjects are compared with &gt;= against the operation amount.
        /// Cashier.Payment.Limit applies to Pago codes and Cashier.Sale.Limit to Venta codes.
        /// Cashier.Payment.CashLimit is read only by HasToValidateSecondThresholdAmount.
        /// </summary>
        private const string GP_SUBJECT_EPV_CASHIER_PAYMENT_LIMIT = "Cashier.Payment.Limit";
        private const string GP_SUBJECT_EPV_CASHIER_PAYMENT_CASHLIMIT = "Cashier.Payment.CashLimit";
        private const string GP_SUBJECT_EPV_CASHIER_SALE_LIMIT = "Cashier.Sale.Limit";
        private const string GP_SUBJECT_EPV_WCP_FIXED_IP = "WCP.IP";
        private const string GP_SUBJECT_EPV_WCP_PORT = "WCP.Port";
        /// <summary>
        /// Compared with LOG_MODE_ENABLED in LogConnectionsToWS; any other stored value leaves
        /// trace logging off.
        /// </summary>
        private const string GP_SUBJECT_EPV_LOG_MODE = "Log.Mode";
        private const string GP_SUBJECT_EPV_THREAD_ENABLED = "Thread.Enabled";
        private const string GP_SUBJECT_EPV_THREAD_WAIT_SECONDS = "Thread.WaitSeconds";
        private const string GP_SUBJECT_EPV_THREAD_NUMBER_OPERATIONS = "Thread.NumberOperationsToProcess";
        // Default values
        private const int DEFAULT_EVP_MODE = (int)ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_DISABLED;
        private const String DEFAULT_EVP_SERVER_ADDRESS1 = "https://validation-server.example/ServiceReference.svc";
        private const String DEFAULT_EVP_SERVER_ADDRESS2 = "https://validation-server.example/ServiceReference.svc";
        /// <summary>
        /// 10000 milliseconds, that is 10 seconds, when no timeout parameter is stored.
        /// </summary>
        private const int DEFAULT_EVP_TIMEOUT_IN_MILLISECONDS = 10000;
        private const string DEFAULT_EVP_DOMAIN = "";
        private const string DEFAULT_EVP_USERNAME = "";
        private const string DEFAULT_EVP_PASSWORD = "";
        /// <summary>
        /// Zero limits combined with &gt;= comparisons mean that, unless a parameter is stored,
        /// every non-negative amount reaches the limit.
        /// </summary>
        private const decimal DEFAULT_EVP_CASHIER_PAYMENT_LIMIT = 0;
        private const decimal DEFAULT_EVP_CASHIER_PAYMENT_CASHLIMIT = 0;
        private const decimal DEFAULT_EVP_CASHIER_SALE_LIMIT = 0;
        private const string DEFAULT_EVP_WCP_FIXED_IP = "";
        private const string DEFAULT_EVP_WCP_PORT = "8085";
        private const int DEFAULT_EVP_LOG_MODE = (int)ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationLogMode.LOG_MODE_DISABLED;
        private const bool DEFAULT_EVP_THREAD_ENABLED = false;
        /// <summary>
        /// Default, minimum and maximum for the batch size; all three are passed together to
        /// GeneralParam.GetInt32 by ExpedThreadNumberOfRecordsToProcess.
        /// </summary>
        private const int DEFAULT_EVP_NUMBER_OF_RECORDS_TO_PROCESS_DEFAULT = 500;
        private const int DEFAULT_EVP_NUMBER_OF_RECORDS_TO_PROCESS_MIN = 1;
        private const int DEFAULT_EVP_NUMBER_OF_RECORDS_TO_PROCESS_MAX = 10000;
        /// <summary>
        /// Default, minimum and maximum for the thread wait in seconds, passed together by
        /// ExpedThreadWaitSeconds.
        /// </summary>
        private const int DEFAULT_EVP_WAIT_SECONDS_DEFAULT = 20;
        private const int DEFAULT_EVP_WAIT_SECONDS_MIN = 10;
        private const int DEFAULT_EVP_WAIT_SECONDS_MAX = 30;

        /// <summary>
        /// Matched exactly, case included, against the provider's ValidationMessage in
        /// GetErrorMessageFromExternalProvider to choose the authorization error text instead of
        /// the card recharge one.
        /// </summary>
        public const String VALIDATION_MESSAGE_ACCOUNT_NOT_AUTHORIZED = "EXPEDIENTE INCOMPLETO";
        public const String VALIDATION_MESSAGE_ACCOUNT_WIN_NOT_VALID = "CUENTA WIN NO EXISTE";
        /// <summary>
        /// Unlike the two constants above, this one is compared after ToUpper, so a provider
        /// message of cancel in any letter case counts as a user cancel.
        /// </summary>
        public const String VALIDATION_MESSAGE_USER_OPERATION_CANCEL = "CANCEL";

        #region Properties
        /// <summary>
        /// Exposes the group key so other code can read or write the same parameter group.
        /// </summary>
        public static string ExpedServerGroupKey 
        {
            get { return GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION; }
        }

        public static ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode ExpedMode
        {
            // Goes through GetExternalPaymentValidationMode, so a failed read yields MODE_UNKNOWN
            // rather than an exception.
            get { return GetExternalPaymentValidationMode(); }
        }

        public static String ExpedServerAddress1
        {
            get { return GeneralParam.GetString(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_SERVER_ADDRESS1, DEFAULT_EVP_SERVER_ADDRESS1); }
        }

        /// <summary>
        /// Has the same default as ServerAddress1 when no separate value is stored.
        /// </summary>
        public static String ExpedServerAddress2
        {
            get { return GeneralParam.GetString(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_SERVER_ADDRESS2, DEFAULT_EVP_SERVER_ADDRESS2); }
        }

        public static int ExpedTimeOutInMilliseconds
        {
            get { return GeneralParam.GetInt32(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_TIMEOUT_IN_MILLISECONDS, DEFAULT_EVP_TIMEOUT_IN_MILLISECONDS); }
        }

        public static String ExpedDomain
        {
            get { return GeneralParam.GetString(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_DOMAIN, DEFAULT_EVP_DOMAIN); }
        }

        /// <summary>
        /// Domain, username and password all default to empty strings when no parameter is stored.
        /// </summary>
        public static String ExpedUsername
        {
            get { return GeneralParam.GetString(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_USERNAME, DEFAULT_EVP_USERNAME); }
        }

        public static String ExpedPassword
        {
            get { return GeneralParam.GetString(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_PASSWORD, DEFAULT_EVP_PASSWORD); }
        }

        public static decimal ExpedCashierPaymentLimit
        {
            get { return GeneralParam.GetDecimal(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_CASHIER_PAYMENT_LIMIT, DEFAULT_EVP_CASHIER_PAYMENT_LIMIT); }
        }

        /// <summary>
        /// Backed by the Cashier.Payment.CashLimit subject; within this class only
        /// HasToValidateSecondThresholdAmount reads it.
        /// </summary>
        public static decimal ExpedCashierPaymentInCashLimit
        {
            get { return GeneralParam.GetDecimal(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_CASHIER_PAYMENT_CASHLIMIT, DEFAULT_EVP_CASHIER_PAYMENT_CASHLIMIT); }
        }

        public static decimal ExpedCashierSaleLimit
        {
            get { return GeneralParam.GetDecimal(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_CASHIER_SALE_LIMIT, DEFAULT_EVP_CASHIER_SALE_LIMIT); }
        }

        public static String ExpedWCPFixedIP
        {
            get { return GeneralParam.GetString(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_WCP_FIXED_IP, DEFAULT_EVP_WCP_FIXED_IP); }
        }

        public static String ExpedWCPPort
        {
            get { return GeneralParam.GetString(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_WCP_PORT, DEFAULT_EVP_WCP_PORT); }
        }

        /// <summary>
        /// Plain static auto-property, not backed by a parameter. It holds whatever value a caller
        /// last assigned, is shared by all callers in the process, and starts as null.
        /// </summary>
        public static String ExpedWCPLastActiveIP { get; set; }

        public static bool ExpedThreadEnabled
        {
            get { return GeneralParam.GetBoolean(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_THREAD_ENABLED, DEFAULT_EVP_THREAD_ENABLED); }
        }

        public static int ExpedThreadWaitSeconds
        {
            get
            {
                // Passes 20 as the default and 10 and 30 as the bounds arguments of GetInt32.
                return GeneralParam.GetInt32(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_THREAD_WAIT_SECONDS,
                                                DEFAULT_EVP_WAIT_SECONDS_DEFAULT, DEFAULT_EVP_WAIT_SECONDS_MIN, DEFAULT_EVP_WAIT_SECONDS_MAX);
            }
        }

        /// <summary>
        /// Returns the constant default rather than the stored value, so callers can fall back to
        /// 20 whatever the configuration says.
        /// </summary>
        public static int ExpedThreadWaitSecondsDefault
        {
            get { return DEFAULT_EVP_WAIT_SECONDS_DEFAULT; }
        }

        public static int ExpedThreadNumberOfRecordsToProcess
        {
            get
            {
                // Passes 500 as the default and 1 and 10000 as the bounds arguments of GetInt32.
                return GeneralParam.GetInt32(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_THREAD_NUMBER_OPERATIONS,
                                                DEFAULT_EVP_NUMBER_OF_RECORDS_TO_PROCESS_DEFAULT, DEFAULT_EVP_NUMBER_OF_RECORDS_TO_PROCESS_MIN, DEFAULT_EVP_NUMBER_OF_RECORDS_TO_PROCESS_MAX);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Entry point for authorizing one operation. MODE_DISABLED writes
        /// RESULT_VALIDATION_DISABLED and returns true with no checks. MODE_EXPED delegates; when
        /// the result is true it also sets Status to STATUS_AUTHORIZED, including the case where
        /// HasToValidate decided no external call was needed. Any other mode, including
        /// MODE_UNKNOWN from a failed parameter read, is logged and thrown as
        /// ArgumentOutOfRangeException. Type and BankDocumentNumber are passed through unchanged.
        /// </summary>
        public static bool ExternalPaymentValidationGetAuthorization(ExternalPaymentAndSaleValidation.ExternalValidationInputParameters InputParams,
                                                                        ExternalPaymentAndSaleValidation.ExternalValidationOutputParameters OutputParams,
                                                                        SqlTransaction Trx,
                                                                        Bralavia.Enums.CurrencyExchangeType Type = Bralavia.Enums.CurrencyExchangeType.CURRENCY,
                                                                        String BankDocumentNumber = null)
        {
            // The mode is read once per call, so a parameter change made between calls is seen by
            // the next call.
            ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode _expedMode = GetExternalPaymentValidationMode();

            switch (_expedMode)
            {
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_DISABLED:
                    OutputParams.ValidationResult = ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_VALIDATION_DISABLED;
                    return true;
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_EXPED:
                    bool _authorized = ExternalPaymentValidation_Exped_GetAuthorization(InputParams, OutputParams, Trx, Type, BankDocumentNumber);
                    // On false, Status is not touched here; the result is returned as the provider
                    // gave it.
                    if (_authorized)
                    {
                        OutputParams.Status = ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationStatus.STATUS_AUTHORIZED;
                    }
                    return _authorized;
                default:
                    Log.Error("ExternalPaymentAndSaleValidationCommon.ExternalPaymentValidationGetAuthorization: ValidationMode unknown: " + _expedMode.ToString());
                    throw new ArgumentOutOfRangeException("ValidationMode unknown");
            }
        }

        /// <summary>
        /// Hands NumberOfRecordsToProcess to the provider's pending-transaction processing only in
        /// MODE_EXPED. MODE_DISABLED returns false without contacting anything, and any other mode
        /// is logged and thrown.
        /// </summary>
        public static bool ExternalPaymentValidationProcessPendingTransactions(int NumberOfRecordsToProcess)
        {
            ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode _expedMode = GetExternalPaymentValidationMode();

            switch (_expedMode)
            {
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_DISABLED:
                    return false;
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_EXPED:
                    return ExternalPaymentValidation_Exped_ProcessPendingTransactions(NumberOfRecordsToProcess);
                default:
                    Log.Error("ExternalPaymentAndSaleValidationCommon.ExternalPaymentValidationProcessPendingTransactions: ValidationMode unknown: " + _expedMode.ToString());
                    throw new ArgumentOutOfRangeException("ValidationMode unknown");
            }
        }

        /// <summary>
        /// Returns true only for MODE_EXPED. An unreadable or unexpected mode throws instead of
        /// returning false, so callers that only want a flag must be ready for the exception.
        /// </summary>
        public static bool ExternalPaymentValidationEnabled()
        {
            ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode _expedMode = GetExternalPaymentValidationMode();

            switch (_expedMode)
            {
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_DISABLED:
                    return false;
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_EXPED:
                    return true;
                default:
                    Log.Error("ExternalPaymentAndSaleValidationCommon.ExternalPaymentValidationEnabled: ValidationMode unknown: " + _expedMode.ToString());
                    throw new ArgumentOutOfRangeException("ValidationMode unknown");
            }
        }

        /// <summary>
        /// Maps five codes to Venta and six codes to Pago. Any other code is logged as an error and
        /// returns None instead of throwing; HasToValidateAmount treats None as no validation, and
        /// GetOperationLimit treats it as a zero limit.
        /// </summary>
        public static ExternalPaymentAndSaleValidation.TipoOperacion GetOperationTypeFromOperationCode(OperationCode OperationCode)
        {
            // Trace logging depends on the Log.Mode parameter, which is read again at every check.
            if (LogConnectionsToWS())
            { Log.Message(String.Format("ExternalPaymentAndSaleValidationCommon > GetOperationTypeFromOperationCode : OperationCode = {0}", OperationCode)); }

            ExternalPaymentAndSaleValidation.TipoOperacion _tipoOperacion;

            switch (OperationCode)
            {
                case OperationCode.CASH_IN:
                case OperationCode.MB_CASH_IN:
                case OperationCode.CHIPS_SALE:
                case OperationCode.CHIPS_SALE_REGISTER:
                case OperationCode.FBM_RECHARGE:
                    {
                        _tipoOperacion = ExternalPaymentAndSaleValidation.TipoOperacion.Venta;
                        break;
                    }
                case OperationCode.CASH_OUT:
                case OperationCode.CHIPS_PURCHASE:
                case OperationCode.CHIPS_PURCHASE_TOTAL:
                case OperationCode.HANDPAY:
                case OperationCode.FIXED_PAYMENT_MANUAL:
                case OperationCode.FIXED_PAYMENT:
                    {
                        _tipoOperacion = ExternalPaymentAndSaleValidation.TipoOperacion.Pago;
                        break;
                    }
                default:
                    {
                        Log.Error("ExternalPaymentAndSaleValidationCommon.GetOperationTypeFromOperationCode: OperationCode unknown: " + OperationCode.ToString());
                        _tipoOperacion = ExternalPaymentAndSaleValidation.TipoOperacion.None;
                        break;
                    }
            }

            return _tipoOperacion;
        }

        /// <summary>
        /// Both branches return NetAmount, so every operation code, fixed-payment codes included,
        /// is validated on its net amount.
        /// </summary>
        public static decimal GetOperationAmountToValidate(ExternalPaymentAndSaleValidation.ExternalValidationInputParameters InputParams)
        {
            decimal _ammountToReturn;

            switch (InputParams.OperationCode)
            {
                case OperationCode.FIXED_PAYMENT_MANUAL:
                case OperationCode.FIXED_PAYMENT:
                    {
                        _ammountToReturn = InputParams.NetAmount;
                        break;
                    }
                default:
                    {
                        _ammountToReturn = InputParams.NetAmount;
                        break;
                    }
            }

            return _ammountToReturn;
        }

        /// <summary>
        /// Unlike GetOperationTypeFromOperationCode, an unmapped code here is logged and thrown as
        /// ArgumentOutOfRangeException rather than returning a fallback value. The four chip codes
        /// map to Mesas; the cash, handpay, FBM recharge and fixed-payment codes map to Terminales.
        /// </summary>
        public static ExternalPaymentAndSaleValidation.TipoLineaNegocio GetBusinessLineTypeFromOperationCode(OperationCode OperationCode)
        {
            ExternalPaymentAndSaleValidation.TipoLineaNegocio _businessLineType;

            switch (OperationCode)
            {
                case OperationCode.CASH_IN:
                case OperationCode.MB_CASH_IN:
                case OperationCode.CASH_OUT:
                case OperationCode.HANDPAY:
                case OperationCode.FBM_RECHARGE:
                case OperationCode.FIXED_PAYMENT_MANUAL:
                case OperationCode.FIXED_PAYMENT:
                    {
                        _businessLineType = ExternalPaymentAndSaleValidation.TipoLineaNegocio.Terminales;
                        break;
                    }
                case OperationCode.CHIPS_SALE:
                case OperationCode.CHIPS_SALE_REGISTER:
                case OperationCode.CHIPS_PURCHASE:
                case OperationCode.CHIPS_PURCHASE_TOTAL:
                    {
                        _businessLineType = ExternalPaymentAndSaleValidation.TipoLineaNegocio.Mesas;
                        break;
                    }
                default:
                    {
                        Log.Error("ExternalPaymentAndSaleValidationCommon.GetBusinessLineTypeFromOperationCode: OperationCode unknown: " + OperationCode.ToString());
                        throw new ArgumentOutOfRangeException("OperationCode unknown");
                    }
            }

            return _businessLineType;
        }

        /// <summary>
        /// Evaluated on every call. Returns true only when the stored Log.Mode equals
        /// LOG_MODE_ENABLED; with no stored value the default LOG_MODE_DISABLED gives false.
        /// </summary>
        public static bool LogConnectionsToWS()
        {
            return (GeneralParam.GetInt32(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION, GP_SUBJECT_EPV_LOG_MODE, DEFAULT_EVP_LOG_MODE) ==
                    (int)ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationLogMode.LOG_MODE_ENABLED);
        }

        /// <summary>
        /// Compares the net amount with the cash limit using &gt;=, whatever the operation type.
        /// Example: with a limit of 5000, NetAmount 5000 gives true and 4999.99 gives false. With
        /// the default limit of 0, any non-negative amount gives true.
        /// </summary>
        public static bool HasToValidateSecondThresholdAmount(ExternalPaymentAndSaleValidation.ExternalValidationInputParameters InputParams)
        {
            return (GetOperationAmountToValidate(InputParams) >= ExpedCashierPaymentInCashLimit);
        }

        /// <summary>
        /// Builds the cashier text from the result held in ExternalWS.OutputParams rather than from
        /// any argument, so the message reflects whatever that shared object holds when called.
        /// accountId, holderName and amountToSubstract are only passed on to the resource strings.
        /// </summary>
        public static String GetErrorMessageFromExternalProvider(Int64 accountId, String holderName, Currency amountToSubstract)
        {
            String _message = String.Empty;

            switch (WELVOLIA.CommonA.Misc.ExternalWS.OutputParams.ValidationResult)
            {
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_NOT_AUTHORIZED:
                    _message = WELVOLIA.CommonA.Misc.ExternalWS.OutputParams.ValidationMessage;
                    // The provider's text comes first and is followed by a blank line only when it
                    // is non-empty, so an empty provider message leaves just the resource text.
                    if (!String.IsNullOrEmpty(_message))
                    {
                        _message += "\r\n\r\n";
                    }

                    // This exact comparison chooses between the authorization error text and the
                    // card recharge error text.
                    if (WELVOLIA.CommonA.Misc.ExternalWS.OutputParams.ValidationMessage == VALIDATION_MESSAGE_ACCOUNT_NOT_AUTHORIZED ||
                        WELVOLIA.CommonA.Misc.ExternalWS.OutputParams.ValidationMessage == VALIDATION_MESSAGE_ACCOUNT_WIN_NOT_VALID)
                    {
                        _message += Resource.String("STR_FRM_CASHIERBUSINESSLOGIC_INFO_ERROR_AUTHORIZATION", accountId
                                                                                                              , holderName
                                                                                                              , amountToSubstract);
                    }
                    else
                    {
                        _message += Resource.String("STR_UC_CARD_RECHARGE_ERROR", accountId
                                                                                , holderName
                                                                                , amountToSubstract);
                    }

                    break;
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_ERROR_CONNECTION:
                    _message += Resource.String("STR_FRM_CASHIERBUSINESSLOGIC_INFO_ERROR_CONNECTION", accountId
                                                                                                    , holderName
                                                                                                    , amountToSubstract);
                    break;
                // These four results share the generic external-provider error text.
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_UNKNOWN:
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_ERROR_FROM_EXTERNAL_PROVIDER:
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_DATA_FORMAT_INCORRECT:
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_DATABASE_ERROR:
                    _message += Resource.String("STR_ERROR_GENERIC_SERVICE_EXTERNAL_PROVIDER", accountId
                                                                                            , holderName
                                                                                            , amountToSubstract);
                    break;
                case ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_AUTHORIZED:
                    // It is an authorized operation by a user, the validation code is: VALIDATION_MESSAGE_USER_OPERATION_CANCEL
                    if (WELVOLIA.CommonA.Misc.ExternalWS.OutputParams.ValidationMessage.ToUpper() == VALIDATION_MESSAGE_USER_OPERATION_CANCEL)
                    {
                        break;
                    }
                    // Any authorized result other than a user cancel has no error to show, so
                    // reaching this line throws.
                    throw new Exception("Exped: There is not a error message for a valid result");
                // Results not listed above, such as RESULT_VALIDATION_DISABLED or the values set
                // by the HasToValidate checks, throw here.
                default:
                    throw new Exception(String.Format("Exped: Invalid error status [{0}]",
                                                      WELVOLIA.CommonA.Misc.ExternalWS.OutputParams.ValidationResult.ToString()));
            }

            // Replaces any literal backslash-r backslash-n text with real line breaks; a user
            // cancel arrives here as an empty string.
            return _message.Replace("\\r\\n", "\r\n");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any exception from the parameter read is swallowed and mapped to MODE_UNKNOWN, so the
        /// public entry points log and throw their own ArgumentOutOfRangeException instead of the
        /// original exception. The cast does no range check, so a stored integer matching neither
        /// MODE_DISABLED nor MODE_EXPED also reaches those default branches.
        /// </summary>
        private static ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode GetExternalPaymentValidationMode()
        {
            try
            {
                return (ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode)GeneralParam.GetInt32(GP_GROUP_KEY_EXTERNAL_PAYMENT_VALIDATION,
                                                                                                                         GP_SUBJECT_EPV_MODE, 
                                                                                                                         DEFAULT_EVP_MODE);
            }
            catch (Exception)
            {
                return ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationMode.MODE_UNKNOWN;
            }
        }

        /// <summary>
        /// Runs three checks in a fixed order and stops at the first that fails, writing a separate
        /// ValidationResult for it and returning false. When all three pass, ValidationResult is
        /// set to RESULT_UNKNOWN before the provider runs, so no check result is carried into the
        /// provider call.
        /// </summary>
        public static bool HasToValidate(ExternalPaymentAndSaleValidation.ExternalValidationInputParameters InputParams,
                                         ExternalPaymentAndSaleValidation.ExternalValidationOutputParameters OutputParams)
        {
            if (LogConnectionsToWS())
            { Log.Message("ExternalPaymentAndSaleValidationCommon > HasToValidate"); }

            // Checked first. Every accepted code maps to Venta or Pago, so the amount check below
            // never meets the None type and never logs an unknown code.
            if (!HasToValidateOperationCode(InputParams.OperationCode))
            {
                if (LogConnectionsToWS())
                { Log.Message("ExternalPaymentAndSaleValidationCommon > HasToValidate : Error on HasToValidateOperationCode."); }
                
                OutputParams.ValidationResult = ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_CASINO_MODE_OPERATION_CODE_NOT_TO_VALIDATE;

                return false;
            }

            if (!HasToValidateSystemMode())
            {
                if (LogConnectionsToWS())
                { Log.Message("ExternalPaymentAndSaleValidationCommon > HasToValidate : Error on HasToValidateSystemMode."); }
                
                OutputParams.ValidationResult = ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_CASINO_MODE_IS_NOT_CASHLESS;
                
                return false;
            }

            if (!HasToValidateAmount(InputParams))
            {
                if (LogConnectionsToWS())
                { Log.Message("ExternalPaymentAndSaleValidationCommon > HasToValidate : Error on HasToValidateAmount."); }
                
                OutputParams.ValidationResult = ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_AMOUNT_DOES_NOT_REACH_LIMIT;
                
                return false;
            }

            OutputParams.ValidationResult = ExternalPaymentAndSaleValidation.EnumExternalPaymentAndSaleValidationResult.RESULT_UNKNOWN;

            return true;
        }

        private static bool HasToValidateSystemMode()
        {
            // Operations are validated only in cashless mode; the decision rests entirely on
            // Misc.IsCashlessMode.
            return WELVOLIA.CommonA.Misc.IsCashlessMode();
        }

        /// <summary>
        /// Venta amounts are split between two companies and validated if either share reaches the
        /// sale limit. Pago amounts are compared whole against the payment limit, and a None type
        /// returns false. Example: a 1000 payment with a limit of 1000 is validated. A 1000 sale
        /// split 60/40 against a limit of 700 is not, because 600 and 400 are both below 700.
        /// </summary>
        private static bool HasToValidateAmount(ExternalPaymentAndSaleValidation.ExternalValidationInputParameters InputParams)
        {
            if (LogConnectionsToWS())
            { Log.Message(String.Format("ExternalPaymentAndSaleValidationCommon > HasToValidateAmount : OperationCode = {0}", InputParams.OperationCode)); }
    
            decimal _operationLimit = GetOperationLimit(InputParams.OperationCode);
            decimal _amountToValidate = GetOperationAmountToValidate(InputParams);

            ExternalPaymentAndSaleValidation.TipoOperacion _operationType = GetOperationTypeFromOperationCode(InputParams.OperationCode);

            if (LogConnectionsToWS())
            { Log.Message(String.Format("ExternalPaymentAndSaleValidationCommon > HasToValidateAmount : OperationCode = {0}, AmountToValidate = {1}", _operationType, _amountToValidate)); }
            
            switch (_operationType)
            {
                case ExternalPaymentAndSaleValidation.TipoOperacion.Venta:
                    return HasToValidateSplitedValues(InputParams.OperationCode, _amountToValidate, _operationLimit);
                case ExternalPaymentAndSaleValidation.TipoOperacion.Pago:
                    return (_amountToValidate >= _operationLimit);
            }

            return false;
        }

        /// <summary>
        /// Returns true if either share reaches PaymentLimit with &gt;=; for Venta operations
        /// HasToValidateAmount passes the sale limit into this parameter.
        /// </summary>
        private static bool HasToValidateSplitedValues(OperationCode OpCode, decimal AmountToValidate, decimal PaymentLimit)
        {
            decimal _amountSplitA;
            decimal _amountSplitB;

            GetSplitAmounts(OpCode, AmountToValidate, out _amountSplitA, out _amountSplitB);

            return (_amountSplitA >= PaymentLimit || _amountSplitB >= PaymentLimit);
        }

        /// <summary>
        /// Returns 100 when the split parameters cannot be read, which puts the whole amount on
        /// company A. CHIPS_SALE uses the chips-sale percentage; every other code,
        /// CHIPS_SALE_REGISTER included, uses the cash-in percentage.
        /// </summary>
        private static Decimal GetSplitPercentageForCompanyA(OperationCode OpCode)
        {
            TYPE_SPLITS _splitParameters;
            Decimal _splitCompanyAPercentage;

            if (!Split.ReadSplitParameters(out _splitParameters))
            {
                return 100;
            }

            if (OpCode == OperationCode.CHIPS_SALE)
            {
                _splitCompanyAPercentage = _splitParameters.company_a.chips_sale_pct;
            }
            else
            {
                _splitCompanyAPercentage = _splitParameters.company_a.cashin_pct;
            }

            return _splitCompanyAPercentage;
        }

        /// <summary>
        /// Company A gets its percentage share rounded to two decimals away from zero, and B gets
        /// the exact remainder, so A plus B always equals AmountToValidate. Example: 100.01 at 50
        /// percent gives 50.005, which rounds to 50.01 for A, leaving 50.00 for B.
        /// </summary>
        private static void GetSplitAmounts(OperationCode OpCode, decimal AmountToValidate, out decimal AmountSplitA, out decimal AmountSplitB)
        {
            Decimal _splitCompanyAPercentage;

            _splitCompanyAPercentage = GetSplitPercentageForCompanyA(OpCode);

            AmountSplitA = Math.Round((AmountToValidate * _splitCompanyAPercentage) / 100, 2, MidpointRounding.AwayFromZero);
            AmountSplitB = AmountToValidate - AmountSplitA;
        }

        /// <summary>
        /// Lists ten codes that need validation. FIXED_PAYMENT is not among them, so HasToValidate
        /// returns false for it even though both type mappings accept it.
        /// </summary>
        private static bool HasToValidateOperationCode(OperationCode OperationCode)
        {
            bool _validationRequired;

            switch (OperationCode)
            {
                case OperationCode.CASH_IN:
                case OperationCode.MB_CASH_IN:
                case OperationCode.CHIPS_SALE:
                case OperationCode.CHIPS_SALE_REGISTER:
                case OperationCode.CHIPS_PURCHASE:
                case OperationCode.CHIPS_PURCHASE_TOTAL:
                case OperationCode.CASH_OUT:
                case OperationCode.HANDPAY:
                case OperationCode.FBM_RECHARGE:
                case OperationCode.FIXED_PAYMENT_MANUAL:
                    {
                        _validationRequired = true;
                        break;
                    }
                default:
                    {
                        _validationRequired = false;
                        break;
                    }
            }

            return _validationRequired;
        }

        /// <summary>
        /// Chooses the sale limit for Venta and the payment limit for Pago; a None type is logged
        /// and yields 0.
        /// </summary>
        private static decimal GetOperationLimit(OperationCode OperationCode)
        {
            if (LogConnectionsToWS())
            { Log.Message(String.Format("ExternalPaymentAndSaleValidationCommon > GetOperationLimit : OperationCode = {0}", OperationCode)); }
 
            decimal _operationLimit;

            ExternalPaymentAndSaleValidation.TipoOperacion _operationType = GetOperationTypeFromOperationCode(OperationCode);

            switch (_operationType)
            {
                case ExternalPaymentAndSaleValidation.TipoOperacion.Venta:
                    _operationLimit = ExpedCashierSaleLimit;
                    break;
                case ExternalPaymentAndSaleValidation.TipoOperacion.Pago:
                    _operationLimit = ExpedCashierPaymentLimit;
                    break;
                default:
                    {
                        Log.Error("ExternalPaymentAndSaleValidationCommon.GetOperationLimit: OperationType unknown: " + _operationType.ToString());
                        _operationLimit = 0;
                        break;
                    }
            }

            return _operationLimit;
        }

        /// <summary>
        /// If OutputParams already holds an AuthorizationCode, the &amp;&amp; short-circuits, the
        /// HasToValidate checks are skipped, and the provider is always called. Otherwise a false
        /// from HasToValidate returns true, treating the operation as authorized, with that check's
        /// ValidationResult left in OutputParams.
        /// </summary>
        private static bool ExternalPaymentValidation_Exped_GetAuthorization(ExternalPaymentAndSaleValidation.ExternalValidationInputParameters InputParams,
                                                                              ExternalPaymentAndSaleValidation.ExternalValidationOutputParameters OutputParams,
                                                                              SqlTransaction Trx,
                                                                              Bralavia.Enums.CurrencyExchangeType Type = Bralavia.Enums.CurrencyExchangeType.CURRENCY,
                                                                              String BankDocumentNumber = null)
        {
            if (LogConnectionsToWS())
            { Log.Message("ExternalPaymentAndSaleValidationCommon > ExternalPaymentValidation_Exped_GetAuthorization."); }

            if (String.IsNullOrEmpty(OutputParams.AuthorizationCode) && !HasToValidate(InputParams, OutputParams))
            {
                return true;
            }

            // A new provider instance is created for each call and used only through the
            // interface, so this class keeps no provider object between calls.
            return ((ExternalPaymentAndSaleValidation.IExternalPaymentAndSaleValidation)new ExternalPaymentAndSaleValidation.ExternalPaymentAndSaleValidation_Exped())
                                                       .ExternalPaymentAndSaleValidation_GetAuthorization(InputParams, OutputParams, Trx, Type, BankDocumentNumber);
        }

        private static bool ExternalPaymentValidation_Exped_ProcessPendingTransactions(int NumberOfRecordsToProcess)
        {
            // Also creates a new provider instance per call, as the authorization path does.
            return ((ExternalPaymentAndSaleValidation.IExternalPaymentAndSaleValidation)new ExternalPaymentAndSaleValidation.ExternalPaymentAndSaleValidation_Exped())
                                                       .ExternalPaymentAndSaleValidation_ProcessPendingTransactions(NumberOfRecordsToProcess);
        }

        #endregion
    }
}
