/*
 * Contract for the gaming-day bucket run. It reads play sessions up to a date and reads bucket
 * configurations inside a SQL transaction that the caller supplies. It also calculates won buckets
 * and applies the won buckets to the bucket list of one session, returning the resulting list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common
{
  public interface IBucketGamingDayProcess
  {
    IList<PlaySessionBucket> GetPlaySessions(DateTime toDate, SqlTransaction trx);
    IList<BucketGamingDay> GetConfigurations(SqlTransaction trx);
    WonBucketDictResponseDto Calculate(CalculateIn dataIn);
    IList<BucketItemDto> SetBuckets(IList<BucketItemDto> buckets, WonBucketDictRequestDto wonBuckets, PlaySessionBucket session);
  }
}
