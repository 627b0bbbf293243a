/*
 * Builds the rows of a terminal-selection tree and resolves tree nodes into the terminals they
 * cover, reading groups, providers, areas, banks, venues and terminals from SQL Server. Root rows
 * come from CreateRoot with ID -1. Each row's NODE_TYPE names the GROUP_NODE_ELEMENT that
 * GetElements is called with, along with the row's ID, to list that row's children. GetElements
 * picks a SELECT and AddElements binds the parameters that level uses before filling the table.
 * GetExploitElements walks a selected element down to terminals, recursing through nested groups
 * and passing every other kind to GetTerminalElements. The two GroupConvert overloads translate
 * between node kinds and element types, and most failures are logged and returned as false rather
 * than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds only static members and constants; the nested INPUT_GROUP_PARAMS is the one instance
  /// type, used to describe an element and the parent it should be reported under.
  /// </summary>
  public class Groups
  {
    #region constants

    /// <summary>
    /// ID values of the two fixed zone rows that CreateRoot emits under the zone root. The ZONES
    /// query filters AR_SMOKING by this same id, so 0 lists the areas stored with AR_SMOKING 0 and
    /// 1 those stored with 1.
    /// </summary>
    public const Int64 ID_ZONE_NO_SMOKING = 0;
    public const Int64 ID_ZONE_SMOKING = 1;
    /// <summary>
    /// ID of every single-row root that CreateRoot builds. GroupConvert(GROUP_ELEMENT_TYPE, Int32)
    /// compares against it to tell a root node from a node whose children are listed by its own id.
    /// </summary>
    public const Int64 ID_ROOT_ELEMENT = -1;

    #endregion

    #region Enums

    public enum TERMINAL_SEARCH
    {
      ALL = 1,
      BY_PROVIDER = 2,
      BY_BANK = 3,
      FILTERED = 4,
    }

    /// <summary>
    /// Kind of tree node, stored in the NODE_TYPE column and passed back to GetElements to pick the
    /// child query. Singular and plural pairs split a root from its list level: PROVIDER expands
    /// into provider rows whose NODE_TYPE is PROVIDERS, and PROVIDERS with a provider id expands
    /// into that provider's terminals. GAMING_HALL, WAREHOUSE and CEMETERY pair the same way. The
    /// values are explicit and leave gaps, so a new member needs a number not already taken.
    /// Members with no case in GetElements yield an empty table there.
    /// </summary>
    public enum GROUP_NODE_ELEMENT
    {
      PROVIDERS = 1,
      PROVIDER = 2,
      ZONES = 3,
      ZONE = 4,
      AREAS = 5,
      BANKS = 6,
      GROUPS = 7,
      GROUP = 8,
      ALL = 9,
      WAREHOUSES = 10,
      WAREHOUSE = 11,
      VENUE_PROVIDERS = 13,
      VENUE_ZONES = 14,
      TERMINALS = 20,
      GAMING_HALL = 25,
      GAMING_HALLS = 26,
      CEMETERY = 27,
      CEMETERIES = 28,
      VENUE_GROUP = 29,
    }

    #endregion // Enums

    #region Struct

    /// <summary>
    /// Describes one element to resolve into terminals (ElementId and ElementType) plus the parent
    /// the resulting rows are reported under. GetTerminalElements copies ParentId, ParentType and
    /// ElementEnabled into every row it returns.
    /// </summary>
    public class INPUT_GROUP_PARAMS
    {
      /// <summary>
      /// Left at 0 by the constructor. GetExploitElements treats 0 as "no parent yet" and makes
      /// each direct member of a group its own parent.
      /// </summary>
      public Int64 ParentId;
      public GROUP_ELEMENT_TYPE ParentType;
      public Int64 ElementId;
      public GROUP_ELEMENT_TYPE ElementType;
      /// <summary>
      /// Written as the ENABLED value of every terminal row that GetTerminalElements produces for
      /// this element.
      /// </summary>
      public Boolean ElementEnabled;

      /// <summary>
      /// ParentId and ParentType are not set here and keep their field defaults of 0.
      /// </summary>
      public INPUT_GROUP_PARAMS()
      {
        this.ElementId = 0;
        this.ElementType = GROUP_ELEMENT_TYPE.ALL;
        this.ElementEnabled = false;
      }
    }

    #endregion

    #region Constants

    /// <summary>
    /// Column names of the element table. The SQL below uses the same names as aliases, so
    /// SqlDataAdapter.Fill maps result columns onto these columns by name.
    /// </summary>
    public const string ELEMENTS_COLUMN_MASTER_ID = "MASTER_ID";
    public const string ELEMENTS_COLUMN_ID = "ID";
    public const string ELEMENTS_COLUMN_TYPE = "TYPE";
    public const string ELEMENTS_COLUMN_NAME = "NAME";
    public const string ELEMENTS_COLUMN_NODE_TYPE = "NODE_TYPE";
    public const string ELEMENTS_COLUMN_ENABLED = "ENABLED";
    public const string ELEMENTS_COLUMN_PARENT_ID = "PARENT_ID";
    public const string ELEMENTS_COLUMN_PARENT_TYPE = "PARENT_TYPE";
    /// <summary>
    /// Terminal id taken from TE_TERMINAL_ID or TLC_TERMINAL_ID, kept beside the master id that
    /// terminal rows carry in ID.
    /// </summary>
    public const string ELEMENTS_COLUMN_TERMINAL_ID = "TERMINAL_ID";
    /// <summary>
    /// Present only in tables built while Misc.IsVenueEnabled() returns true; CreateRoot writes it
    /// for the three venue roots.
    /// </summary>
    public const string ELEMENTS_COLUMN_VENUE_ID = "VENUE_ID";

    public const string GROUP_COLUMN_ID = "GROUP_ID";
    public const string GROUP_COLUMN_ENABLED = "GROUP_ENABLED";
    #endregion

    #region Public Methods

    /// <summary>
    /// This function fills the data table with the terminal root nodes
    /// </summary>
    /// <param name="ContentType"></param>
    /// <param name="Elements"></param>
    /// <returns></returns>
    public static Boolean GetRootElements(GROUP_CONTENT_TYPE ContentType, out DataTable Elements)
    {
      // Passing null for the custom-node list means every terminal root is built.
      return GetRootElements(ContentType, out Elements, null);
    }

    /// <summary>
    /// This function fills the data table with the node element of the terminal groups
    /// </summary>
    /// <param name="ContentType"></param>
    /// <param name="Elements"></param>
    /// <returns></returns>
    public static Boolean GetRootElements(GROUP_CONTENT_TYPE ContentType, out DataTable Elements, List<GROUP_NODE_ELEMENT> ShowCustomNodes)
    {
      DataTable _dt_elements;
      // Elements starts with no columns. Each Merge below brings in the CreateElementTable schema
      // and one root row, so the rows come out in the order provider, zone, group, all.
      Elements    = new DataTable();
      Boolean _is_venue_enabled;
      _is_venue_enabled       = Misc.IsVenueEnabled();

      try
      {
        switch (ContentType)
        {
          case GROUP_CONTENT_TYPE.TERMINALS:

            // A null or empty ShowCustomNodes shows every root; otherwise only the listed kinds
            // are built. For example, a list holding only GROUP and ALL yields two rows, and a
            // list holding only kinds not named here yields an empty table with a true result.
            if (ShowCustomNodes == null
              || ShowCustomNodes.Count == 0
              || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.PROVIDER))
            {
              CreateRoot(GROUP_NODE_ELEMENT.PROVIDER, out _dt_elements);
              Elements.Merge(_dt_elements);
            }
            if (ShowCustomNodes == null
              || ShowCustomNodes.Count == 0
              || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.ZONE))
            {
              CreateRoot(GROUP_NODE_ELEMENT.ZONE, out _dt_elements);
              Elements.Merge(_dt_elements);
            }
            if (ShowCustomNodes == null
              || ShowCustomNodes.Count == 0
              || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.GROUP))
            {
              CreateRoot(GROUP_NODE_ELEMENT.GROUP, out _dt_elements);
              Elements.Merge(_dt_elements);
            }
            if (ShowCustomNodes == null
              || ShowCustomNodes.Count == 0
              || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.ALL))
            {
              CreateRoot(GROUP_NODE_ELEMENT.ALL, out _dt_elements);
              Elements.Merge(_dt_elements);
            }
            break;

          // Only terminal trees are supported. CLIENTS and any other content type return false and
          // leave Elements empty.
          case GROUP_CONTENT_TYPE.CLIENTS:
          default:
            return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        // Any exception, including one from CreateRoot or Merge, is logged and reported as false.
        // Rows merged before the failure stay in Elements.
        Log.Exception(ex);

        return false;
      }
    } // GetRootElements

    /// <summary>
    /// This function fills the data table with the node element of the terminal groups
    /// </summary>
    /// <param name="ContentType"></param>
    /// <param name="Elements"></param>
    /// <returns></returns>
    public static Boolean GetRootElementsVenue(GROUP_CONTENT_TYPE ContentType, out DataTable Elements, List<GROUP_NODE_ELEMENT> ShowCustomNodes)
    {
      // Produces the same output shape as GetRootElements, but the roots are the venue kinds
      // followed by group and all.
      Elements    = new DataTable();

      try
      {
        switch (ContentType)
        {
          case GROUP_CONTENT_TYPE.TERMINALS:
            DataTable _dt;

            // Venue roots are added only when venues are enabled. This also makes sure the table
            // has the VENUE_ID column, which CreateRoot writes for these three kinds, as long as
            // the setting reads the same here and inside CreateElementTable.
            if (Misc.IsVenueEnabled())
            {
              if (ShowCustomNodes == null
                || ShowCustomNodes.Count == 0
                || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.GAMING_HALL))
              {
                CreateRoot(GROUP_NODE_ELEMENT.GAMING_HALL, out _dt);
                Elements.Merge(_dt);
              }

              if (ShowCustomNodes == null
                || ShowCustomNodes.Count == 0
                || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.WAREHOUSE))
              {
                CreateRoot(GROUP_NODE_ELEMENT.WAREHOUSE, out _dt);
                Elements.Merge(_dt);
              }

              if (ShowCustomNodes == null
                || ShowCustomNodes.Count == 0
                || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.CEMETERY))
              {
                CreateRoot(GROUP_NODE_ELEMENT.CEMETERY, out _dt);
                Elements.Merge(_dt);
              }
            }

            // The group and all roots are added whether or not venues are enabled, under the same
            // filter rule as the venue roots.
            if (ShowCustomNodes == null
            || ShowCustomNodes.Count == 0
            || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.GROUP))
            {
              CreateRoot(GROUP_NODE_ELEMENT.GROUP, out _dt); 
              Elements.Merge(_dt);
            }

            if (ShowCustomNodes == null
              || ShowCustomNodes.Count == 0
              || ShowCustomNodes.Contains(GROUP_NODE_ELEMENT.ALL))
            {
              CreateRoot(GROUP_NODE_ELEMENT.ALL, out _dt);
              Elements.Merge(_dt);
            }

            break;

          case GROUP_CONTENT_TYPE.CLIENTS:
          default:
            return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    } // GetRootElementsVenue

    /// <summary>
    /// This function fills the data table with the node element of the terminal groups
    /// </summary>
    /// <param name="ElementType">ElementType type GROUP_NODE_ELEMENT</param>
    /// <param name="ElementId">Id of selected node element</param>
    /// <param name="DtElements">Out Elements</param>
    /// <param name="ParentElementId">Id of element from parent of selected node element</param>
    /// <returns>True if execution is ok</returns>
    public static Boolean GetElements(GROUP_NODE_ELEMENT ElementType, int ElementId, out DataTable DtElements, Int32 ParentElementId)
    {
      DataTable _dt;
      StringBuilder _sql_str;

      // The key is cleared so that rows repeating an (ID, TYPE, PARENT_ID) combination are all
      // kept when merged.
      DtElements = CreateElementTable(false);
      DtElements.PrimaryKey = null;

      // Cases that set _sql_str run their query through AddElements. ZONE fills _dt directly, and
      // unknown kinds leave an empty table.
      _sql_str = null;
      _dt = null;

      switch (ElementType)
      {
        // Expands the group root: lists every group of type @pTypeGroup with NODE_TYPE GROUPS, so
        // expanding one of those rows comes back here as GROUPS with that group's id.
        case GROUP_NODE_ELEMENT.GROUP:

          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   GR_ID           AS ID");
          _sql_str.AppendLine("         , GR_NAME         AS NAME");
          _sql_str.AppendLine("         , @pTypeGroup     AS TYPE");
          _sql_str.AppendLine("         , @pNodeTypeGroup AS NODE_TYPE");
          _sql_str.AppendLine("         , GR_ENABLED      AS ENABLED");
          _sql_str.AppendLine("         , 0               AS PARENT_ID");
          _sql_str.AppendLine("         , 0               AS TERMINAL_ID");
          _sql_str.AppendLine("    FROM   GROUPS ");
          _sql_str.AppendLine("    WHERE GR_TYPE = @pTypeGroup ");
          // ORDER BY 1 sorts on the first selected column, ID, highest first; for example, ids 3,
          // 10 and 7 come out as 10, 7, 3.
          _sql_str.AppendLine("ORDER BY   1 DESC               ");

          break;

        // Lists the members of group @pElementId. GE_ELEMENT_TYPE drives three CASE expressions:
        // the display name (looked up in the matching table, or a resource label for codes 0 and
        // 3), the NODE_TYPE used to expand the member, and ENABLED, which only group members read
        // from GR_ENABLED. Codes outside 0 to 6 match no branch and, with no ELSE, get NULL for
        // NAME and NODE_TYPE.
        case GROUP_NODE_ELEMENT.GROUPS:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   GE_ELEMENT_ID   AS ID");
          _sql_str.AppendLine("         , GE_ELEMENT_TYPE AS TYPE");
          _sql_str.AppendLine("         , CASE ");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 0 THEN @pAll");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 1 THEN (SELECT GR_NAME FROM GROUPS    WHERE GR_ID          = GE_ELEMENT_ID)");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 2 THEN (SELECT PV_NAME FROM PROVIDERS WHERE PV_ID          = GE_ELEMENT_ID)");
          // For code 3 the element id picks the label: 0 gives the no-smoking text and any other
          // id the smoking text.
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 3 THEN CASE WHEN ge_element_id = 0 THEN @pNoSmoking ELSE @pSmoking END");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 4 THEN (SELECT AR_NAME FROM AREAS     WHERE AR_AREA_ID     = GE_ELEMENT_ID)");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 5 THEN (SELECT BK_NAME FROM BANKS     WHERE BK_BANK_ID     = GE_ELEMENT_ID)");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 6 THEN (SELECT TE_NAME FROM TERMINALS WHERE TE_TERMINAL_ID = GE_ELEMENT_ID)");
          _sql_str.AppendLine("           END AS NAME");
          _sql_str.AppendLine("         , CASE ");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 0 THEN @pNodeTypeAll");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 1 THEN @pNodeTypeGroup");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 2 THEN @pNodeTypeProvider");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 3 THEN @pNodeTypeZone");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 4 THEN @pNodeTypeArea");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 5 THEN @pNodeTypeBank");
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 6 THEN @pNodeTypeTerm");
          _sql_str.AppendLine("           END AS NODE_TYPE");
          _sql_str.AppendLine("         , CASE ");
          _sql_str.AppendLine("               WHEN ge_element_type = 1 THEN (SELECT GR_ENABLED FROM GROUPS WHERE GR_ID = ge_element_id) ");
          _sql_str.AppendLine("               ELSE 1 ");
          _sql_str.AppendLine("           END AS ENABLED");
          _sql_str.AppendLine("         , @pElementId  AS PARENT_ID");
          _sql_str.AppendLine("         , CASE ");
          // A terminal member's GE_ELEMENT_ID is matched against TLC_MASTER_ID, so it holds a
          // master id. Other members get TERMINAL_ID 0.
          _sql_str.AppendLine("               WHEN GE_ELEMENT_TYPE = 6 THEN (SELECT TLC_TERMINAL_ID FROM TERMINALS_LAST_CHANGED   ");
          _sql_str.AppendLine("                                               WHERE TLC_MASTER_ID = GE_ELEMENT_ID)");
          _sql_str.AppendLine("               ELSE 0");
          _sql_str.AppendLine("         END  AS TERMINAL_ID");
          _sql_str.AppendLine("    FROM   GROUP_ELEMENTS");
          _sql_str.AppendLine("   WHERE   GE_GROUP_ID = @pElementId ");
          _sql_str.AppendLine("ORDER BY   1 DESC");

          break;

        // Expands the warehouse root: lists enabled venues with VE_VENUE_TYPE_ID 4, named by
        // external venue id, each with NODE_TYPE WAREHOUSES and VENUE_ID -1.
        case GROUP_NODE_ELEMENT.WAREHOUSE:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   VE_VENUE_ID              AS ID");
          _sql_str.AppendLine("         , VE_EXTERNAL_VENUE_ID            AS NAME");
          _sql_str.AppendLine("         , @pTypeWarehouse     AS TYPE");
          _sql_str.AppendLine("         , @pNodeTypeWarehouse AS NODE_TYPE");
          _sql_str.AppendLine("         , 1                  AS ENABLED");
          _sql_str.AppendLine("         , 0                  AS PARENT_ID");
          _sql_str.AppendLine("         , 0               AS TERMINAL_ID");
          _sql_str.AppendLine("         , -1               AS VENUE_ID");
          _sql_str.AppendLine("           FROM VENUES                        ");
          _sql_str.AppendLine("          WHERE VE_ENABLE = 1                 ");
          _sql_str.AppendLine("            AND VE_VENUE_TYPE_ID = 4          ");
          _sql_str.AppendLine("ORDER BY   1 DESC ");
          break;

        // Lists the terminals of warehouse @pElementId, found through terminal, then bank, then
        // area, then AR_VENUE_ID. Every terminal-listing query in this file shares four filters:
        // TE_TYPE 1, no server id (NULL counts as 0), TE_STATUS 0 or 1, and a terminal type in the
        // list from Misc.
        case GROUP_NODE_ELEMENT.WAREHOUSES:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine(" SELECT   TE_MASTER_ID AS ID");
          _sql_str.AppendLine("      ,   TE_BASE_NAME        AS NAME");
          _sql_str.AppendLine("      ,   @pTypeTerm     AS TYPE");
          _sql_str.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
          _sql_str.AppendLine("      ,   1              AS ENABLED");
          _sql_str.AppendLine("      ,   @pElementId    AS PARENT_ID");
          _sql_str.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
          _sql_str.AppendLine("         , -1               AS VENUE_ID");
          _sql_str.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
          _sql_str.AppendLine(" INNER JOIN   TERMINALS  ");
          _sql_str.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
          _sql_str.AppendLine(" INNER JOIN   BANKS  ");
          _sql_str.AppendLine("         ON   TE_BANK_ID = BK_BANK_ID ");
          _sql_str.AppendLine(" INNER JOIN   AREAS  ");
          // The area is joined on BK_AREA_ID, so a terminal appears under the venue of its bank's
          // area.
          _sql_str.AppendLine("         ON   BK_AREA_ID = AR_AREA_ID ");
          _sql_str.AppendLine("  WHERE   TE_TYPE = 1 ");
          _sql_str.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
          _sql_str.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
          // The terminal-type list is written into the SQL text, while the element id goes in as a
          // parameter.
          _sql_str.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(false) + " ) ");
          _sql_str.AppendLine("    AND   AR_VENUE_ID = @pElementId ");
          break;

        // Expands the provider root: lists all providers with NODE_TYPE PROVIDERS and a constant
        // ENABLED of 1.
        case GROUP_NODE_ELEMENT.PROVIDER:
          _sql_str = new StringBuilder();

          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   PV_ID              AS ID");
          _sql_str.AppendLine("         , PV_NAME            AS NAME");
          _sql_str.AppendLine("         , @pTypeProvider     AS TYPE");
          _sql_str.AppendLine("         , @pNodeTypeProvider AS NODE_TYPE");
          _sql_str.AppendLine("         , 1                  AS ENABLED");
          _sql_str.AppendLine("         , 0                  AS PARENT_ID");
          _sql_str.AppendLine("         , 0               AS TERMINAL_ID");
          _sql_str.AppendLine("    FROM   PROVIDERS ");
          _sql_str.AppendLine("ORDER BY   1 DESC ");

          break;

        // Expands the gaming-hall root: lists enabled venues of type 2, each row with VENUE_ID 0
        // and NODE_TYPE GAMING_HALLS.
        case GROUP_NODE_ELEMENT.GAMING_HALL:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   VE_VENUE_ID              AS ID");
          _sql_str.AppendLine("         , VE_EXTERNAL_VENUE_ID            AS NAME");
          _sql_str.AppendLine("         , @pTypeGamingHall     AS TYPE");
          _sql_str.AppendLine("         , @pNodeTypeGamingHall AS NODE_TYPE");
          _sql_str.AppendLine("         , 1                  AS ENABLED");
          _sql_str.AppendLine("         , 0                  AS PARENT_ID");
          _sql_str.AppendLine("         , 0               AS TERMINAL_ID");
          _sql_str.AppendLine("         , 0               AS VENUE_ID");
          _sql_str.AppendLine("           FROM VENUES                        ");
          _sql_str.AppendLine("          WHERE VE_ENABLE = 1                 ");
          _sql_str.AppendLine("            AND VE_VENUE_TYPE_ID = 2          ");
          _sql_str.AppendLine("ORDER BY   1 DESC ");
          break;

        // Lists the terminals of gaming hall @pElementId. Unlike the warehouse list, these rows
        // carry the area's venue id in VENUE_ID rather than -1.
        case GROUP_NODE_ELEMENT.GAMING_HALLS:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine(" SELECT   TE_MASTER_ID AS ID");
          _sql_str.AppendLine("      ,   TE_BASE_NAME        AS NAME");
          _sql_str.AppendLine("      ,   @pTypeTerm     AS TYPE");
          _sql_str.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
          _sql_str.AppendLine("      ,   1              AS ENABLED");
          _sql_str.AppendLine("      ,   @pElementId    AS PARENT_ID");
          _sql_str.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
          _sql_str.AppendLine("      ,   AR_VENUE_ID    AS VENUE_ID");
          _sql_str.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
          _sql_str.AppendLine(" INNER JOIN   TERMINALS  ");
          _sql_str.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
          _sql_str.AppendLine(" INNER JOIN   BANKS  ");
          _sql_str.AppendLine("         ON   TE_BANK_ID = BK_BANK_ID ");
          _sql_str.AppendLine(" INNER JOIN   AREAS  ");
          _sql_str.AppendLine("         ON   BK_AREA_ID = AR_AREA_ID ");
          _sql_str.AppendLine("  WHERE   TE_TYPE = 1 ");
          _sql_str.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
          _sql_str.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
          _sql_str.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(false) + " ) ");
          _sql_str.AppendLine("    AND   AR_VENUE_ID = @pElementId ");
          break;

        // Expands the cemetery root: lists enabled venues of type 5. No VENUE_ID is selected, so
        // that column stays empty in the result.
        case GROUP_NODE_ELEMENT.CEMETERY:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   VE_VENUE_ID              AS ID");
          _sql_str.AppendLine("         , VE_EXTERNAL_VENUE_ID            AS NAME");
          _sql_str.AppendLine("         , @pTypeCemetery     AS TYPE");
          _sql_str.AppendLine("         , @pNodeTypeCemetery AS NODE_TYPE");
          _sql_str.AppendLine("         , 1                  AS ENABLED");
          _sql_str.AppendLine("         , 0                  AS PARENT_ID");
          _sql_str.AppendLine("         , 0               AS TERMINAL_ID");
          _sql_str.AppendLine("           FROM VENUES                        ");
          _sql_str.AppendLine("          WHERE VE_ENABLE = 1                 ");
          _sql_str.AppendLine("            AND VE_VENUE_TYPE_ID = 5          ");
          _sql_str.AppendLine("ORDER BY   1 DESC ");
          break;

        // Lists the terminals of cemetery venue @pElementId through the same bank and area joins,
        // again without a VENUE_ID column.
        case GROUP_NODE_ELEMENT.CEMETERIES:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine(" SELECT   TE_MASTER_ID AS ID");
          _sql_str.AppendLine("      ,   TE_BASE_NAME        AS NAME");
          _sql_str.AppendLine("      ,   @pTypeTerm     AS TYPE");
          _sql_str.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
          _sql_str.AppendLine("      ,   1              AS ENABLED");
          _sql_str.AppendLine("      ,   @pElementId    AS PARENT_ID");
          _sql_str.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
          _sql_str.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
          _sql_str.AppendLine(" INNER JOIN   TERMINALS  ");
          _sql_str.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
          _sql_str.AppendLine(" INNER JOIN   BANKS  ");
          _sql_str.AppendLine("         ON   TE_BANK_ID = BK_BANK_ID ");
          _sql_str.AppendLine(" INNER JOIN   AREAS  ");
          _sql_str.AppendLine("         ON   BK_AREA_ID = AR_AREA_ID ");
          _sql_str.AppendLine("  WHERE   TE_TYPE = 1 ");
          _sql_str.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
          _sql_str.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
          _sql_str.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(false) + " ) ");
          _sql_str.AppendLine("    AND   AR_VENUE_ID = @pElementId ");
          break;

        // Lists the terminals whose TE_PROV_ID equals the provider id of the expanded row; no bank
        // or area join is involved.
        case GROUP_NODE_ELEMENT.PROVIDERS:
          _sql_str = new StringBuilder();

          _sql_str.AppendLine(" SELECT   TE_MASTER_ID AS ID");
          _sql_str.AppendLine("      ,   TE_BASE_NAME        AS NAME");
          _sql_str.AppendLine("      ,   @pTypeTerm     AS TYPE");
          _sql_str.AppendLine("      ,   @pNodeTypeTerm AS NODE_TYPE");
          _sql_str.AppendLine("      ,   1              AS ENABLED");
          _sql_str.AppendLine("      ,   @pElementId    AS PARENT_ID");
          _sql_str.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
          _sql_str.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
          _sql_str.AppendLine(" INNER JOIN   TERMINALS  ");
          _sql_str.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
          _sql_str.AppendLine("  WHERE   TE_TYPE = 1 ");
          _sql_str.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
          _sql_str.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
          _sql_str.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(false) + " ) ");
          _sql_str.AppendLine("    AND   TE_PROV_ID = @pElementId ");
          break;

        // The zone root needs no query: its two children, ids 0 and 1, are built in memory.
        case GROUP_NODE_ELEMENT.ZONE:
          CreateRoot(GROUP_NODE_ELEMENT.ZONES, out _dt);
          break;

        // Lists the areas whose AR_SMOKING equals the zone id. Area 0 shows as '---' and the
        // others as external id and name, so external id A2 with name Hall gives 'A2 - Hall'.
        // PARENT_ID is 0 at this level.
        case GROUP_NODE_ELEMENT.ZONES:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   AR_AREA_ID                                                                          AS ID");
          _sql_str.AppendLine("         , @pTypeArea                                                                          AS TYPE");
          _sql_str.AppendLine("         , CASE WHEN AR_AREA_ID = 0 THEN '---' ELSE CONCAT(AR_EXTERNAL_ID, ' - ', AR_NAME) END AS NAME");
          _sql_str.AppendLine("         , @pNodeTypeArea                                                                      AS NODE_TYPE");
          _sql_str.AppendLine("         , 1                                                                                   AS ENABLED");
          _sql_str.AppendLine("         , 0                                                                                   AS PARENT_ID");
          _sql_str.AppendLine("         , 0                                                                                   AS TERMINAL_ID");
          _sql_str.AppendLine("    FROM   AREAS                                                                                  ");
          _sql_str.AppendLine("   WHERE   AR_SMOKING = @pElementId                                                               ");
          _sql_str.AppendLine("ORDER BY   1 DESC                                                                                 ");
          break;

        // Lists the banks of area @pElementId, named the same way with bank 0 shown as '---'.
        // PARENT_ID carries the area id.
        case GROUP_NODE_ELEMENT.AREAS:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine("  SELECT   BK_BANK_ID                                                                          AS ID");
          _sql_str.AppendLine("         , @pTypeBank                                                                          AS TYPE");
          _sql_str.AppendLine("         , CASE WHEN BK_BANK_ID = 0 THEN '---' ELSE CONCAT(BK_EXTERNAL_ID, ' - ', BK_NAME) END AS NAME");
          _sql_str.AppendLine("         , @pNodeTypeBank                         AS                                              NODE_TYPE");
          _sql_str.AppendLine("         , 1                                      AS                                              ENABLED");
          _sql_str.AppendLine("         , @pElementId                            AS                                              PARENT_ID");
          _sql_str.AppendLine("         , 0                                      AS                                              TERMINAL_ID");
          _sql_str.AppendLine("    FROM   BANKS                                                                                  ");
          _sql_str.AppendLine("   WHERE   BK_AREA_ID = @pElementId                                                               ");
          _sql_str.AppendLine("ORDER BY   1 DESC                                                                                 ");

          break;

        // Lists the terminals of bank @pElementId, with the bank id as PARENT_ID.
        case GROUP_NODE_ELEMENT.BANKS:

          _sql_str = new StringBuilder();
          _sql_str.AppendLine(" SELECT   TE_MASTER_ID AS ID");
          _sql_str.AppendLine("        , @pTypeTerm     AS TYPE");
          _sql_str.AppendLine("        , TE_BASE_NAME        AS NAME");
          _sql_str.AppendLine("        , @pNodeTypeTerm AS NODE_TYPE");
          _sql_str.AppendLine("        , 1              AS ENABLED");
          _sql_str.AppendLine("        , @pElementId    AS PARENT_ID");
          _sql_str.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
          _sql_str.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
          _sql_str.AppendLine("  INNER JOIN   TERMINALS  ");
          _sql_str.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
          _sql_str.AppendLine("  WHERE   TE_TYPE = 1 ");
          _sql_str.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
          _sql_str.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
          _sql_str.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(false) + " ) ");
          _sql_str.AppendLine("    AND   TE_BANK_ID = @pElementId ");

          break;

        // Lists every terminal that passes the shared filters, with PARENT_ID 0 and no ORDER BY.
        case GROUP_NODE_ELEMENT.ALL:
          _sql_str = new StringBuilder();
          _sql_str.AppendLine(" SELECT   TE_MASTER_ID AS ID");
          _sql_str.AppendLine("        , @pTypeTerm     AS TYPE");
          _sql_str.AppendLine("        , TE_BASE_NAME        AS NAME");
          _sql_str.AppendLine("        , @pNodeTypeTerm AS NODE_TYPE");
          _sql_str.AppendLine("        , 1              AS ENABLED");
          _sql_str.AppendLine("        , 0              AS PARENT_ID");
          _sql_str.AppendLine("      ,   TE_TERMINAL_ID AS TERMINAL_ID");
          _sql_str.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
          _sql_str.AppendLine("  INNER JOIN   TERMINALS  ");
          _sql_str.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
          _sql_str.AppendLine("  WHERE   TE_TYPE = 1 ");
          _sql_str.AppendLine("    AND   ISNULL(TE_SERVER_ID, 0) =  0");
          _sql_str.AppendLine("    AND   TE_STATUS  IN (0, 1) ");
          _sql_str.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(false) + " ) ");

          break;

        // Kinds with no case here, such as VENUE_GROUP, produce an empty table and a true result.
        default:
          _dt = new DataTable();
          break;
      } // } switch

      // AddElements opens its own transaction, binds the parameters this level's query uses and
      // fills _dt. A false result is passed on and leaves DtElements empty.
      if (_sql_str != null)
      {
        if (!AddElements(_sql_str, ElementId, ElementType, out _dt))
        {
          return false;
        }
      }

      if (_dt != null)
      {
        // Merge copies _dt's rows into the keyless DtElements and adds any column the result has
        // that the table lacks.
        DtElements.Merge(_dt);
      }

      return true;
    } // GetElements

    /// <summary>
    /// This function returns the terminals associated to a node element of a group of terminals
    /// </summary>
    /// <param name="Params">Input group params</param>
    /// <param name="DtTerminals">Terminals</param>
    /// <returns></returns>
    public static Boolean GetTerminalElements(INPUT_GROUP_PARAMS Params, out DataTable DtTerminals, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // This table keeps its (ID, TYPE, PARENT_ID) key, unlike the one in GetElements.
      DtTerminals = CreateElementTable(false);

      try
      {
        // Every row is tagged with the caller's parent and enabled flag. TYPE is fixed at 6, the
        // same code the GROUPS query uses for terminal members.
        _sb.AppendLine(" SELECT   @pParentId     AS PARENT_ID");
        _sb.AppendLine("        , @pParentType   AS PARENT_TYPE");
        _sb.AppendLine("        , @pEnabled      AS ENABLED");
        _sb.AppendLine("        , TE_MASTER_ID   AS ID");
        _sb.AppendLine("        , TE_BASE_NAME   AS NAME");
        _sb.AppendLine("        , 6              AS TYPE");
        _sb.AppendLine("        , TE_TERMINAL_ID   AS TERMINAL_ID");
        _sb.AppendLine("       FROM   TERMINALS_LAST_CHANGED ");
        _sb.AppendLine(" INNER JOIN   TERMINALS  ");
        _sb.AppendLine("         ON   TLC_MASTER_ID = TE_MASTER_ID ");
        _sb.AppendLine("      WHERE   TE_TYPE = 1  ");
        _sb.AppendLine("        AND   ISNULL(TE_SERVER_ID, 0) = 0 ");
        _sb.AppendLine("        AND   TE_STATUS  IN (0, 1) ");
        _sb.AppendLine("        AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(false) + " ) ");

        // The element kind adds one narrowing condition. ALL adds none and returns every terminal
        // that passes the base filters.
        switch (Params.ElementType)
        {
          case GROUP_ELEMENT_TYPE.PROV:
            _sb.AppendLine("    AND TE_PROV_ID = @pElementId");
            break;
          case GROUP_ELEMENT_TYPE.ZONE:
            // The zone id is folded to 0 or 1. 0 selects banks in areas with AR_SMOKING 0; any
            // other id, for example 5, selects banks in areas with AR_SMOKING 1; terminals in
            // those banks are returned.
            _sb.AppendLine("    AND TE_BANK_ID IN (SELECT BK_BANK_ID FROM AREAS INNER JOIN BANKS ON AR_AREA_ID = BK_AREA_ID WHERE AR_SMOKING = CASE WHEN (@pElementId = 0) THEN 0 ELSE 1 END)");
            break;
          case GROUP_ELEMENT_TYPE.AREA:
            _sb.AppendLine("    AND TE_BANK_ID IN (SELECT BK_BANK_ID FROM BANKS WHERE BK_AREA_ID = @pElementId)");
            break;
          case GROUP_ELEMENT_TYPE.BANK:
            _sb.AppendLine("    AND TE_BANK_ID = @pElementId");
            break;
          case GROUP_ELEMENT_TYPE.TERM:
            // A terminal element is matched by its master id.
            _sb.AppendLine("    AND TLC_MASTER_ID = @pElementId");
            break;
          case GROUP_ELEMENT_TYPE.ALL:
            break;
          // QUERY and unlisted kinds return false before any SQL runs, leaving DtTerminals empty.
          case GROUP_ELEMENT_TYPE.QUERY:
          default:
            return false;
        }

        // Runs on the caller's transaction, so Trx must be open and carry a connection.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pElementId", SqlDbType.Int).Value = Params.ElementId;
          _sql_cmd.Parameters.Add("@pParentId", SqlDbType.Int).Value = Params.ParentId;
          _sql_cmd.Parameters.Add("@pParentType", SqlDbType.Int).Value = Params.ParentType;
          _sql_cmd.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = Params.ElementEnabled;

          using (SqlDataAdapter _sqlda = new SqlDataAdapter(_sql_cmd))
          {
            _sqlda.Fill(DtTerminals);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        // Errors are logged and turned into false; DtTerminals keeps whatever rows it already
        // held.
        Log.Exception(ex);
      }

      return false;
    } // GetTerminalElements

    /// <summary>
    /// Looks up a provider id by exact name within the caller's transaction. Returns false with Id
    /// 0 when no row matches, PV_ID is NULL or the query fails. With several matches, ExecuteScalar
    /// takes the first column of the first row, and the cast expects that value to come back as a
    /// 32-bit integer.
    /// </summary>
    public static Boolean GetProviderId(string Name, out int Id, SqlTransaction Trx)
    {
      StringBuilder _sql_str;
      Object _obj;

      _sql_str = new StringBuilder();

      Id = 0;
      _obj = null;

      try
      {
        _sql_str = new StringBuilder();
        _sql_str.AppendLine("SELECT PV_ID FROM PROVIDERS WHERE PV_NAME = @pName");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;

          _obj = _sql_cmd.ExecuteScalar();
          if (_obj == null)
          {
            return false;
          }

          if (DBNull.Value.Equals(_obj))
          {
            return false;
          }

          Id = (Int32)_obj;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetProviderId

    /// <summary>
    /// This function returns the terminals or group elements associated to a node element of a group of terminals
    /// </summary>
    /// <param name="Params">Input group params</param>
    /// <returns>Elements</returns>
    public static Boolean GetExploitElements(INPUT_GROUP_PARAMS Params, out DataTable DtElements, SqlTransaction Trx)
    {
      // DtElements stays null if the switch returns false or an exception occurs before the table
      // is created.
      DtElements = null;
      StringBuilder _sb;

      _sb = new StringBuilder();

      try
      {
        switch (Params.ElementType)
        {
          // A group is expanded member by member, recursing until every branch ends in a terminal
          // query; members are read ordered by id, then type.
          case GROUP_ELEMENT_TYPE.GROUP:
            // Select terminal elements. 
            _sb.AppendLine(" SELECT   GE_ELEMENT_ID   AS ID");
            _sb.AppendLine("        , GE_ELEMENT_TYPE AS TYPE");
            _sb.AppendLine("   FROM   GROUP_ELEMENTS");
            _sb.AppendLine("  WHERE   GE_GROUP_ID = @pElementId ");
            _sb.AppendLine("ORDER BY  GE_ELEMENT_ID ");
            _sb.AppendLine("        , GE_ELEMENT_TYPE ");
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = Params.ElementId;

              DataTable _dt;
              _dt = new DataTable();

              using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
              {
                _da.Fill(_dt);
              }

              // The result is keyed on (ID, TYPE, PARENT_ID), so a terminal reached through two
              // members reported under the same parent ends up as one row.
              DtElements = CreateElementTable(false);

              foreach (DataRow _dr in _dt.Rows)
              {
                INPUT_GROUP_PARAMS _params;

                _params = new INPUT_GROUP_PARAMS();

                // These are unboxing casts, so GE_ELEMENT_ID must arrive as a 64-bit value and
                // GE_ELEMENT_TYPE as a 32-bit one.
                _params.ElementId = (Int64)_dr[ELEMENTS_COLUMN_ID];
                _params.ElementType = (GROUP_ELEMENT_TYPE)_dr[ELEMENTS_COLUMN_TYPE];

                // Worked example: called for group 7 with ParentId 0, member provider 3 becomes
                // parent 3/PROV, so its terminals report PARENT_ID 3. Member group 9 becomes
                // parent 9/GROUP, and because ParentId is then non-zero, everything found inside
                // group 9 keeps 9/GROUP.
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

                // The out argument replaces _dt, but the foreach keeps enumerating the member rows
                // it began with. A failure anywhere deeper aborts the whole walk with false.
                if (!GetExploitElements(_params, out _dt, Trx))
                {
                  return false;
                }

                DtElements.Merge(_dt);
              } // foreach
            }

            break;

          // Every non-group kind is resolved in a single query by GetTerminalElements, which also
          // sets DtElements.
          case GROUP_ELEMENT_TYPE.ALL:
          case GROUP_ELEMENT_TYPE.PROV:
          case GROUP_ELEMENT_TYPE.ZONE:
          case GROUP_ELEMENT_TYPE.AREA:
          case GROUP_ELEMENT_TYPE.BANK:
          case GROUP_ELEMENT_TYPE.TERM:
            return GetTerminalElements(Params, out DtElements, Trx);

          case GROUP_ELEMENT_TYPE.QUERY:
          default:
            return false;
        } // switch 

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetExploitElements

    /// <summary>
    /// This function returns the terminals or group elements associated to a node element of a group of terminals
    /// </summary>
    /// <param name="Params">Input group params</param>
    /// <returns>Elements</returns>
    public static Boolean GetExploitElements(INPUT_GROUP_PARAMS Params, out DataTable DtElements)
    {
      // Opens a DB_TRX for the duration of the walk and disposes it once the result is returned.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetExploitElements(Params, out DtElements, _db_trx.SqlTransaction);
      }
    } // GetExploitElements    

    /// <summary>
    /// This function converts a GROUP_ELEMENT_TYPE type to the GROUP_NODE_ELEMENT type
    /// </summary>
    /// <param name="ElementType">ElementType type</param>
    /// <param name="ElementId">Id of the element</param>
    /// <returns>Element type</returns>
    public static GROUP_NODE_ELEMENT GroupConvert(GROUP_ELEMENT_TYPE ElementType, Int32 ElementId)
    {
      // Maps an element type plus id to the node kind whose query lists that element's contents.
      // The root id -1 picks the root kind and any other id the list kind: PROV with -1 gives
      // PROVIDER (list the providers), while PROV with 12 gives PROVIDERS (terminals of provider
      // 12). AREA, BANK and TERM ignore the id.
      GROUP_NODE_ELEMENT _elementType;

      switch (ElementType)
      {
        case GROUP_ELEMENT_TYPE.GROUP:
          _elementType = ElementId == ID_ROOT_ELEMENT ? GROUP_NODE_ELEMENT.GROUP : GROUP_NODE_ELEMENT.GROUPS;
          break;

        case GROUP_ELEMENT_TYPE.PROV:
          _elementType = ElementId == ID_ROOT_ELEMENT ? GROUP_NODE_ELEMENT.PROVIDER : GROUP_NODE_ELEMENT.PROVIDERS;
          break;

        case GROUP_ELEMENT_TYPE.ZONE:
          _elementType = ElementId == ID_ROOT_ELEMENT ? GROUP_NODE_ELEMENT.ZONE : GROUP_NODE_ELEMENT.ZONES;
          break;

        case GROUP_ELEMENT_TYPE.AREA:
          _elementType = GROUP_NODE_ELEMENT.AREAS;
          break;

        case GROUP_ELEMENT_TYPE.BANK:
          _elementType = GROUP_NODE_ELEMENT.BANKS;
          break;

        case GROUP_ELEMENT_TYPE.TERM:
          _elementType = GROUP_NODE_ELEMENT.TERMINALS;
          break;

        case GROUP_ELEMENT_TYPE.WARE:
          _elementType = ElementId == ID_ROOT_ELEMENT ? GROUP_NODE_ELEMENT.WAREHOUSE : GROUP_NODE_ELEMENT.WAREHOUSES;
          break;

        case GROUP_ELEMENT_TYPE.GAMINGHALL:
          _elementType = ElementId == ID_ROOT_ELEMENT ? GROUP_NODE_ELEMENT.GAMING_HALL : GROUP_NODE_ELEMENT.GAMING_HALLS;
          break;

        case GROUP_ELEMENT_TYPE.CEMETERY:
          _elementType = ElementId == ID_ROOT_ELEMENT ? GROUP_NODE_ELEMENT.CEMETERY : GROUP_NODE_ELEMENT.CEMETERIES;
          break;

        case GROUP_ELEMENT_TYPE.ALL:
          _elementType = GROUP_NODE_ELEMENT.ALL;
          break;

        default:
          // Unmapped types return default(GROUP_NODE_ELEMENT), the value 0, which no named member
          // of the enum has.
          _elementType = default(GROUP_NODE_ELEMENT);
          break;
      }

      return _elementType;
    } // GroupConvert

    /// <summary>
    /// This function converts a GROUP_NODE_ELEMENT type to the GROUP_ELEMENT_TYPE type
    /// </summary>
    /// <param name="ElementType">ElementType type</param>
    /// <returns>ElementType type</returns>
    public static GROUP_ELEMENT_TYPE GroupConvert(GROUP_NODE_ELEMENT ElementType)
    {
      // This is the reverse mapping: root and list kinds fold to one element type. So
      // GroupConvert(GroupConvert(PROV, 12)) gives PROV again, but the id does not come back.
      GROUP_ELEMENT_TYPE _elementType;

      switch (ElementType)
      {
        case GROUP_NODE_ELEMENT.GROUPS:
        case GROUP_NODE_ELEMENT.GROUP:
          _elementType = GROUP_ELEMENT_TYPE.GROUP;
          break;

        case GROUP_NODE_ELEMENT.PROVIDERS:
        case GROUP_NODE_ELEMENT.PROVIDER:
          _elementType = GROUP_ELEMENT_TYPE.PROV;
          break;

        case GROUP_NODE_ELEMENT.ZONES:
        case GROUP_NODE_ELEMENT.ZONE:
          _elementType = GROUP_ELEMENT_TYPE.ZONE;
          break;

        case GROUP_NODE_ELEMENT.AREAS:
          _elementType = GROUP_ELEMENT_TYPE.AREA;
          break;

        case GROUP_NODE_ELEMENT.BANKS:
          _elementType = GROUP_ELEMENT_TYPE.BANK;
          break;

        case GROUP_NODE_ELEMENT.TERMINALS:
          _elementType = GROUP_ELEMENT_TYPE.TERM;
          break;

        case GROUP_NODE_ELEMENT.WAREHOUSES:
        case GROUP_NODE_ELEMENT.WAREHOUSE:
          _elementType = GROUP_ELEMENT_TYPE.WARE;
          break;

        case GROUP_NODE_ELEMENT.GAMING_HALL:
        case GROUP_NODE_ELEMENT.GAMING_HALLS:
          _elementType = GROUP_ELEMENT_TYPE.GAMINGHALL;
          break;

        case GROUP_NODE_ELEMENT.CEMETERY:
        case GROUP_NODE_ELEMENT.CEMETERIES:
          _elementType = GROUP_ELEMENT_TYPE.CEMETERY;
          break;

        case GROUP_NODE_ELEMENT.ALL:
          _elementType = GROUP_ELEMENT_TYPE.ALL;
          break;

        default:
          // Kinds with no element type, such as VENUE_ZONES, map to ALL, the same as ALL itself.
          _elementType = GROUP_ELEMENT_TYPE.ALL;
          break;
      }

      return _elementType;
    } // GroupConvert      

    /// <summary>
    /// Builds the empty element table. The key is (ID, TYPE, PARENT_ID), with MASTER_ID in front
    /// when MasterIdAsPK is true, so an id may appear once per type and parent. For example,
    /// terminal 40 under parents 3 and 9 is two rows, but twice under parent 3 is one.
    /// </summary>
    public static DataTable CreateElementTable(Boolean MasterIdAsPK)
    {
      DataTable _dt;

      _dt = new DataTable();
      // Type.GetType with these names gives the plain CLR types. ID and PARENT_ID are 64-bit while
      // TYPE, NODE_TYPE and TERMINAL_ID are 32-bit.
      _dt.Columns.Add(ELEMENTS_COLUMN_MASTER_ID, Type.GetType("System.Int64"));
      _dt.Columns.Add(ELEMENTS_COLUMN_ID, Type.GetType("System.Int64"));
      _dt.Columns.Add(ELEMENTS_COLUMN_TYPE, Type.GetType("System.Int32"));
      _dt.Columns.Add(ELEMENTS_COLUMN_NODE_TYPE, Type.GetType("System.Int32"));
      _dt.Columns.Add(ELEMENTS_COLUMN_NAME, Type.GetType("System.String"));
      _dt.Columns.Add(ELEMENTS_COLUMN_ENABLED, Type.GetType("System.Boolean"));
      _dt.Columns.Add(ELEMENTS_COLUMN_PARENT_ID, Type.GetType("System.Int64"));
      _dt.Columns.Add(ELEMENTS_COLUMN_PARENT_TYPE, Type.GetType("System.Int32"));
      _dt.Columns.Add(ELEMENTS_COLUMN_TERMINAL_ID, Type.GetType("System.Int32"));
      // The setting is read on every call, so tables built at different times can differ in this
      // column.
      if (Misc.IsVenueEnabled())
      {
        _dt.Columns.Add(ELEMENTS_COLUMN_VENUE_ID, Type.GetType("System.Int32"));
      }

      if (MasterIdAsPK)
      {
        _dt.PrimaryKey = new DataColumn[] { 
          _dt.Columns[ELEMENTS_COLUMN_MASTER_ID], 
          _dt.Columns[ELEMENTS_COLUMN_ID], 
          _dt.Columns[ELEMENTS_COLUMN_TYPE], 
          _dt.Columns[ELEMENTS_COLUMN_PARENT_ID] 
        };
      }
      else
      {
        _dt.PrimaryKey = new DataColumn[] { 
          _dt.Columns[ELEMENTS_COLUMN_ID], 
          _dt.Columns[ELEMENTS_COLUMN_TYPE], 
          _dt.Columns[ELEMENTS_COLUMN_PARENT_ID] 
        };
      }

      return _dt;
    }

    /// <summary>
    /// Runs the given query with the parameters of the node type and fills the data table with its elements
    /// </summary>
    /// <param name="QuerySelect"></param>
    /// <param name="ElementId"></param>
    /// <param name="ElementType"></param>
    /// <param name="DtElements"></param>
    /// <returns></returns>
    public static Boolean AddElements(StringBuilder QuerySelect, Int64 ElementId, GROUP_NODE_ELEMENT ElementType, out DataTable DtElements)
    {
      // Starts keyless, as in GetElements, so the query may return rows that repeat a key.
      DtElements = CreateElementTable(false);
      DtElements.PrimaryKey = null;

      try
      {
        // Each call opens and disposes its own DB_TRX, separate from any transaction the caller
        // holds.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(QuerySelect.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {

            // Binds the parameters that the matching GetElements query references. The NODE_TYPE
            // value given is the kind of the next level down; for example, PROVIDER binds
            // @pNodeTypeProvider to PROVIDERS, so each provider row expands into its terminals.
            switch (ElementType)
            {
              case GROUP_NODE_ELEMENT.GROUP:
                _sql_cmd.Parameters.Add("@pNodeTypeGroup", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GROUPS;
                _sql_cmd.Parameters.Add("@pTypeGroup", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.GROUP;
                break;

              case GROUP_NODE_ELEMENT.GROUPS:
                _sql_cmd.Parameters.Add("@pAll", SqlDbType.NVarChar).Value = Resource.String("STR_GROUPS_ALL");
                _sql_cmd.Parameters.Add("@pNoSmoking", SqlDbType.NVarChar).Value = Resource.String("STR_GROUPS_NO_SMOKING");
                _sql_cmd.Parameters.Add("@pSmoking", SqlDbType.NVarChar).Value = Resource.String("STR_GROUPS_SMOKING");
                _sql_cmd.Parameters.Add("@pNodeTypeAll", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.ALL;
                _sql_cmd.Parameters.Add("@pNodeTypeGroup", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GROUPS;
                _sql_cmd.Parameters.Add("@pNodeTypeProvider", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.PROVIDERS;
                _sql_cmd.Parameters.Add("@pNodeTypeWarehouse", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.WAREHOUSES;
                _sql_cmd.Parameters.Add("@pNodeTypeZone", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.ZONES;
                _sql_cmd.Parameters.Add("@pNodeTypeArea", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.AREAS;
                _sql_cmd.Parameters.Add("@pNodeTypeBank", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.BANKS;
                _sql_cmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.TERMINALS;
                // @pElementId is bound only for levels whose query filters or tags rows by the
                // expanded element's id.
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;

              case GROUP_NODE_ELEMENT.PROVIDER:
                _sql_cmd.Parameters.Add("@pNodeTypeProvider", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.PROVIDERS;
                _sql_cmd.Parameters.Add("@pTypeProvider", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.PROV;
                break;

              case GROUP_NODE_ELEMENT.PROVIDERS:
                _sql_cmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.TERMINALS;
                _sql_cmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERM;
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;

              case GROUP_NODE_ELEMENT.ZONE:
                _sql_cmd.Parameters.Add("@pNodeTypeZone", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.ZONES;
                break;

              case GROUP_NODE_ELEMENT.ZONES:
                _sql_cmd.Parameters.Add("@pNodeTypeArea", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.AREAS;
                _sql_cmd.Parameters.Add("@pTypeArea", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.AREA;
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;

              case GROUP_NODE_ELEMENT.AREAS:
                _sql_cmd.Parameters.Add("@pNodeTypeBank", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.BANKS;
                _sql_cmd.Parameters.Add("@pTypeBank", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.BANK;
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;

              case GROUP_NODE_ELEMENT.BANKS:
                _sql_cmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.TERMINALS;
                _sql_cmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERM;
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;

              case GROUP_NODE_ELEMENT.ALL:
                _sql_cmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.TERMINALS;
                _sql_cmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERM;
                break;

              case GROUP_NODE_ELEMENT.WAREHOUSE:
                _sql_cmd.Parameters.Add("@pNodeTypeWarehouse", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.WAREHOUSES;
                _sql_cmd.Parameters.Add("@pTypeWarehouse", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.WARE;
                break;

              case GROUP_NODE_ELEMENT.WAREHOUSES:
                _sql_cmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.TERMINALS;
                _sql_cmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERM;
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;
              case GROUP_NODE_ELEMENT.GAMING_HALL:
                _sql_cmd.Parameters.Add("@pNodeTypeGamingHall", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GAMING_HALLS;
                _sql_cmd.Parameters.Add("@pTypeGamingHall", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.GAMINGHALL;
                break;

              case GROUP_NODE_ELEMENT.GAMING_HALLS:
                _sql_cmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.TERMINALS;
                _sql_cmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERM;
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;

              case GROUP_NODE_ELEMENT.CEMETERY:
                _sql_cmd.Parameters.Add("@pNodeTypeCemetery", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.CEMETERIES;
                _sql_cmd.Parameters.Add("@pTypeCemetery", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.CEMETERY;
                break;

              case GROUP_NODE_ELEMENT.CEMETERIES:
                _sql_cmd.Parameters.Add("@pNodeTypeTerm", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.TERMINALS;
                _sql_cmd.Parameters.Add("@pTypeTerm", SqlDbType.Int).Value = GROUP_ELEMENT_TYPE.TERM;
                _sql_cmd.Parameters.Add("@pElementId", SqlDbType.BigInt).Value = ElementId;
                break;

              default:
                // An unknown kind returns false before any query runs, leaving DtElements empty.
                return false;
            }

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(DtElements);
            }
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        // SQL and connection errors are logged and reported as false; DtElements then holds only
        // rows loaded before the failure.
        Log.Exception(ex);
      }

      return false;
    } // AddElements

    #endregion // Public Methods

    #region Private Methods
    private static void CreateRoot(GROUP_NODE_ELEMENT RootNode, out DataTable Elements)
    {
      DataRow _dr;

      // Builds a small in-memory table for a root node, or for the zone level, without touching
      // the database. A kind with no case below returns the empty table.
      Elements = CreateElementTable(false);

      switch (RootNode)
      {
        case GROUP_NODE_ELEMENT.PROVIDER:
          _dr = Elements.NewRow();
          // Root rows use ID -1, PARENT_ID 0, PARENT_TYPE 0 and TERMINAL_ID 0, and their NODE_TYPE
          // is the root kind itself, so expanding one calls GetElements with that same kind.
          _dr[ELEMENTS_COLUMN_ID] = ID_ROOT_ELEMENT;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.PROV;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.PROVIDER;
          // The provider label comes from the report column name rather than a resource string.
          _dr[ELEMENTS_COLUMN_NAME] = TerminalReport.GetReportColumnName(ReportColumn.Provider);
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          Elements.Rows.Add(_dr);
          break;

        case GROUP_NODE_ELEMENT.ZONE:
          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ROOT_ELEMENT;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.ZONE;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.ZONE;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_GROUPS_ZONE");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          Elements.Rows.Add(_dr);
          break;

        // The zone level is two fixed rows, ids 0 and 1, with NODE_TYPE ZONES. Expanding either
        // one runs the area query with that id as the AR_SMOKING value.
        case GROUP_NODE_ELEMENT.ZONES:
          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ZONE_NO_SMOKING;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.ZONE;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.ZONES;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_GROUPS_NO_SMOKING");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          Elements.Rows.Add(_dr);

          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ZONE_SMOKING;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.ZONE;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.ZONES;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_GROUPS_SMOKING");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          Elements.Rows.Add(_dr);
          break;

        // Expanding this root lists every group as its own GROUPS node.
        case GROUP_NODE_ELEMENT.GROUP:
          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ROOT_ELEMENT;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.GROUP;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.GROUP;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_GROUPS_ROOT");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          Elements.Rows.Add(_dr);
          break;

        case GROUP_NODE_ELEMENT.WAREHOUSE:
          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ROOT_ELEMENT;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.WARE;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.WAREHOUSE;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_WAREHOUSE");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          // VENUE_ID is written for the three venue roots, so these cases need the column that
          // CreateElementTable adds only when venues are enabled; without it the row indexer
          // throws.
          _dr[ELEMENTS_COLUMN_VENUE_ID] = 0;
          Elements.Rows.Add(_dr);
          break;

        case GROUP_NODE_ELEMENT.GAMING_HALL:
          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ROOT_ELEMENT;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.GAMINGHALL;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.GAMING_HALL;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_GAMING_HALL");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          _dr[ELEMENTS_COLUMN_VENUE_ID] = 0;
          Elements.Rows.Add(_dr);
          break;

        case GROUP_NODE_ELEMENT.CEMETERY:
          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ROOT_ELEMENT;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.CEMETERY;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.CEMETERY;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_CEMETERY_WAREHOUSE");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          _dr[ELEMENTS_COLUMN_VENUE_ID] = 0;
          Elements.Rows.Add(_dr);
          break;

        // Expanding this root lists every terminal that passes the shared filters, regardless of
        // provider, zone or group.
        case GROUP_NODE_ELEMENT.ALL:
          _dr = Elements.NewRow();
          _dr[ELEMENTS_COLUMN_ID] = ID_ROOT_ELEMENT;
          _dr[ELEMENTS_COLUMN_TYPE] = GROUP_ELEMENT_TYPE.ALL;
          _dr[ELEMENTS_COLUMN_NODE_TYPE] = GROUP_NODE_ELEMENT.ALL;
          _dr[ELEMENTS_COLUMN_NAME] = Resource.String("STR_GROUPS_ALL");
          _dr[ELEMENTS_COLUMN_ENABLED] = true;
          _dr[ELEMENTS_COLUMN_PARENT_ID] = 0;
          _dr[ELEMENTS_COLUMN_PARENT_TYPE] = 0;
          _dr[ELEMENTS_COLUMN_TERMINAL_ID] = 0;
          Elements.Rows.Add(_dr);
          break;
      }
    }
    #endregion // Private Methods
  }
}
