namespace WELVOLIA.Common.ReceiptPrinterEncode
{
    /// <summary>
    /// MetaDTO starts as a new T, so reading it before assignment gives an empty object, not null.
    /// </summary>
    public class BaseRequest<T> where T : new()
    {
        private T _request = new T();

        /// <summary>
        /// Return the object with data of database
        /// </summary>
        public T MetaDTO
        {
            get
            {
                return _request;
            }
            set
            {
                _request = value;
            }
        }
    }
}
