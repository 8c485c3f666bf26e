using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace SolneLia.Models
{
    /// <summary>
    /// The practice database. Tables are named as the entity classes unless a class says otherwise.
    /// </summary>
    public class LanlazoTouchEntities : DbContext
    {
        public LanlazoTouchEntities(string connectionString) : base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public virtual DbSet<API_ACCESS> API_ACCESS { get; set; }
        public virtual DbSet<API_ACCESS_LIST> API_ACCESS_LIST { get; set; }
        public virtual DbSet<API_INFO> API_INFO { get; set; }
        public virtual DbSet<DBSETTING> DBSETTINGS { get; set; }
        public virtual DbSet<SYSTEMSETTING> SYSTEMSETTINGS { get; set; }
        public virtual DbSet<BRANCH> BRANCHes { get; set; }
        public virtual DbSet<PATIENT> PATIENTs { get; set; }
        public virtual DbSet<USER> USERS { get; set; }
        public virtual DbSet<SUPPLIER> SUPPLIERs { get; set; }
        public virtual DbSet<CONTACTLENS> CONTACTLENSES { get; set; }
        public virtual DbSet<CONTACTLENSES_BRANCH> CONTACTLENSES_BRANCH { get; set; }

        // Reference lists, business details and users (issue 3)

        // Suppliers, supplier reps, frame brands and contact lens brands (issue 4)

        // Patients (issue 5)

        // Appointments, examinations, optometrists and recalls (issue 6)

        // Patient invoices and receipts (issue 7)

        // Stock items and the barcode queue (issue 8)

        // Inventory arrivals, returns and purchase orders (issue 9)

        // Contact lens and spectacle lens orders and prescriptions (issue 10)
    }
}
