using System;

namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Pairs a PDF form field name with the value to write into it.
  /// </summary>
  public class JackpotFormMap
  {
    /// <summary>
    /// Name of the field on the PDF
    /// </summary>
    public String PDFFormField { get; set; }

    /// <summary>
    /// Value for the PDFFormField 
    /// </summary>
    public String Value { get; set; }    
  }
}
