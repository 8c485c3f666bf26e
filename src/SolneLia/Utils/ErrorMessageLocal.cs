using Common.ErrorHandling;

namespace SolneLia.Utils
{
    /// <summary>An error of this API; ID names the record it is about, where there is one.</summary>
    public class ErrorMessageLocal : ErrorMessage
    {
        public long ID { get; set; }
    }
}
