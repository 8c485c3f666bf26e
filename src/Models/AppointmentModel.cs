/*
 * Appointment data for the Appointment set. Dates and start and end times use the OData Edm Date
 * and TimeOfDay types, so they serialize as a plain date and a time of day, not as a timestamp.
 * The ID is the set's key.
 */
using Microsoft.OData.Edm;

namespace SolneLia.Models
{
    public class AppointmentModel
    {
        /// <summary>The key of the Appointment entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string APPOINTMENT_TYPE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public bool? CANCEL_APPOINTMENT { get; set; }
        public string CAPTION { get; set; }
        public string COMMENTS { get; set; }
        public TimeOfDay? ENDTIME { get; set; }
        public bool? LOCK_APP { get; set; }
        /// <summary>
        /// OPTOMETRIST_ID is not nullable, so a body that leaves it out yields 0 rather than null.
        /// </summary>
        public long OPTOMETRIST_ID { get; set; }
        /// <summary>
        /// PATIENT_ID is nullable, so an appointment can exist without a patient.
        /// </summary>
        public long? PATIENT_ID { get; set; }
        public Date? STARTDATE { get; set; }
        public TimeOfDay? STARTTIME { get; set; }
        public int? STATUS { get; set; }
    }
}
