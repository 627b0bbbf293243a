/*
 * Generic response wrapper pairing a Success flag with a Result, which starts as a new T instance.
 */
namespace WELVOLIA.Common.CardEncode
{
  #region BaseReponse
  public class BaseReponse<T> where T : new()
  {
    private T _result = new T();

    public T Result
    {
      get 
      { 
         return this._result;
      }
      set 
      {
        this._result = value;
      }
    }

    public bool Success { get;  set; }
  }
  #endregion
}
