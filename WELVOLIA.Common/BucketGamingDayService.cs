/*
 * Runs the gaming-day bucket award for one day and validates bucket level lists. Process reads
 * configurations and sessions through BucketGamingDayProcess and converts each session's coin-in
 * to the national currency. It then calculates and collects the won buckets, batch-updates the
 * buckets and creates the award movements. All of this happens inside one transaction that is
 * committed only after every step reports success. Validate runs the level checks in a fixed
 * order, and the two XML methods convert a level list to and from its serialized text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Bralavia.Buckets.Application.Controllers;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Mappers;
using Bralavia.Buckets.Application.BusinessLayer.Security.Constants;

using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;

using Bralavia.CommonExtended.Buckets;

using Bralavia.Logger;
using Bralavia.Database;


namespace WELVOLIA.Common
{
  public class BucketGamingDayService : IBucketGamingDayService
  {
    #region Members
    /// <summary>
    /// The validation and process helpers are created in the constructor; Validate uses the first
    /// and Process uses the second.
    /// </summary>
    private IBucketGamingDayValidation m_validation;
    private IBucketGamingDayProcess m_process;
    private IBucketsController _bucketsController;
    private IBucketsMapper _bucketsMapper;

    #endregion

    #region Constructor / Destructor
    /// <summary>
    /// Creates this class instance.
    /// </summary>
    public BucketGamingDayService()
    {
      m_validation = new BucketGamingDayValidation();
      m_process = new BucketGamingDayProcess();

      using (DB_TRX _trx = new DB_TRX())
      {
        var _logger = Log.GetLogger();
        var _operationController = OperationsBusiness.InsertOperationFactory.GetOperationsController(_logger);
        IInsertOperationsFactory _operationsFactory = new InsertOperationsFactory();

        _bucketsController = new BucketsController(_logger, _operationController, _operationsFactory);
        _bucketsMapper = new BucketsMapper();
      }
    }
    /// <summary>
    /// Deserializes the levels.
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    public List<BucketGamingDayLevel> GetBucketGamingDayLevels(String xml)
    {
      // Reads text in the form that GetXML writes, giving back a list of levels.
      return Utilities.XmlSerializationHelper.Deserialize<List<BucketGamingDayLevel>>(xml);
    }
    /// <summary>
    /// Serializes the levels
    /// </summary>
    /// <param name="gamingDayLevels"></param>
    /// <returns></returns>
    public String GetXML(List<BucketGamingDayLevel> gamingDayLevels)
    {
      return Utilities.XmlSerializationHelper.CleanSerialize<List<BucketGamingDayLevel>>(gamingDayLevels);
    }
    /// <summary>
    /// Validates the levels list
    /// </summary>
    /// <param name="levels"></param>
    /// <returns></returns>
    public BucketValidateResult Validate(IList<BucketGamingDayLevel> levels)
    {
      // There is not 0 values
      BucketValidateResult _result = m_validation.CheckZeros(levels);
      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      // From "<" To (expected the last level)
      _result = m_validation.CheckFromToRange(levels);
      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      // Ascending percentage sequence
      _result = m_validation.CheckPercentageAscendent(levels);
      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      // Overlap levels
      _result = m_validation.CheckOverlapSequence(levels);
      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      // Gap levels
      _result = m_validation.CheckGapSequence(levels);
      if (!m_validation.IsValid(_result))
      {
        return _result;
      }

      return BucketValidateResultFactory.Create(BucketValidateResult.OK, Bralavia.Constants.Legacy.Buckets.BucketValidateType.Levels);
    }
    /// <summary>
    /// Process all buckets -> Update the buckets and generate their movements
    /// </summary>
    /// <param name="toDate"></param>
    public void Process(DateTime toDate)
    {
      IList<BucketGamingDay> _list_gaming_day;
      IList<PlaySessionBucket> _play_session_list;
      WonBucketDictRequestDto _wonBucketsDict = null;
      IList<BucketItemDto> _bucket_items = new List<BucketItemDto>();

      // The whole award runs only when the external loyalty program Mode parameter reads 0;
      // otherwise nothing is read or written.
      if (GeneralParam.GetInt32("PlayerTracking.ExternalLoyaltyProgram", "Mode", 0) == 0)
      {
        using (DB_TRX _trx = new DB_TRX())
        {

          // Get gaming day $ value
          _list_gaming_day = m_process.GetConfigurations(_trx.SqlTransaction);

          // When no gaming-day bucket is configured, the method returns before any session is
          // read, without reaching Commit.
          if (_list_gaming_day.Count == 0)
          {
            return;
          }

          // Get session played at the date
          _play_session_list = m_process.GetPlaySessions(toDate, _trx.SqlTransaction);

          // For each one calculate the won buckets
          foreach (PlaySessionBucket _play_session in _play_session_list)
          {
            // Change CoinIn to national currency
            _play_session.CoinIN = (Decimal)WELVOLIA.CommonA.CurrencyExchange.GetExchange(_play_session.CoinIN, _play_session.CurrencyCode, CurrencyExchange.GetNationalCurrency(), _trx.SqlTransaction);

            // Each session gets its own won-bucket dictionary, while SetBuckets appends to the
            // shared _bucket_items, so one batch update covers every session of the day.
            var won_buckets_dict = m_process.Calculate(CalculateInFactory.Create(_play_session, _list_gaming_day));
            _wonBucketsDict = new WonBucketDictRequestDto()
            {
              Dict = won_buckets_dict.Dict
            };

            _bucket_items = m_process.SetBuckets(_bucket_items, _wonBucketsDict, _play_session);
          }

          // Every item goes through one batch update in the same transaction. The items it
          // returns, once mapped, are what the movements are created from.
          var _batchResponse = _bucketsController.BucketsBusinessLogic.BatchUpdateBuckets(new BatchUpdateBucketsRequestDto()
          {
            CalculationType = Bralavia.Constants.Legacy.Buckets.BucketCalculationType.GamingDay,
            TodayOpening = WELVOLIA.CommonA.Misc.TodayOpening(),
            Items = _bucket_items
          }, _trx.SqlTransaction);

          // On a failed batch update, and likewise on a failed movement creation, the method
          // returns without reaching Commit.
          if (!_batchResponse.Success)
          {
            return;
          }

          // Generate movements
          var _movementRequest = WELVOLIA.Common.BucketsBusinessLogic.Factories.CreateMovementsRequestDtoFactory.Create(
            OperationCode.LPG_GAMING_DAY_BUCKET_AWARD,                //OperationCode
            MovementType.LPG_GamingDayBucketAward,                    //movementType
            Bralavia.Enums.CASHIER_MOVEMENT.LPG_GAMING_DAY_BUCKET_AWARD, //cashierMovementType
            Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_REDEMPTION),
            _bucketsMapper.Map(_batchResponse.DataOut.Items));

          bool _createMovementsResponse = _bucketsController.BucketsBusinessLogic.CreateMovements(_movementRequest, _trx.SqlTransaction);

          if (!_createMovementsResponse)
          {
            return;
          }

          // Commit is the last step, so the bucket updates and their movements are committed
          // together.
          _trx.Commit();
        }
      }
    }
    #endregion
  }
}
