/*
 * Gives read-only access to patient interests as a query projected from PATIENT_INTERESTS that is
 * not run until it is enumerated.
 */
using Microsoft.AspNet.OData;
using Common.Utils.Http;
using System.Data.Entity;
using System.Linq;
using SolneLia.Models;
using System.Web.Http;
using SolneLia.Utils;
using System;

namespace SolneLia.Controllers
{
    public class PatientInterestsController : BaseODataController
    {
        public IQueryable<PatientInterestsModel> GetPatientInterests()
        {
            AuthenticateUser(ApiResource.PatientInterests, HttpMethodType.GET);
            return db.PATIENT_INTERESTS.Select(p => new PatientInterestsModel
            {
                ID = p.ID,
                DATE_ADDED = p.DATE_ADDED,
                DATE_EDITED = p.DATE_EDITED,
                INTEREST_NAME = p.INTEREST_NAME,
                PATIENT_ID = p.PATIENT_ID,
                USER_ADDED = p.USER_ADDED,
                USER_EDITED = p.USER_EDITED,
            });
        }

        /// <summary>
        /// Filters by patient, not by interest ID, and authenticates through GetPatientInterests;
        /// rows with a null PATIENT_ID count as 0, so key 0 also returns them.
        /// </summary>
        public IQueryable<PatientInterestsModel> Get([FromODataUri] long key)
        {
            return GetPatientInterests().Where(pi => (pi.PATIENT_ID ?? 0).Equals(key));
        }
    }
}
