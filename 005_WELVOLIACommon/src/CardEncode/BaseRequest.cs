/*
 * Wraps one DTO of type T in MetaDTO, which starts as a new T instance until BaseRequestFactory or
 * a caller assigns one.
 */
namespace WELVOLIA.Common.CardEncode
{
  #region BaseRequest<T>
  /// <summary>
  /// Generic request wrapper
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class BaseRequest<T> where T : new ()
  {
    private T _request = new T();

    public T MetaDTO
    {
      get 
      { 
        return this._request; 
      }
      set 
      {
        this._request = value;
      }
    }
  }
  #endregion
}
