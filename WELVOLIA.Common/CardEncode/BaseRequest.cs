/*
 * Request wrapper whose MetaDTO starts as a new T; the factory overwrites it with the given dto,
 * so Create(null) yields a null MetaDTO.
 */
namespace WELVOLIA.Common.CardEncode
{
    public static class BaseRequestFactory<T> where T : new()
    {
        public static BaseRequest<T> Create(T dto)
        {
            return new BaseRequest<T>
            {
                MetaDTO = dto,
            };
        }
    }

    public class BaseRequest<T> where T : new()
    {
        private T _request = new T();

        public T MetaDTO
        {
            get { return _request; }
            set { _request = value; }
        }
    }
}
