// BucketsByAccountList: the filter of the buckets of an account (the list BucketsInSessionMultiplierParams
// keeps) by a DataTable filter expression, as Buckets reads it: rows with the columns of
// BucketsUpdate.GetBucketsDataTableByAccount (BU_BUCKET_ID, BUL_A_FACTOR, BUL_B_FACTOR, BU_K_FACTOR, VALUE).
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;

namespace WELVOLIA.Common
{
  public static class BucketsByAccountList
  {
    /// <summary>
    /// Returns the rows of the buckets that match the filter (for example "BU_BUCKET_ID = 1").
    /// BU_K_FACTOR is the bit of the bucket: true when the K factor is not zero.
    /// </summary>
    public static DataRow[] Select(this IList<BucketsByAccountDto> Buckets, String Filter)
    {
      DataTable _table;

      _table = new DataTable("BUCKETS_BY_ACCOUNT");
      _table.Columns.Add("BU_BUCKET_ID", typeof(Int64));
      _table.Columns.Add("BUL_A_FACTOR", typeof(Decimal));
      _table.Columns.Add("BUL_B_FACTOR", typeof(Decimal));
      _table.Columns.Add("BU_K_FACTOR", typeof(Boolean));
      _table.Columns.Add("VALUE", typeof(Decimal));

      if (Buckets != null)
      {
        foreach (BucketsByAccountDto _bucket in Buckets)
        {
          _table.Rows.Add((Int64)_bucket.BucketId, _bucket.AFactor, _bucket.BFactor, _bucket.KFactor != 0, _bucket.Value);
        }
      }

      return _table.Select(Filter);
    } // Select

  } // BucketsByAccountList
}
