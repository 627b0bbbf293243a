// BucketsMapper: maps the bucket values a batch added to the movements they create: the value
// before, the value won (added) and the value after.
using System.Collections.Generic;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Mappers.Interfaces;

namespace Bralavia.Buckets.Application.BusinessLayer.Mappers
{
  public class BucketsMapper : IBucketsMapper
  {
    public IList<CreateMovementsItemDto> Map(IList<BucketItemDto> Items)
    {
      List<CreateMovementsItemDto> _items;

      _items = new List<CreateMovementsItemDto>();
      if (Items == null)
      {
        return _items;
      }

      foreach (BucketItemDto _item in Items)
      {
        _items.Add(new CreateMovementsItemDto
        {
          AccountId = _item.AccountId,
          BucketId = _item.BucketId,
          InitialBalance = _item.InitialBalance,
          AddAmount = _item.WonValue,
          FinalBalance = _item.InitialBalance + _item.WonValue,
          PlaySessionId = _item.PpsSessionId,
          TerminalId = _item.PpsTerminalId,
          TerminalName = _item.TerminalName,
        });
      }

      return _items;
    } // Map
  } // BucketsMapper
}
