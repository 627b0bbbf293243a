/*
 * Holds a fixed map from item-type number to a second integer, filled in the constructor. Items
 * returns the live dictionary, so a caller's changes alter this instance's map.
 */
using System; 
using System.Collections.Generic; 
using WELVOLIA.Common; 

namespace WELVOLIA.Common 
{ 
  public class CLS_HOW_TO_GET_THERE_ITEM_TYPE 
  { 
    Dictionary<Int32, Int32> _m_dict; 

    public CLS_HOW_TO_GET_THERE_ITEM_TYPE() 
    { 
      _m_dict = new Dictionary<int, int>(); 
      _m_dict.Add(1, 7633); // 7633 "Monumento" 
      _m_dict.Add(2, 7634); // 7634 "Lápiz" 
    } 

    public Dictionary<Int32, Int32> Items() 
    { 
      return _m_dict; 
    } 
  } 
} 
