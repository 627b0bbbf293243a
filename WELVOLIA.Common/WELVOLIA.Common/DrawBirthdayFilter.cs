// DrawBirthdayFilter: the birthday filter of a draw (numbers of ENUM_BIRTHDAY_FILTER); the draw factories ask for NOT_SET.
namespace WELVOLIA.Common
{
  public enum DrawBirthdayFilter
  {
    NOT_SET = 0,
  } // DrawBirthdayFilter
}
