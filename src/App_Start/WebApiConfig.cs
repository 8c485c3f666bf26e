using System.Web.Http;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.OData.Edm;
using SolneLia.Controllers;
using SolneLia.Models;

namespace SolneLia
{
    public static class WebApiConfig
    {
        public const short WEB_API_MAJOR_VERSION = ApiVersion.Major;
        public const short WEB_API_MINOR_VERSION = ApiVersion.Minor;
        public const short WEB_API_REVISION_VERSION = ApiVersion.Revision;

        public static void Register(HttpConfiguration config)
        {
            config.MessageHandlers.Add(new BasicAuthenticationHandler());
            config.Count().Filter().OrderBy().Expand().Select().MaxTop(null);
            config.AddODataQueryFilter();
            config.MapODataServiceRoute("odata", "odata", GetEdmModel());
        }

        /// <summary>One entity set per controller, named as the controller without "Controller".</summary>
        public static IEdmModel GetEdmModel()
        {
            var builder = new ODataConventionModelBuilder();

            builder.Singleton<StaticReferenceModel>("StaticReference");
            builder.EntityType<StaticReferenceModel>().HasKey(m => m.NAME);
            builder.EntitySet<BranchesModel>("Branches");
            builder.EntitySet<BranchModel>("Branch");
            builder.ComplexType<Result>();

            // Reference lists, business details and users (issue 3)

            // Suppliers, supplier reps, frame brands and contact lens brands (issue 4)

            // Patients (issue 5)

            // Appointments, examinations, optometrists and recalls (issue 6)

            // Patient invoices and receipts (issue 7)

            // Stock items and the barcode queue (issue 8)
            builder.ComplexType<BRANCH_INFO>();
            builder.ComplexType<ADDONS>();
            builder.EntitySet<SpectacleFrameModel>("SpectacleFrame");
            builder.EntitySet<SunglassModel>("Sunglass");
            builder.EntitySet<SpectacleLensModel>("SpectacleLens");
            builder.EntitySet<SpectacleLensAddonModel>("SpectacleLensAddon");
            builder.EntitySet<SpectacleLensTintModel>("SpectacleLensTint");
            builder.EntitySet<ContactLensTintModel>("ContactLensTint");
            builder.EntitySet<SolutionModel>("Solution");
            builder.EntitySet<OtherItemModel>("OtherItem");
            builder.EntitySet<BarcodeQueueItemModel>("BarcodeQueueItem");

            // Inventory arrivals, returns and purchase orders (issue 9)

            // Contact lens and spectacle lens orders and prescriptions (issue 10)
            builder.EntitySet<ContactLensOrderModel>("ContactLensOrder");
            builder.EntitySet<ContactLensOrdersModel>("ContactLensOrders");
            builder.EntitySet<ContactLensRxModel>("ContactLensRx");
            builder.EntitySet<ContactLensRxsModel>("ContactLensRxs");
            builder.EntitySet<SpectacleLensOrderModel>("SpectacleLensOrder");
            builder.ComplexType<SpectacleLensOrderAddonModel>();
            builder.EntitySet<SpectacleLensRxModel>("SpectacleLensRx");

            return builder.GetEdmModel();
        }
    }
}
