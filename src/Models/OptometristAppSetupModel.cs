/*
 * Weekly appointment setup for a branch: a default appointment type and duration, then for each
 * day Monday to Sunday an active flag with start and finish text.
 */
namespace SolneLia.Models
{
    public class OptometristAppSetupModel
    {
        public string BRANCH_IDENTIFIER { get; set; }
        public string DEFAULT_APP_TYPE { get; set; }
        /// <summary>
        /// DEFAULT_DURATION is a non-nullable long, so a value that is never set reads 0.
        /// </summary>
        public long DEFAULT_DURATION { get; set; }
        /// <summary>
        /// Each day's flag is a plain bool, so an unset day reads as inactive (false), and its
        /// start and finish strings stay null; the type does not check that start precedes finish.
        /// </summary>
        public bool MONACTIVE { get; set; }
        public string MONSTART { get; set; }
        public string MONFIN { get; set; }
        public bool TUEACTIVE { get; set; }
        public string TUESTART { get; set; }
        public string TUEFIN { get; set; }
        public bool WEDACTIVE { get; set; }
        public string WEDSTART { get; set; }
        public string WEDFIN { get; set; }
        public bool THRACTIVE { get; set; }
        public string THRSTART { get; set; }
        public string THRFIN { get; set; }
        public bool FRIACTIVE { get; set; }
        public string FRISTART { get; set; }
        public string FRIFIN { get; set; }
        public bool SATACTIVE { get; set; }
        public string SATSTART { get; set; }
        public string SATFIN { get; set; }
        public bool SUNACTIVE { get; set; }
        public string SUNSTART { get; set; }
        public string SUNFIN { get; set; }
    }
}
