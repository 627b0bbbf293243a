namespace WELVOLIA.Common.ReceiptPrinterEncode
{
    /// <summary>
    /// Wraps a DTO in a BaseRequest so callers need not set MetaDTO.
    /// </summary>
    public static class BaseRequestFactory<T> where T : new()
    {

        // <summary> Create a BaseRequest object </summary>
        // <returns> BaseRequestDTO object </returns>
        public static BaseRequest<T> Create(T dto) {
            return new BaseRequest<T>() { MetaDTO = dto };            
        }
    }
}
