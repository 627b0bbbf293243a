using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WELVOLIA.Common;
using WELVOLIA.Common.EGMMeterAdjustment;
using WELVOLIA.Common.ReservedTerminal;
using Xunit;

namespace WELVOLIA.Tests
{
  // Gaming tables and terminals: the colour combo of the table design drawn on screen (under
  // Xvfb), the colours of a table design written to and read from its XML, and a terminal reservation taken.
  public class TablesTests
  {
    // The table design reads resource texts, whose voucher mode is a general param: no database here.
    public TablesTests()
    {
      GeneralParam.SetDataAvaiable();
    }

    // The colours of a table design as UtilsDesign writes its XML and reads it back: each colour by its HTML
    // name, its alpha only when not opaque.
    [Fact]
    public void TableDesignColor_IsWrittenAsHtmlAndReadBack()
    {
      GamingTableProperties _table;
      String _xml;
      Object _read;

      _table = new GamingTableProperties();
      _table.BorderOuterColor = Color.FromArgb(255, 0, 128, 64);
      _table.BorderMiddleColor = Color.FromArgb(128, 255, 0, 0);
      _read = new GamingTableProperties();

      Assert.True(UtilsDesign.ObjectSerializableToXml(_table, out _xml));
      Assert.True(UtilsDesign.DeserializeXml(_xml, ref _read));

      Assert.Contains("<BorderOuterColor Web=\"#008040\" />", _xml);
      Assert.Contains("<BorderMiddleColor Web=\"#FF0000\" Alpha=\"128\" />", _xml);
      Assert.Equal(_table.BorderOuterColor.ToArgb(), ((GamingTableProperties)_read).BorderOuterColor.ToArgb());
      Assert.Equal(_table.BorderMiddleColor.ToArgb(), ((GamingTableProperties)_read).BorderMiddleColor.ToArgb());
    }

    // The ticket address of a terminal (TITO.Utils.GetValueAddres) is read from the general params of its
    // venue's group (TITO.VenueN), from the TITO group itself without one.
    [Fact]
    public void TicketAddress_IsReadFromTheGroupOfTheTerminalsVenue()
    {
      String[] _keys;
      System.Collections.Generic.Dictionary<String, String> _old;
      String _value;

      _keys = new String[] { "TITO.Tickets.Address1", "TITO.Venue3.Tickets.Address1" };
      _old = new System.Collections.Generic.Dictionary<String, String>();
      foreach (String _key in _keys)
      {
        GeneralParam.m_params.TryGetValue(_key, out _value);
        _old[_key] = _value;
      }
      TestGeneralParams.Set(new System.Collections.Generic.Dictionary<String, String> { { _keys[0], "Casino @TerminalName" }, { _keys[1], "Venue 3 @TerminalName" } });
      try
      {
        Assert.Equal("Casino EGM-7", WELVOLIA.CommonA.TITO.Utils.GetValueAddres(new Terminal.TerminalInfo { Name = "EGM-7" }, 0, 1));
        Assert.Equal("Venue 3 EGM-7", WELVOLIA.CommonA.TITO.Utils.GetValueAddres(new Terminal.TerminalInfo { Name = "EGM-7", VenueId = 3 }, 0, 1));
      }
      finally
      {
        TestGeneralParams.Set(_old);
      }
    }

    // Exposes the combo's own item drawing.
    private class ColorCombo : uc_auto_combobox
    {
      public void Draw(Graphics Graphics, Int32 Index, Rectangle Bounds)
      {
        OnDrawItem(new DrawItemEventArgs(Graphics, this.Font, Bounds, Index, DrawItemState.None));
      }
    }

    private static DataTable Names(params String[] Values)
    {
      DataTable _table;

      _table = new DataTable();
      _table.Columns.Add("Name", typeof(String));
      foreach (String _value in Values)
      {
        _table.Rows.Add(_value);
      }

      return _table;
    }

