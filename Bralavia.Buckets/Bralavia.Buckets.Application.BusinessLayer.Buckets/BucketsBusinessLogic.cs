// BucketsBusinessLogic: the work on customer buckets (CUSTOMER_BUCKET) through WGDB and DB_TRX.
using System;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Interfaces;
using Bralavia.Logger;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets
{
  public class BucketsBusinessLogic : IBucketsBusinessLogic
  {
    private readonly ILogger m_logger;

    public BucketsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // BucketsBusinessLogic
  } // BucketsBusinessLogic
}
