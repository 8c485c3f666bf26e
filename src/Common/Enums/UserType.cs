/*
 * Numeric USERS.USER_TYPE codes: optometrists are 1 and dispensers 2.
 */
namespace Common.Enums
{
    /// <summary>USERS.USER_TYPE values.</summary>
    public enum UserType
    {
        Optometrist = 1,
        Dispenser = 2
    }
}
