using Microsoft.AspNet.OData;
using SolneLia.Models;
using System.Linq;
using System.Web.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class SourcesController : BaseODataController
    {
        #region Public Methods

        /// <summary>
        /// Gets a table of records.
        /// </summary>
        /// <returns>A table of records.</returns>
        public IQueryable<SourcesModel> GetSources()
        {
            // The permission code differs from the one used by SolutionController.
            AuthenticateUser(ApiResource.Sources, Common.Utils.Http.HttpMethodType.GET);

            // The projection is returned as an IQueryable, so OData query options are applied in
            // the database.
            return db.SOURCES
                    .Select(source => new SourcesModel()
                    {
                        ID = source.ID,
                        NAME = source.NAME
                    });
        }

        /// <summary>
        /// Gets a single source instance using a key.
        /// </summary>
        /// <param name="key">The identifier for the source instance being retrieved.</param>
        /// <returns>The required source instance.</returns>
        public SingleResult<SourcesModel> Get([FromODataUri] long key)
        {
            // This reuses GetSources, so the single-item lookup goes through the same
            // authentication and projection.
            return SingleResult.Create(GetSources().Where(s => s.ID.Equals(key)));
        }
        #endregion
    }
}
