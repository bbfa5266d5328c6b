using System.Data;

namespace Brisalin.IBOSS.PRD.WCF.DataModels
{
    /// <summary>
    /// What the data access returns: the rows that a search found, or the number of rows that an
    /// insert, update or delete changed.
    /// </summary>
    public class ServiceResultEntity
    {
        public DataSet Data { get; set; }

        public int AffectedRows { get; set; }
    }
}
