/*
 * Builds the rows of a terminal grouping tree as DataTableTerminalsGroups tables. Fixed root nodes
 * are made in memory by CreateRoot through GetNodeDataRow, and child nodes come from SQL text
 * built per node kind. GetRootElements and the other root builders merge one-row tables in a set
 * order. GetElements picks the query for the node being expanded, and AddElements binds that
 * query's placeholders through GetSqlParameters and fills a table inside its own DB_TRX.
 * GetExploitElements flattens an element into terminal rows on a caller's transaction, recursing
 * through group members, while the GroupConvert overloads and GetRelatedGroupNodeElement translate
 * between element kinds and node kinds.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Data;
using WELVOLIA.Common;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.CommonExtended;


namespace WELVOLIA.Common
{
  #region (+) Structures

  #region Private consts groups

    /// <summary>
    /// Static helper with no mutable fields. Each call builds its own tables, StringBuilders and
    /// commands, so calls share only the constants declared here.
    /// </summary>
    public static class Groups
    {
        /// <summary>
        /// The zone rows that CreateRoot builds use ids 0 and 1, matching these two values.
        /// GetElementByZones later compares that id directly with AR_SMOKING, so the pair must stay
        /// 0 and 1 while the column keeps those values.
        /// </summary>
        public const Int64 ID_ZONE_NO_SMOKING = 0;
        public const Int64 ID_ZONE_SMOKING = 1;
        public const Int64 ID_ROOT_EGM = 2;
        public const Int64 ID_ROOT_GAMING_TABLES = 3;
        /// <summary>
        /// Fixed root rows are created with ID -1, and GroupConvert tests ElementId == -1 to choose
        /// the root node kind over the child node kind. Changing this value means changing those
        /// literals too.
        /// </summary>
        public const Int64 ID_ROOT_ELEMENT = -1;
        /// <summary>
        /// These three ids become the ID column of the BanksSelected, AllOtherBanks and AllBanks
        /// root rows in CreateRoot. They are distinct negative numbers, so each bank root keeps its
        /// own id and none of them equals the -1 used by the other roots.
        /// </summary>
        public const Int64 ID_BANK_SELECTED = -2;
        public const Int64 ID_OTHER_BANKS = -3;
        public const Int64 ID_WITHOUT_BANK = -4;

        #region Private consts labels

        /// <summary>
        /// The values below are resource keys, not display text. GetNodeDataRow passes them to
        /// Resource.String unless the caller marks the name as already resolved, and
        /// GetSqlParameters resolves the All, no smoking and smoking keys for the group member
        /// query.
        /// </summary>
        private const string STR_GROUPS_ROOT_EGM = "STR_GROUPS_ROOT_EGM";
        private const string STR_GROUPS_GAMING_TABLES = "STR_GROUPS_GAMING_TABLES";
        private const string STR_GROUPS_ZONE = "STR_GROUPS_ZONE";                      // Zone
        private const string STR_GROUPS_NO_SMOKING = "STR_GROUPS_NO_SMOKING";        // No smoking
        private const string STR_GROUPS_SMOKING = "STR_GROUPS_SMOKING";           // Smoking
        private const string STR_GROUPS_ROOT = "STR_GROUPS_ROOT";
        private const string STR_GROUPS_BANK_SELECTED = "STR_GROUPS_BANK_SELECTED";
        private const string STR_GROUPS_OTHER_BANKS = "STR_GROUPS_OTHER_BANKS";
        private const string STR_GROUPS_WITHOUT_BANK = "STR_GROUPS_WITHOUT_BANK";
        private const string STR_WAREHOUSE = "STR_WAREHOUSE";
        private const string STR_GAMING_HALL = "STR_GAMING_HALL";
        private const string STR_CEMETERY_WAREHOUSE = "STR_CEMETERY_WAREHOUSE";
        private const string STR_GROUPS_ALL = "STR_GROUPS_ALL";
        private const string STR_GROUPS_GAMING_TABLES_TYPES = "STR_GROUPS_GAMING_TABLES_TYPES";
        #endregion

        #endregion

    #region Public methods

        /// <summary>
        /// Builds the top of the tree. Without the first level, the basic terminal roots come
        /// first. With it, the EGM, gaming tables and All roots come first. In both cases the All
        /// node table is merged afterwards. Either sub-step failing returns false.
        /// </summary>
        public static Boolean GetRootElements(GROUP_CONTENT_TYPE ContentType, out DataTableTerminalsGroups Elements, System.Collections.Generic.List<Bralavia.Constants.Legacy.Draws.GROUP_NODE_ELEMENT> ShowCustomNodes, Boolean ShowFirstLevel, Boolean ShowGamingTablesTypeNode)
        {
            // The out parameter has to be assigned on every path. Each sub-call replaces it with a
            // fresh table, so after a failed sub-step the caller may still get a partly filled
            // table together with false.
            DataTableTerminalsGroups DtALL;
            Elements = null;

            // Without the first level, the terminal kinds (provider, zones, groups and any bank
            // roots) sit directly at the top. ShowGamingTablesTypeNode is not passed on this path,
            // so GetBasicRootElements and GetAllNode run with their default false.
            if (!ShowFirstLevel)
            {
                if (!Groups.GetBasicRootElements(ContentType, out Elements, ShowCustomNodes)) return false;
                if (!Groups.GetAllNode(ContentType, out DtALL, ShowCustomNodes)) return false;
                // The All table is merged after the other roots, so with the default filter the
                // All row comes after the provider, zone and groups rows.
                Elements.Merge(DtALL);
                return true;
            }

            // On this path the terminal kinds are not listed at the top. They appear when the
            // RootEgm row is expanded, because GetElements maps RootEgm to GetBasicRootElements.
            if (!Groups.GetSuperRootElements(out Elements, ShowCustomNodes, ShowGamingTablesTypeNode)) return false;
            if (!Groups.GetAllNode(ContentType, out DtALL, ShowCustomNodes)) return false;
            Elements.Merge(DtALL);

            return true;
        }

        /// <summary>
        /// Gets super root elements.
        /// </summary>
        /// <param name="Elements"></param>
        /// <returns></returns>
        public static Boolean GetSuperRootElements(out DataTableTerminalsGroups Elements, System.Collections.Generic.List<GROUP_NODE_ELEMENT> ShowCustomNodes, Boolean ShowGamingTablesTypeNode)
        {
          // The table is created before the try, so even when an exception is caught and false is
          // returned, Elements is not null and holds whatever roots were merged before the
          // failure.
          Elements = new DataTableTerminalsGroups();

          try
          {
            DataTableTerminalsGroups DtTemp;
            // A null or empty ShowCustomNodes means every default root is shown. A non-empty list
            // limits the roots to those listed.
            if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.RootEgm))
            {
              // Each root is built as its own small table and merged in turn, so the row order is
              // EGM root, gaming tables root, then All. Example: ShowCustomNodes holding only
              // RootGamingTables gives a single row.
              Groups.CreateRoot(GROUP_NODE_ELEMENT.RootEgm, out DtTemp, ShowGamingTablesTypeNode);
              Elements.Merge(DtTemp);
            }

                if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.RootGamingTables))
                {
                    Groups.CreateRoot(GROUP_NODE_ELEMENT.RootGamingTables, out DtTemp, false);
                    Elements.Merge(DtTemp);
                }

                if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.All))
                {
                    Groups.CreateRoot(GROUP_NODE_ELEMENT.All, out DtTemp, ShowGamingTablesTypeNode);
                    Elements.Merge(DtTemp);
                }
                
            }
          catch (Exception _ex)
          {
            // The exception is logged and swallowed. The caller sees only the false result.
            Log.Exception(_ex);

            return false;
          }

          return true;
        }

        /// <summary>
        /// Gets root elements.
        /// </summary>
        /// <param name="Elements"></param>
        /// <returns></returns>
        public static Boolean GetBasicRootElements(GROUP_CONTENT_TYPE ContentType, out DataTableTerminalsGroups Elements, System.Collections.Generic.List<GROUP_NODE_ELEMENT> ShowCustomNodes, bool ShowGamingTablesTypeNode = false)
        {
          DataTableTerminalsGroups DtTemp;

          // Only the TERMINALS content type is handled. Any other value reaches the default branch
          // and returns false with this empty table.
          Elements = new DataTableTerminalsGroups(false);

          try
          {
            switch (ContentType)
            {
              case GROUP_CONTENT_TYPE.TERMINALS:
                // Order of rows for the default filter: Provider, ShowByZones, RootGroups. Bank
                // roots never appear with a null or empty list, because their checks below require
                // the list to name them.
                if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.Provider))  // Provider (displayName configurable)
                {
                  Groups.CreateRoot(GROUP_NODE_ELEMENT.Provider, out DtTemp, ShowGamingTablesTypeNode);
                  Elements.Merge(DtTemp);
                }

                if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.ShowByZones))
                {
                  Groups.CreateRoot(GROUP_NODE_ELEMENT.ShowByZones, out DtTemp, ShowGamingTablesTypeNode);
                  Elements.Merge(DtTemp);
                }
               
                if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.RootGroups))
                {
                  Groups.CreateRoot(GROUP_NODE_ELEMENT.RootGroups, out DtTemp, ShowGamingTablesTypeNode);
                  Elements.Merge(DtTemp);
                }

                // Bank nodes are opt-in. They appear only when named in ShowCustomNodes, never by
                // default.
                if (ShowCustomNodes != null && ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.BanksSelected))
                {
                    // The bank roots are typed as AREA elements and carry the negative ids
                    // ID_BANK_SELECTED, ID_OTHER_BANKS and ID_WITHOUT_BANK.
                    // GetRelatedGroupNodeElement returns exactly these three node kinds for AREA.
                    Groups.CreateRoot(GROUP_NODE_ELEMENT.BanksSelected, out DtTemp, ShowGamingTablesTypeNode);
                    Elements.Merge(DtTemp);
                }

                if (ShowCustomNodes != null && ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.AllOtherBanks))
                {
                    Groups.CreateRoot(GROUP_NODE_ELEMENT.AllOtherBanks, out DtTemp, ShowGamingTablesTypeNode);
                    Elements.Merge(DtTemp);
                }

                if (ShowCustomNodes != null && ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.AllBanks))
                {
                    Groups.CreateRoot(GROUP_NODE_ELEMENT.AllBanks, out DtTemp, ShowGamingTablesTypeNode);
                    Elements.Merge(DtTemp);
                }
                break;

              default:
                return false;
            }
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);

            return false;
          }

          return true;
        }

        /// <summary>
        /// Builds only the All root for the TERMINALS content type. The result is an empty table
        /// when the list excludes All, and false for any other content type. GetRootElements merges
        /// it after its other roots.
        /// </summary>
        public static Boolean GetAllNode(GROUP_CONTENT_TYPE ContentType, out DataTableTerminalsGroups Elements, System.Collections.Generic.List<GROUP_NODE_ELEMENT> ShowCustomNodes, bool ShowGamingTablesTypeNode = false)
        {
            DataTableTerminalsGroups DtTemp;

            // Allocated before the try so an exception still leaves a non-null table behind the
            // false result.
            Elements = new DataTableTerminalsGroups();

            try
            {
                switch (ContentType)
                {
                        case GROUP_CONTENT_TYPE.TERMINALS:
                        if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.All))  // All
                        {
                            Groups.CreateRoot(GROUP_NODE_ELEMENT.All, out DtTemp, ShowGamingTablesTypeNode);
                            Elements.Merge(DtTemp);
                        }
                        break;

                    default:
                        return false;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                return false;
            }

            return true;
        }

      /// <summary>
      /// Builds the gaming table type root. GetElements calls it with a null ShowCustomNodes when a
      /// RootGamingTables row is expanded, so on that path the only conditions are the caller flag
      /// and the gaming tables feature check.
      /// </summary>
      public static Boolean GetExtendedRootElements(GROUP_CONTENT_TYPE ContentType, out DataTableTerminalsGroups Elements, System.Collections.Generic.List<GROUP_NODE_ELEMENT> ShowCustomNodes, Boolean ShowGamingTablesTypeNode = false)
      {
          DataTableTerminalsGroups _all;

          Elements = new DataTableTerminalsGroups();

          try
          {
              switch (ContentType)
              {
                  case GROUP_CONTENT_TYPE.TERMINALS:
                      // The table-type root needs both the caller flag and the gaming tables
                      // feature. Otherwise the result is empty but still true.
                      if (ShowGamingTablesTypeNode && FeatureChips.IsGamingTablesEnabled())
                      {
                          if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.RootGamingTablesType))
                          {
                              // The row has ID -1 and node kind RootGamingTablesType. Expanding it
                              // in GetElements runs GetElementByGamingTables to list the table
                              // types.
                              CreateRoot(GROUP_NODE_ELEMENT.RootGamingTablesType, out _all, ShowGamingTablesTypeNode);
                              Elements.Merge(_all);
                          }
                      } 
                      break;

                  default:
                      return false;
              }
          }
          catch (Exception _ex)
          {
              Log.Exception(_ex);

              return false;
          }

          return true;
      }

      /// <summary>
        /// Gets venue elements.
        /// </summary>
        /// <param name="Elements"></param>
        /// <returns></returns>
        public static Boolean GetRootElementsVenue(GROUP_CONTENT_TYPE ContentType, out DataTableTerminalsGroups Elements, System.Collections.Generic.List<GROUP_NODE_ELEMENT> ShowCustomNodes)
    {
      // Used only to receive each one-row root table before it is merged into Elements.
      DataTableTerminalsGroups DtTemp;

      Elements = new DataTableTerminalsGroups();

      try
      {
        switch (ContentType)
        {
          // Only TERMINALS is accepted. Other content types return false with an empty table.
          case GROUP_CONTENT_TYPE.TERMINALS:
            // Gaming hall, warehouse and extended EGM roots exist only with venues enabled. Groups
            // and All are added regardless.
            if (WELVOLIA.CommonA.Misc.IsVenueEnabled()){
              if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.RootGamingHall))  // Gaming hall
              {
                Groups.CreateRoot(GROUP_NODE_ELEMENT.RootGamingHall, out DtTemp, false);
                Elements.Merge(DtTemp);
              }

              if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.ShowByWareHouses))  // WareHouse
              {
                Groups.CreateRoot(GROUP_NODE_ELEMENT.ShowByWareHouses, out DtTemp, false);
                Elements.Merge(DtTemp);
              }

              if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.RootExtendedEgm))
              {
                Groups.CreateRoot(GROUP_NODE_ELEMENT.RootExtendedEgm, out DtTemp, false);
                Elements.Merge(DtTemp);
              }
            }

            // Example: with venues disabled and ShowCustomNodes null, the result has two rows,
            // Groups then All. With venues enabled and the same list, it has five, in the order
            // gaming hall, warehouses, extended EGM, Groups, All.
            if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.RootGroups))  // Groups
            {
              Groups.CreateRoot(GROUP_NODE_ELEMENT.RootGroups, out DtTemp, false);
              Elements.Merge(DtTemp);
            }

            // Unlike GetRootElements, this builder adds All itself and does not call GetAllNode.
            if (ShowCustomNodes == null || ShowCustomNodes.Count == 0 || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.All))  // All
            {
              Groups.CreateRoot(GROUP_NODE_ELEMENT.All, out DtTemp, false);
              Elements.Merge(DtTemp);
            }
            break;

          default:
            return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

        public static Boolean GetElements(GROUP_NODE_ELEMENT ElementType, long ElementId, out DataTableTerminalsGroups DtElements, long ParentElementId, string VenuesFilter = "", bool ShowGamingTablesTypeNode = false, bool ShowAllStatus = true, bool ShowGamingTablesByItem = false)
        {
            StringBuilder _str_select;
            DataTableTerminalsGroups DtTemp;

            // The table is created before the switch so that every path returning true hands back
            // a non-null table. The two early returns replace it with the table their callee
            // builds.
            DtElements = new DataTableTerminalsGroups(false);

            // Without a primary key, DataTable.Merge appends rows instead of matching them by key,
            // so rows from different sources that share an ID are all kept.
            DtElements.PrimaryKey = null;
            _str_select = null;
            DtTemp = null;

            switch (ElementType)
            {
                // Opening the EGM root shows the basic terminal roots with no custom filter. The
                // bank roots therefore never appear under it, because they need to be named in
                // ShowCustomNodes.
                case GROUP_NODE_ELEMENT.RootEgm:
                    return GetBasicRootElements(GROUP_CONTENT_TYPE.TERMINALS, out DtElements, null, ShowGamingTablesTypeNode);

                // Opening the gaming tables root yields either the single table type root or, when
                // the flag or feature is off, an empty table with true.
                case GROUP_NODE_ELEMENT.RootGamingTables:
                          return GetExtendedRootElements(GROUP_CONTENT_TYPE.TERMINALS, out DtElements, null, ShowGamingTablesTypeNode);

                    // The zone level is not read from the database: CreateRoot returns the two
                    // fixed rows, id 0 for no smoking and id 1 for smoking.
                    case GROUP_NODE_ELEMENT.ShowByZones:
                        Groups.CreateRoot(GROUP_NODE_ELEMENT.Zone, out DtTemp, false);
                        break;

                    // Lists the groups themselves. Opening one of them arrives here as GroupsNode
                    // with the group id as ElementId.
                    case GROUP_NODE_ELEMENT.RootGroups:
                        _str_select = Groups.GetElementByGroup();
                        break;

                    // Lists the members of group ElementId. Each member row carries its own node
                    // kind, taken from the CASE in GetElementByGroups.
                    case GROUP_NODE_ELEMENT.GroupsNode:
                        _str_select = Groups.GetElementByGroups();
                        break;

                    // The warehouse root lists venues, and opening one of them comes back as
                    // WareHouses with the venue id, which lists that venue's terminals.
                    case GROUP_NODE_ELEMENT.ShowByWareHouses:
                        _str_select = Groups.GetElementsBywareHouse();
                        break;

                    case GROUP_NODE_ELEMENT.WareHouses:
                        _str_select = Groups.GetElementsByWareHouses();
                        break;

                    // Provider is the root that lists all providers. Providers is one provider
                    // node, whose id selects its terminals.
                    case GROUP_NODE_ELEMENT.Provider:
                        _str_select = Groups.GetElementByProvider();
                        break;

                    // The same two-level pattern as warehouses: RootGamingHall lists venues and
                    // GamingHalls lists terminals of the venue whose id is ElementId.
                    case GROUP_NODE_ELEMENT.RootGamingHall:
                        _str_select = Groups.GetElementsByGamingHall();     
                        break;

                    case GROUP_NODE_ELEMENT.GamingHalls:
                        _str_select = Groups.GetElementsByGamingHalls();
                        break;

                    // Extended EGM roots follow the same pattern, with venue listing first and
                    // terminals of one venue second.
                    case GROUP_NODE_ELEMENT.RootExtendedEgm:
                        _str_select = Groups.GetElementByCemetery();
                        break;

                    case GROUP_NODE_ELEMENT.ExtendedEgms:
                        _str_select = Groups.GetElementByCemeteries();
                        break;

                    // VenuesFilter and ShowAllStatus are passed on here. Venue filtering only
                    // takes effect when venues are enabled.
                    case GROUP_NODE_ELEMENT.Providers:
                        _str_select = Groups.GetElementByProviders(VenuesFilter, ShowAllStatus);
                        break;

                    // ElementId is the zone row id, 0 or 1, and the query returns the areas whose
                    // AR_SMOKING equals it.
                    case GROUP_NODE_ELEMENT.Zone:
                        _str_select = Groups.GetElementByZones(VenuesFilter);
                        break;

                    // ElementId is an area id, and the query returns that area's banks.
                    case GROUP_NODE_ELEMENT.Area:
                        _str_select = Groups.GetElementByAreas(VenuesFilter);
                        break;

                    // Bank lists the terminals of bank ElementId. AllBanks lists terminals whose
                    // bank id is NULL, and GetSqlParameters binds 0 as its element id.
                    case GROUP_NODE_ELEMENT.Bank:
                    case GROUP_NODE_ELEMENT.AllBanks:
                        _str_select = Groups.GetElementByBanks(ElementType);
                        break;

                    // Both kinds list banks and differ only in the comparison operator built into
                    // the query.
                    case GROUP_NODE_ELEMENT.BanksSelected:
                    case GROUP_NODE_ELEMENT.AllOtherBanks:
                        _str_select = GetElementByOtherBanks(ElementType);
                        break;

                    // Lists every gaming terminal with PARENT_ID 0, with no venue filter.
                    case GROUP_NODE_ELEMENT.All:
                        _str_select = GetElementByAll();
                        break;

                    // Lists all gaming table types. Each returned row is a GamingTablesType node,
                    // as bound in GetSqlParameters.
                    case GROUP_NODE_ELEMENT.RootGamingTablesType:
                        _str_select = GetElementByGamingTables();
                        break;

                    // Individual tables are listed only on request. Otherwise the table type node
                    // expands to an empty table and the method still returns true.
                    case GROUP_NODE_ELEMENT.GamingTablesType:
                        if (ShowGamingTablesByItem)
                        {
                            _str_select = GetElementByGamingTablesItems();
                        }
                        else
                        {
                          DtTemp = new DataTableTerminalsGroups();
                        }

                        break;

                    // Any other node kind, for example Terminal, has no children and yields an
                    // empty table with true.
                    default:
                        DtTemp = new DataTableTerminalsGroups();
                        break;
                }

                // AddElements runs the query in a transaction of its own. A failure there returns
                // false before anything is merged, so DtElements is still empty.
                if (_str_select != null)
                {
                    if (!Groups.AddElements(_str_select, ElementId, ElementType, out DtTemp))
                    {
                        return false;
                    }
                }

                // Merge is only given a table that some branch assigned.
                if (DtTemp != null)
                {
                    DtElements.Merge(DtTemp);
                }


            return true;
        }


        private static StringBuilder GetElementsByGamingHalls()
        {
            StringBuilder _sb = new StringBuilder();

            // ID is the master id of the terminal and TERMINAL_ID is TE_TERMINAL_ID. The tree
            // identifies terminals by the first, and the second travels along as data.
            _sb.AppendLine(" SELECT   TE_MASTER_ID AS ID");
            _sb.AppendLine("      ,   TE_BASE_NAME        AS NAME");
            _sb.AppendLine("      ,   @pTypeTerm     AS TYPE");
            _sb.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
            _sb.AppendLine("      ,   1              AS ENABLED");
            _sb.AppendLine("      ,   @pElementId    AS PARENT_ID");
            _sb.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
            // Among the queries here, only the gaming hall and warehouse ones return a VENUE_ID
            // column. Fill sets only the columns that a result contains, so the other queries
            // leave VENUE_ID at the table's default.
            _sb.AppendLine("      ,   AR_VENUE_ID    AS VENUE_ID");
            // The inner join with TERMINALS_LAST_CHANGED keeps only terminals that have a row
            // there, linked through the master id.
            _sb.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
            _sb.AppendLine(" INNER JOIN   TERMINALS  ");
            _sb.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
            _sb.AppendLine(" INNER JOIN   BANKS  ");
            _sb.AppendLine("         ON   TE_BANK_ID = BK_BANK_ID ");
            _sb.AppendLine(" INNER JOIN   AREAS  ");
            _sb.AppendLine("         ON   BK_AREA_ID = AR_AREA_ID ");
            // The terminal queries in this class repeat the same four filters: TE_TYPE, a NULL or
            // zero server id, status, and the gaming terminal type list. GetElementByProviders can
            // narrow the status. Changing which terminals the tree shows means editing each copy,
            // including GetTerminalElements.
            _sb.AppendLine("  WHERE   TE_TYPE = 1 ");
            // ISNULL turns a NULL server id into 0, so rows with no server id pass this test along
            // with rows whose id is 0.
            _sb.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
            _sb.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
            // The terminal type list is concatenated into the SQL text as produced by
            // GamingTerminalTypeListToString, not bound as a parameter, so its output must already
            // be a valid comma-separated list for IN.
            _sb.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + WELVOLIA.CommonA.Misc.GamingTerminalTypeListToString(false) + " ) ");
            // The venue is reached through bank and area. Because all three joins are inner joins,
            // a terminal without a bank, or whose bank or area row is missing, is not listed under
            // any venue.
            _sb.AppendLine("    AND   AR_VENUE_ID = @pElementId ");

            return _sb;
        }

        private static StringBuilder GetElementsByGamingHall()
        {
          StringBuilder _sb = new StringBuilder();

          // The venue id becomes the node id, which GetElements later passes as ElementId when
          // this venue is opened.
          _sb.AppendLine("  SELECT   VE_VENUE_ID              AS ID");
          _sb.AppendLine("         , VE_EXTERNAL_VENUE_ID            AS NAME");
          _sb.AppendLine("         , @pTypeGamingHall     AS TYPE");
          _sb.AppendLine("         , @pNodeTypeGamingHall AS NODE_TYPE");
          _sb.AppendLine("         , 1                  AS ENABLED");
          // First-level venue rows have no parent or terminal, so both are 0, and VENUE_ID is 0
          // here as in the gaming hall root row that CreateRoot builds.
          _sb.AppendLine("         , 0                  AS PARENT_ID");
          _sb.AppendLine("         , 0               AS TERMINAL_ID");
          _sb.AppendLine("         , 0               AS VENUE_ID");
          _sb.AppendLine("           FROM VENUES                        ");
          _sb.AppendLine("          WHERE VE_ENABLE = 1                 ");
          // Venue type 2 lists gaming halls. Warehouses and extended EGM use types 4 and 5 in the
          // sibling queries.
          _sb.AppendLine("            AND VE_VENUE_TYPE_ID = 2          ");
          // ORDER BY 1 sorts by the ID column, newest first. The other venue and provider queries
          // sort the same way.
          _sb.AppendLine("ORDER BY   1 DESC ");

          return _sb;
        }

        /// <summary>
        /// Lists every provider with no filter and ENABLED fixed at 1. Opening a provider comes
        /// back as Providers with PV_ID as ElementId.
        /// </summary>
        private static StringBuilder GetElementByProvider()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   PV_ID              AS ID");
            _sb.AppendLine("         , PV_NAME            AS NAME");
            _sb.AppendLine("         , @pTypeProvider     AS TYPE");
            _sb.AppendLine("         , @pNodeTypeProvider AS NODE_TYPE");
            _sb.AppendLine("         , 1                  AS ENABLED");
            _sb.AppendLine("         , 0                  AS PARENT_ID");
            _sb.AppendLine("         , 0               AS TERMINAL_ID");
            // There is no WHERE clause, so providers without terminals are listed too.
            _sb.AppendLine("    FROM   PROVIDERS ");
            _sb.AppendLine("ORDER BY   1 DESC ");

            return _sb;
        }

        /// <summary>
        /// The same query as GetElementsByGamingHalls, filtered on the venue of the terminal's
        /// area, except for the VENUE_ID value.
        /// </summary>
        private static StringBuilder GetElementsByWareHouses()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   TE_MASTER_ID AS ID");
            _sb.AppendLine("      ,   TE_BASE_NAME        AS NAME");
            _sb.AppendLine("      ,   @pTypeTerm     AS TYPE");
            _sb.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
            _sb.AppendLine("      ,   1              AS ENABLED");
            _sb.AppendLine("      ,   @pElementId    AS PARENT_ID");
            _sb.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
            // Warehouse terminals carry the constant -1 as VENUE_ID, while the gaming hall version
            // returns the real AR_VENUE_ID.
            _sb.AppendLine("         , -1               AS VENUE_ID");
            _sb.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
            _sb.AppendLine(" INNER JOIN   TERMINALS  ");
            _sb.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
            _sb.AppendLine(" INNER JOIN   BANKS  ");
            _sb.AppendLine("         ON   TE_BANK_ID = BK_BANK_ID ");
            _sb.AppendLine(" INNER JOIN   AREAS  ");
            _sb.AppendLine("         ON   BK_AREA_ID = AR_AREA_ID ");
            _sb.AppendLine("  WHERE   TE_TYPE = 1 ");
            _sb.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
            _sb.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
            _sb.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + WELVOLIA.CommonA.Misc.GamingTerminalTypeListToString(false) + " ) ");
            _sb.AppendLine("    AND   AR_VENUE_ID = @pElementId ");

            return _sb;
        }

        /// <summary>
        /// Lists enabled venues of another venue type under the warehouse root.
        /// </summary>
        private static StringBuilder GetElementsBywareHouse()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   VE_VENUE_ID              AS ID");
            _sb.AppendLine("         , VE_EXTERNAL_VENUE_ID            AS NAME");
            _sb.AppendLine("         , @pTypeWarehouse     AS TYPE");
            _sb.AppendLine("         , @pNodeTypeWarehouse AS NODE_TYPE");
            _sb.AppendLine("         , 1                  AS ENABLED");
            _sb.AppendLine("         , 0                  AS PARENT_ID");
            _sb.AppendLine("         , 0               AS TERMINAL_ID");
            // These rows store VENUE_ID -1, while the warehouse root row from CreateRoot stores 0.
            _sb.AppendLine("         , -1               AS VENUE_ID");
            _sb.AppendLine("           FROM VENUES                        ");
            _sb.AppendLine("          WHERE VE_ENABLE = 1                 ");
            _sb.AppendLine("            AND VE_VENUE_TYPE_ID = 4          ");
            _sb.AppendLine("ORDER BY   1 DESC ");

            return _sb;
        }

        /// <summary>
        /// Lists the members of one group. The CASE codes are the stored GE_ELEMENT_TYPE values:
        /// each resolves its name from its own table and maps to a node kind bound in
        /// GetSqlParameters. A type outside the listed codes gets a NULL name and node type.
        /// </summary>
        private static StringBuilder GetElementByGroups()
        {
            // Each member row resolves its name with a scalar subquery against the table for its
            // type. When the referenced row no longer exists, the subquery gives NULL, so the
            // member is still listed with a NULL name.
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   GE_ELEMENT_ID   AS ID");
            _sb.AppendLine("         , GE_ELEMENT_TYPE AS TYPE");

            _sb.AppendLine("         , CASE ");
            // @pAll is the translated text of the All resource key, bound in the GroupsNode case
            // of GetSqlParameters.
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE =  0 THEN @pAll");                                     // All
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE =  1 THEN (SELECT GR_NAME FROM GROUPS    WHERE GR_ID          = GE_ELEMENT_ID)"); // Group
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE =  2 THEN (SELECT PV_NAME FROM PROVIDERS WHERE PV_ID          = GE_ELEMENT_ID)"); // Provider
            // A zone member has no table of its own. Id 0 is labelled no smoking and any other id
            // smoking.
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE =  3 THEN CASE WHEN ge_element_id = 0 THEN @pNoSmoking ELSE @pSmoking END");    // Zone - No smoking / Smoking
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE =  4 THEN (SELECT AR_NAME FROM AREAS     WHERE AR_AREA_ID     = GE_ELEMENT_ID)"); // Area
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE =  5 THEN (SELECT BK_NAME FROM BANKS     WHERE BK_BANK_ID     = GE_ELEMENT_ID)"); // Bank
            // A terminal member's name is looked up by TE_TERMINAL_ID, while its TERMINAL_ID
            // column further down is looked up by TLC_MASTER_ID, both using the same
            // GE_ELEMENT_ID.
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE =  6 THEN (SELECT TE_NAME FROM TERMINALS WHERE TE_TERMINAL_ID = GE_ELEMENT_ID)"); // Terminal
            // A table type member becomes a RootGamingTablesType node, because @pNodeTypeTables is
            // bound to that kind.
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 23 THEN (SELECT GTT_NAME FROM GAMING_TABLES_TYPES WHERE GTT_GAMING_TABLE_TYPE_ID = GE_ELEMENT_ID)"); // Tables
            _sb.AppendLine("           END AS NAME");

            _sb.AppendLine("         , CASE ");
            // Each code here must have a matching parameter in the GroupsNode case of
            // GetSqlParameters, or the query fails when it runs.
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 0 THEN @pNodeTypeAll");      // All
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 1 THEN @pNodeTypeGroup");    // Group
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 2 THEN @pNodeTypeProvider"); // Provider
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 3 THEN @pNodeTypeZone");     // Zone
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 4 THEN @pNodeTypeArea");     // Area
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 5 THEN @pNodeTypeBank");     // Bank
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 6 THEN @pNodeTypeTerm");      // Terminal
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 23 THEN @pNodeTypeTables");   // Tables
            _sb.AppendLine("           END AS NODE_TYPE");

            _sb.AppendLine("         , CASE ");
            // Only groups carry their own enabled flag. Every other member counts as enabled.
            _sb.AppendLine("               WHEN ge_element_type = 1 THEN (SELECT GR_ENABLED FROM GROUPS WHERE GR_ID = ge_element_id) "); // Group
            _sb.AppendLine("               ELSE 1 ");
            _sb.AppendLine("           END AS ENABLED");

            // Every member row's PARENT_ID is the group id being opened.
            _sb.AppendLine("         , @pElementId  AS PARENT_ID");

            _sb.AppendLine("         , CASE ");
            // Group members store the master id, so the current terminal id is taken from
            // TERMINALS_LAST_CHANGED.
            _sb.AppendLine("               WHEN GE_ELEMENT_TYPE = 6 THEN (SELECT TLC_TERMINAL_ID FROM TERMINALS_LAST_CHANGED   ");      //Terminal
            _sb.AppendLine("                                               WHERE TLC_MASTER_ID = GE_ELEMENT_ID)");
            _sb.AppendLine("               ELSE 0");
            _sb.AppendLine("         END  AS TERMINAL_ID");

            _sb.AppendLine("    FROM   GROUP_ELEMENTS");
            // Only direct members are listed. Nested groups appear as group rows and are opened
            // separately.
            _sb.AppendLine("   WHERE   GE_GROUP_ID = @pElementId ");
            _sb.AppendLine("ORDER BY   1 DESC");

            return _sb;
        }

        /// <summary>
        /// Lists all groups of the GROUP type as children of the groups root, with PARENT_ID 0.
        /// </summary>
        private static StringBuilder GetElementByGroup()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   GR_ID           AS ID");
            _sb.AppendLine("         , GR_NAME         AS NAME");
            _sb.AppendLine("         , @pTypeGroup     AS TYPE");
            _sb.AppendLine("         , @pNodeTypeGroup AS NODE_TYPE");
            // ENABLED comes from the group row, so disabled groups are still listed, only marked
            // as disabled.
            _sb.AppendLine("         , GR_ENABLED      AS ENABLED");
            _sb.AppendLine("         , 0               AS PARENT_ID");
            _sb.AppendLine("         , 0               AS TERMINAL_ID");
            _sb.AppendLine("    FROM   GROUPS ");
            // @pTypeGroup is bound to GROUP_ELEMENT_TYPE.GROUP, so the same value fills the TYPE
            // column and filters GR_TYPE. Only groups stored with that type appear.
            _sb.AppendLine("    WHERE GR_TYPE = @pTypeGroup ");
            _sb.AppendLine("ORDER BY   1 DESC               ");

            return _sb;
        }

        /// <summary>
        /// Lists the enabled venues of the extended EGM venue type. It returns no VENUE_ID column,
        /// unlike the gaming hall and warehouse venue lists.
        /// </summary>
        private static StringBuilder GetElementByCemetery()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   VE_VENUE_ID              AS ID");
            _sb.AppendLine("         , VE_EXTERNAL_VENUE_ID            AS NAME");
            _sb.AppendLine("         , @pTypeCemetery     AS TYPE");
            _sb.AppendLine("         , @pNodeTypeCemetery AS NODE_TYPE");
            _sb.AppendLine("         , 1                  AS ENABLED");
            _sb.AppendLine("         , 0                  AS PARENT_ID");
            _sb.AppendLine("         , 0               AS TERMINAL_ID");
            _sb.AppendLine("           FROM VENUES                        ");
            _sb.AppendLine("          WHERE VE_ENABLE = 1                 ");
            _sb.AppendLine("            AND VE_VENUE_TYPE_ID = 5          ");
            _sb.AppendLine("ORDER BY   1 DESC ");

            return _sb;
        }

        /// <summary>
        /// Terminals of one extended EGM venue, reached by the same bank, area and venue chain as
        /// the gaming hall query, with no VENUE_ID column.
        /// </summary>
        private static StringBuilder GetElementByCemeteries()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   TE_MASTER_ID AS ID");
            _sb.AppendLine("      ,   TE_BASE_NAME        AS NAME");
            _sb.AppendLine("      ,   @pTypeTerm     AS TYPE");
            _sb.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
            _sb.AppendLine("      ,   1              AS ENABLED");
            _sb.AppendLine("      ,   @pElementId    AS PARENT_ID");
            _sb.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
            _sb.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
            _sb.AppendLine(" INNER JOIN   TERMINALS  ");
            _sb.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
            _sb.AppendLine(" INNER JOIN   BANKS  ");
            _sb.AppendLine("         ON   TE_BANK_ID = BK_BANK_ID ");
            _sb.AppendLine(" INNER JOIN   AREAS  ");
            _sb.AppendLine("         ON   BK_AREA_ID = AR_AREA_ID ");
            _sb.AppendLine("  WHERE   TE_TYPE = 1 ");
            _sb.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
            _sb.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
            _sb.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + WELVOLIA.CommonA.Misc.GamingTerminalTypeListToString(false) + " ) ");
            _sb.AppendLine("    AND   AR_VENUE_ID = @pElementId ");

            return _sb;
        }

        private static StringBuilder GetElementByProviders(string VenuesFilter, bool ShowAllStatus = true)
        {
            StringBuilder _sb = new StringBuilder();

            // This query has no ORDER BY, so SQL Server returns the terminals in no guaranteed
            // order. The terminal lists by venue, by bank and for All are the same.
            _sb.AppendLine(" SELECT   TE_MASTER_ID AS ID");
            _sb.AppendLine("      ,   TE_BASE_NAME        AS NAME");
            _sb.AppendLine("      ,   @pTypeTerm     AS TYPE");
            _sb.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
            _sb.AppendLine("      ,   1              AS ENABLED");
            _sb.AppendLine("      ,   @pElementId    AS PARENT_ID");
            _sb.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
            _sb.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
            _sb.AppendLine(" INNER JOIN   TERMINALS  ");
            _sb.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");

            // The BK, AR and VE joins are added only with venues enabled. VenuesFilter is appended
            // only in that case too, because it may refer to those aliases. It follows the WHERE
            // clause verbatim, so it must be empty or start with AND.
            if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
            {
            // With venues enabled these inner joins also drop provider terminals that lack a bank,
            // area or venue. The same provider can therefore list fewer terminals with venues on
            // than with them off.
            _sb.AppendLine("   INNER JOIN BANKS BK ON BK.BK_BANK_ID = TE_BANK_ID ");
            _sb.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID ");
            _sb.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID");
          }

            _sb.AppendLine("  WHERE   TE_TYPE = 1 ");
            _sb.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
            // Default true keeps both status values. Passing false from GetElements narrows the
            // list to status 0 only.
            if (ShowAllStatus)
            {
            _sb.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
            }
            else
            {
                _sb.AppendLine("    AND   TE_STATUS  IN (0) ");
            }
            _sb.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + WELVOLIA.CommonA.Misc.GamingTerminalTypeListToString(false) + " ) ");
            // TE_PROV_ID is compared with the provider id taken from the opened Providers node.
            _sb.AppendLine("    AND   TE_PROV_ID = @pElementId ");

            if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
            {
                _sb.AppendLine(VenuesFilter);
            }

            return _sb;
        }

        /// <summary>
        /// Lists the areas in one zone. PARENT_ID is the literal 0 here, not the zone id.
        /// </summary>
        private static StringBuilder GetElementByZones(string VenuesFilter)
        {
            StringBuilder _sb = new StringBuilder();

            // @pTypeArea and @pNodeTypeArea are bound in the Zone case of GetSqlParameters
            // together with @pElementId.
            _sb.AppendLine("  SELECT   AR_AREA_ID                                                                          AS ID");
            _sb.AppendLine("         , @pTypeArea                                                                          AS TYPE");
            // Area 0 has no external id or name to show, so it is listed as '---'.
            _sb.AppendLine("         , CASE WHEN AR_AREA_ID = 0 THEN '---' ELSE AR_EXTERNAL_ID + ' - ' + AR_NAME       END AS NAME");
            _sb.AppendLine("         , @pNodeTypeArea                                                                      AS NODE_TYPE");
            _sb.AppendLine("         , 1                                                                                   AS ENABLED");
            _sb.AppendLine("         , 0                                                                                   AS PARENT_ID");
            _sb.AppendLine("         , 0                                                                                   AS TERMINAL_ID");
            _sb.AppendLine("    FROM   AREAS                                                                                  ");

            // Same rule as for providers: VE is joined only when venues are enabled, and
            // VenuesFilter relies on it.
            if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
            {
                // VE has no alias on the area columns, so the join refers to AR_VENUE_ID of AREAS
                // directly.
                _sb.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR_VENUE_ID");
            }

            // @pElementId is the zone row id, 0 or 1, compared directly to AR_SMOKING.
            _sb.AppendLine("   WHERE   AR_SMOKING = @pElementId                                                               ");            

            if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
            {
                _sb.AppendLine(VenuesFilter);
            }

            _sb.AppendLine("ORDER BY   1 DESC                                                                                 ");

            return _sb;
        }

        /// <summary>
        /// Lists the banks of one area. PARENT_ID echoes the area id, unlike the zone query, which
        /// uses 0.
        /// </summary>
        private static StringBuilder GetElementByAreas(string VenuesFilter)
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   BK_BANK_ID                                                                          AS ID");
            _sb.AppendLine("         , @pTypeBank                                                                          AS TYPE");
            // Bank 0 is shown as '---' for the same reason.
            _sb.AppendLine("         , CASE WHEN BK_BANK_ID = 0 THEN '---' ELSE BK_EXTERNAL_ID + ' - ' + BK_NAME       END AS NAME");
            _sb.AppendLine("         , @pNodeTypeBank                         AS                                              NODE_TYPE");
            _sb.AppendLine("         , 1                                      AS                                              ENABLED");
            // NAME uses '+' concatenation, so under SQL Server's usual null handling a NULL
            // external id or name makes the whole NAME NULL. The area query behaves the same way.
            _sb.AppendLine("         , @pElementId                            AS                                              PARENT_ID");
            _sb.AppendLine("         , 0                                      AS                                              TERMINAL_ID");
            _sb.AppendLine("    FROM   BANKS                                                                                  ");

            // Banks reach venues through AREAS, and both joins exist only when venues are enabled,
            // which is the only case that appends VenuesFilter.
            if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
            {
                _sb.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK_AREA_ID ");
                _sb.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID");
            }

            // @pElementId is the id of the Area node being opened, bound in the Area case of
            // GetSqlParameters.
            _sb.AppendLine("   WHERE   BK_AREA_ID = @pElementId                                                               ");            

            if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
            {
                _sb.AppendLine(VenuesFilter);
            }

            _sb.AppendLine("ORDER BY   1 DESC    ");

            return _sb;
        }

        /// <summary>
        /// Lists gaming terminals for a bank node. The WHERE tail depends on ElementType, so one
        /// builder serves both Bank and AllBanks.
        /// </summary>
        private static StringBuilder GetElementByBanks(GROUP_NODE_ELEMENT ElementType)
        {
            StringBuilder _sb = new StringBuilder();

            // The column order differs from other queries (TYPE before NAME). The data adapter
            // maps columns by name, so order does not matter for the table.
            _sb.AppendLine("     SELECT   TE_MASTER_ID   AS ID                                                ");
            _sb.AppendLine("            , @pTypeTerm     AS TYPE                                              ");
            _sb.AppendLine("            , TE_BASE_NAME   AS NAME                                              ");
            _sb.AppendLine("            , @pNodeTypeTerm AS NODE_TYPE                                         ");
            _sb.AppendLine("            , 1              AS ENABLED                                           ");
            _sb.AppendLine("            , @pElementId    AS PARENT_ID                                         ");
            _sb.AppendLine("            , TE_TERMINAL_ID AS TERMINAL_ID                                       ");
            _sb.AppendLine("        FROM   TERMINALS_LAST_CHANGED                                                                ");
            _sb.AppendLine("  INNER JOIN   TERMINALS                                                                             ");
            _sb.AppendLine("          ON   TLC_MASTER_ID = TE_MASTER_ID                                                          ");
            _sb.AppendLine("       WHERE   TE_TYPE = 1                                                                           ");
            _sb.AppendLine("         AND   ISNULL(TE_SERVER_ID, 0) =  0                                                          ");
            _sb.AppendLine("         AND   TE_STATUS  IN (0, 1)                                                                  ");
            _sb.AppendLine("        AND   TE_TERMINAL_TYPE IN (" + WELVOLIA.CommonA.Misc.GamingTerminalTypeListToString(false) + ")       ");
            // Bank lists the terminals of the given bank. Any other kind, reached only as
            // AllBanks, lists terminals with no bank at all.
            _sb.AppendLine("        AND   TE_BANK_ID " + (ElementType == GROUP_NODE_ELEMENT.Bank ? "= @pElementId " : "IS NULL ") + " ");

            return _sb;
        }

        /// <summary>
        /// Lists banks relative to one bank id. There is no venue join and no terminal filter, so
        /// banks without terminals are listed too.
        /// </summary>
        private static StringBuilder GetElementByOtherBanks(GROUP_NODE_ELEMENT ElementType)
        {
            StringBuilder _sb = new StringBuilder();                                                             

            _sb.AppendLine("  SELECT   BK_BANK_ID                                                                          AS ID          ");
            _sb.AppendLine("         , @pTypeBank                                                                          AS TYPE        ");
            _sb.AppendLine("         , CASE WHEN BK_BANK_ID = 0 THEN '---' ELSE BK_EXTERNAL_ID + ' - ' + BK_NAME       END AS NAME        ");
            _sb.AppendLine("         , @pNodeTypeBank                         AS                                              NODE_TYPE   ");
            _sb.AppendLine("         , 1                                      AS                                              ENABLED     ");
            // PARENT_ID echoes @pElementId, the id of the opened bank root node.
            _sb.AppendLine("         , @pElementId                            AS                                              PARENT_ID   ");
            _sb.AppendLine("         , 0                                      AS                                              TERMINAL_ID ");
            _sb.AppendLine("    FROM   BANKS                                                                                                                 ");
            // BanksSelected returns only the bank equal to @pElementId. AllOtherBanks returns
            // every other bank. Both share one query text, so only this operator differs.
            _sb.AppendLine("   WHERE   BK_BANK_ID " + (ElementType == GROUP_NODE_ELEMENT.BanksSelected ? "=" : "<>") + " @pElementId                              ");
            _sb.AppendLine("ORDER BY   1 DESC                                                                                                                ");

            return _sb;
        }

        private static StringBuilder GetElementByAll()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   TE_MASTER_ID AS ID");
            _sb.AppendLine("        , @pTypeTerm     AS TYPE");
            _sb.AppendLine("        , TE_BASE_NAME        AS NAME");
            _sb.AppendLine("        , @pNodeTypeTerm AS NODE_TYPE");
            _sb.AppendLine("        , 1              AS ENABLED");
            // PARENT_ID is fixed at 0 instead of echoing a node id.
            _sb.AppendLine("        , 0              AS PARENT_ID");
            _sb.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
            _sb.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
            _sb.AppendLine("  INNER JOIN   TERMINALS  ");
            _sb.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
            _sb.AppendLine("  WHERE   TE_TYPE = 1 ");
            _sb.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
            _sb.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
            _sb.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + WELVOLIA.CommonA.Misc.GamingTerminalTypeListToString(false) + " ) ");

            return _sb;
        }

        /// <summary>
        /// Lists every gaming table type with PARENT_ID 0 and TERMINAL_ID 0.
        /// </summary>
        private static StringBuilder GetElementByGamingTables()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   GTT_GAMING_TABLE_TYPE_ID AS ID");
            _sb.AppendLine("         , @pTypeTerm     AS TYPE");
            _sb.AppendLine("         , GTT_NAME        AS NAME");
            _sb.AppendLine("         , @pNodeTypeTerm AS NODE_TYPE");
            _sb.AppendLine("         , 1              AS ENABLED");
            _sb.AppendLine("         , 0              AS PARENT_ID");
            _sb.AppendLine("       ,   0 AS TERMINAL_ID");
            _sb.AppendLine("    FROM   GAMING_TABLES_TYPES ");
            // Unlike the other listings, this one is sorted by name, not by id descending.
            _sb.AppendLine("ORDER BY  GTT_NAME ");

            return _sb;
        }

        private static StringBuilder GetElementByGamingTablesItems()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("  SELECT   GT.GT_GAMING_TABLE_ID AS ID");
            _sb.AppendLine("         , @pTypeTerm     AS TYPE");
            _sb.AppendLine("         , GT.GT_NAME        AS NAME");
            _sb.AppendLine("         , @pNodeTypeTerm AS NODE_TYPE");
            _sb.AppendLine("         , 1              AS ENABLED");
            _sb.AppendLine("         , @pElementId    AS PARENT_ID");
            // TERMINAL_ID repeats the table id, so each row carries the gaming table id in both ID
            // and TERMINAL_ID.
            _sb.AppendLine("       ,   GT.GT_GAMING_TABLE_ID AS TERMINAL_ID");
            _sb.AppendLine("    FROM   GAMING_TABLES GT ");
            _sb.AppendLine("    INNER JOIN GAMING_TABLES_TYPES GTP ");
            _sb.AppendLine("      ON GTP.GTT_GAMING_TABLE_TYPE_ID = GT.GT_TYPE_ID ");
            // The filter compares the type id on the joined type row, so a table whose GT_TYPE_ID
            // has no matching type row is not listed.
            _sb.AppendLine("    WHERE GTP.gtt_gaming_table_type_id = @pElementId ");
            _sb.AppendLine("ORDER BY  GT_NAME ");

            return _sb;
        }

        /// <summary>
        /// Lists active gaming terminals, narrowed by Params.ElementType. The parent and enabled
        /// values are echoed back on every row. TABLE returns true with an empty table, and unknown
        /// types return false before any query runs. Trx must be open, because its connection is
        /// used directly.
        /// </summary>
        public static Boolean GetTerminalElements(INPUT_GROUP_PARAMS Params, out DataTableTerminalsGroups DtTerminals, SqlTransaction Trx)
        {
            // The SELECT and the fixed filters are built first. The switch below then appends at
            // most one extra condition, or returns before any SQL is sent.
            StringBuilder _sb;

            _sb = new StringBuilder();

            // Created before the try so that callers get a non-null table on every return,
            // including the early TABLE and unknown type exits.
            DtTerminals = new DataTableTerminalsGroups(false);

            try
            {

                // The parent id, parent type and enabled flag are bound values echoed on every
                // row, so each terminal row records which element it was expanded from.
                _sb.AppendLine(" SELECT   @pParentId     AS PARENT_ID");
                _sb.AppendLine("        , @pParentType   AS PARENT_TYPE");
                _sb.AppendLine("        , @pEnabled      AS ENABLED");
                _sb.AppendLine("        , TE_MASTER_ID   AS ID");
                _sb.AppendLine("        , TE_BASE_NAME   AS NAME");
                // The literal 6 is the same terminal code that GetElementByGroups maps to
                // @pNodeTypeTerm.
                _sb.AppendLine("        , 6              AS TYPE");
                _sb.AppendLine("        , TE_TERMINAL_ID   AS TERMINAL_ID");
                _sb.AppendLine("       FROM   TERMINALS_LAST_CHANGED ");
                _sb.AppendLine(" INNER JOIN   TERMINALS  ");
                _sb.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
                _sb.AppendLine("      WHERE   TE_TYPE = 1  ");
                _sb.AppendLine("        AND   ISNULL(TE_SERVER_ID, 0) = 0 ");
                _sb.AppendLine("        AND   TE_STATUS  IN (0, 1) ");
                _sb.AppendLine("        AND   TE_TERMINAL_TYPE IN ( " + WELVOLIA.CommonA.Misc.GamingTerminalTypeListToString(false) + " ) ");

                // Example: PROVIDER with ElementId 7 appends TE_PROV_ID = @pElementId and
                // @pElementId is bound to 7.
                switch (Params.ElementType)
                {
                    // ALL adds no condition. @pElementId is still bound below but not referenced
                    // by the SQL.
                    case GROUP_ELEMENT_TYPE.ALL:
                        break;

                    #region Other

                    case GROUP_ELEMENT_TYPE.PROVIDER:
                        _sb.AppendLine("    AND TE_PROV_ID = @pElementId");
                        break;

                    case GROUP_ELEMENT_TYPE.ZONE:
                        // Element id 0 selects the banks of non-smoking areas. Any other id is
                        // treated as smoking, for example 5 behaves like 1.
                        _sb.AppendLine("    AND TE_BANK_ID IN (SELECT BK_BANK_ID FROM AREAS INNER JOIN BANKS ON AR_AREA_ID = BK_AREA_ID WHERE AR_SMOKING = CASE WHEN (@pElementId = 0) THEN 0 ELSE 1 END)");
                        break;

                    // An area is matched through the banks that belong to it, so terminals with no
                    // bank never match an area.
                    case GROUP_ELEMENT_TYPE.AREA:
                        _sb.AppendLine("    AND TE_BANK_ID IN (SELECT BK_BANK_ID FROM BANKS WHERE BK_AREA_ID = @pElementId)");
                        break;

                    case GROUP_ELEMENT_TYPE.BANK:
                        _sb.AppendLine("    AND TE_BANK_ID = @pElementId");
                        break;

                    // A TERMINAL element id is a master id, matching how GetElementByGroups stores
                    // terminal members.
                    case GROUP_ELEMENT_TYPE.TERMINAL:
                        _sb.AppendLine("    AND TLC_MASTER_ID = @pElementId");
                        break;

                    // TABLE elements expand to no terminal rows, so this returns true with the
                    // empty table and sends no query.
                    case GROUP_ELEMENT_TYPE.TABLE:
                        return true;
                    #endregion

                    default:
                        return false;
                }

                // Grouping collapses duplicate rows from the join, so each terminal appears once.
                _sb.AppendLine("   GROUP BY TE_MASTER_ID, TE_BASE_NAME, TE_TERMINAL_ID");

                // The command runs on the caller's transaction and connection. This method neither
                // opens nor ends the transaction.
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    // Every placeholder used by any branch is bound each time. Unused ones do no
                    // harm.
                    _cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = Params.ElementId;
                    _cmd.Parameters.Add("@pParentId", SqlDbType.BigInt).Value = Params.ParentId;
                    _cmd.Parameters.Add("@pParentType", SqlDbType.Int).Value = Params.ParentType;
                    _cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = Params.ElementEnabled;

                    using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
                    {
                        _sql_da.Fill(DtTerminals);
                    }
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Looks up a provider id by exact name. It returns false when no row matches or the value
        /// is DBNull, and Id then stays 0. The unboxing cast needs PV_ID to come back as an int
        /// column, otherwise it throws and is logged as a failure.
        /// </summary>
        public static Boolean GetProviderId(String Name, out int Id, SqlTransaction Trx)
        {
            // The query is a single line, and the StringBuilder only holds it until the command is
            // built.
            StringBuilder _sb = new StringBuilder();
            Id = 0;
            Object _obj;

            _obj = null;

            try
            {
                // PV_NAME is compared with '=', so matching follows the column's collation.
                _sb.AppendLine("SELECT PV_ID FROM PROVIDERS WHERE PV_NAME = @pName");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
                    // ExecuteScalar returns the first column of the first row, so if several
                    // providers share a name, the first row the server returns decides the id.
                    _obj = _cmd.ExecuteScalar();

                    if (_obj == null)
                    {
                        return false;
                    }

                    if (DBNull.Value.Equals(_obj))
                    {
                        return false;
                    }

                    // A cast exception here is caught below, so Id can still be 0 while false is
                    // returned.
                    Id = (int)_obj;
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Expands an element into terminal rows. For a group this recurses into each member, so
        /// nested groups are flattened. A failure anywhere aborts the whole expansion with false.
        /// TABLE yields true with DtElements still null. Unknown types return false.
        /// </summary>
        public static Boolean GetExploitElements(INPUT_GROUP_PARAMS Params, out DataTableTerminalsGroups DtElements, SqlTransaction Trx)
        {
            // Null until a branch builds it. The TABLE branch leaves it null and returns true, and
            // callers must allow for that.
            DtElements = null;
            DataTable _dt;
            DataTableTerminalsGroups _dt_aux;
            StringBuilder _sb = new StringBuilder();

            try
            {
                switch (Params.ElementType)
                {
                    #region Groups

                    case GROUP_ELEMENT_TYPE.GROUP:
                        _sb.AppendLine(" SELECT   GE_ELEMENT_ID   AS ID");
                        _sb.AppendLine("        , GE_ELEMENT_TYPE AS TYPE");
                        _sb.AppendLine("   FROM   GROUP_ELEMENTS");
                        _sb.AppendLine("  WHERE   GE_GROUP_ID = @pElementId ");
                        // Members are processed in id order, then type order, so the merged
                        // terminal rows follow that order.
                        _sb.AppendLine("ORDER BY  GE_ELEMENT_ID ");
                        _sb.AppendLine("        , GE_ELEMENT_TYPE ");

                        using (SqlCommand _cmd_elements = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                        {
                            _cmd_elements.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = Params.ElementId;
                            _dt = new DataTable();

                            using (SqlDataAdapter _sql_da_elements = new SqlDataAdapter(_cmd_elements))
                            {
                                _sql_da_elements.Fill(_dt);
                            }

                            // Created only after the member query succeeds. A group with no
                            // members returns this empty table and true.
                            DtElements = new DataTableTerminalsGroups(false);

                            foreach (DataRow _dr in _dt.Rows)
                            {
                                INPUT_GROUP_PARAMS _params;

                                _params = new INPUT_GROUP_PARAMS();
                                // Unboxing needs GE_ELEMENT_ID to come back as bigint and
                                // GE_ELEMENT_TYPE as int. Any other column type throws, and the
                                // whole expansion is logged and returns false.
                                _params.ElementId = (Int64)_dr["ID"];
                                _params.ElementType = (GROUP_ELEMENT_TYPE)_dr["TYPE"];

                                // ParentId 0 marks the top call. There each member becomes its own
                                // parent, so every terminal row carries the group member it came
                                // from. Deeper calls keep that first-level parent instead of the
                                // nested one.
                                if (Params.ParentId == 0)
                                {
                                    _params.ParentId = _params.ElementId;
                                    _params.ParentType = _params.ElementType;
                                }
                                else
                                {
                                    _params.ParentId = Params.ParentId;
                                    _params.ParentType = Params.ParentType;
                                }

                                // Example: group 10 holds provider 3 and group 20, and group 20
                                // holds bank 7. Called with ParentId 0, provider 3's terminals get
                                // parent 3 of type PROVIDER, and bank 7's terminals get parent 20
                                // of type GROUP, not 7.
                                if (!GetExploitElements(_params, out _dt_aux, Trx))
                                {
                                    return false;
                                }

                                // The TABLE branch returns true with a null table, so the merge is
                                // skipped instead of failing.
                                if (_dt_aux != null)
                                {
                                    DtElements.Merge(_dt_aux);
                                }
                            }
                        }
                        break;
                    #endregion

                    #region Terminals

                    // Each of these leaf kinds becomes a single terminal query on the same
                    // transaction, with the parent values passed through unchanged.
                    case GROUP_ELEMENT_TYPE.ALL:
                    case GROUP_ELEMENT_TYPE.PROVIDER:
                    case GROUP_ELEMENT_TYPE.ZONE:
                    case GROUP_ELEMENT_TYPE.AREA:
                    case GROUP_ELEMENT_TYPE.BANK:
                    case GROUP_ELEMENT_TYPE.TERMINAL:
                        return Groups.GetTerminalElements(Params, out DtElements, Trx);
                    #endregion

                    #region Tables
                    // Nothing is queried for TABLE, and DtElements stays null.
                    case GROUP_ELEMENT_TYPE.TABLE:
                        return true;
                    #endregion

                    default:
                        return false;
                }

                // Reached only from the GROUP branch after all members merged successfully.
                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Convenience overload that opens its own transaction for the whole recursive expansion.
        /// </summary>
        public static Boolean GetExploitElements(INPUT_GROUP_PARAMS Params, out DataTableTerminalsGroups DtElements)
        {
            // The transaction covers every recursive query of this expansion, instead of one per
            // level.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                // The returned table is already filled and does not depend on the connection once
                // DB_TRX is disposed at the end of the using block.
                return Groups.GetExploitElements(Params, out DtElements, _db_trx.SqlTransaction);
            }
        }

        /// <summary>
        /// Maps an element kind to a tree node kind. An id of -1 (ID_ROOT_ELEMENT) selects the root
        /// node for that kind, and any other id selects the child-level node. Kinds not listed map
        /// to Unknown.
        /// </summary>
        public static GROUP_NODE_ELEMENT GroupConvert(GROUP_ELEMENT_TYPE ElementType, long ElementId)
        {
            // Example: (PROVIDER, -1) gives the Provider root, which lists providers, and
            // (PROVIDER, 5) gives Providers, which GetElements expands into provider 5's
            // terminals.
            switch (ElementType)
            {
                case GROUP_ELEMENT_TYPE.GROUP:
                    return (ElementId == -1) ? GROUP_NODE_ELEMENT.RootGroups : GROUP_NODE_ELEMENT.GroupsNode;
                case GROUP_ELEMENT_TYPE.PROVIDER:
                    return (ElementId == -1) ? GROUP_NODE_ELEMENT.Provider : GROUP_NODE_ELEMENT.Providers;
                case GROUP_ELEMENT_TYPE.ZONE:
                    return (ElementId == -1) ? GROUP_NODE_ELEMENT.ShowByZones : GROUP_NODE_ELEMENT.Zone;
                case GROUP_ELEMENT_TYPE.AREA:
                    // AREA, BANK, TERMINAL and ALL ignore ElementId, because each has one node
                    // kind.
                    return GROUP_NODE_ELEMENT.Area;
                case GROUP_ELEMENT_TYPE.BANK:
                    return GROUP_NODE_ELEMENT.Bank;
                case GROUP_ELEMENT_TYPE.TERMINAL:
                    return GROUP_NODE_ELEMENT.Terminal;
                case GROUP_ELEMENT_TYPE.WAREHOUSE:
                    return (ElementId == -1) ? GROUP_NODE_ELEMENT.ShowByWareHouses : GROUP_NODE_ELEMENT.WareHouses;
                case GROUP_ELEMENT_TYPE.GAMINGHALL:
                  return (ElementId == -1) ? GROUP_NODE_ELEMENT.RootGamingHall : GROUP_NODE_ELEMENT.GamingHalls;
              case GROUP_ELEMENT_TYPE.CEMETERY:
                    return (ElementId == -1) ? GROUP_NODE_ELEMENT.RootExtendedEgm : GROUP_NODE_ELEMENT.ExtendedEgms;
                case GROUP_ELEMENT_TYPE.ALL:
                    return GROUP_NODE_ELEMENT.All;
            }

            return GROUP_NODE_ELEMENT.Unknown;
        }

        /// <summary>
        /// Reverse mapping from node kind to element kind. The root and child node of a kind both
        /// map to the same element kind. Any unlisted node kind falls back to ALL, not to an
        /// unknown value.
        /// </summary>
        public static GROUP_ELEMENT_TYPE GroupConvert(GROUP_NODE_ELEMENT ElementType)
        {
            switch (ElementType)
            {
                case GROUP_NODE_ELEMENT.GroupsNode:
                case GROUP_NODE_ELEMENT.RootGroups:
                    return GROUP_ELEMENT_TYPE.GROUP;
                case GROUP_NODE_ELEMENT.Providers:
                case GROUP_NODE_ELEMENT.Provider:
                    return GROUP_ELEMENT_TYPE.PROVIDER;
                case GROUP_NODE_ELEMENT.Zone:
                case GROUP_NODE_ELEMENT.ShowByZones:
                    return GROUP_ELEMENT_TYPE.ZONE;
                case GROUP_NODE_ELEMENT.Area:
                    return GROUP_ELEMENT_TYPE.AREA;
                case GROUP_NODE_ELEMENT.Bank:
                    return GROUP_ELEMENT_TYPE.BANK;
                case GROUP_NODE_ELEMENT.Terminal:
                    return GROUP_ELEMENT_TYPE.TERMINAL;
                case GROUP_NODE_ELEMENT.WareHouses:
                case GROUP_NODE_ELEMENT.ShowByWareHouses:
                    return GROUP_ELEMENT_TYPE.WAREHOUSE;
                case GROUP_NODE_ELEMENT.RootGamingHall:
                case GROUP_NODE_ELEMENT.GamingHalls:
                    return GROUP_ELEMENT_TYPE.GAMINGHALL;
                case GROUP_NODE_ELEMENT.RootExtendedEgm:
                case GROUP_NODE_ELEMENT.ExtendedEgms:
                    return GROUP_ELEMENT_TYPE.CEMETERY;
                case GROUP_NODE_ELEMENT.GamingTablesType:
                case GROUP_NODE_ELEMENT.RootGamingTablesType:
                    return GROUP_ELEMENT_TYPE.TABLE;
                case GROUP_NODE_ELEMENT.GamingTable:
                    return GROUP_ELEMENT_TYPE.GAMING_TABLE;
                case GROUP_NODE_ELEMENT.All:
                    return GROUP_ELEMENT_TYPE.ALL;
            }

            // Round trips are not always exact. TABLE goes to Unknown through the other overload,
            // and Unknown has no case here, so it comes back as ALL.
            return GROUP_ELEMENT_TYPE.ALL;
        }

        /// <summary>
        /// Returns the node kinds associated with an element kind. MESSAGE, ABSTRACT and any
        /// unlisted kind give an empty collection.
        /// </summary>
        public static Collection<GROUP_NODE_ELEMENT> GetRelatedGroupNodeElement(GROUP_ELEMENT_TYPE Element)
        {
            // A new collection is built on each call, so a caller may change the one it gets
            // without affecting later calls.
            Collection<GROUP_NODE_ELEMENT> _group_node_elements = new Collection<GROUP_NODE_ELEMENT>();

            switch (Element)
            {
                // PROVIDER relates to both the provider root and the EGM root, in that order.
                case GROUP_ELEMENT_TYPE.PROVIDER:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.Provider);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.RootEgm);
                    break;

                case GROUP_ELEMENT_TYPE.ZONE:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.ShowByZones);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.Zone);
                    break;

                case GROUP_ELEMENT_TYPE.GROUP:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.RootGroups);
                    break;

                // AREA returns the three bank root kinds that CreateRoot types as AREA elements.
                case GROUP_ELEMENT_TYPE.AREA:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.BanksSelected);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.AllOtherBanks);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.AllBanks);
                    break;

                case GROUP_ELEMENT_TYPE.WAREHOUSE:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.ShowByWareHouses);
                    break;

                case GROUP_ELEMENT_TYPE.GAMINGHALL:
                  _group_node_elements.Add(GROUP_NODE_ELEMENT.RootGamingHall);
                  break;

                case GROUP_ELEMENT_TYPE.CEMETERY:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.RootExtendedEgm);
                    break;

                case GROUP_ELEMENT_TYPE.TABLE:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.RootGamingTablesType);
                    break;

                case GROUP_ELEMENT_TYPE.ALL:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.All);
                    break;

                    // BANK returns the bank and area kinds plus both zone kinds. TERMINAL below
                    // returns these four first, then the provider and EGM kinds.
                    case GROUP_ELEMENT_TYPE.BANK:
                        _group_node_elements.Add(GROUP_NODE_ELEMENT.Bank);
                        _group_node_elements.Add(GROUP_NODE_ELEMENT.Area);
                        _group_node_elements.Add(GROUP_NODE_ELEMENT.ShowByZones);
                        _group_node_elements.Add(GROUP_NODE_ELEMENT.Zone);
                    break;

                case GROUP_ELEMENT_TYPE.TERMINAL:
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.Bank);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.Area);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.ShowByZones);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.Zone);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.Provider);
                    _group_node_elements.Add(GROUP_NODE_ELEMENT.RootEgm);
                    break;

                // These kinds are listed explicitly but add nothing, so the collection stays empty
                // for them.
                case GROUP_ELEMENT_TYPE.MESSAGE:
                case GROUP_ELEMENT_TYPE.ABSTRACT:
                    break;
            }

            return _group_node_elements;
        }

        /// <summary>
        /// Runs one tree query in its own DB_TRX, so every node expansion opens a separate
        /// transaction. On any failure it logs and returns false, and DtElements is left empty.
        /// </summary>
        public static Boolean AddElements(StringBuilder QuerySelect, Int64 ElementId, GROUP_NODE_ELEMENT ElementType, out DataTableTerminalsGroups DtElements)
        {
            // Created before the try so the out value is a non-null table on every exit, including
            // a parameter binding failure.
            DtElements = new DataTableTerminalsGroups(false);
            DtElements.PrimaryKey = null;

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // The command runs on the connection of the transaction that DB_TRX opened for
                    // this call alone.
                    using (SqlCommand _cmd = new SqlCommand(QuerySelect.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        // Parameters are bound before the adapter runs. If the node kind is
                        // unknown, the return leaves both using blocks, so the command and DB_TRX
                        // are disposed.
                        if (!Groups.GetSqlParameters(_cmd, ElementType, ElementId))
                        {
                            return false;
                        }

                        using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
                        {
                            // Fill maps result columns to table columns by name. Columns a query
                            // does not return, such as PARENT_TYPE, keep the table's defaults.
                            _sql_da.Fill(DtElements);
                        }
                    }

                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Binds the parameters that the query for ElementType refers to. Each case must declare
        /// exactly the placeholders used by the builder that GetElements picks for the same node
        /// kind. A missing one makes the SQL fail at execution. An unknown node kind returns false,
        /// and AddElements then reports failure without running anything.
        /// </summary>
        private static Boolean GetSqlParameters(SqlCommand SqlCmd, GROUP_NODE_ELEMENT ElementType, Int64 ElementId)
        {
            // Parameter values are enum members sent under SqlDbType.Int, so the SQL sees their
            // integer values.
            switch (ElementType)
            {
                #region RootGroups

                // GetElementByGroup uses no @pElementId, so none is bound for this kind.
                case GROUP_NODE_ELEMENT.RootGroups:
                    SqlCmd.Parameters.Add("@pNodeTypeGroup", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GroupsNode;   // GroupsNode
                    SqlCmd.Parameters.Add("@pTypeGroup", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.GROUP;       // Group
                    break;
                #endregion

                #region GroupsNode

                // This is the only case that binds resource texts, because only the member query
                // builds names from codes instead of tables.
                case GROUP_NODE_ELEMENT.GroupsNode:
                    SqlCmd.Parameters.Add("@pAll", SqlDbType.NVarChar).Value = Resource.String(STR_GROUPS_ALL);
                    SqlCmd.Parameters.Add("@pNoSmoking", SqlDbType.NVarChar).Value = Resource.String(STR_GROUPS_NO_SMOKING);
                    SqlCmd.Parameters.Add("@pSmoking", SqlDbType.NVarChar).Value = Resource.String(STR_GROUPS_SMOKING);
                    SqlCmd.Parameters.Add("@pNodeTypeAll", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.All;              // All
                    SqlCmd.Parameters.Add("@pNodeTypeGroup", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GroupsNode;      // Group
                    SqlCmd.Parameters.Add("@pNodeTypeProvider", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Providers;   // Provider
                    SqlCmd.Parameters.Add("@pNodeTypeWarehouse", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.WareHouses;  // Warehouse
                    SqlCmd.Parameters.Add("@pNodeTypeZone", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Zone;         // Zone
                    SqlCmd.Parameters.Add("@pNodeTypeArea", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Area;            // Area
                    SqlCmd.Parameters.Add("@pNodeTypeBank", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Bank;            // Bank
                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal;            // Terminal
                    SqlCmd.Parameters.Add("@pNodeTypeTables", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.RootGamingTablesType;            // Tables
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                #region Provider

                // The provider listing has no element filter, so only the two type placeholders
                // are bound.
                case GROUP_NODE_ELEMENT.Provider:

                    SqlCmd.Parameters.Add("@pNodeTypeProvider", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Providers;    // Provider
                    SqlCmd.Parameters.Add("@pTypeProvider", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.PROVIDER;         // Provider
                    break;
                #endregion

                #region Provider
                // Providers, Bank, WareHouses, GamingHalls and ExtendedEgms bind the same three
                // values: the terminal node kind, the terminal element kind and the node id.
                case GROUP_NODE_ELEMENT.Providers:

                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal;     // Terminal
                    // Dispatches on the node being expanded. Each branch either returns at once,
                    // builds a query for AddElements, or fills DtTemp directly. Node kinds that
                    // reach the default branch, and GamingTablesType without
                    // ShowGamingTablesByItem, give an empty table and still return true.
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERMINAL;  // Terminal
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                #region Zone
                // GetElements builds ShowByZones children in memory with CreateRoot, so it does
                // not send this kind to AddElements.
                case GROUP_NODE_ELEMENT.ShowByZones:

                    SqlCmd.Parameters.Add("@pNodeTypeZone", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Zone; // Zone
                    break;
                #endregion

                #region Area
                // For a zone node, ElementId is 0 or 1, and the zone query compares it directly
                // with AR_SMOKING.
                case GROUP_NODE_ELEMENT.Zone:
                    SqlCmd.Parameters.Add("@pNodeTypeArea", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Area;       // Area
                    SqlCmd.Parameters.Add("@pTypeArea", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.AREA; // Area
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                #region Bank
                // The area id is bound both for the BK_AREA_ID filter and for the PARENT_ID
                // column.
                case GROUP_NODE_ELEMENT.Area:
                    SqlCmd.Parameters.Add("@pNodeTypeBank", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Bank; // Bank
                    SqlCmd.Parameters.Add("@pTypeBank", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.BANK; // Bank
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                #region Terminal
                case GROUP_NODE_ELEMENT.Bank:

                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal; // Terminal
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERMINAL; // Terminal
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                // BanksSelected and AllOtherBanks bind identical values. Only the operator inside
                // the query text separates them.
                case GROUP_NODE_ELEMENT.BanksSelected:
                    SqlCmd.Parameters.Add("@pNodeTypeBank", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Bank; // Bank
                    SqlCmd.Parameters.Add("@pTypeBank", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.BANK; // Bank
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;

                case GROUP_NODE_ELEMENT.AllOtherBanks:
                    SqlCmd.Parameters.Add("@pNodeTypeBank", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Bank; // Bank
                    SqlCmd.Parameters.Add("@pTypeBank", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.BANK; // Bank
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;

                // The AllBanks query filters on TE_BANK_ID IS NULL, so @pElementId only feeds
                // PARENT_ID. It is forced to 0 whatever ElementId was passed.
                case GROUP_NODE_ELEMENT.AllBanks:
                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal; // Terminal
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERMINAL; // Terminal
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = 0;
                    break;

                #region All
                // GetElementByAll uses a literal 0 parent and no element filter, so no @pElementId
                // is bound.
                case GROUP_NODE_ELEMENT.All:

                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal; // Terminal
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERMINAL; // Terminal
                    break;
                #endregion

                #region WareHouse
                // The warehouse venue listing has no element filter, so only the two type
                // placeholders are bound.
                case GROUP_NODE_ELEMENT.ShowByWareHouses:

                    SqlCmd.Parameters.Add("@pNodeTypeWarehouse", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.WareHouses;       // WareHouse
                    SqlCmd.Parameters.Add("@pTypeWarehouse", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.WAREHOUSE; // WareHouse
                    break;
                #endregion

                #region WAREHOUSES
                case GROUP_NODE_ELEMENT.WareHouses:

                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal; // Terminal
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERMINAL; // Terminal
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                #region RootGamingHall
                // As with warehouses, the venue listing needs only its node kind and element kind.
                case GROUP_NODE_ELEMENT.RootGamingHall:
                    SqlCmd.Parameters.Add("@pNodeTypeGamingHall", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GamingHalls;           // GamingHall
                    SqlCmd.Parameters.Add("@pTypeGamingHall", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.GAMINGHALL; // GamingHall
                    break;
                #endregion

                #region GAMINGHALLS
                case GROUP_NODE_ELEMENT.GamingHalls:

                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal; // Terminal
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERMINAL; // Terminal
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                #region RootExtendedEgm
                // The extended EGM venue listing likewise binds only its two type placeholders.
                case GROUP_NODE_ELEMENT.RootExtendedEgm:
                  SqlCmd.Parameters.Add("@pNodeTypeCemetery", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.ExtendedEgms; // Cemetery
                  SqlCmd.Parameters.Add("@pTypeCemetery", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.CEMETERY; // cemetery
                  break;
                #endregion

                #region CEMETERYS
                case GROUP_NODE_ELEMENT.ExtendedEgms:

                    // Step order: a query is run only when a branch produced one. That query
                    // result, or a directly built table, is then merged into DtElements. A failed
                    // query returns false and leaves DtElements empty.
                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.Terminal; // Terminal
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERMINAL; // Terminal
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;
                #endregion

                #region TABLES

                // The gaming-table-type query reuses the @pTypeTerm and @pNodeTypeTerm placeholder
                // names, but here they carry the table kinds, not the terminal kinds.
                case GROUP_NODE_ELEMENT.RootGamingTablesType:

                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GamingTablesType;  // GamingTablesType
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TABLE;  // GamingTablesType
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;

                #endregion

                #region TABLESTYPE

                // Children of a table type are individual gaming tables. The same placeholder
                // names are bound to the gaming table kinds.
                case GROUP_NODE_ELEMENT.GamingTablesType:
                    SqlCmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GamingTable;  // GamingTablesInstance
                    SqlCmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.GAMING_TABLE;  // GamingTablesInstance
                    SqlCmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                    break;

                #endregion

                // For example Terminal or RootEgm end here, and AddElements then reports failure
                // without executing the query.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the fixed, non-database nodes of the tree. RootNode values without a case give an
        /// empty table. GlobalGroups is accepted but not read here.
        /// </summary>
        private static void CreateRoot(GROUP_NODE_ELEMENT RootNode, out DataTableTerminalsGroups Elements, Boolean GlobalGroups = false)
        {
            DataRow NodeRow;

            // A new table is built for each call, so callers can merge the result without sharing
            // rows with another root.
            Elements = new DataTableTerminalsGroups();
            // NodeRow is created from the table's schema but only added by a case. For an unlisted
            // RootNode it is discarded and the table stays empty.
            NodeRow = Elements.NewRow();

            switch (RootNode)
            {
                case GROUP_NODE_ELEMENT.RootEgm:
                    // Root rows pass -1 as both element id and venue id, so the ID is
                    // ID_ROOT_ELEMENT and VENUE_ID is left unset.
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.ROOT_EGM, GROUP_NODE_ELEMENT.RootEgm,      STR_GROUPS_ROOT_EGM, -1, -1));
                    break;

                case GROUP_NODE_ELEMENT.RootGamingTables:
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.ROOT_GAMING_TABLES, GROUP_NODE_ELEMENT.RootGamingTables, STR_GROUPS_GAMING_TABLES, -1, -1));
                    break;

                case GROUP_NODE_ELEMENT.Provider:
                    // The provider label comes from the report column name rather than a resource
                    // key, so it is flagged as already resolved.
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.PROVIDER, GROUP_NODE_ELEMENT.Provider, TerminalReport.GetReportColumnName(ReportColumn.Provider), -1, -1, true));
                    break;

                case GROUP_NODE_ELEMENT.ShowByZones:
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.ZONE, GROUP_NODE_ELEMENT.ShowByZones, STR_GROUPS_ZONE, -1, -1));
                    break;

                case GROUP_NODE_ELEMENT.Zone:
                        // Zone expands to two fixed rows whose ids 0 and 1 equal
                        // ID_ZONE_NO_SMOKING and ID_ZONE_SMOKING. These ids are later matched
                        // against AR_SMOKING and the zone filter.
                        Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.ZONE, GROUP_NODE_ELEMENT.Zone, STR_GROUPS_NO_SMOKING, 0, -1));
                        // A second row needs its own NewRow. Adding NodeRow twice to the same
                        // table would throw.
                        Elements.Rows.Add(GetNodeDataRow(Elements.NewRow(), GROUP_ELEMENT_TYPE.ZONE, GROUP_NODE_ELEMENT.Zone, STR_GROUPS_SMOKING, 1, -1));
                    break;

                case GROUP_NODE_ELEMENT.RootGroups:
                        // The groups root is typed as a GROUP element, which GroupConvert maps
                        // back to the RootGroups node kind when ElementId is -1.
                        Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.GROUP, GROUP_NODE_ELEMENT.RootGroups, STR_GROUPS_ROOT, -1, -1));
                    break;

                case GROUP_NODE_ELEMENT.BanksSelected:
                    // The bank roots use their own negative ids rather than -1, so each of the
                    // three rows has a distinct ID.
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.AREA, GROUP_NODE_ELEMENT.BanksSelected, STR_GROUPS_BANK_SELECTED, ID_BANK_SELECTED, -1));
                    break;

                case GROUP_NODE_ELEMENT.AllOtherBanks:
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.AREA, GROUP_NODE_ELEMENT.AllOtherBanks, STR_GROUPS_OTHER_BANKS, ID_OTHER_BANKS, -1));
                    break;

                case GROUP_NODE_ELEMENT.AllBanks:
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.AREA, GROUP_NODE_ELEMENT.AllBanks, STR_GROUPS_WITHOUT_BANK, ID_WITHOUT_BANK, -1));
                    break;

                case GROUP_NODE_ELEMENT.ShowByWareHouses:
                    // Venue-related roots pass VenueId 0, so VENUE_ID is set. Other roots pass -1
                    // and leave the column at its default.
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.WAREHOUSE, GROUP_NODE_ELEMENT.ShowByWareHouses, STR_WAREHOUSE, -1, 0));
                    break;

                case GROUP_NODE_ELEMENT.RootGamingHall:
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.GAMINGHALL, GROUP_NODE_ELEMENT.RootGamingHall, STR_GAMING_HALL, -1, 0));
                    break;

                case GROUP_NODE_ELEMENT.RootExtendedEgm:
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.CEMETERY, GROUP_NODE_ELEMENT.RootExtendedEgm, STR_CEMETERY_WAREHOUSE, -1, 0));
                    break;

                case GROUP_NODE_ELEMENT.All:
                    // All uses the same -1 id and unset VENUE_ID as the other plain roots.
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.ALL, GROUP_NODE_ELEMENT.All, STR_GROUPS_ALL, -1 , -1));
                    break;

                case GROUP_NODE_ELEMENT.RootGamingTablesType:
                    Elements.Rows.Add(GetNodeDataRow(NodeRow, GROUP_ELEMENT_TYPE.TABLE, GROUP_NODE_ELEMENT.RootGamingTablesType, STR_GROUPS_GAMING_TABLES_TYPES, -1, -1));
                        break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Fills one fixed tree node. Root rows always have parent 0, parent type 0 and terminal 0.
        /// When SpecialName is false, ResourceName is treated as a key and translated.
        /// </summary>
        private static DataRow GetNodeDataRow(DataRow DR, GROUP_ELEMENT_TYPE Type, GROUP_NODE_ELEMENT NodeElement, String ResourceName, Int64 Element = -1, Int64 VenueId = -1 , Boolean SpecialName = false)
        {
            // The default -1 is the same value as ID_ROOT_ELEMENT, so a call without an element id
            // builds a root row.
            DR["ID"] = Element;
            DR["TYPE"] = Type;
            DR["NODE_TYPE"] = NodeElement;
            if (!SpecialName)
            {
                // Resource.String runs when the row is built, so the label is fixed in whatever
                // text it returns at that moment.
                DR["NAME"] = Resource.String(ResourceName);
            }
            else
            {
                DR["NAME"] = ResourceName;
            }
            // Fixed nodes are always enabled. Only rows loaded from GROUPS can arrive disabled.
            DR["ENABLED"] = true;
            // PARENT_TYPE is set here but returned by none of the tree queries, which leave it at
            // the table default.
            DR["PARENT_ID"] = 0;
            DR["PARENT_TYPE"] = 0;
            DR["TERMINAL_ID"] = 0;

            // -1 means "don't set VENUE_ID", so a venue id of -1 can never be stored through this
            // helper.
            if (VenueId != -1)
            {
            DR["VENUE_ID"] = VenueId;
            }

            return DR;
        }

        #endregion
    }

    #endregion

}
