/*
 * Holds a pair of strings, Type and Value, set by the constructor and writable afterwards.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public class OCLDictionaryEntryCommon
  {
    public OCLDictionaryEntryCommon(string Type, string Value)
    {
      this.Type = Type;
      this.Value = Value;
    }

    public string Type { get; set; }
    public string Value { get; set; }
  }
}
