/*
 * Carries one user account: identifier, username, a PASSWORD string, names, email, external id,
 * status flags and a numeric USER_TYPE.
 */
namespace SolneLia.Models
{
    public class UserModel
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string USERNAME { get; set; }
        public string PASSWORD { get; set; }
        public string GIVEN_NAME { get; set; }
        public string SURNAME { get; set; }
        public string EMAIL_ADDRESS { get; set; }
        public string EXTERNAL_USER_ID { get; set; }
        public bool INACTIVE { get; set; }
        /// <summary>
        /// IS_ADMINISTRATOR alone is bool?, so it has an unset state, while the other flags read
        /// false when unset.
        /// </summary>
        public bool? IS_ADMINISTRATOR { get; set; }
        public bool IS_ROAMING_USER { get; set; }
        public bool USE_APPBOOK { get; set; }
        public int USER_TYPE { get; set; }
    }
}
