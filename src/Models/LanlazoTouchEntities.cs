/*
 * Entity Framework 6 context for the practice database: each DbSet property exposes one entity
 * type for querying and saving, and OnModelCreating adjusts the conventions EF uses to map those
 * types to tables. The constructor passes the caller's string straight to DbContext, so no
 * connection is opened here. OnModelCreating first drops plural table names, then appends whatever
 * IConvention services the configured dependency resolver returns, so provider conventions run
 * alongside the singular naming.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;

namespace SolneLia.Models
{
    /// <summary>
    /// The practice database. Tables are named as the entity classes unless a class says otherwise.
    /// </summary>
    public class LanlazoTouchEntities : DbContext
    {
        /// <summary>
        /// DbContext treats the argument as either a full connection string or a name=... entry in
        /// the application's configuration.
        /// </summary>
        public LanlazoTouchEntities(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// EF6 calls this when it first builds the model for this context type and caches that
        /// model for the app domain, so these conventions apply once and cannot differ per instance
        /// or per connection string.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this removal EF would pluralise table names, so entity BRANCH would map to a
            // plural table rather than BRANCH; if the resolver below returns no IConvention
            // services, an empty array is added and nothing more changes.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Conventions the configured provider supplies (the SQL Server stand-in adds the store functions it emulates).
            modelBuilder.Conventions.Add(DbConfiguration.DependencyResolver.GetServices<IConvention>().ToArray());
        }

        /// <summary>
        /// The setters are public so DbContext can fill every DbSet property when the context is
        /// constructed, and virtual lets a subclass or test double replace a set.
        /// </summary>
        public virtual DbSet<API_ACCESS> API_ACCESS { get; set; }
        public virtual DbSet<API_ACCESS_LIST> API_ACCESS_LIST { get; set; }
        public virtual DbSet<API_INFO> API_INFO { get; set; }
        public virtual DbSet<DBSETTING> DBSETTINGS { get; set; }
        public virtual DbSet<SYSTEMSETTING> SYSTEMSETTINGS { get; set; }
        /// <summary>
        /// Set names mix plural spellings (BRANCHes, USERS, ITEMCATEGORies) with singular ones
        /// (STOCK_RETURN); queries must use the property name exactly as written, while the table
        /// follows the type argument.
        /// </summary>
        public virtual DbSet<BRANCH> BRANCHes { get; set; }
        public virtual DbSet<PATIENT> PATIENTs { get; set; }
        public virtual DbSet<USER> USERS { get; set; }
        public virtual DbSet<SUPPLIER> SUPPLIERs { get; set; }
        public virtual DbSet<CONTACTLENS> CONTACTLENSES { get; set; }
        public virtual DbSet<CONTACTLENSES_BRANCH> CONTACTLENSES_BRANCH { get; set; }
        public virtual DbSet<APPOINTMENT_TRANSACTIONS> APPOINTMENT_TRANSACTIONS { get; set; }
        public virtual DbSet<APPOINTMENT_TYPES> APPOINTMENT_TYPES { get; set; }
        public virtual DbSet<APPOINTMENT> APPOINTMENTs { get; set; }
        public virtual DbSet<BARCODE_QUEUE> BARCODE_QUEUE { get; set; }
        public virtual DbSet<CANCELLED_REASONS> CANCELLED_REASONS { get; set; }
        public virtual DbSet<CONTACTLENS_TINT> CONTACTLENS_TINT { get; set; }
        public virtual DbSet<CONTACTLENS_TINT_BRANCH> CONTACTLENS_TINT_BRANCH { get; set; }
        public virtual DbSet<CONTACT_LENS_ORDERS> CONTACT_LENS_ORDERS { get; set; }
        public virtual DbSet<CONTACT_RX> CONTACT_RX { get; set; }
        public virtual DbSet<EXAMINATION_CLENS> EXAMINATION_CLENS { get; set; }
        public virtual DbSet<EXAMINATION> EXAMINATIONs { get; set; }
        public virtual DbSet<FRAMEBRAND> FRAMEBRANDS { get; set; }
        public virtual DbSet<FRAMECONSTRUCTION> FRAMECONSTRUCTIONs { get; set; }
        public virtual DbSet<FRAMEMATERIAL> FRAMEMATERIALS { get; set; }
        public virtual DbSet<HEALTH_FUNDS> HEALTH_FUNDS { get; set; }
        public virtual DbSet<INSTITUTION> INSTITUTIONS { get; set; }
        public virtual DbSet<INSTITUTION_PAYMENTS> INSTITUTION_PAYMENTS { get; set; }
        public virtual DbSet<INTEREST> INTERESTS { get; set; }
        public virtual DbSet<INVOICE_ITEMS> INVOICE_ITEMS { get; set; }
        public virtual DbSet<INVOICE_REBATE_PAYMENTS> INVOICE_REBATE_PAYMENTS { get; set; }
        public virtual DbSet<INVOICE> INVOICEs { get; set; }
        public virtual DbSet<ITEMCATEGORY> ITEMCATEGORies { get; set; }
        /// <summary>
        /// ITEMS here is a DbSet&lt;ITEM&gt;, unrelated to the ITEMS lists on InventoryReturnModel
        /// and PurchaseOrderModel despite the shared name.
        /// </summary>
        public virtual DbSet<ITEM> ITEMS { get; set; }
        public virtual DbSet<ITEMS_BRANCH> ITEMS_BRANCH { get; set; }
        public virtual DbSet<MARKETING_STATUS_LOG> MARKETING_STATUS_LOG { get; set; }
        public virtual DbSet<OCCUPATION> OCCUPATIONS { get; set; }
        public virtual DbSet<PATIENT_CATEGORIES> PATIENT_CATEGORIES { get; set; }
        public virtual DbSet<PATIENT_CATEGORIES_LINK> PATIENT_CATEGORIES_LINK { get; set; }
        public virtual DbSet<PATIENT_INTERESTS> PATIENT_INTERESTS { get; set; }
        public virtual DbSet<PATIENT_NOTE> PATIENT_NOTE { get; set; }
        public virtual DbSet<PATIENT_RECALLS> PATIENT_RECALLS { get; set; }
        public virtual DbSet<PURCHASE_ORDER> PURCHASE_ORDER { get; set; }
        public virtual DbSet<QOH_AUDIT> QOH_AUDIT { get; set; }
        public virtual DbSet<RECALL> RECALLS { get; set; }
        public virtual DbSet<RECEIPT> RECEIPTS { get; set; }
        public virtual DbSet<RECEIPTS_ITEMS> RECEIPTS_ITEMS { get; set; }
        public virtual DbSet<REPAIR> REPAIRS { get; set; }
        public virtual DbSet<SOLUTION> SOLUTIONS { get; set; }
        public virtual DbSet<SOLUTIONS_BRANCH> SOLUTIONS_BRANCH { get; set; }
        public virtual DbSet<SOURCE> SOURCES { get; set; }
        public virtual DbSet<SPECFRAME_BRANCH> SPECFRAME_BRANCH { get; set; }
        public virtual DbSet<SPECFRAME> SPECFRAMEs { get; set; }
        public virtual DbSet<SPECLENSADDON> SPECLENSADDONS { get; set; }
        public virtual DbSet<SPECLENS> SPECLENSES { get; set; }
        public virtual DbSet<SPECLENSES_BRANCH> SPECLENSES_BRANCH { get; set; }
        public virtual DbSet<SPECLENS_ADDON_LOOKUP> SPECLENS_ADDON_LOOKUP { get; set; }
        public virtual DbSet<SPECTACLELENS_ADDON> SPECTACLELENS_ADDON { get; set; }
        public virtual DbSet<SPECTACLELENS_ADDON_BRANCH> SPECTACLELENS_ADDON_BRANCH { get; set; }
        public virtual DbSet<SPECTACLELENS_TINT> SPECTACLELENS_TINT { get; set; }
        public virtual DbSet<SPECTACLELENS_TINT_BRANCH> SPECTACLELENS_TINT_BRANCH { get; set; }
        public virtual DbSet<SPECTACLE_ORDERS> SPECTACLE_ORDERS { get; set; }
        public virtual DbSet<SPECTACLE_ORDERS_ADD_ONS> SPECTACLE_ORDERS_ADD_ONS { get; set; }
        public virtual DbSet<SPECTACLE_RX> SPECTACLE_RX { get; set; }
        public virtual DbSet<STOCK_ARRIVAL> STOCK_ARRIVAL { get; set; }
        public virtual DbSet<STOCK_RETURN> STOCK_RETURN { get; set; }
        public virtual DbSet<STOCK_TRANSACTIONS> STOCK_TRANSACTIONS { get; set; }
        public virtual DbSet<SUNGLASS_BRANCH> SUNGLASS_BRANCH { get; set; }
        public virtual DbSet<SUNGLASS> SUNGLASSes { get; set; }
        public virtual DbSet<SUPPLIER_REP> SUPPLIER_REP { get; set; }
        public virtual DbSet<USERACCESS> USERACCESSes { get; set; }
        public virtual DbSet<USER_ACCESS_TEMPLATES> USER_ACCESS_TEMPLATES { get; set; }
        public virtual DbSet<USER_APPSETUP> USER_APPSETUP { get; set; }
        public virtual DbSet<USER_APP_ADJUST> USER_APP_ADJUST { get; set; }
        public virtual DbSet<VOUCHER_TYPES> VOUCHER_TYPES { get; set; }
    }
}