    [Fact]
    public void ColorCombo_DrawsAnHtmlColourAsASwatch()
    {
      using (ColorCombo _combo = new ColorCombo())
      using (Bitmap _bitmap = new Bitmap(40, 20))
      using (Graphics _graphics = Graphics.FromImage(_bitmap))
      {
        DataTable _table = Names("#FF0000");

        _combo.SetDrawMode(DrawMode.OwnerDrawFixed);
        _combo.Items.Add(_table.DefaultView[0]);
        _combo.Draw(_graphics, 0, new Rectangle(0, 0, 40, 20));

        // The swatch fills the item inset by 2 pixels.
        Assert.Equal(Color.Red.ToArgb(), _bitmap.GetPixel(20, 10).ToArgb());
        Assert.Equal(DrawMode.OwnerDrawFixed, _combo.DrawMode);
      }
    }

    [Fact]
    public void ColorCombo_GoesBackToNormalDrawingForANameThatIsNotAColour()
    {
      using (ColorCombo _combo = new ColorCombo())
      using (Bitmap _bitmap = new Bitmap(40, 20))
      using (Graphics _graphics = Graphics.FromImage(_bitmap))
      {
        DataTable _table = Names("Blackjack");

        _combo.SetDrawMode(DrawMode.OwnerDrawFixed);
        _combo.Items.Add(_table.DefaultView[0]);
        _combo.Draw(_graphics, 0, new Rectangle(0, 0, 40, 20));

        Assert.Equal(DrawMode.Normal, _combo.DrawMode);
      }
    }
  

    // EGM meter adjustment by period: a period row counts as changed only when one of the compared meter
    // columns really moved; the record type (10) is not compared, and added rows always count.
    private static DataTable PeriodTable()
    {
      DataTable _table;
      DataRow _row;

      _table = new DataTable();
      for (Int32 _i = 0; _i < 27; _i++)
      {
        _table.Columns.Add("C" + _i, _i == 11 ? typeof(Byte) : typeof(Decimal));
      }
      _row = _table.NewRow();
      for (Int32 _i = 0; _i < 27; _i++)
      {
        _row[_i] = _i == 11 ? (Object)(Byte)0 : (Object)100m;
      }
      _table.Rows.Add(_row);
      _table.AcceptChanges();

      return _table;
    }

    [Fact]
    public void EgmMeterAdjustmentByPeriod_SeesOnlyRealMeterChanges()
    {
      DataTable _table;

      using (EGMMeterAdjustmentByPeriod _period = new EGMMeterAdjustmentByPeriod(1, 20260101, 7))
      {
        _table = PeriodTable();
        _table.Rows[0][7] = 100.0m;
        _table.Rows[0][10] = 3m;
        Assert.False(_period.IsDataTableModified(_table));

        _table.Rows[0][7] = 150m;
        Assert.True(_period.IsDataTableModified(_table));

        _table = PeriodTable();
        _table.Rows[0][11] = (Byte)1;
        Assert.True(_period.IsDataTableModified(_table));

        _table = PeriodTable();
        _table.Rows.Add(_table.NewRow());
        Assert.True(_period.IsDataTableModified(_table));
      }
    }

    [Fact]
    public void EgmMeterAdjustment_FlagsGiveTheAdjustmentOfHighestPriority()
    {
      Int32 _flags;

      _flags = 0;
      EGMMeterAdjustmentCommon.SetMaskFlagBit(ref _flags, (Int32)EGMSasMetersHistoryAdjustment.ROLLOVER, true);
      Assert.Equal(EGMSasMetersHistoryAdjustment.ROLLOVER, EGMMeterAdjustmentCommon.GetEGMAdjustmentFromFlagsByPriority(_flags));

      // A denomination change outranks the rollover; clearing it gives the rollover back.
      EGMMeterAdjustmentCommon.SetMaskFlagBit(ref _flags, (Int32)EGMSasMetersHistoryAdjustment.DENOM_CHANGE, true);
      Assert.Equal(EGMSasMetersHistoryAdjustment.DENOM_CHANGE, EGMMeterAdjustmentCommon.GetEGMAdjustmentFromFlagsByPriority(_flags));
      EGMMeterAdjustmentCommon.SetMaskFlagBit(ref _flags, (Int32)EGMSasMetersHistoryAdjustment.DENOM_CHANGE, false);
      Assert.Equal((Int32)EGMSasMetersHistoryAdjustment.ROLLOVER, _flags);

      Assert.Equal(EGMSasMetersHistoryAdjustment.NONE, EGMMeterAdjustmentCommon.GetEGMAdjustmentFromFlagsByPriority((Int32)EGMSasMetersHistoryAdjustment.MACHINE_CONNECTED));
    }

