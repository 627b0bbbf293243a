//------------------------------------------------------------------------------
// 
//   MODULE NAME: uc_auto_combobox.cs
// 
//   DESCRIPTION: A ComboBox control with support for autocomplete, custom validation procedures, etc.
// 
//------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace WELVOLIA.Common
{
  /// <summary>
  /// A combo box that, unless AllowUnlistedValues is set, keeps the typed characters on a stack,
  /// jumps to the first item matching them, selects the completed tail so further typing replaces
  /// it, and on validation reverts to the last valid item when nothing matches.
  /// </summary>
  public class uc_auto_combobox : ComboBox
  {
    /// <summary>
    /// When set, every key press is passed to this validator first, and a character it rejects is
    /// swallowed.
    /// </summary>
    [System.ComponentModel.Category("Data")]
    public ICustomFormatValidable FormatValidator
    {
      get { return m_format_validator; }
      set { m_format_validator = value; }
    }

    /// <summary>
    /// Setting this to true turns off the typed-text tracking, matching and reverting.
    /// </summary>
    [System.ComponentModel.Category("Data")]
    [System.ComponentModel.DefaultValue(false)]
    public bool AllowUnlistedValues
    {
      get { return m_allow_unlisted_values; }
      set { m_allow_unlisted_values = value; }
    }

    /// <summary>
    /// Hides the base property only to give it designer attributes; the value is still stored by
    /// the base ComboBox.
    /// </summary>
    [System.ComponentModel.Browsable(true), System.ComponentModel.DefaultValue(50)]
    public new int DropDownHeight
    {
      get { return base.DropDownHeight; }
      set { base.DropDownHeight = value; }
    }

    /// <summary>
    /// Characters typed since the last reset, with the most recent on top; GetReversed turns them
    /// into the search text.
    /// </summary>
    private Stack<Char> m_typped_chars;
    private string m_typped_text;

    private bool m_allow_unlisted_values;
    /// <summary>
    /// Index found by the last key press, or int.MinValue once OnKeyUp has applied it, so a key
    /// release without a matching press does nothing.
    /// </summary>
    private int m_prev_match_item;
    private ICustomFormatValidable m_format_validator;
    /// <summary>
    /// Kept up to date by OnSelectedIndexChanged and restored by OnValidating when the typed text
    /// matches no item.
    /// </summary>
    private int m_last_valid_idx;
    
    /// <summary>
    /// Runs the validator constructor with null first, then sets editable drop-down style with
    /// built-in autocomplete off, because matching is done by hand in the key handlers.
    /// </summary>
    public uc_auto_combobox() : this(null)
    {
      this.DropDownStyle      = ComboBoxStyle.DropDown;
      this.AutoCompleteMode   = AutoCompleteMode.None;
      this.m_allow_unlisted_values = false;
      this.m_prev_match_item  = int.MinValue;
      this.m_typped_chars     = new Stack<char>();
      this.ClearTyppedText();
    }

    /// <summary>
    /// When used directly, this constructor sets the validator and starts with an empty
    /// typed-character stack.
    /// </summary>
    public uc_auto_combobox (ICustomFormatValidable CustomFormatValidator) : base()
    {
      this.m_format_validator = CustomFormatValidator;
      this.m_prev_match_item  = int.MinValue;
      this.m_typped_chars     = new Stack<char>();
      this.ClearTyppedText();
    }

    /// <summary>
    /// Owner drawing in OnDrawItem is only active after this is called with an OwnerDraw mode.
    /// </summary>
    public void SetDrawMode(DrawMode value)
    {
      this.DrawMode = value;
    }

    /// <summary>
    /// Draws items whose Name column starts with '#' as a colour swatch; the item list must hold
    /// DataRowView rows with a string Name column, or the cast throws.
    /// </summary>
    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      string data;
      Color color;
      Brush brush;
      Pen pen;

      if (e.Index == -1)
      {
        return;
      }

      data = (string)((DataRowView)Items[e.Index]).Row["Name"];
      if (data.Length <= 0)
      {
        return;
      }

      // The first item that is not a colour turns owner drawing off for the whole control.
      if (data[0] != '#')
      {
        this.DrawMode = DrawMode.Normal;
        base.OnClick(e);

        return;
      }

      // ColorTranslator.FromHtml parses "#RRGGBB"-style text; a malformed value throws.
      color   = ColorTranslator.FromHtml(data);
      pen     = Pens.Black;

      e.DrawBackground();
      
      brush = new SolidBrush(color);

      e.Graphics.FillRectangle(brush, e.Bounds.Left + 2, e.Bounds.Top + 2, e.Bounds.Width - 4, e.Bounds.Height - 4);

      // The brush is created per item and disposed here; Pens.Black is shared by the system and is
      // not disposed.
      brush.Dispose();

      e.Graphics.DrawRectangle(pen, e.Bounds.Left + 2, e.Bounds.Top + 2, e.Bounds.Width - 4, e.Bounds.Height - 4);

      e.DrawFocusRectangle();
    }

    /// <summary>
    /// Keys that move the selection make the typed prefix meaningless, so it is cleared; End and
    /// Right with the whole text selected accept the completed item as if it were typed.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);

      switch (e.KeyData)
      {
        case Keys.Prior:
        case Keys.Next:
        case Keys.Home:
        case Keys.Up:
        case Keys.Down:
          if (!this.m_allow_unlisted_values)
          {
            ClearTyppedText();
          }
          break;
        
        case Keys.End:
        case Keys.Right:
          // With everything selected, pushing the visible text lets the next typed character
          // extend the completed item.
          if (!this.m_allow_unlisted_values && this.SelectionLength == this.Text.Length)
          {
            // Clear current stack
            m_typped_chars.Clear();
            // Add current text chars
            foreach (char character in this.Text.ToCharArray())
            {
              m_typped_chars.Push(character);
            }
          }
          break;

        case Keys.Escape:
          this.DroppedDown = false;
          break;
      }

      return;
    }

    /// <summary>
    /// The matching sequence: push or pop the character, rebuild the search text, find an item; if
    /// none matches, swallow the key and restore the previous match.
    /// </summary>
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      base.OnKeyPress(e);

      if (this.DropDownStyle != ComboBoxStyle.DropDown)
      {
        return;
      }

      // Custom format validation?
      if (m_format_validator != null)
      {
        // Only the single pressed character is validated, not the whole text.
        m_format_validator.Text = String.Concat(String.Empty, e.KeyChar.ToString());
        if (!m_format_validator.ValidateFormat())
        {
          e.Handled = true;
          return;
        }
      }

      if (this.m_allow_unlisted_values)
      {
        return;
      }

      if (e.KeyChar == (char) Keys.Back)
      {
        // Prevent updates if text is selected
        if (this.SelectionLength == 0 && m_typped_chars.Count > 0)
        {
          m_typped_chars.Pop();
        }
      }
      else
      {
        m_typped_chars.Push(e.KeyChar);
      }

      // Example: typing a, b, c leaves c on top, and GetReversed returns "abc".
      m_typped_text = GetReversed(m_typped_chars);
      // Uses the exact-then-prefix search below; the result is applied on the following OnKeyUp.
      m_prev_match_item = this.FindString(m_typped_text);

      if (m_prev_match_item >= 0)
      {
        return;
      }

      // No match item found
      e.Handled = true;
      
      // Remove last typed character from the current unmatched string
      if (m_typped_chars.Count > 0)
      {
        // The unmatched character is dropped, then the previous last character is popped and fed
        // back through OnKeyPress, which pushes it again and recomputes the match. With "ab"
        // matching and "x" typed, the stack goes back to "ab".
        m_typped_chars.Pop();
      }

      // Is there any character typped?
      if (m_typped_chars.Count > 0)
      {
        // Only the last one will be used
        OnKeyPress(new KeyPressEventArgs(m_typped_chars.Pop()));
      }
    } // OnKeyPress

    /// <summary>
    /// Applies the match found in OnKeyPress after the key is released; navigation and editing keys
    /// are marked handled and only Return moves the caret to the end.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);

      if (this.DropDownStyle != ComboBoxStyle.DropDown)
      {
        return;
      }

      if (!this.m_allow_unlisted_values) 
      switch (e.KeyCode)
      {
        case Keys.Back:  
        case Keys.Tab:  
        case Keys.Return:  
        case Keys.Escape:
        case Keys.Up:    
        case Keys.Down:  
        case Keys.Delete:
        {
          if (e.KeyCode == Keys.Return)
          {
            this.SelectionLength = 0;
            this.SelectionStart = this.Text.Length;
          }
          e.Handled = true;
          break;
        }

        default:
        {
          // Example: typed "An" and item "Anabel" give SelectionStart 2 and SelectionLength 4, so
          // "abel" is highlighted and the next key replaces it.
          if (m_prev_match_item >= 0)
          {
            this.DroppedDown = true;
            this.SelectedIndex = m_prev_match_item;
            this.SelectionStart = m_typped_text.Length;
            this.SelectionLength = Math.Max(this.Text.Length - m_typped_text.Length, 0);
          }

          // Reset so that releasing a key which produced no new match does not select again.
          m_prev_match_item = int.MinValue;
          e.Handled = true;
        }
          break;
      }

    } // OnKeyUp

    /// <summary>
    /// Closing the list can change the selection, so the completed tail after the typed prefix is
    /// highlighted again.
    /// </summary>
    protected override void OnDropDownClosed(EventArgs e)
    {
      base.OnDropDownClosed(e);

      if (this.DropDownStyle != ComboBoxStyle.DropDown)
      {
        return;
      }

      if (this.m_allow_unlisted_values)
      {
        return;
      }

      if (!String.IsNullOrEmpty(m_typped_text))
      {
        this.SelectionStart = m_typped_text.Length;
        this.SelectionLength = Math.Max(this.Text.Length - m_typped_text.Length, 0);
      }
    }

    /// <summary>
    /// Clicking the text area toggles the list; clicks within one arrow width of the right edge are
    /// left to the native drop-down button.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);

      if (this.DropDownStyle != ComboBoxStyle.DropDown)
      {
        return;
      }

      // The cast assumes the click came with mouse data; other EventArgs would throw.
      MouseEventArgs me = (MouseEventArgs)e;
      int vertical_scroll_width = SystemInformation.HorizontalScrollBarArrowWidth;

      if (me.X > this.ClientRectangle.Width - vertical_scroll_width)
      {
        return;
      }

      this.DroppedDown = !this.DroppedDown;
    }

    /// <summary>
    /// A choice made from the open list replaces the typed prefix, so it is cleared for the next
    /// search.
    /// </summary>
    protected override void OnSelectionChangeCommitted(EventArgs e)
    {
      base.OnSelectionChangeCommitted(e);

      if (this.DroppedDown && this.SelectedIndex != -1)
      {
        // Allow search again when the user chooses a new value
        ClearTyppedText();
      }
    }

    /// <summary>
    /// On losing focus the text is resolved to an item: the typed prefix (or the current text) is
    /// searched, a match is selected, and no match restores the last valid index.
    /// </summary>
    protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
    {
      int idx = -1;

      base.OnValidating(e);

      if (this.DropDownStyle != ComboBoxStyle.DropDown)
      {
        return;
      }

      if (this.m_allow_unlisted_values)
      {
        return;
      }

      if (this.DroppedDown)
      {
        // Hide popup
        this.DroppedDown = false;
      }

      string value = this.Text;
      // Does the user wrote anything?
      if (!String.IsNullOrEmpty(m_typped_text))
      {
        value = m_typped_text;
      }

      // Example: items "Anabel", "Ana" and typed "Ana" select "Ana", because the exact match is
      // tried before the prefix match.
      idx = this.FindString(value);

      // If both selected indexes are the same, force a refresh
      if (this.SelectedIndex == idx)
      {
        // When the index does not change, no SelectedIndexChanged redraw happens, so the items are
        // refreshed to show the item's own text instead of the partial typed text.
        this.RefreshItems();
      }

      // Allowed values only when something typped matches with the combo items list
      if (idx >= 0)
      {
        // Exact or partial match item found
        this.SelectedIndex = idx;
      }
      else if (this.Items.Count > 0)
      {
        // Not found
        this.SelectedIndex = m_last_valid_idx;
        // Refreshes the shown text after reverting to the last valid item.
        this.RefreshItems();
      }

      // Always cleared, so the next edit starts a new search.
      ClearTyppedText();
    } // OnValidating

    /// <summary>
    /// Tab and Return close the list before the base class moves focus or confirms.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      if (keyData == Keys.Tab || keyData == Keys.Return)
      {
        this.DroppedDown = false;
      }
      return base.ProcessDialogKey(keyData);
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      base.OnSelectedIndexChanged(e);

      // Also records -1 when the selection is cleared.
      m_last_valid_idx = this.SelectedIndex;
    }

    /// <summary>
    /// Case-insensitive exact match first, then the first item that starts with the text, so a full
    /// item name wins over a longer item listed earlier.
    /// </summary>
    protected int FindString(string InputText)
    {
      int idx = FindStringExact(InputText);
      if (idx < 0)
      {
        idx = base.FindString(InputText);
      }
      return idx;
    }

    /// <summary>
    /// Enumerating a Stack yields top first; building a new stack from that enumeration reverses
    /// it, and its ToArray then yields the characters in typing order.
    /// </summary>
    private static string GetReversed (Stack<char> Stack)
    {
      Stack<char> reversed = new Stack<char>(Stack);

      return new string(reversed.ToArray());
    }

    /// <summary>
    /// Resets the stack and the cached text together so the two never disagree.
    /// </summary>
    private void ClearTyppedText()
    {
      this.m_typped_chars.Clear();
      this.m_typped_text = string.Empty;
    }
  }
}
