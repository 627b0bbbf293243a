/*
 * Returns a new CardSettingService behind its interface on each call, with no caching.
 */
namespace WELVOLIA.Common.CardEncode
{
    public class CardSettingServiceFactory
    {
        #region Factory
        public static ICardSettingService Create()
        {
            return new CardSettingService();
        }
        #endregion
    }
}
