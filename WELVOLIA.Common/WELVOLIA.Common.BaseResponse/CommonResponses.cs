// Holder of the shared service responses that ICardSettingService imports (using static); the code
// names no member of it.
namespace WELVOLIA.Common.BaseResponse
{
  public static class CommonResponses
  {
  } // CommonResponses
}
