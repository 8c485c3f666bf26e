namespace Common.Enums
{
    /// <summary>USERS.USER_TYPE values (SpectacleLensRxController reads them under Common.Enums).</summary>
    public enum UserTypeId
    {
        Optometrist = 1,
        Dispenser = 2
    }
}

namespace SolneLia.Models
{
    /// <summary>USERS.USER_TYPE values (ExaminationController and ContactLensOrderController import SolneLia.Models, not Common.Enums).</summary>
    public enum UserType
    {
        Optometrist = 1,
        Dispenser = 2,
        // ContactLensOrderController's dispenser check (code 827) reads these two; they are the
        // types SpectacleLensOrderController's same check accepts (Dispenser and Optometrist).
        Stock = Dispenser,
        Manager = Optometrist
    }
}
