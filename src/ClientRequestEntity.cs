using System.Collections.Generic;

namespace Brisalin.IBOSS.PRD.WCF.DataModels
{
    /// <summary>
    /// What a caller sends: the fields that an insert writes or an update sets, and the conditions
    /// (column equals value, all of them) that pick the rows a search, update or delete touches.
    /// </summary>
    public class ClientRequestEntity
    {
        public Dictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();

        public Dictionary<string, object> Conditions { get; set; } = new Dictionary<string, object>();
    }
}
