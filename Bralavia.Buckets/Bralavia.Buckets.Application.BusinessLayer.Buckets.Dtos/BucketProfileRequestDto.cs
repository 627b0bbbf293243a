// BucketProfileRequestDto: a bucket of a user profile with its limits and permissions.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class BucketProfileRequestDto
  {
    public Int64 ProfileId { get; set; }
    public Int64 BucketId { get; set; }
    public String BucketName { get; set; }
    public Int32 BucketType { get; set; }
    public Boolean Enabled { get; set; }
    public Decimal LimitByDay { get; set; }
    public Decimal LimitByPlayer { get; set; }
    public Boolean PermissionAdd { get; set; }
    public Boolean PermissionSet { get; set; }
    public Boolean PermissionSubtract { get; set; }
  } // BucketProfileRequestDto
}
