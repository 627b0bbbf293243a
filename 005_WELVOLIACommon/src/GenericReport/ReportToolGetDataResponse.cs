/*
 * Response holding one entry per non-empty result sheet; it is null on the failure responses.
 */
using WELVOLIA.Common;
using System.Collections;
using System.Collections.Generic;

namespace WELVOLIA.Common.GenericReport
{
    public class ReportToolGetDataResponse : ReportToolSuccessResponse
    {
        public IList<ReportToolDesignSheetsDataDTO> MetaDatas { get; set;  }
    }
}
