/*
 * Row pairing a nullable USERNAME_ID with a RESOURCE_CODE and read, create and update flags, each
 * false unless set.
 */
namespace SolneLia.Models
{
    public class API_ACCESS_LIST
    {
        public long ID { get; set; }
        public long? USERNAME_ID { get; set; }
        public string RESOURCE_CODE { get; set; }
        public bool SET_READ { get; set; }
        public bool SET_CREATE { get; set; }
        public bool SET_UPDATE { get; set; }
    }
}
