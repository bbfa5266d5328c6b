/*
 * Creates a yearly plan with a fresh sequence id and the next version for plan type 1, adds two
 * goods rows to it, copies the plan through PPModuleLogic, then searches the copy by its new id
 * and prints its plan row and goods rows. Each search result is read from the first table of the
 * returned DataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.IBOSS.PRD.Service.PPModuleService;
using Brisalin.IBOSS.PRD.WCF.DataModels;

namespace Example
{
    /// <summary>
    /// Does what the service layer does to plan a year and copy the plan, then prints the copy.
    /// Run it under stubs/oracle-server.sh, which sets IBOSS_DB.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The sequence name is an argument to Seq; the tests expect a name with a space in it
            // to be refused.
            int planId = PPModuleLogic.Seq("SEQ_PP_PLAN_YEAR_PLANID.NEXTVAL");
            int planVer = PPModuleLogic.PlanYearVer(1);
            PPModuleLogic.PlanYearInsert(new ClientRequestEntity
            {
                Fields = new Dictionary<string, object> { { "PLANID", planId }, { "YEARNO", 2027 }, { "PLANNAME", "2027年生产计划" }, { "PLANTYPEID", 1 }, { "PLANVER", planVer } }
            });
            // Each goods row gets ten times its id as quantity, so 101 gets 1010 and 102 gets
            // 1020.
            foreach (int goodsId in new[] { 101, 102 })
            {
                PPModuleLogic.PlanYearGoodsInsert(new ClientRequestEntity
                {
                    Fields = new Dictionary<string, object> { { "PLANID", planId }, { "YEARNO", 2027 }, { "GOODSID", goodsId }, { "PLANQUANTITY", goodsId * 10 } }
                });
            }
            // The returned id is the only handle on the copied rows.
            int copyId = PPModuleLogic.PlanYearCopy(planId);

            // One request serves both searches; only its PLANID condition is used.
            ClientRequestEntity copy = new ClientRequestEntity { Conditions = new Dictionary<string, object> { { "PLANID", copyId } } };
            Print("Plan", PPModuleLogic.PlanYearSearch(copy).Data.Tables[0], "PLANID", "PLANNAME", "PLANTYPEID", "PLANVER");
            Print("Goods", PPModuleLogic.PlanYearGoodsSearch(copy).Data.Tables[0], "PLANGOODSID", "PLANID", "GOODSID", "PLANQUANTITY");
        }

        private static void Print(string title, DataTable table, params string[] columns)
        {
            Console.WriteLine(title + ": " + string.Join(", ", columns));
            foreach (DataRow row in table.Rows)
            {
                // A column missing from the table makes row[c] throw, and a DBNull value prints as
                // empty text.
                Console.WriteLine("  " + string.Join(", ", Array.ConvertAll(columns, c => row[c])));
            }
        }
    }
}
