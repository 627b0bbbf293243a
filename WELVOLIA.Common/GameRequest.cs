/*
 * Defines the XML shape of a game-created request: a "request" root with lowercase child elements,
 * including a nested authentication element that carries partner id and password.
 */
using System;
using System.Xml.Serialization;

namespace WELVOLIA.Common
{
  [XmlRoot(ElementName = "request")]
  [Serializable]
  public class GameCreatedRequest
  {
    /// <summary>
    /// Every value is a string, so XmlSerializer copies element text as is, without parsing numbers
    /// or dates.
    /// </summary>
    [XmlElement(ElementName = "type")]
    public string Type { get; set; }
    [XmlElement(ElementName = "gameid")]
    public string GameId { get; set; }
    [XmlElement(ElementName = "gameinstanceid")]
    public string GameInstanceId { get; set; }
    [XmlElement(ElementName = "gamestarts")]
    public string GameStarts { get; set; }
    [XmlElement(ElementName = "firstprize")]
    public string FirstPrize { get; set; }
    [XmlElement(ElementName = "entrycost")]
    public string EntryCost { get; set; }
    [XmlElement(ElementName = "gamelogo")]
    public string GameLogo { get; set; }
    [XmlElement(ElementName = "gametitle")]
    public string GameTitle { get; set; }
    [XmlElement(ElementName = "jackpot")]
    public string Jackpot { get; set; }
    /// <summary>
    /// Written as a nested authentication element; XmlSerializer leaves it out when null.
    /// </summary>
    [XmlElement(ElementName = "authentication")]
    public Authentication Authentication { get; set; }
  }

  public class Authentication
  {
    [XmlElement(ElementName = "partnerid")]
    public string PartnerId { get; set; }
    [XmlElement(ElementName = "password")]
    public string Password { get; set; }
  }
}
