/*
 * Generic response wrapper: Result starts as a new T, non-null until reassigned, and Success
 * defaults to false.
 */
namespace WELVOLIA.Common.CardEncode
{
    public class BaseReponse<T> where T : new()
    {
        private T _result = new T();
        public T Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }
        public bool Success { get; set; }
    }
}
