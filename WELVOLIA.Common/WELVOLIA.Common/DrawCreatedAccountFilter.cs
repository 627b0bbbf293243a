// DrawCreatedAccountFilter: the account creation date filter of a draw (numbers of ENUM_CREATED_ACCOUNT_DATE_FILTER); the draw factories ask for NOT_SET.
namespace WELVOLIA.Common
{
  public enum DrawCreatedAccountFilter
  {
    NOT_SET = 0,
  } // DrawCreatedAccountFilter
}
