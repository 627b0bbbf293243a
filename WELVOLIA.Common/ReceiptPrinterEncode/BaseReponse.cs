/*
 * Pairs a result of type T, pre-created by new T(), with a Success flag.
 */
namespace WELVOLIA.Common.ReceiptPrinterEncode
{
	public class BaseReponse<T> where T:new()
	{
		private T _result = new T();
		public T Result {
			get
			{
				return _result;
			}
			set {
				_result = value;
			}
		}
		public bool Success { get; set; }
	}
}
