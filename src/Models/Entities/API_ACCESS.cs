/*
 * Row with a username, a password and a nullable ENABLED flag for API access.
 */
namespace SolneLia.Models
{
    public class API_ACCESS
    {
        public long ID { get; set; }
        public string USERNAME { get; set; }
        public string PASSWORD { get; set; }
        public bool? ENABLED { get; set; }
    }
}
