// Label of a report tool text in the GUI language: English (NLS09) or Spanish (NLS10).
using WELVOLIA.Common;

namespace WELVOLIA.Common.GenericReport
{
  public class LanguageResources
  {
    public NLS09 NLS09 { get; set; }
    public NLS10 NLS10 { get; set; }

    /// <summary>
    /// Only English and Spanish have a label; any other language returns an empty string.
    /// </summary>
    public string GetLabel()
    {
      string label = string.Empty;

      switch (Language.GetBralaviaGUILanguageId())
      {
        case LanguageIdentifier.English:
        case LanguageIdentifier.English_US:
          // Throws if the NLS object for the current language was not set.
          label = NLS09.Label;
          break;

        case LanguageIdentifier.Spanish:
          label = NLS10.Label;
          break;
        default:
          break;
      }

      return label;
    } // GetLabel
  } // LanguageResources
}
