/*
 * The code and text pair that ErrorGenerator builds for each API error.
 */
namespace Common.ErrorHandling
{
    public class ErrorMessage
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