    // Terminal meters as the WCP sends them: a meter without value goes as -1, a REMOVE action empties it; a
    // money collection keeps the meters read (TerminalMeter) in the order read inside one Meters element.
    [Fact]
    public void TerminalMeterXml_MarksUnreadMetersAndRemovals()
    {
      System.Collections.Generic.List<TerminalMeter> _meters;

      _meters = new System.Collections.Generic.List<TerminalMeter>
      {
        new TerminalMeter { TerminalId = 7, MeterCode = 804, MeterValue = 514 },
        new TerminalMeter { TerminalId = 7, MeterCode = 5, MeterValue = 0 },
      };

      Assert.Equal("<Meter Code=\"5\" Value=\"1200\" />", TerminalMetersInfo.GetMeterXml(5, 1200L, null));
      Assert.Equal("<Meter Code=\"5\" Value=\"-1\" />", TerminalMetersInfo.GetMeterXml(5, null, null));
      Assert.Equal("<Meter Code=\"5\" Value=\"\" Action=\"" + (Byte)WCP_ActionMeter.REMOVE + "\" />",
                   TerminalMetersInfo.GetMeterXml(5, 1200L, (Byte)WCP_ActionMeter.REMOVE));
      Assert.Equal("<Meters><Meter Code=\"804\" Value=\"514\" /><Meter Code=\"5\" Value=\"0\" /></Meters>",
                   TerminalMetersInfo.GetMetersXml(_meters));
    }

    // Gaming hall collection: the money a terminal's box holds, counted by denomination (bills) or by amount
    // (coins), and its totals by kind; a denomination without a count is left out.
    [Fact]
    public void GamingHallCollection_TotalsCountOnlyCountedDenominations()
    {
      WELVOLIA.Common.GamingHall.TerminalDenominations _box;
      WELVOLIA.Common.GamingHall.TerminalCurrencyItem _twenties;
      WELVOLIA.Common.GamingHall.TerminalCurrencyItem _fifties;
      WELVOLIA.Common.GamingHall.TerminalCurrencyItem _hundreds;
      WELVOLIA.Common.GamingHall.TerminalCurrencyItem _coins;

      _twenties = new WELVOLIA.Common.GamingHall.TerminalCurrencyItem("EUR", Bralavia.Enums.CurrencyExchangeType.CURRENCY, true) { Denomination = 20, Quantity = 3, CageCurrencyType = Bralavia.Enums.CageCurrencyType.Bill };
      _fifties = new WELVOLIA.Common.GamingHall.TerminalCurrencyItem("EUR", Bralavia.Enums.CurrencyExchangeType.CURRENCY, true) { Denomination = 50, Quantity = 2, CageCurrencyType = Bralavia.Enums.CageCurrencyType.Bill };
      _hundreds = new WELVOLIA.Common.GamingHall.TerminalCurrencyItem("EUR", Bralavia.Enums.CurrencyExchangeType.CURRENCY, true) { Denomination = 100, Quantity = null, CageCurrencyType = Bralavia.Enums.CageCurrencyType.Bill };
      // Coins counted by amount: the item keeps its quantity of 1 and the amount set.
      _coins = new WELVOLIA.Common.GamingHall.TerminalCurrencyItem("EUR", Bralavia.Enums.CurrencyExchangeType.CURRENCY, false) { Total = 7.5m, CageCurrencyType = Bralavia.Enums.CageCurrencyType.Coin };

      _box = new WELVOLIA.Common.GamingHall.TerminalDenominations(TerminalBoxType.DropBox, "EUR", Bralavia.Enums.CurrencyExchangeType.CURRENCY);
      Assert.True(_box.IsEmpty);
      _box.Denominations = new System.Collections.Generic.List<WELVOLIA.Common.GamingHall.TerminalCurrencyItem> { _twenties, _fifties, _hundreds, _coins };

      Assert.False(_box.IsEmpty);
      Assert.Equal(167.5m, _box.Total);
      Assert.Equal(6m, _box.Count);
      Assert.Equal(160m, _box.GetTotalByType(Bralavia.Enums.CageCurrencyType.Bill));
      Assert.Equal(5m, _box.GetCountByType(Bralavia.Enums.CageCurrencyType.Bill));
      Assert.Equal(7.5m, _box.GetTotalByType(Bralavia.Enums.CageCurrencyType.Coin));
      Assert.Equal(0m, _box.GetTotalByType(Bralavia.Enums.CageCurrencyType.Ticket));
    }

