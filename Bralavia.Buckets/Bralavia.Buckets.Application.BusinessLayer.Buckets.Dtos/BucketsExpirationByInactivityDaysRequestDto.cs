// BucketsExpirationByInactivityDaysRequestDto: which accounts' buckets expire after days of inactivity, with the movement writers to use.
using System;
using System.Data;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  /// <summary>
  /// Bundles two flags, three cashier session infos and the writers for account and cashier
  /// movements, so the expiration work writes movements through delegates the caller supplies.
  /// </summary>
  public class BucketsExpirationByInactivityDaysRequestDto
  {
    public Boolean IsStudyPeriodManual { get; set; }
    public Boolean IsCenter { get; set; }
    public CashierSessionInfoDto CashierSessionInfo { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput1 { get; set; }
    public CashierSessionInfoDto CashierSessionInfoInput2GetById { get; set; }
    /// <summary>
    /// The three account movement writers have the same signatures as those on
    /// CreateAccountMovementsRequestDto. They differ only in the second argument: a cashier
    /// session, a nullable Int32, or none.
    /// </summary>
    public System.Func<CreateAccountMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, Boolean> CreateAccountMovementsSessionInfo { get; set; }
    public System.Func<CreateAccountMovementsRequestDto, Int32?, IDbTransaction, Boolean> CreateAccountMovementsUpdateReason { get; set; }
    public System.Func<CreateAccountMovementsRequestDto, IDbTransaction, Boolean> CreateAccountMovementsWithoutSession { get; set; }
    public System.Func<CreateCashierMovementsRequestDto, CashierSessionInfoDto, IDbTransaction, Boolean> CreateCashierMovements { get; set; }
    /// <summary>
    /// Takes an account id and a transaction and answers with a Boolean.
    /// </summary>
    public System.Func<Int64, IDbTransaction, Boolean> ExistsAccount { get; set; }
  } // BucketsExpirationByInactivityDaysRequestDto
}
