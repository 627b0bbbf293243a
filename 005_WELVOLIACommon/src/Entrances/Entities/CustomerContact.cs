namespace WELVOLIA.Common.Entrances.Entities
{
  /// <summary>
  /// Contact channels for a customer; every field is optional text and nothing here checks its
  /// format.
  /// </summary>
  public class CustomerContact
  {
    /// <summary>
    /// Gets or sets FirstTelephone
    /// </summary>
    public string FirstTelephone { get; set; }

    /// <summary>
    /// Gets or sets Email
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets SecondTelephone
    /// </summary>
    public string SecondTelephone { get; set; }

    /// <summary>
    /// Gets or sets Twitter
    /// </summary>
    public string Twitter { get; set; }

    /// <summary>
    /// Gets or sets Facebook
    /// </summary>
    public string Facebook { get; set; }
  }
}
