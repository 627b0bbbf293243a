using System;
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Mappers.Interfaces;
using WELVOLIA.Common;

namespace Bralavia.Drawings.Application.BusinessLayer.Mappers
{
  // DrawOfferXmlMapper: reads the draw offer XML through DrawOfferList (its FromXml and GetOffer)
  // and copies each offer into a DrawOfferDto. A null XML gives an empty list.
  public class DrawOfferXmlMapper : IDrawOfferXmlMapper
  {
    public IList<DrawOfferDto> MapDrawOfferListFromXml(String Xml)
    {
      DrawOfferList _offer_list;
      DrawOffer _offer;
      List<DrawOfferDto> _offers;
      Int32 _idx;

      _offers = new List<DrawOfferDto>();
      _offer_list = new DrawOfferList();
      _offer_list.FromXml(Xml);

      for (_idx = 0; _idx < _offer_list.Count; _idx++)
      {
        _offer = _offer_list.GetOffer(_idx);
        if (_offer == null)
        {
          continue;
        }

        _offers.Add(new DrawOfferDto
        {
          Key = _offer.Key,
          N = _offer.N,
          M = _offer.M,
          GenderFilter = _offer.GenderFilter,
          Weekday = _offer.Weekday,
          Day = _offer.Day,
          TimeFrom = _offer.TimeFrom,
          TimeTo = _offer.TimeTo,
          OfferSource = _offer.OfferSource,
          LevelTierMask = _offer.LevelTierMask,
        });
      }

      return _offers;
    } // MapDrawOfferListFromXml
  } // DrawOfferXmlMapper
}
