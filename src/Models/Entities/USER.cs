/*
 * Maps a staff login and its display, search and list preferences to the USERS table, because the
 * Table attribute overrides the class name. Access rights are kept apart, with no navigations
 * linking them to this class. USERACCESS rows carry a USERID and a SCREENCODE, and
 * USER_ACCESS_TEMPLATES rows carry a USER_TYPE and a SCREENCODE.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    [Table("USERS")]
    public class USER
    {
        public long ID { get; set; }
        public bool? BRAVAVEL_LAB_USER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public long? DEFAULT_EXAM_TEMPLATE { get; set; }
        public string EMAILADDRESS { get; set; }
        public bool? EMAILNOSSL { get; set; }
        public bool? EMAILSMTPAUTH { get; set; }
        public bool? EMAILSTARTTLS { get; set; }
        public string EXTERNAL_USER_ID { get; set; }
        public string FULL_NAME { get; set; }
        public string GIVEN_NAME { get; set; }
        public string IDENTIFIER { get; set; }
        public bool? INACTIVE { get; set; }
        public bool? IS_ADMINISTRATOR { get; set; }
        public bool? NOAPPDUPS { get; set; }
        public string PASSWORD { get; set; }
        public bool? PATIENT_SEARCH_ALL_BRANCH { get; set; }
        public bool? PATIENT_SEARCH_SUPPRESS_INACTIVE_PATIENTS { get; set; }
        public bool? PROMPT_CONSULT_INVOICE { get; set; }
        public bool? ROAMING_USER { get; set; }
        /// <summary>
        /// The SHOW_FAVOURITE_, SUPPRESS_ and USER_ list flags are all nullable. A row that never
        /// had them set leaves them null rather than false, so list code must choose its own
        /// default.
        /// </summary>
        public bool? SHOW_FAVOURITE_CONTACTLENS_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_CONT_TINT_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_FRAMES_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_ITEMS_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_SOLUTIONS_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_SPECLENS_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_SPEC_ADDON_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_SPEC_TINT_ONLY { get; set; }
        public bool? SHOW_FAVOURITE_SUNGLASSES_ONLY { get; set; }
        public bool? SUPPRESS_INACTIVE_ADDONS { get; set; }
        public bool? SUPPRESS_INACTIVE_CONTACTLENS { get; set; }
        public bool? SUPPRESS_INACTIVE_CTINTS { get; set; }
        public bool? SUPPRESS_INACTIVE_ITEMS { get; set; }
        public bool? SUPPRESS_INACTIVE_SOLUTIONS { get; set; }
        public bool? SUPPRESS_INACTIVE_SPECLENS { get; set; }
        public bool? SUPPRESS_INACTIVE_STINTS { get; set; }
        public bool? SUPPRESS_OBSOLETE_FRAMES { get; set; }
        public bool? SUPPRESS_OBSOLETE_SUNGLASSES { get; set; }
        public bool? SUPPRESS_ZERO_LEVEL_FRAMES { get; set; }
        public bool? SUPPRESS_ZERO_LEVEL_SUNGLASSES { get; set; }
        public bool? SUP_UPD_PAT_OPTOM { get; set; }
        public string SURNAME { get; set; }
        public bool? USEAPPBOOK { get; set; }
        public string USERNAME { get; set; }
        public string USER_ADDED { get; set; }
        public bool? USER_DISPLAY_FAVOURITES { get; set; }
        public string USER_EDITED { get; set; }
        public bool? USER_INCLUDE_ZERO_LEVEL_ITEMS { get; set; }
        public bool? USER_SUPPRESS_INACTIVE_STOCK { get; set; }
        /// <summary>
        /// USER_TYPE is a required long that defaults to 0 on a new object. It shares its name and
        /// type with USER_ACCESS_TEMPLATES.USER_TYPE.
        /// </summary>
        public long USER_TYPE { get; set; }
        /// <summary>
        /// BRANCH_IDENTIFIER is a plain string like the branch fields elsewhere, with no foreign
        /// key declared here.
        /// </summary>
        public string BRANCH_IDENTIFIER { get; set; }
    }
}
