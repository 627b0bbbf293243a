// PromogameType: the kind of a promo game (PG_TYPE of PROMOGAMES) under the names CardData's SQL uses;
// the numbers are those of PromoGame.GameType (PlayCash = 1, PlayReward = 2).
namespace WELVOLIA.Common
{
  public enum PromogameType
  {
    TYPE_PC = 1,
    TYPE_PR = 2
  } // PromogameType
}
