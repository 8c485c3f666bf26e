/*
 * Builds the OData setup. Register adds the basic authentication message handler, enables the
 * query options globally and maps one route, "odata", to the model from GetEdmModel. GetEdmModel
 * declares the entity sets, a singleton, complex types, navigation bindings and the bound actions
 * and a function served through that route. OData routing matches set names to controller names,
 * so renaming a set here without its controller breaks that set's URLs. Many resources are
 * declared twice, under a plural and a singular set name, each with its own model class.
 */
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
        public static void Register(HttpConfiguration config)
        {
            // Message handlers run before routing, so every request passes this handler before any
            // controller.
            config.MessageHandlers.Add(new BasicAuthenticationHandler());
            // Count, Filter, OrderBy, Expand and Select are allowed on every set without
            // per-property attributes. MaxTop(null) removes the upper limit on $top.
            config.Count().Filter().OrderBy().Expand().Select().MaxTop(null);
            // Applies the query options to actions that return IQueryable, such as GetBranches,
            // without an attribute on each action.
            config.AddODataQueryFilter();
            // Every set is served under the "odata" prefix, for example /odata/Branches.
            config.MapODataServiceRoute("odata", "odata", GetEdmModel());
        }

        /// <summary>One entity set per controller, named as the controller without "Controller".</summary>
        public static IEdmModel GetEdmModel()
        {
            // The convention builder takes an entity's key from a property named ID and its
            // structure from its public properties.
            var builder = new ODataConventionModelBuilder();

            builder.Singleton<StaticReferenceModel>("StaticReference");
            // HasKey makes NAME the key of StaticReferenceModel in place of the key the convention
            // would infer.
            builder.EntityType<StaticReferenceModel>().HasKey(m => m.NAME);
            builder.EntitySet<BranchesModel>("Branches");
            builder.EntitySet<BranchModel>("Branch");
            // Result is a complex type with no set of its own; AppSetup and AppAdjust below return
            // it.
            builder.ComplexType<Result>();

            // Reference lists, business details and users
            builder.EntitySet<BusinessDetailsModel>("BusinessDetails");
            builder.EntitySet<DispensersModel>("Dispensers");
            builder.EntitySet<FrameConstructionsModel>("FrameConstructions");
            builder.EntitySet<FrameMaterialsModel>("FrameMaterials");
            builder.EntitySet<HealthFundsModel>("HealthFunds");
            builder.EntitySet<OrderCancelledReasonsModel>("OrderCancelledReasons");
            builder.EntitySet<RecallTypesModel>("RecallTypes");
            builder.EntitySet<SourcesModel>("Sources");
            builder.EntitySet<SpectacleLensAddonsDescriptionsModel>("SpectacleLensAddonsDescriptions");
            builder.EntitySet<VoucherTypesModel>("VoucherTypes");
            builder.EntitySet<PatientCategoriesModel>("PatientCategories");
            builder.EntitySet<UsersModel>("Users");
            builder.EntitySet<UserModel>("User");

            // Suppliers, supplier reps, frame brands and contact lens brands
            var suppliers = builder.EntitySet<SuppliersModel>("Suppliers");
            builder.EntitySet<SupplierModel>("Supplier");
            var supplierReps = builder.EntitySet<SupplierRepsModel>("SupplierReps");
            builder.EntitySet<SupplierRepModel>("SupplierRep");
            var frameBrands = builder.EntitySet<FrameBrandsModel>("FrameBrands");
            builder.EntitySet<FrameBrandModel>("FrameBrand");
            var contactLensBrands = builder.EntitySet<ContactLensBrandsModel>("ContactLensBrands");
            // Each binding gives a navigation property its target set, so $expand and navigation
            // links can resolve against that set.
            suppliers.HasManyBinding(s => s.SupplierReps, supplierReps);
            suppliers.HasManyBinding(s => s.FrameBrands, frameBrands);
            suppliers.HasManyBinding(s => s.ContactLensBrands, contactLensBrands);
            // Only reps and frame brands are bound back to their supplier; contact lens brands get
            // no reverse binding here.
            supplierReps.HasOptionalBinding(r => r.Supplier, suppliers);
            frameBrands.HasOptionalBinding(b => b.Supplier, suppliers);

            // Patients
            builder.EntitySet<PatientModel>("Patient");
            builder.EntitySet<PatientsModel>("Patients");
            // SensitiveSearch is an action bound to the whole PatientsModel collection. It takes
            // one Search parameter and returns entities from the Patients set.
            var sensitiveSearch = builder.EntityType<PatientsModel>().Collection.Action("SensitiveSearch");
            sensitiveSearch.Parameter<SensitiveSearchModel>("Search");
            sensitiveSearch.ReturnsCollectionFromEntitySet<PatientsModel>("Patients");
            builder.EntitySet<PatientCategoryLinkModel>("PatientCategoryLink");
            builder.EntitySet<PatientCategoryLinksModel>("PatientCategoryLinks");
            builder.EntitySet<PatientInterestModel>("PatientInterest");
            builder.EntitySet<PatientInterestsModel>("PatientInterests");
            builder.EntitySet<PatientNoteModel>("PatientNote");
            builder.EntitySet<PatientNotesModel>("PatientNotes");

            // Appointments, examinations, optometrists and recalls
            builder.EntitySet<AppointmentModel>("Appointment");
            builder.ComplexType<AppointmentResult>();
            builder.EntitySet<ExaminationModel>("Examination");
            // Binds by set name before the Optometrists set is declared; the string must match
            // that set name exactly.
            builder.EntitySet<ExaminationsModel>("Examinations").HasOptionalBinding(e => e.Optometrist, "Optometrists");
            builder.EntitySet<OptometristsModel>("Optometrists");
            // The same OptometristsModel type backs two sets, Optometrists and Optometrist.
            builder.EntitySet<OptometristsModel>("Optometrist");
            // AppSetup and AppAdjust are bound to a single optometrist entity, so they are called
            // on a keyed URL. Each takes one parameter and returns Result.
            var appSetup = builder.EntityType<OptometristsModel>().Action("AppSetup");
            appSetup.Parameter<OptometristAppSetupModel>("APP_SETUP");
            appSetup.Returns<Result>();
            var appAdjust = builder.EntityType<OptometristsModel>().Action("AppAdjust");
            appAdjust.Parameter<OptometristAppAdjustModel>("APP_ADJUST");
            appAdjust.Returns<Result>();
            builder.EntitySet<PatientRecallModel>("PatientRecall");
            builder.EntitySet<PatientRecallsModel>("PatientRecalls");
            builder.ComplexType<SentRecallsModel>();
            // Sent is a function rather than an action, so it is called with GET. It returns
            // SentRecallsModel complex values, not entities.
            builder.EntityType<PatientRecallsModel>().Collection.Function("Sent").ReturnsCollection<SentRecallsModel>();
            builder.EntitySet<PatientRecallsBatchModel>("PatientRecallsBatch");
            // Complex types that no declared property reaches are added explicitly so they are
            // still part of the model.
            builder.ComplexType<PatientRecallInfo>();
            builder.ComplexType<BatchResult>();

            // Patient invoices and receipts
            builder.EntitySet<PatientInvoiceModel>("PatientInvoice");
            builder.EntitySet<PatientInvoicesModel>("PatientInvoices");
            builder.EntitySet<PatientReceiptsModel>("PatientReceipts");
            builder.EntitySet<InstitutionReceiptModel>("InstitutionReceipt");
            builder.ComplexType<InvoiceRebatePaymentsModel>();
            builder.EntitySet<InstitutionReceiptsModel>("InstitutionReceipts");

            // Stock items and the barcode queue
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

            // Inventory arrivals, returns and purchase orders
            builder.ComplexType<InventoryArrivalItemsModel>();
            builder.ComplexType<InventoryReturnItemsModel>();
            builder.ComplexType<PurchaseOrderItemsModel>();
            builder.EntitySet<InventoryArrivalModel>("InventoryArrival");
            builder.EntitySet<InventoryReturnModel>("InventoryReturn");
            builder.EntitySet<PurchaseOrderModel>("PurchaseOrder");

            // Contact lens and spectacle lens orders and prescriptions
            builder.EntitySet<ContactLensOrderModel>("ContactLensOrder");
            builder.EntitySet<ContactLensOrdersModel>("ContactLensOrders");
            builder.EntitySet<ContactLensRxModel>("ContactLensRx");
            builder.EntitySet<ContactLensRxsModel>("ContactLensRxs");
            builder.EntitySet<SpectacleLensOrderModel>("SpectacleLensOrder");
            builder.ComplexType<SpectacleLensOrderAddonModel>();
            builder.EntitySet<SpectacleLensRxModel>("SpectacleLensRx");

            // Builds the model from all the declarations above; Register calls it once when the
            // route is mapped.
            return builder.GetEdmModel();
        }
    }
}
