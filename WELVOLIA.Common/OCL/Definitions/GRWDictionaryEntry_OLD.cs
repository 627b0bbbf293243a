/*
 * Holds a pair of strings, a type and a value, which are set at construction and can be changed
 * afterwards.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public class GRWDictionaryEntry_OLD
  {
    public GRWDictionaryEntry_OLD(string Type, string Value)
    {
      this.Type = Type;
      this.Value = Value;
    }

    public string Type { get; set; }
    public string Value { get; set; }
  }
}
