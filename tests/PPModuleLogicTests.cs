/*
 * Exercises PPModuleLogic's year, month and day jobs against a live database, reaching each job by
 * reflection so one theory covers all three levels. Helpers build requests, create plans and goods
 * rows through the logic itself, and read integer columns out of search results. Plan type and
 * goods rows are written straight through OracleDB, and results are filtered to ids above 900 or
 * to the test's own plan type, so rows left by other tests do not disturb the assertions. The last
 * test drives an OracleDB transaction directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brisalin.IBOSS.PRD.Basics.DataAccess;
using Brisalin.IBOSS.PRD.Service.PPModuleService;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each job of PPModuleLogic against the server that stubs/oracle-server.sh starts. Every test
    /// makes its own rows, with new plan ids and plan types of its own.
    /// </summary>
    public class PPModuleLogicTests
    {
        // Plan{level}{job}, called as a caller would call it, for year, month or day.
        private static T Call<T>(string job, string level, object arg)
        {
            // Joins "Plan", the level and the job into a method name, so "GoodsInsert" at level
            // "Month" calls PlanMonthGoodsInsert; an exception thrown inside the job arrives
            // wrapped in TargetInvocationException, and T must be int for Ver and Copy because the
            // boxed result is unboxed.
            return (T)typeof(PPModuleLogic).GetMethod("Plan" + level + job).Invoke(null, new[] { arg });
        }

        private static DataTable Rows(string job, string level, string column, object value)
        {
            return Call<ServiceResultEntity>(job, level, Request(null, column, value)).Data.Tables[0];
        }

        private static ClientRequestEntity Request(Dictionary<string, object> fields, string column = null, object value = null)
        {
            // Null fields become an empty dictionary, and with no column there are no conditions,
            // which in OracleDB.Where means no where clause.
            return new ClientRequestEntity
            {
                Fields = fields ?? new Dictionary<string, object>(),
                Conditions = column == null ? new Dictionary<string, object>() : new Dictionary<string, object> { { column, value } }
            };
        }

        private static int NewPlan(string level, int planTypeId, int planVer, string name = "P")
        {
            // The sequence follows the level, so "Month" reads SEQ_PP_PLAN_MONTH_PLANID.NEXTVAL,
            // and that value is then written as PLANID.
            int planId = PPModuleLogic.Seq("SEQ_PP_PLAN_" + level.ToUpper() + "_PLANID.NEXTVAL");
            Call<ServiceResultEntity>("Insert", level, Request(new Dictionary<string, object> { { "PLANID", planId }, { "PLANNAME", name }, { "PLANTYPEID", planTypeId }, { "PLANVER", planVer } }));
            return planId;
        }

        private static void NewGoods(string level, int planId, int goodsId, decimal quantity)
        {
            Call<ServiceResultEntity>("GoodsInsert", level, Request(new Dictionary<string, object> { { "PLANID", planId }, { "GOODSID", goodsId }, { "PLANQUANTITY", quantity } }));
        }

        private static int[] Ids(DataTable table, string column)
        {
            // Convert.ToInt32 accepts whichever numeric type the driver gives the column; a DBNull
            // value would throw.
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[column])).ToArray();
        }

        [Fact]
        public void SeqGivesConsecutiveValuesAndRefusesOtherNames()
        {
            int first = PPModuleLogic.Seq("SEQ_PP_PLAN_DAY_PLANID.NEXTVAL");
            // Two reads in a row must differ by exactly one.
            Assert.Equal(first + 1, PPModuleLogic.Seq("SEQ_PP_PLAN_DAY_PLANID.NEXTVAL"));
            Assert.Throws<ArgumentException>(() => PPModuleLogic.Seq("SEQ A"));
        }

        [Fact]
        public void PlanTypesComeInDisplayOrder()
        {
            // Each pair is plan type id and display number; with numbers 3, 1 and 2, display order
            // is 902, 903, 901, unlike both insertion and id order.
            foreach (int[] type in new[] { new[] { 901, 3 }, new[] { 902, 1 }, new[] { 903, 2 } })
            {
                OracleDB.ExecuteNonQuery("insert into TP_PP_PLAN_TYPE (PLANTYPEID, PLANTYPENAME, DISPLAYNO) values (@id, 'T', @no)",
                    new Dictionary<string, object> { { "@id", type[0] }, { "@no", type[1] } });
            }
            // Filtering keeps the relative order of the search result, so only these three ids are
            // compared.
            Assert.Equal(new[] { 902, 903, 901 }, Ids(PPModuleLogic.PlanTypeSearch().Data.Tables[0], "PLANTYPEID").Where(id => id > 900));
        }

        [Fact]
        public void GoodsComeInGoodsIdOrder()
        {
            // Inserted out of order so the expected order can only come from sorting by GOODSID.
            foreach (int goodsId in new[] { 930, 910, 920 })
            {
                OracleDB.ExecuteNonQuery("insert into TP_MST_GOODS (GOODSID, GOODSNAME) values (@id, 'G')", new Dictionary<string, object> { { "@id", goodsId } });
            }
            Assert.Equal(new[] { 910, 920, 930 }, Ids(PPModuleLogic.PlanGoodsSearch().Data.Tables[0], "GOODSID").Where(id => id > 900));
        }

        [Theory]
        [InlineData("Year", 11)]
        [InlineData("Month", 12)]
        [InlineData("Day", 13)]
        public void NextVersionIsCountedPerPlanType(string level, int planTypeId)
        {
            // No plans of this type yet gives version 1.
            Assert.Equal(1, Call<int>("Ver", level, planTypeId));
            NewPlan(level, planTypeId, 1);
            NewPlan(level, planTypeId, 3);
            NewPlan(level, planTypeId + 100, 9);
            // Versions 1 and 3 give 4, one past the highest rather than one past the count, and
            // version 9 of another type is not counted.
            Assert.Equal(4, Call<int>("Ver", level, planTypeId));
        }

        [Theory]
        [InlineData("Year", 21)]
        [InlineData("Month", 22)]
        [InlineData("Day", 23)]
        public void CopyMakesTheNextVersionWithTheGoods(string level, int planTypeId)
        {
            int planId = NewPlan(level, planTypeId, 2, "计划");
            NewGoods(level, planId, 7, 1.5m);
            NewGoods(level, planId, 8, 2.5m);

            // The source has version 2 and is the only plan of its type, so the copy is expected
            // at version 3, with the suffixed name, the same type and both goods with their
            // decimal quantities in order.
            int copyId = Call<int>("Copy", level, planId);

            Assert.NotEqual(planId, copyId);
            DataRow copy = Rows("Search", level, "PLANID", copyId).Rows[0];
            Assert.Equal("计划-副本", copy["PLANNAME"]);
            Assert.Equal(3, Convert.ToInt32(copy["PLANVER"]));
            Assert.Equal(planTypeId, Convert.ToInt32(copy["PLANTYPEID"]));
            DataTable goods = Rows("GoodsSearch", level, "PLANID", copyId);
            Assert.Equal(new[] { 7, 8 }, Ids(goods, "GOODSID"));
            Assert.Equal(new[] { 1.5m, 2.5m }, goods.Rows.Cast<DataRow>().Select(r => (decimal)r["PLANQUANTITY"]));
        }

        [Theory]
        [InlineData("Year", 31)]
        [InlineData("Month", 32)]
        [InlineData("Day", 33)]
        public void PlanSearchesPickByConditionsInPlanIdOrder(string level, int planTypeId)
        {
            // The plan search is expected to show this type's name next to each plan.
            OracleDB.ExecuteNonQuery("insert into TP_PP_PLAN_TYPE (PLANTYPEID, PLANTYPENAME) values (@id, '年度')", new Dictionary<string, object> { { "@id", planTypeId } });
            int[] planIds = { NewPlan(level, planTypeId, 1), NewPlan(level, planTypeId, 2) };
            // A plan of another type that the PLANTYPEID condition must leave out.
            NewPlan(level, planTypeId + 100, 1);

            DataTable plans = Rows("Search", level, "PLANTYPEID", planTypeId);
            Assert.Equal(planIds, Ids(plans, "PLANID"));
            Assert.Equal("年度", plans.Rows[0]["PLANTYPENAME"]);
            DataTable versions = Rows("VerSearch", level, "PLANTYPEID", planTypeId);
            Assert.Equal(planIds, Ids(versions, "PLANID"));
            Assert.Equal(new[] { 1, 2 }, Ids(versions, "PLANVER"));
        }

        [Theory]
        [InlineData("Year", 44)]
        [InlineData("Month", 45)]
        [InlineData("Day", 46)]
        public void GoodsSearchGivesAPlansGoodsInPlanGoodsIdOrder(string level, int goodsId)
        {
            OracleDB.ExecuteNonQuery("insert into TP_MST_GOODS (GOODSID, GOODSNAME) values (@id, '钢材')", new Dictionary<string, object> { { "@id", goodsId } });
            int planId = NewPlan(level, 41, 1);
            NewGoods(level, planId, goodsId, 1m);
            NewGoods(level, planId, 5, 1m);
            // Goods on a second plan, left out by the PLANID condition.
            NewGoods(level, NewPlan(level, 41, 2), 6, 1m);

            DataTable goods = Rows("GoodsSearch", level, "PLANID", planId);
            Assert.Equal(new[] { goodsId, 5 }, Ids(goods, "GOODSID"));
            // PLANGOODSID is expected to rise with insert order, and the search to return it
            // ascending.
            Assert.True(Ids(goods, "PLANGOODSID")[0] < Ids(goods, "PLANGOODSID")[1]);
            Assert.Equal("钢材", goods.Rows[0]["GOODSNAME"]);
        }

        [Theory]
        [InlineData("Year", "")]
        [InlineData("Month", "")]
        [InlineData("Day", "")]
        [InlineData("Year", "Goods")]
        [InlineData("Month", "Goods")]
        [InlineData("Day", "Goods")]
        public void InsertUpdateAndDeleteAreSeenThroughTheSearch(string level, string goods)
        {
            int planId = PPModuleLogic.Seq("SEQ_PP_PLAN_" + level.ToUpper() + "_PLANID.NEXTVAL");
            // An empty goods picks the plan table and "Goods" the goods table; every job gets the
            // same PLANID condition, and the insert also writes PLANID as a field.
            Func<string, Dictionary<string, object>, ServiceResultEntity> job = (name, fields) => Call<ServiceResultEntity>(goods + name, level, Request(fields, "PLANID", planId));

            Assert.Equal(1, job("Insert", new Dictionary<string, object> { { "PLANID", planId }, { "REMARKS", "a" } }).AffectedRows);
            Assert.Equal("a", Rows(goods + "Search", level, "PLANID", planId).Rows[0]["REMARKS"]);
            Assert.Equal(1, job("Update", new Dictionary<string, object> { { "REMARKS", "b" } }).AffectedRows);
            Assert.Equal("b", Rows(goods + "Search", level, "PLANID", planId).Rows[0]["REMARKS"]);
            // Null fields become empty, so the delete is picked by its condition alone.
            Assert.Equal(1, job("Delete", null).AffectedRows);
            Assert.Equal(0, Rows(goods + "Search", level, "PLANID", planId).Rows.Count);
        }

        [Fact]
        public void ColumnNamesThatAreNotIdentifiersAreRefusedBeforeAnySql()
        {
            int planId = PPModuleLogic.Seq("SEQ_PP_PLAN_YEAR_PLANID.NEXTVAL");
            // A field name carrying SQL must be refused, and the search that follows proves no row
            // was written.
            Assert.Throws<ArgumentException>(() => PPModuleLogic.PlanYearInsert(Request(new Dictionary<string, object> { { "PLANID", planId }, { "REMARKS) values (1); --", "x" } })));
            Assert.Equal(0, PPModuleLogic.PlanYearSearch(Request(null, "PLANID", planId)).Data.Tables[0].Rows.Count);

            PPModuleLogic.PlanYearInsert(Request(new Dictionary<string, object> { { "PLANID", planId } }));
            // A condition name holding an expression must be refused; the row found afterwards
            // shows the delete never ran.
            Assert.Throws<ArgumentException>(() => PPModuleLogic.PlanYearDelete(Request(null, "PLANID = PLANID or 1", 1)));
            Assert.Equal(1, PPModuleLogic.PlanYearSearch(Request(null, "PLANID", planId)).Data.Tables[0].Rows.Count);
        }

        [Fact]
        public void AFailedStepOfACopyUndoesTheEarlierOnes()
        {
            int planId = PPModuleLogic.Seq("SEQ_PP_PLAN_YEAR_PLANID.NEXTVAL");
            Dictionary<string, object> id = new Dictionary<string, object> { { "@id", planId } };
            // Both inserts share one transaction; the second repeats the same PLANID and is
            // expected to throw.
            IDBTransaction conn = OracleDB.GetConn();
            OracleDB.ExecuteNonQuery("insert into TP_PP_PLAN_YEAR (PLANID) values (@id)", id, conn);
            // OracleDB.ExecuteNonQuery rolls the transaction back on failure before rethrowing, so
            // the first insert is undone and the connection closed instead of committed.
            Assert.ThrowsAny<Exception>(() => OracleDB.ExecuteNonQuery("insert into TP_PP_PLAN_YEAR (PLANID) values (@id)", id, conn, true));
            // Left open, the first insert would hold its row and this insert would wait on it.
            Assert.Equal(1, PPModuleLogic.PlanYearInsert(Request(new Dictionary<string, object> { { "PLANID", planId } })).AffectedRows);
        }
    }
}
