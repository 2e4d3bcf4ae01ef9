/*
 * Entity Framework Core context for the master database, exposing only the DBMap table. It maps
 * Dbmap's properties onto varchar columns with fixed lengths and the table's own column names. Its
 * connection comes from cls_config.SqlConnection in OnConfiguring. cls_Repository uses it for
 * getDbmap and findDbmap.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace ralnoRel.Models_Master
{
    
        public partial class NorrevanMasterContext : DbContext
    {
        /// <summary>
        /// Used when the context is built with no options; the connection then comes only from
        /// OnConfiguring.
        /// </summary>
        public NorrevanMasterContext()
        {
        }

        /// <summary>
        /// Options passed here still go through OnConfiguring, which sets SQL Server with
        /// cls_config.SqlConnection.
        /// </summary>
        public NorrevanMasterContext(DbContextOptions<NorrevanMasterContext> options)
            : base(options)
        {
        }

        public virtual DbSet<Dbmap> Dbmaps { get; set; }

        /// <summary>
        /// Runs once for each context instance, so a change to cls_config.SqlConnection affects
        /// only contexts created after it.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseSqlServer(cls_config.SqlConnection);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The database's default collation, SQL_Latin1_General_CP1256_CI_AS, is set by the
            // shipped schema (Sql/NorrevanMaster.sql). CI_AS compares
            // case-insensitively and accent-sensitively, and the varchar columns below store only
            // characters that code page 1256 covers.

            modelBuilder.Entity<Dbmap>(entity =>
            {
                // The key has three parts, so one company and fiscal year can have several rows
                // that differ only by ClientId.
                entity.HasKey(e => new { e.CompanyId, e.FiscalYearId, e.ClientId });

                // Dbmap maps to a table named DBMap rather than to the DbSet name Dbmaps.
                entity.ToTable("DBMap");

                // CompanyId is a key column held as varchar(50), so a longer value is rejected by
                // the database.
                entity.Property(e => e.CompanyId)
                    .HasMaxLength(50)
                    .IsUnicode(false)
                    .HasColumnName("CompanyID");

                entity.Property(e => e.FiscalYearId).HasColumnName("FiscalYearID");

                entity.Property(e => e.ClientId).HasColumnName("ClientID");

                entity.Property(e => e.CertificatePathFileName)
                    .HasMaxLength(1000)
                    .IsUnicode(false);

                entity.Property(e => e.CompanyName)
                    .HasMaxLength(255)
                    .IsUnicode(false);

                // The C# name Dbname maps to the column DBName.
                entity.Property(e => e.Dbname)
                    .HasMaxLength(255)
                    .IsUnicode(false)
                    .HasColumnName("DBName");

                // The three API URL columns use prefixed column names that differ from the
                // property names, so renaming either side needs both kept in step.
                entity.Property(e => e.DefaultApiUrl)
                    .HasMaxLength(1000)
                    .IsUnicode(false)
                    .HasColumnName("default_ApiUrl");

                entity.Property(e => e.FiscalYearDesc)
                    .HasMaxLength(50)
                    .IsUnicode(false);

                // Fiscal-year dates are stored as text of up to 20 characters, not as date types,
                // so no date parsing happens in this mapping.
                entity.Property(e => e.FiscalYearEndDate)
                    .HasMaxLength(20)
                    .IsUnicode(false);

                entity.Property(e => e.FiscalYearStartDate)
                    .HasMaxLength(20)
                    .IsUnicode(false);

                entity.Property(e => e.MemoryId)
               .HasMaxLength(50)
               .IsUnicode(false);

                entity.Property(e => e.MoadianApiUrl)
                    .HasMaxLength(1000)
                    .IsUnicode(false)
                    .HasColumnName("moadian_ApiUrl");

                entity.Property(e => e.PrivateKeyFileName)
                    .HasMaxLength(1000)
                    .IsUnicode(false);

                entity.Property(e => e.SandBoxApiUrl)
                    .HasMaxLength(1000)
                    .IsUnicode(false)
                    .HasColumnName("sandBox_ApiUrl");
            });
        }
    }
}
