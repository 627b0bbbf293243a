/*
 * Site request record that extends IOCLRequests, which supplies the RequestId. It adds a sequence
 * id, an account, a type, a status, a priority, creation and update times, and a count of
 * remaining tries. Request details travel as strings, through DetailsSerialize and
 * RequestXmlDetails.
 */
using System;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Implementation;
using WELVOLIA.Common.OCL.Interface;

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

    Int32 RequestNumRemainingTries { get; set; }

    String DetailsSerialize();

    String RequestXmlDetails { get; set; }
  }
}
