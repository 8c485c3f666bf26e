using System.Linq;
using SolneLia.Models;
using Common.Enums;

namespace SolneLia.Controllers
{
    /// <summary>
    /// The optometrists (USERS of type 1). Made with <c>new</c> by ExaminationsController, so it
    /// does not authenticate; the caller does.
    /// </summary>
    public class OptometristsController : BaseODataController
    {
        public IQueryable<OptometristsModel> GetOptometristsData()
        {
            return db.USERS.Where(u => u.USER_TYPE == (long)UserType.Optometrist)
                .Select(u => new OptometristsModel
                {
                    ID = u.ID,
                    IDENTIFIER = u.IDENTIFIER,
                    GIVEN_NAME = u.GIVEN_NAME,
                    SURNAME = u.SURNAME,
                    INACTIVE = u.INACTIVE ?? false,
                    USEAPPBOOK = u.USEAPPBOOK ?? false
                });
        }
    }
}
