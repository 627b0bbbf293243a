/*
 * Status fields shared by the report responses: a Success flag, a numeric Code and a Message text.
 */
using WELVOLIA.Common;

namespace WELVOLIA.Common.GenericReport
{
    public abstract class ReportToolSuccessResponse
    {
        public string Message { get; set; }
        public int Code { get; set; }
        public bool Success { get; set; }
    }
}
