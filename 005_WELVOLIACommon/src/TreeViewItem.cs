/*
 * Holds one tree node: id, description, item type, status, an optional context menu and a list of
 * child nodes. Both constructors create an empty Nodes list, so children can be added at once. The
 * public setter still lets callers replace the list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
   public class TreeViewItem
   {
      //Propiedades
      public Int32 Id { get; set; }
      public String Description { get; set; }
      public EditSelectionItemType Type { get; set; }
      public List<TreeViewItem> Nodes { get; set; }
      public NodeStatus Status { get; set; }
      /// <summary>
      /// Windows Forms context menu for the node; both constructors leave it null.
      /// </summary>
      public ContextMenu ContextMenu { get; set; }


      //Constructores
      public TreeViewItem()
      {
         this.Nodes = new List<TreeViewItem>();
      }

      public TreeViewItem(int Id, String Description, EditSelectionItemType Type, NodeStatus Status)
      {
         this.Id = Id;
         this.Description = Description;
         this.Type = Type;
         this.Status = Status;
         this.Nodes = new List<TreeViewItem>();
      }
   
   
   }
}
