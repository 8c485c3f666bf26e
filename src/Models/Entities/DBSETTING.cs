/*
 * Row holding only an ID and a program version string.
 */
namespace SolneLia.Models
{
    public class DBSETTING
    {
        public long ID { get; set; }
        public string PROGRAM_VERSION { get; set; }
    }
}
