/*
 * Creates patient notes, through POST only. Post authenticates, then validates the patient, the
 * branch and the optional note date. It copies the model onto a new PATIENT_NOTE row and saves
 * through the base class, and a failed check throws a Bad Request carrying the code and message
 * held in error.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class PatientNoteController : BaseODataController
    {
        public async Task<IHttpActionResult> Post(PatientNoteModel model)
        {
            AuthenticateUser(ApiResource.PatientNotes, HttpMethodType.POST);

            if (!ModelIsValid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            PATIENT_NOTE patientNote = new PATIENT_NOTE();
            Transfer(model, patientNote);

            db.PATIENT_NOTE.Add(patientNote);

            return await SaveChangesAsync(0, patientNote, HttpMethodType.POST).ConfigureAwait(false);
        }

        private bool ModelIsValid(PatientNoteModel model)
        {
            // Checks run in order and the first failure ends validation. The branch is matched by
            // IDENTIFIER, and NOTE_DATE is checked only when sent, with its date cut to midnight
            // before it is compared with the current time.
            if (RequestIsInvalid(model)) return false;
            else if (ValueIsMissing("PATIENT_ID", model.PATIENT_ID.ToString())) return false;
            else if (ValueIsNotFound("PATIENT_ID", db.PATIENTs.Any(p => p.ID.Equals(model.PATIENT_ID)))) return false;
            else if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER)) return false;
            else if (ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(p => p.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)))) return false;
            else if (model.NOTE_DATE.HasValue && ValueIsNotAllowed("NOTE_DATE", new DateTime(model.NOTE_DATE.Value.Year, model.NOTE_DATE.Value.Month, model.NOTE_DATE.Value.Day) < DateTime.Now)) return false;

            else return true;
        }

        private void Transfer(PatientNoteModel model, PATIENT_NOTE patientNote)
        {
            // A missing NOTE_DATE defaults to today, and the Edm.Date is then turned into a
            // DateTime at midnight, so a note sent without a date gets today at 00:00.
            var date = model.NOTE_DATE ?? new Microsoft.OData.Edm.Date(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

            patientNote.DATE_ADDED = GetLanlazoAddEditDate();

            patientNote.USER_ADDED = Username;
            patientNote.USER_EDITED = null;
            patientNote.DATE_EDITED = null;

            // The model's PATIENT_ID maps to the entity's PATIENTID column.
            patientNote.PATIENTID = model.PATIENT_ID;
            patientNote.BRANCH_IDENTIFIER = model.BRANCH_IDENTIFIER;
            patientNote.NOTE = model.NOTE;
            patientNote.NOTE_DATE = new DateTime(date.Year, date.Month, date.Day);
            patientNote.DESCRIPTION = model.DESCRIPTION;
        }

        internal override bool ResourceExists(long key)
        {
            return db.PATIENT_NOTE.Any(e => e.ID == key);
        }

        internal override long GetRecordId(object record)
        {
            return ((PATIENT_NOTE)record).ID;
        }
    }
}
