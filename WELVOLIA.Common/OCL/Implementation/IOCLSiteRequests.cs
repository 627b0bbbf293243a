/*
 * A site request record: it extends IOCLRequests, which holds the id, and adds the account, type,
 * status, priority, creation and update times, and a count of remaining tries. Its details are
 * exposed both as the settable string RequestXmlDetails and through DetailsSerialize, which
 * returns a string.
 */
using System;
using WELVOLIA.Common.OCL.Interface;
using WELVOLIA.Common.OCL.Definitions;

namespace WELVOLIA.Common.OCL.Implementation
{
  public interface IOCLSiteRequests : IOCLRequests
  {
    Int64 RequestTransactionSequenceId { get; set; }
    Int64 RequestAccountId { get; set; }
    OCLSiteRequest_Type RequestType { get; set; }
    OCLSiteRequest_Status RequestStatus { get; set; }
    DateTime RequestCreated { get; set; }
    DateTime RequestLastUpdated { get; set; }
    OCLSiteRequest_Priority RequestPriority { get; set; }
    int RequestNumRemainingTries { get; set; }
    string DetailsSerialize();

    string RequestXmlDetails { get; set; }
  }
}
