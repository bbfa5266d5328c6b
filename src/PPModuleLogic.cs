/*
 * Static service methods for year, month and day plans and their goods rows, each backed by an
 * Oracle table. Searches read from VP_ views with a fixed sort order, and writes go to the
 * matching TP_ tables, all through OracleDB helpers that take a table name, an operation keyword
 * and the client request. The version helpers work out the next PLANVER for a plan type. The copy
 * methods clone a plan header and all of its goods rows under a new sequence id on one connection.
 * They read the new id, the plan type and the next version before the inserts, because those
 * values are spliced into the insert SQL.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.WCF.DataModels;

namespace Brisalin.IBOSS.PRD.Service.PPModuleService
{
    /// <summary>
    /// Holds no state; every member is static and builds its result from one or more OracleDB
    /// calls.
    /// </summary>
    public class PPModuleLogic
    {
        /// <summary>
        /// 获取返回序列值
        /// </summary>
        /// <param name="seqName">序列名</param>
        public static int Seq(string seqName)
        {
            // seqName is concatenated straight into SQL, so only dot-separated identifiers are
            // accepted, each starting with a letter and then letters, digits, _, $ or #. For
            // example "SEQ_A.NEXTVAL" passes, but "SEQ_A from dual" fails on the space. A null
            // name becomes "" and fails because at least one letter is required.
            if (!Regex.IsMatch(seqName ?? "", @"^[A-Za-z][A-Za-z0-9_$#]*(\.[A-Za-z][A-Za-z0-9_$#]*)*$"))
            {
                throw new ArgumentException("Invalid sequence name.", "seqName");
            }
            // Selecting from dual yields one scalar. Convert.ToInt32 throws OverflowException if
            // the value is outside the Int32 range.
            return Convert.ToInt32(OracleDB.ExecuteScalar("select " + seqName + " from dual"));
        }


        #region PlanTypeSearch
        public static ServiceResultEntity PlanTypeSearch(ClientRequestEntity cre = null)
        {
            // The default null request is passed through unchanged, and rows come back ordered by
            // displayno ascending.
            return OracleDB.ExecuteDataSetSRE("TP_PP_PLAN_TYPE", "search", cre, "displayno asc");
        }
        #endregion

        #region PlanGoodsSearch
        public static ServiceResultEntity PlanGoodsSearch(ClientRequestEntity cre = null)
        {
            // Same search path as PlanTypeSearch, but over the goods master table and ordered by
            // goodsid.
            return OracleDB.ExecuteDataSetSRE("TP_MST_GOODS", "search", cre, "goodsid asc");
        }
        #endregion

        #region 年计划服务

        #region 年计划服务函数

        #region PlanYearVer
        public static int PlanYearVer(int planTypeId)
        {
            // max(PLANVER) is null when the type has no rows, null+1 stays null, and nvl turns it
            // into 1. With existing versions 1, 2 and 3 the result is 4. The number is only read
            // here, not reserved.
            return Convert.ToInt32(OracleDB.ExecuteScalar("select nvl(max(PLANVER)+1,1) from TP_PP_PLAN_YEAR where PLANTYPEID = " + planTypeId));
        }
        #endregion

        #region PlanYearCopy
        public static int PlanYearCopy(int planId)
        {
            string sql = "";
            // One connection carries the three lookups and both inserts, so every statement in the
            // copy goes through the same conn.
            IDBTransaction conn = OracleDB.GetConn();
            //获取返回ID
            int newPlanId = Convert.ToInt32(conn.GetSqlResultToObj("select SEQ_PP_PLAN_YEAR_PLANID.NEXTVAL from dual"));
            // The plan type of the source plan is needed because versions are numbered per type,
            // not per plan.
            int planTypeId = Convert.ToInt32(conn.GetSqlResultToObj("select PLANTYPEID from TP_PP_PLAN_YEAR where PLANID = " + planId));
            // Same formula as PlanYearVer, but run on conn. A source of type 7 whose type already
            // has versions 1 and 2 yields a copy with PLANVER 3.
            int nextPlanVer = Convert.ToInt32(conn.GetSqlResultToObj("select nvl(max(PLANVER)+1,1) from TP_PP_PLAN_YEAR where PLANTYPEID = " + planTypeId));

            // The header is copied column for column except PLANID and PLANVER, which take the
            // values computed above. PLANNAME gets '-副本' appended with Oracle's || operator. Audit
            // columns such as CREATETIME and CREATEUSERID keep the source row's values.
            sql = @"insert into TP_PP_PLAN_YEAR (PLANID,      YEARNO, PLANNAME,          PLANTYPEID, PLANVER,   STARTMONTH, ENDMONTH, STARTDATE, ENDDATE, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM)
                                              select " + newPlanId + @", YEARNO, PLANNAME||'-副本', PLANTYPEID, " + nextPlanVer + @", STARTMONTH, ENDMONTH, STARTDATE, ENDDATE, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM 
                                              from TP_PP_PLAN_YEAR 
                                              where PLANID = " + planId;
            // The header goes in before the goods rows, and this call passes no trailing flag.
            OracleDB.ExecuteNonQuery(sql, null, conn);
            // Every goods row of the source plan is re-inserted under newPlanId. A plan with no
            // goods inserts zero rows without error.
            sql = @"insert into TP_PP_PLAN_YEAR_GOODS (PLANID,   YEARNO, STARTDATE, ENDDATE, GOODSID, PLANQUANTITY, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM)
                                                    select " + newPlanId + @", YEARNO, STARTDATE, ENDDATE, GOODSID, PLANQUANTITY, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM
                                                    from TP_PP_PLAN_YEAR_GOODS
                                                    where planid = " + planId + " ";
            // This last statement of the copy passes an extra true argument that the header insert
            // does not.
            OracleDB.ExecuteNonQuery(sql, null, conn, true);
   
            // The caller gets the id of the new copy, not the source id.
            return newPlanId;
        }
        #endregion
        #endregion

        #region 年计划

        #region PlanYearSearch
        public static ServiceResultEntity PlanYearSearch(ClientRequestEntity cre = null)
        {
            // Plan lists read from a view rather than the TP_PP_PLAN_YEAR table that the writes
            // below target.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_YEAR", "search", cre, "planid asc");
        }
        #endregion

        #region PlanYearVerSearch
        public static ServiceResultEntity PlanYearVerSearch(ClientRequestEntity cre = null)
        {
            // Version listing uses its own view, sorted by planid like the plain search.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_YEAR_VER", "search", cre, "planid asc");
        }
        #endregion

        #region PlanYearInsert
        public static ServiceResultEntity PlanYearInsert(ClientRequestEntity cre = null)
        {
            // The "insert" keyword and the request go to ExecuteNonQuerySRE, which builds the
            // statement for TP_PP_PLAN_YEAR.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_YEAR", "insert", cre);
        }
        #endregion

        #region PlanYearUpdate
        public static ServiceResultEntity PlanYearUpdate(ClientRequestEntity cre = null)
        {
            // Same path as insert, with the "update" keyword.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_YEAR", "update", cre);
        }
        #endregion

        #region PlanYearDelete
        public static ServiceResultEntity PlanYearDelete(ClientRequestEntity cre = null)
        {
            // Same path, with the "delete" keyword. Goods rows are handled by their own methods
            // below.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_YEAR", "delete", cre);
        }
        #endregion

        #endregion

        #region 年计划标的物

        #region PlanYearGoodsSearch
        public static ServiceResultEntity PlanYearGoodsSearch(ClientRequestEntity cre = null)
        {
            // Goods rows are ordered by plangoodsid instead of planid.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_YEAR_GOODS", "search", cre, "plangoodsid asc");
        }
        #endregion

        #region PlanYearGoodsInsert
        public static ServiceResultEntity PlanYearGoodsInsert(ClientRequestEntity cre = null)
        {
            // Writes go to the goods table, while PlanYearGoodsSearch reads the goods view.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_YEAR_GOODS", "insert", cre);
        }
        #endregion

        #region PlanYearGoodsUpdate
        public static ServiceResultEntity PlanYearGoodsUpdate(ClientRequestEntity cre = null)
        {
            // Update of year goods rows through the shared non-query helper.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_YEAR_GOODS", "update", cre);
        }
        #endregion

        #region PlanYearGoodsDelete
        public static ServiceResultEntity PlanYearGoodsDelete(ClientRequestEntity cre = null)
        {
            // Delete of year goods rows through the shared non-query helper.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_YEAR_GOODS", "delete", cre);
        }
        #endregion

        #endregion
        #endregion

        #region 月计划服务

        #region 月计划服务函数

        #region PlanMonthVer
        public static int PlanMonthVer(int planTypeId)
        {
            // Counts versions in TP_PP_PLAN_MONTH per plan type. The nvl fallback gives 1 for a
            // type with no month plans.
            return Convert.ToInt32(OracleDB.ExecuteScalar("select nvl(max(PLANVER)+1,1) from TP_PP_PLAN_MONTH where PLANTYPEID = " + planTypeId));
        }
        #endregion

        #region PlanMonthCopy
        public static int PlanMonthCopy(int planId)
        {
            string sql = "";
            // Follows the same order as PlanYearCopy: sequence, plan type, version, header, then
            // goods, all on this one connection.
            IDBTransaction conn = OracleDB.GetConn();
            //获取返回ID
            int newPlanId = Convert.ToInt32(conn.GetSqlResultToObj("select SEQ_PP_PLAN_MONTH_PLANID.NEXTVAL from dual"));
            int planTypeId = Convert.ToInt32(conn.GetSqlResultToObj("select PLANTYPEID from TP_PP_PLAN_MONTH where PLANID = " + planId));
            // Versions are counted only among month plans of the same type.
            int nextPlanVer = Convert.ToInt32(conn.GetSqlResultToObj("select nvl(max(PLANVER)+1,1) from TP_PP_PLAN_MONTH where PLANTYPEID = " + planTypeId));

            // Like the year copy, but it carries MONTHNO and has no STARTMONTH or ENDMONTH
            // columns.
            sql = @"insert into TP_PP_PLAN_MONTH (PLANID,     YEARNO, MONTHNO, PLANNAME,          PLANTYPEID, PLANVER,   STARTDATE, ENDDATE, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM)
                                              select " + newPlanId + @", YEARNO, MONTHNO, PLANNAME||'-副本', PLANTYPEID, " + nextPlanVer + @", STARTDATE, ENDDATE, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM 
                                              from TP_PP_PLAN_MONTH 
                                              where PLANID = " + planId;
            // The header insert comes first and passes no trailing flag.
            OracleDB.ExecuteNonQuery(sql, null, conn);
            // Goods rows also carry YEARNO and MONTHNO through unchanged.
            sql = @"insert into TP_PP_PLAN_MONTH_GOODS (PLANID,   YEARNO, MONTHNO, STARTDATE, ENDDATE, GOODSID, PLANQUANTITY, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM)
                                                  select " + newPlanId + @", YEARNO, MONTHNO, STARTDATE, ENDDATE, GOODSID, PLANQUANTITY, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM
                                                  from TP_PP_PLAN_MONTH_GOODS
                                                  where planid = " + planId + " ";
            // The final statement passes true, as in the year copy.
            OracleDB.ExecuteNonQuery(sql, null, conn, true);
   
            // The caller gets the new month plan id.
            return newPlanId;
        }
        #endregion

        #endregion

        #region 月计划

        #region PlanMonthSearch
        public static ServiceResultEntity PlanMonthSearch(ClientRequestEntity cre = null)
        {
            // Month plans are read from the view and ordered by planid.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_MONTH", "search", cre, "planid asc");
        }
        #endregion

        #region PlanMonthVerSearch
        public static ServiceResultEntity PlanMonthVerSearch(ClientRequestEntity cre = null)
        {
            // Month version listing from its own view.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_MONTH_VER", "search", cre, "planid asc");
        }
        #endregion

        #region PlanMonthInsert
        public static ServiceResultEntity PlanMonthInsert(ClientRequestEntity cre = null)
        {
            // Month plan writes all target TP_PP_PLAN_MONTH with the keyword naming the operation.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_MONTH", "insert", cre);
        }
        #endregion

        #region PlanMonthUpdate
        public static ServiceResultEntity PlanMonthUpdate(ClientRequestEntity cre = null)
        {
            // Update of month plans through the shared non-query helper.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_MONTH", "update", cre);
        }
        #endregion

        #region PlanMonthDelete
        public static ServiceResultEntity PlanMonthDelete(ClientRequestEntity cre = null)
        {
            // Delete of month plans through the shared non-query helper.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_MONTH", "delete", cre);
        }
        #endregion

        #endregion

        #region 月计划标的物

        #region PlanMonthGoodsSearch
        public static ServiceResultEntity PlanMonthGoodsSearch(ClientRequestEntity cre = null)
        {
            // Month goods are sorted by plangoodsid.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_MONTH_GOODS", "search", cre, "plangoodsid asc");
        }
        #endregion

        #region PlanMonthGoodsInsert
        public static ServiceResultEntity PlanMonthGoodsInsert(ClientRequestEntity cre = null)
        {
            // Month goods writes go to the goods table.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_MONTH_GOODS", "insert", cre);
        }
        #endregion

        #region PlanMonthGoodsUpdate
        public static ServiceResultEntity PlanMonthGoodsUpdate(ClientRequestEntity cre = null)
        {
            // Update of month goods rows.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_MONTH_GOODS", "update", cre);
        }
        #endregion

        #region PlanMonthGoodsDelete
        public static ServiceResultEntity PlanMonthGoodsDelete(ClientRequestEntity cre = null)
        {
            // Delete of month goods rows.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_MONTH_GOODS", "delete", cre);
        }
        #endregion

        #endregion

        #endregion

        #region 日计划服务

        #region 日计划服务函数

        #region PlanDayVer
        public static int PlanDayVer(int planTypeId)
        {
            // Next day plan version for a type, or 1 when the type has no day plans.
            return Convert.ToInt32(OracleDB.ExecuteScalar("select nvl(max(PLANVER)+1,1) from TP_PP_PLAN_DAY where PLANTYPEID = " + planTypeId));
        }
        #endregion

        #region PlanDayCopy
        public static int PlanDayCopy(int planId)
        {
            string sql = "";
            // Same single-connection sequence of steps as the year and month copies.
            IDBTransaction conn = OracleDB.GetConn();
            //获取返回ID
            int newPlanId = Convert.ToInt32(conn.GetSqlResultToObj("select SEQ_PP_PLAN_DAY_PLANID.NEXTVAL from dual"));
            int planTypeId = Convert.ToInt32(conn.GetSqlResultToObj("select PLANTYPEID from TP_PP_PLAN_DAY where PLANID = " + planId));
            // Versions are counted only within TP_PP_PLAN_DAY for the source plan's type.
            int nextPlanVer = Convert.ToInt32(conn.GetSqlResultToObj("select nvl(max(PLANVER)+1,1) from TP_PP_PLAN_DAY where PLANTYPEID = " + planTypeId));

            // Copies YEARNO, MONTHNO and DAYNO unchanged, and appends '-副本' to PLANNAME.
            sql = @"insert into TP_PP_PLAN_DAY (PLANID,      YEARNO, MONTHNO, DAYNO, PLANNAME,          PLANTYPEID, PLANVER,   STARTDATE, ENDDATE, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM)
                                             select " + newPlanId + @", YEARNO, MONTHNO, DAYNO, PLANNAME||'-副本', PLANTYPEID, " + nextPlanVer + @", STARTDATE, ENDDATE, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM 
                                             from TP_PP_PLAN_DAY 
                                             where PLANID = " + planId;
            // The header goes in before its goods rows.
            OracleDB.ExecuteNonQuery(sql, null, conn);
            // All goods rows of the source day plan are duplicated under newPlanId.
            sql = @"insert into TP_PP_PLAN_DAY_GOODS (PLANID,   YEARNO, MONTHNO, DAYNO, STARTDATE, ENDDATE, GOODSID, PLANQUANTITY, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM)
                                                select " + newPlanId + @", YEARNO, MONTHNO, DAYNO, STARTDATE, ENDDATE, GOODSID, PLANQUANTITY, REMARKS, ACCOUNTID, CREATETIME, CREATEUSERID, UPDATETIME, UPDATEUSERID, OPTIMESTAMP, SESSIONPROGRAM
                                                from TP_PP_PLAN_DAY_GOODS
                                                where planid = " + planId + " ";
            // The final insert passes true, matching the other two copy methods.
            OracleDB.ExecuteNonQuery(sql, null, conn, true);
   
            // Returns the id of the new day plan.
            return newPlanId;
        }
        #endregion

        #endregion

        #region 日计划

        #region PlanDaySearch
        public static ServiceResultEntity PlanDaySearch(ClientRequestEntity cre = null)
        {
            // Day plans are read from the view and ordered by planid.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_DAY", "search", cre, "planid asc");
        }
        #endregion

        #region PlanDayVerSearch
        public static ServiceResultEntity PlanDayVerSearch(ClientRequestEntity cre = null)
        {
            // Day version listing from its own view.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_DAY_VER", "search", cre, "planid asc");
        }
        #endregion

        #region PlanDayInsert
        public static ServiceResultEntity PlanDayInsert(ClientRequestEntity cre = null)
        {
            // Day plan writes go to TP_PP_PLAN_DAY.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_DAY", "insert", cre);
        }
        #endregion

        #region PlanDayUpdate
        public static ServiceResultEntity PlanDayUpdate(ClientRequestEntity cre = null)
        {
            // Update of day plans through the shared non-query helper.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_DAY", "update", cre);
        }
        #endregion

        #region PlanDayDelete
        public static ServiceResultEntity PlanDayDelete(ClientRequestEntity cre = null)
        {
            // Delete of day plans through the shared non-query helper.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_DAY", "delete", cre);
        }
        #endregion

        #endregion

        #region 日计划标的物

        #region PlanDayGoodsSearch
        public static ServiceResultEntity PlanDayGoodsSearch(ClientRequestEntity cre = null)
        {
            // Day goods are ordered by plangoodsid.
            return OracleDB.ExecuteDataSetSRE("VP_PP_PLAN_DAY_GOODS", "search", cre, "plangoodsid asc");
        }
        #endregion

        #region PlanDayGoodsInsert
        public static ServiceResultEntity PlanDayGoodsInsert(ClientRequestEntity cre = null)
        {
            // Day goods writes go to the goods table.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_DAY_GOODS", "insert", cre);
        }
        #endregion

        #region PlanDayGoodsUpdate
        public static ServiceResultEntity PlanDayGoodsUpdate(ClientRequestEntity cre = null)
        {
            // Update of day goods rows.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_DAY_GOODS", "update", cre);
        }
        #endregion

        #region PlanDayGoodsDelete
        public static ServiceResultEntity PlanDayGoodsDelete(ClientRequestEntity cre = null)
        {
            // Delete of day goods rows. The request is passed through as given, including the
            // default null.
            return OracleDB.ExecuteNonQuerySRE("TP_PP_PLAN_DAY_GOODS", "delete", cre);
        }
        #endregion

        #endregion

        #endregion
    }

 
}
