/*
 * Serves a single patient receipt by its OData key.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Linq;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public partial class PatientReceiptsController : BaseODataController
    {
        public SingleResult<PatientReceiptsModel> Get([FromODataUri] long key)
        {
            // The receipt query is filtered by ID, and a query holding no match or one match is
            // returned.
            return SingleResult.Create(GetPatientReceipts().Where(e => e.ID.Equals(key)));
        }
    }
}
