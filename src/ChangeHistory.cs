/*
 * Plain data holders. PropertyChange carries one changed column from GetPropertyChanges, and
 * TransactionDescription pairs a description with a quantity on hand and a branch identifier.
 */
using System.Data.Entity.Core.Objects;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Web.Http;
using Common.ErrorHandling;
using Common.Utils;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class PropertyChange
    {
        public string ItemName { get; set; }
        public string OriginalValue { get; set; }
        public string CurrentValue { get; set; }
        public string BranchIdentifier { get; set; } 

        public string Info { get; set; }

        /// <summary>
        /// The new quantity on hand, filled only for changes to the QOH column.
        /// </summary>
        public long? QOH { get; set; }
    }

    public class TransactionDescription
    {
        public string Description { get; set; }

        public long? QOH { get; set; }

        public string BranchIdentifier { get; set; } = null;
    } 


}
