/*
 * Converts a list of cancellable operations into a list of CommonDefinitions.CancellableOperation
 * by passing each element through one shared CancellableOperationMapper.
 */
using System.Collections.Generic;
using Bralavia.Vouchers.Application.Structs;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CancellableOperationListMapper : MapperBase<List<CancellableOperation>, List<CommonDefinitions.CancellableOperation>>
  {
    /// <summary>
    /// Built once in the constructor and reused for every element.
    /// </summary>
    private readonly CancellableOperationMapper _cancellableOperationMapper;

    public CancellableOperationListMapper()
    {
      _cancellableOperationMapper = new CancellableOperationMapper();
    }

    protected override List<CommonDefinitions.CancellableOperation> OnMap(List<CancellableOperation> cancellableOperations)
    {
      var result = new List<CommonDefinitions.CancellableOperation>();

      // Order is kept, so source element i becomes result element i, and an empty list gives an
      // empty list.
      foreach (var cancellableOperation in cancellableOperations)
      {
        result.Add(_cancellableOperationMapper.Map(cancellableOperation));
      }

      return result;
    }
  }
}
