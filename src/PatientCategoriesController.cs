/*
 * Exposes patient categories read-only over OData as models holding ID, identifier and name, with
 * single-key lookup built on the same query.
 */
using System.Linq;
using System.Web.Http;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class PatientCategoriesController : BaseODataController
    {
        public IQueryable<PatientCategoriesModel> GetPatientCategories()
        {
            AuthenticateUser(ApiResource.PatientCategories, HttpMethodType.GET);

            // Returned as an unexecuted query, so any further filtering is composed before the
            // database is hit.
            return db.PATIENT_CATEGORIES.Select(pc => new PatientCategoriesModel
            {
                ID = pc.ID,
                IDENTIFIER = pc.IDENTIFIER, 
                NAME = pc.NAME

            });
        }

        public SingleResult<PatientCategoriesModel> Get([FromODataUriAttribute] long key)
        {
            // Reuses the list query so the same authentication runs; the result is empty when no
            // category has that ID.
            return SingleResult.Create(GetPatientCategories().Where(pc => pc.ID.Equals(key)));
        }
    }
}
