/*
 * Input handed to ToolPDF.Create through IsCreatePDF: output file name, requesting user, sheets
 * with their data, the applied filters, and header and footer text.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.GenericReport
{
    public class CreatePDFRequest
    {
        public string FileName { get; set; }
        public string UserName { get; set; }
        public string UserFullName { get; set; }
        public IList<ReportToolDesignSheetsDataDTO> Sheets { get; set; }
        public ReportToolDesignFilterDTO Filters { get; set; }
        public string Header { get; set; }
        public string Footer { get; set; }
    }
}
