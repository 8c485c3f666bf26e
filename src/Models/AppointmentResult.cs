/*
 * The ID and message returned for an appointment operation; the model declares it as a complex
 * type.
 */
namespace SolneLia.Models
{
    public class AppointmentResult
    {
        public long ID { get; set; }
        public string MESSAGE { get; set; }
    }
}
