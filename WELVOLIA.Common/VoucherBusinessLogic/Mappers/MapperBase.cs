/*
 * Mappers derive from this: Map returns null for null input and otherwise calls the subclass's
 * OnMap.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public abstract class MapperBase<T1, T2>
                     where T1 : class
                     where T2 : class
  {
    protected abstract T2 OnMap(T1 from);

    public T2 Map(T1 from)
    {
      if (from == null)
      {
        return null;
      }

      return OnMap(from);
    }
  }
}