    // Gaming table design (GamingTableObject, GamingTableProperties, PropertyTypeConverter, UtilsDesign): the
    // property grid shows each setting under its localized name and category and edits the table itself; a
    // table is kept inside the panel's bounds; a round table is drawn filled on its panel (under Xvfb).
    [Fact]
    public void GamingTableDesign_PropertyGridEditsTheTableUnderItsCategory()
    {
      GamingTableProperties _table;
      System.ComponentModel.PropertyDescriptorCollection _props;
      System.ComponentModel.PropertyDescriptor _width;

      _table = new GamingTableProperties();
      _props = System.ComponentModel.TypeDescriptor.GetConverter(_table).GetProperties(null, _table, null);
      _width = _props["Width"];

      Assert.Equal(Resource.String("GAMING_TABLE_PROPERTY_WIDTH"), _width.DisplayName);
      Assert.Equal(Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_SIZE"), _width.Category);
      _width.SetValue(_table, 300);
      Assert.Equal(300, _table.Width);
      Assert.Equal(300, _width.GetValue(_table));
      // A property the converter doesn't list keeps its own descriptor.
      Assert.Equal("TableCode", _props["TableCode"].DisplayName);
    }

    [Fact]
    public void GamingTableDesign_SizeIsKeptInsideThePanel()
    {
      GamingTableProperties _table;

      _table = new GamingTableProperties();
      _table.Width = 2000;
      _table.Height = 10;
      UtilsDesign.AdjustTableProperties(_table, 870, 400);

      Assert.Equal(550, _table.Width);
      Assert.Equal(50, _table.Height);
    }

    [Fact]
    public void GamingTableObject_DrawsARoundTableFilledInTheMiddleOfThePanel()
    {
      GamingTableProperties _table;
      GamingTableObject _object;

      _table = new GamingTableProperties();
      _table.TableType = GamingTableDesign.GT_Design_Type.Type3;
      _table.NumSides = 0;
      _table.Width = 300;
      _table.Height = 200;
      _table.GradientCenterColor = Color.Red;
      _table.GradientOuterColor = Color.Red;

      using (GamingTablePanel _panel = new GamingTablePanel())
      using (Bitmap _bitmap = new Bitmap(870, 400))
      using (Graphics _graphics = Graphics.FromImage(_bitmap))
      {
        _panel.BackColor = Color.White;
        _graphics.Clear(Color.White);
        _object = new GamingTableObject(_table, _panel);
        _object.DrawObject(_graphics, new System.Drawing.Drawing2D.Matrix());

        // The table is centred on the 870 x 400 panel; its corner stays background.
        Assert.Equal(Color.Red.ToArgb(), _bitmap.GetPixel(435, 200).ToArgb());
        Assert.Equal(Color.White.ToArgb(), _bitmap.GetPixel(5, 5).ToArgb());
      }
    }

    // Gaming seat (GamingSeatObject): a disabled seat is drawn grey as a circle at its location on the panel
    // (its height cut to its width), an enabled one without status red (under Xvfb).
    [Fact]
    public void GamingSeatObject_DrawsADisabledSeatGreyAndAnEnabledOneRed()
    {
      GamingSeatProperties _seat;
      GamingSeatObject _object;

      using (GamingTablePanel _panel = new GamingTablePanel())
      using (Bitmap _bitmap = new Bitmap(300, 300))
      using (Graphics _graphics = Graphics.FromImage(_bitmap))
      {
        _graphics.Clear(Color.White);
        _seat = new GamingSeatProperties { Enabled = false, LocationX = 100, LocationY = 100, Width = 60, Height = 80 };
        _object = new GamingSeatObject(_seat, _panel);
        _object.DrawObject(_graphics, new System.Drawing.Drawing2D.Matrix());

        Assert.Equal(SEAT_STATUS_PLAYER_TRACKING.DISABLED, _seat.SeatStatus);
        Assert.Equal(60, _seat.Height);
        Assert.Equal(ColorTranslator.FromHtml("#898989").ToArgb(), _bitmap.GetPixel(130, 130).ToArgb());
        // Below the circle of 60 (where the 80 high seat would have reached) stays background.
        Assert.Equal(Color.White.ToArgb(), _bitmap.GetPixel(130, 175).ToArgb());

        _seat = new GamingSeatProperties { Enabled = true, LocationX = 200, LocationY = 200, Width = 60, Height = 60 };
        new GamingSeatObject(_seat, _panel).DrawObject(_graphics, new System.Drawing.Drawing2D.Matrix());
        Assert.Equal(Color.Red.ToArgb(), _bitmap.GetPixel(230, 230).ToArgb());
      }
    }

    // Hit-testing on the design panel: drawing a table and a seat leaves each its outline (Path) moved by the
    // panel's zoom matrix, and a click is tested against it; a seat is hit on its circle and on its name box
    // above it, and a point outside the outline, or not zoomed, is a miss (under Xvfb).
    [Fact]
    public void GamingTableDesign_TableAndSeatAreHitWhereDrawnOnTheZoomedPanel()
    {
      GamingTableProperties _table;
      GamingSeatProperties _seat;
      IDrawGamingTablePanelObject[] _objects;

      _table = new GamingTableProperties();
      _table.TableType = GamingTableDesign.GT_Design_Type.Type3;
      _table.Width = 300;
      _table.Height = 200;
      _seat = new GamingSeatProperties { Enabled = true, LocationX = 100, LocationY = 100, Width = 60, Height = 60 };

      using (GamingTablePanel _panel = new GamingTablePanel())
      using (Bitmap _bitmap = new Bitmap(870, 400))
      using (Graphics _graphics = Graphics.FromImage(_bitmap))
      using (System.Drawing.Drawing2D.Matrix _zoom = new System.Drawing.Drawing2D.Matrix())
      {
        _zoom.Scale(0.5f, 0.5f);
        _objects = new IDrawGamingTablePanelObject[] { new GamingTableObject(_table, _panel), new GamingSeatObject(_seat, _panel) };
        foreach (IDrawGamingTablePanelObject _object in _objects)
        {
          _object.DrawObject(_graphics, _zoom);
        }

        // The 300 x 200 ellipse centred on (435, 200) is at half size: its centre is hit, its bounding box corner not.
        Assert.True(_table.Path.IsVisible(217, 100));
        Assert.False(_table.Path.IsVisible(145, 52));
        Assert.False(_table.Path.IsVisible(435, 200));
        // The seat circle centred on (130, 130), and its 120 x 12 name box from (70, 86), at half size.
        Assert.True(_seat.Path.IsVisible(65, 65));
        Assert.True(_seat.Path.IsVisible(90, 46));
        Assert.False(_seat.Path.IsVisible(130, 130));
        Assert.False(_table.Path.IsVisible(65, 65));
      }
    }

    // Seats placed automatically (UtilsDesign.AutoLocationSeats over the panel's table and seat objects): with no
    // dealer gap the seats share the ellipse around a round table evenly, the first one below it; a seat that
    // would leave the 870 x 400 panel is kept inside it (under Xvfb).
    [Fact]
    public void GamingTableDesign_SeatsAreSpreadAroundTheTableAndKeptInsideThePanel()
    {
      GamingTableProperties _table;
      System.Collections.Generic.List<IDrawGamingTablePanelObject> _objects;
      GamingSeatProperties[] _seats;

      using (GamingTablePanel _panel = new GamingTablePanel())
      {
        _table = new GamingTableProperties();
        _table.TableType = GamingTableDesign.GT_Design_Type.Type3;
        _table.Width = 300;
        _table.Height = 200;
        _table.SeatsDistance = 100;
        _table.AutoLocationSeats = true;

        _objects = new System.Collections.Generic.List<IDrawGamingTablePanelObject>();
        _objects.Add(new GamingTableObject(_table, _panel));
        _seats = new GamingSeatProperties[4];
        for (Int32 _idx = 0; _idx < _seats.Length; _idx++)
        {
          _seats[_idx] = new GamingSeatProperties();
          _objects.Add(new GamingSeatObject(_seats[_idx], _panel));
        }

        UtilsDesign.AutoLocationSeats(_objects, 870, 400);

        // The angles are single precision and the positions truncated, so a seat on an axis may land a pixel short.
        // Below the table: centred on x 435, its 375 pulled up to the bottom limit 400 - 3 * 25 - border 3.
        Assert.InRange(_seats[0].LocationX, 409, 410);
        Assert.Equal(322, _seats[0].LocationY);
        // Left of the table: 435 - (150 + 100) - 25, on the table's middle line.
        Assert.Equal(160, _seats[1].LocationX);
        Assert.InRange(_seats[1].LocationY, 174, 175);
        // Above the table it would start at -25: kept at half a seat from the top.
        Assert.Equal(25, _seats[2].LocationY);
        Assert.InRange(_seats[3].LocationX, 659, 660);
      }
    }

    // A terminal list in Listed mode contains the terminals added to it and no others; one excluding them, the others.
    [Fact]
    public void TerminalList_ContainsTheListedTerminalsOnly()
    {
      TerminalList _list;

      _list = new TerminalList();
      _list.ListType = TerminalList.TerminalListType.Listed;
      _list.AddElement("T5", 5, 0, 0, GROUP_ELEMENT_TYPE.TERMINAL);

      Assert.True(_list.Contains(5, 0, GROUP_ELEMENT_TYPE.TERMINAL));
      Assert.False(_list.Contains(6, 0, GROUP_ELEMENT_TYPE.TERMINAL));

      _list.SetListType((Int32)TerminalList.TerminalListType.NotListed);
      Assert.False(_list.Contains(5, 0, GROUP_ELEMENT_TYPE.TERMINAL));
    }

    // Rounding of chips sales at gaming tables (RoundingSaleChips): with the rounding off the sale keeps its whole
    // amount at the cent, nothing left over; a sale the cashier may not round is marked so. (The rounding to the
    // lowest chip first reads that chip from CHIPS.)
    [Fact]
    public void RoundingSaleChips_OffOrNotAppliedKeepsTheWholeAmount()
    {
      String _old;
      RoundingSaleChips _rounding;

      GeneralParam.m_params.TryGetValue("GamingTables.Chips.Sales.RoundingToMinimumDenomination", out _old);
      TestGeneralParams.Set(new System.Collections.Generic.Dictionary<String, String> { { "GamingTables.Chips.Sales.RoundingToMinimumDenomination", "0" } });
      try
      {
        _rounding = new RoundingSaleChips(1250.37m, true);
        Assert.Equal(RoundingSaleChips.GT_CALCULATE_ROUNDED_AMOUNT_RESULT.OK, _rounding.CalculateResult);
        Assert.Equal(0.01m, (Decimal)_rounding.MinimiumDenomination);
        Assert.Equal(1250.37m, (Decimal)_rounding.RoundedAmount);
        Assert.Equal(0m, (Decimal)_rounding.RemainingAmount);

        _rounding = new RoundingSaleChips(1250.37m, false);
        Assert.Equal(RoundingSaleChips.GT_CALCULATE_ROUNDED_AMOUNT_RESULT.ROUND_NOT_APPLIED, _rounding.CalculateResult);
        Assert.Equal(1250.37m, (Decimal)_rounding.RoundedAmount);
      }
      finally
      {
        TestGeneralParams.Set(new System.Collections.Generic.Dictionary<String, String> { { "GamingTables.Chips.Sales.RoundingToMinimumDenomination", _old } });
      }
    }

    // With venues off, the audit list of a Listed terminal list names each element it holds, with its type's prefix.
    [Fact]
    public void TerminalList_AuditListWithVenuesOffNamesTheListedElements()
    {
      TerminalList _list;
      System.Collections.Generic.Dictionary<GROUP_ELEMENT_TYPE, String> _prefixes;

      _prefixes = new System.Collections.Generic.Dictionary<GROUP_ELEMENT_TYPE, String>
      {
        { GROUP_ELEMENT_TYPE.PROV, "Provider: " },
        { GROUP_ELEMENT_TYPE.TERM, "Terminal: " },
      };
      _list = new TerminalList();
      _list.ListType = TerminalList.TerminalListType.Listed;
      _list.AddElement("Prov A", 3, 0, 0, GROUP_ELEMENT_TYPE.PROV);
      _list.AddElement("T5", 5, 0, 0, GROUP_ELEMENT_TYPE.TERM);

      Assert.Equal(new String[] { "Provider: Prov A", "Terminal: T5" }, _list.AuditStringList(_prefixes));
    }

    // EGM meter adjustment by period: a compared meter that was null and is now given a value is a
    // change, not an error read as "no change".
    [Fact]
    public void EgmMeterAdjustmentByPeriod_AValueGivenToANullMeterIsAChange()
    {
      DataTable _table;

      using (EGMMeterAdjustmentByPeriod _period = new EGMMeterAdjustmentByPeriod(1, 20260101, 7))
      {
        _table = PeriodTable();
        _table.Rows[0][7] = DBNull.Value;
        _table.AcceptChanges();
        _table.Rows[0][7] = 150m;
        Assert.True(_period.IsDataTableModified(_table));
      }
    }

    // Tournament amounts split before the movements are written (no database here, so the write
    // itself fails): a new enrollment gives the increment prize amount to the prize, a rebuy its
    // percentage of the rebuy price; the house keeps the rest.
    [Fact]
    public void TournamentEnrollment_GivesTheIncrementAmountAndARebuyItsPercentage()
    {
      WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournament _tournament;
      WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournamentEnrollament _enrollment;
      String _message;

      _tournament = new WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournament();
      _tournament.AdmissionAmount = 200m;
      _tournament.IncrementPrizeAmount = 50m;
      _tournament.RebuyAmount = 100m;
      _tournament.RebuyPctContribution = 25m;
      _enrollment = new WELVOLIA.Common.GamingTablesTournament.Entities.eGamingTablesTournamentEnrollament();

      new WELVOLIA.Common.GamingTablesTournament.Classes.GamingTablesTournamentMovementsBusinessLogic().CreateTournamentMovementsForOperation(
        Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.NEW_ENROLLMENT, _tournament, _enrollment, 1, DateTime.Now, null, out _message, null);
      Assert.Equal(50m, _enrollment.PrizeContribution);
      Assert.Equal(150m, _enrollment.AdmissionCharge);

      new WELVOLIA.Common.GamingTablesTournament.Classes.GamingTablesTournamentMovementsBusinessLogic().CreateTournamentMovementsForOperation(
        Bralavia.Constants.Legacy.GamingTablesTournament.GAMING_TABLES_TOURNAMENT_OPERATION.REBUY, _tournament, _enrollment, 1, DateTime.Now, null, out _message, null);
      Assert.Equal(25m, _enrollment.PrizeContribution);
      Assert.Equal(75m, _enrollment.AdmissionCharge);
    }

    // The auto combo typed into: a key pressed as the keyboard sends it; true when the combo
    // refused it (no item starts with what was typed).
    private class TypingCombo : uc_auto_combobox
    {
      public TypingCombo() : base() { }

      public TypingCombo(ICustomFormatValidable Validator) : base(Validator) { }

      public Boolean Type(Char Key)
      {
        KeyPressEventArgs _key;

        _key = new KeyPressEventArgs(Key);
        OnKeyPress(_key);

        return _key.Handled;
      }

      public void Pick(Int32 Index)
      {
        this.DroppedDown = true;
        this.SelectedIndex = Index;
        OnSelectionChangeCommitted(EventArgs.Empty);
      }
    }

    // Letters only, one character at a time, as the combo hands each key to its validator.
    private class LettersOnly : ICustomFormatValidable
    {
      public String Text { get; set; }

      public Boolean ValidateFormat()
      {
        return Char.IsLetter(Text, 0);
      }
    }

    // Built with a format validator, the combo takes a key that starts a listed item.
    [Fact]
    public void AutoCombo_WithAValidatorTakesATypedKey()
    {
      using (TypingCombo _combo = new TypingCombo(new LettersOnly()))
      {
        _combo.Items.AddRange(new Object[] { "Alpha", "Beta" });

        Assert.False(_combo.Type('B'));
      }
    }

    // After an item is picked from the list, typing starts a new search.
    [Fact]
    public void AutoCombo_TypingAfterAPickStartsANewSearch()
    {
      using (TypingCombo _combo = new TypingCombo())
      {
        _combo.Items.AddRange(new Object[] { "Alpha", "Beta" });

        Assert.False(_combo.Type('A'));
        _combo.Pick(0);
        Assert.False(_combo.Type('B'));
      }
    }
  }
}
