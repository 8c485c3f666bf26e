/*
 * Exposes links between patients and patient categories over OData, joining each link row to its
 * category so that the category's numeric ID is returned.
 */
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using Common.Utils.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class PatientCategoryLinksController : BaseODataController
    {
        public IQueryable<PatientCategoryLinksModel> GetPatientCategoryLinks()
        {
            AuthenticateUser(ApiResource.PatientCategoriesLink, HttpMethodType.GET);

            // This is an inner join on IDENTIFIER, so link rows whose identifier matches no
            // category are left out.
            return db.PATIENT_CATEGORIES_LINK.Join(db.PATIENT_CATEGORIES,
                p => p.IDENTIFIER, 
                pc => pc.IDENTIFIER, 
                (p, pc) => new PatientCategoryLinksModel
                {
                    ID = p.ID,
                    DATE_ADDED = p.DATE_ADDED,
                    DATE_EDITED = p.DATE_EDITED,
                    PATIENT_ID = p.PATIENT_ID ?? 0,
                    PATIENT_CATEGORY_ID = pc.ID,
                    USER_ADDED = p.USER_ADDED,
                    USER_EDITED = p.USER_EDITED
                });
        }

        /// <summary>
        /// The key is a patient ID, not a link ID: this returns every link for that patient, which
        /// may be none.
        /// </summary>
        public IQueryable<PatientCategoryLinksModel> Get([FromODataUriAttribute] long key)
        {
            return GetPatientCategoryLinks().Where(pcl => pcl.PATIENT_ID.Equals(key));
        }
    }
}
