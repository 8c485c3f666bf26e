/*
 * Creates a link between a patient and a named interest, through POST only. Post authenticates,
 * validates, copies the model onto a new PATIENT_INTERESTS row and saves through the base class. A
 * failed check throws a Bad Request carrying the code and message held in error.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using System.Data.Entity;
using System.Linq;
using SolneLia.Utils;
using System;
using System.Threading.Tasks;
using System.Net;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public class PatientInterestController : BaseODataController
    {
        public async Task<IHttpActionResult> Post(PatientInterestModel model)
        {
            AuthenticateUser(ApiResource.PatientInterests, HttpMethodType.POST);

            if (!ModelIsValid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            PATIENT_INTERESTS patientInterest = new PATIENT_INTERESTS();
            Transfer(model, patientInterest);
            
            db.PATIENT_INTERESTS.Add(patientInterest);

            return await SaveChangesAsync(0, patientInterest, HttpMethodType.POST).ConfigureAwait(false);
        }

        private bool ModelIsValid(PatientInterestModel model)
        {
            // Checks run in order and the first failing one ends validation, so PATIENT_ID.Value
            // is read only after the missing check for PATIENT_ID has passed. The interest must
            // exist in INTERESTS by NAME, and the duplicate check treats a stored null PATIENT_ID
            // as 0.
            if (RequestIsInvalid(model)) return false;
            else if (ValueIsMissing("PATIENT_ID", model.PATIENT_ID?.ToString())) return false;
            else if (ValueIsNotFound("PATIENT_ID", db.PATIENTs.Any(p => p.ID.Equals(model.PATIENT_ID.Value)))) return false;
            else if (ValueIsMissing("INTEREST_NAME", model.INTEREST_NAME)) return false;
            else if (ValueIsNotFound("INTEREST_NAME", db.INTERESTS.Any(p => p.NAME.Equals(model.INTEREST_NAME)))) return false;
            else if (ValueExists("Patient INTEREST_NAME", db.PATIENT_INTERESTS.Any(u => (u.PATIENT_ID ?? 0).Equals(model.PATIENT_ID.Value) && u.INTEREST_NAME.Equals(model.INTEREST_NAME)))) return false;
            else return true;
        }

        private void Transfer(PatientInterestModel patientInterestModel, PATIENT_INTERESTS patientInterest)
        {
            // New rows get the added stamps and empty edited fields, and the interest is stored by
            // its name rather than an ID.
            patientInterest.DATE_ADDED = GetLanlazoAddEditDate();
            patientInterest.USER_ADDED = Username;
            patientInterest.USER_EDITED = null;
            patientInterest.DATE_EDITED = null;

            patientInterest.PATIENT_ID = patientInterestModel.PATIENT_ID;
            patientInterest.INTEREST_NAME = patientInterestModel.INTEREST_NAME;
        }

        internal override bool ResourceExists(long key)
        {
            return db.PATIENT_INTERESTS.Any(e => e.ID == key);
        }

        internal override long GetRecordId(object record)
        {
            return ((PATIENT_INTERESTS)record).ID;
        }
    }
}
