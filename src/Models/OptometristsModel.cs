/*
 * Identifier, names and two plain bool flags, both false when unset.
 */
namespace SolneLia.Models
{
    public class OptometristsModel
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string GIVEN_NAME { get; set; }
        public string SURNAME { get; set; }
        public bool INACTIVE { get; set; }
        public bool USEAPPBOOK { get; set; }
    }
}
