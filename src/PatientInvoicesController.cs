/*
 * Get filters the invoice query by invoice ID and wraps it in a SingleResult, which marks the
 * result as at most one entity.
 */
using Microsoft.AspNet.OData;
using Common.Utils.Http;
using System.Data.Entity;
using System.Linq;
using SolneLia.Models;
using System.Web.Http;
using SolneLia.Utils;
using System.Net.Http.Headers;
using System;

namespace SolneLia.Controllers
{
    public partial class PatientInvoicesController : BaseODataController
    {
        public SingleResult<PatientInvoicesModel> Get([FromODataUri] long key)
        {
            return SingleResult.Create(GetPatientInvoices().Where(pi => pi.ID.Equals(key)));
        }
    }
}
