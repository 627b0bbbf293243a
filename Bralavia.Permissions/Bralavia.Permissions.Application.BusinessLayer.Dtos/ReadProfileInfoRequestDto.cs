// ReadProfileInfoRequestDto: the profile whose information is read.
using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Permissions.Application.BusinessLayer.Dtos
{
  public class ReadProfileInfoRequestDto
  {
    /// <summary>
    /// A callback supplied with the request that returns the buckets for a profile id within a
    /// transaction; it stays null unless set.
    /// </summary>
    public System.Func<Int32, IDbTransaction, IList<BucketProfileDto>> GetBucketsByProfile { get; set; }
    public Boolean IsMultisiteCenter { get; set; }
    public Int32 ProfileId { get; set; }
  } // ReadProfileInfoRequestDto
}
