/*
 * Plain holder that pairs a PDF form field name with a string value.
 */
namespace WELVOLIA.Common.IRS
{
  public class IRSFormMap
  {
    public string PDFFormField { get; set; }
    public string Value { get; set; }
  }
}
