/*
 * Gives read-only access to patient notes, projected from PATIENT_NOTE with the entity's PATIENTID
 * exposed as PATIENT_ID.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class PatientNotesController : BaseODataController
    {
        public IQueryable<PatientNotesModel> GetPatientNotes()
        {
            AuthenticateUser(ApiResource.PatientNotes, HttpMethodType.GET);
            return db.PATIENT_NOTE.Select(p => new PatientNotesModel
            {
                ID = p.ID,
                DATE_ADDED = p.DATE_ADDED,
                DATE_EDITED = p.DATE_EDITED,
                NOTE = p.NOTE,
                NOTE_DATE = p.NOTE_DATE,
                BRANCH_IDENTIFIER = p.BRANCH_IDENTIFIER,
                PATIENT_ID = p.PATIENTID,
                DESCRIPTION = p.DESCRIPTION,
                USER_ADDED = p.USER_ADDED,
                USER_EDITED = p.USER_EDITED,
            });
        }

        /// <summary>
        /// Filters notes by patient, not by note ID, and authenticates through GetPatientNotes; a
        /// null PATIENT_ID counts as 0, so key 0 also returns notes without a patient.
        /// </summary>
        public IQueryable<PatientNotesModel> Get([FromODataUri] long key)
        {
            return GetPatientNotes().Where(pn => (pn.PATIENT_ID ?? 0).Equals(key));
        }
    }
}
