/*
 * Fixed API name and version 2.12.19, plus the lowest Lanlazo Touch version named as the minimum.
 */
namespace SolneLia.Controllers
{
    public static class ApiVersion
    {
        public const string Name = "Lanlazo Touch API";
        public const short Major = 2;
        public const short Minor = 12;
        public const short Revision = 19;

        public const string MinimumLanlazoTouchVersion = "4.0.0";
    }
}
