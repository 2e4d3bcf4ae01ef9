/*
 * Maps three invoice entity classes onto SQL Server tables through Entity Framework Core, against
 * a database chosen at run time. OnConfiguring builds the connection from cls_config each time a
 * new context is configured. OnModelCreating sets keys, table names, column names, lengths and
 * decimal types, and EF Core caches the model it builds. The header, row and log tables all carry
 * norrevan_InvoiceNo, but no relationship between them is configured here, so callers keep those
 * numbers in step themselves. Properties without a Property call fall back to EF Core conventions
 * for their column name and type.
 */
using System;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace ralnoRel.Models
{
    public class RalnorelContext : DbContext
    {
        /// <summary>
        /// Parameterless constructor for creating the context directly; OnConfiguring then supplies
        /// the whole connection.
        /// </summary>
        public RalnorelContext()
        {
        }

        /// <summary>
        /// OnConfiguring still runs for a context built with injected options and does not check
        /// IsConfigured, so its UseSqlServer call with the cls_config connection string is applied
        /// here as well.
        /// </summary>
        public RalnorelContext(DbContextOptions<RalnorelContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// Queries and saves on these sets go to the tables named in OnModelCreating, not to tables
        /// named after these properties.
        /// </summary>
        public virtual DbSet<TaxInvoiceHeader> TaxInvoiceHeaders { get; set; }
        public virtual DbSet<TaxInvoiceRow> TaxInvoiceRows { get; set; }

        public virtual DbSet<TaxInvoiceLog> TaxInvoiceLogs { get; set; }

        /// <summary>
        /// Swaps the database name in the configured connection string for
        /// cls_config.current_DbName. The name is read again for each context, so a change only
        /// reaches contexts configured afterwards. Replace is case-sensitive, so both spellings are
        /// listed. "Database=NorrevanMaster" becomes "Database=" plus current_DbName, and any other
        /// casing is left unchanged.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlServer(cls_config.SqlConnection.Replace("norrevanMaster", cls_config.current_DbName).Replace("NorrevanMaster", cls_config.current_DbName));

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TaxInvoiceHeader>(entity =>
            {
                // Single-column key: because of ValueGeneratedNever, EF Core never asks the
                // database for a value, so the caller must set NorrevanInvoiceNo before Add, and
                // an unset number is inserted as 0.
                entity.HasKey(e => e.NorrevanInvoiceNo);

                entity.ToTable("TaxInvoice_Header");

                entity.Property(e => e.NorrevanInvoiceNo)
                    .ValueGeneratedNever()
                    .HasColumnName("norrevan_InvoiceNo");

                entity.Property(e => e.Cap).HasColumnName("cap");

                // Non-Unicode, fixed length and eight characters, which SQL Server stores as
                // char(8); a shorter string comes back padded with trailing spaces, so compare
                // trimmed values.
                entity.Property(e => e.NorrevanInvoiceDate)
                    .HasMaxLength(8)
                    .IsUnicode(false)
                    .IsFixedLength(true)
                    .HasColumnName("norrevan_InvoiceDate");

                entity.Property(e => e.Indati2m).HasColumnName("indati2m");

                entity.Property(e => e.Indatim).HasColumnName("indatim");

                // A string with HasMaxLength and IsUnicode(false) maps to varchar of that length,
                // and SQL Server rejects a longer value when the change is saved.
                entity.Property(e => e.Inno)
                    .HasMaxLength(50)
                    .IsUnicode(false)
                    .HasColumnName("inno");

                entity.Property(e => e.Inp).HasColumnName("inp");

                entity.Property(e => e.Ins).HasColumnName("ins");

                entity.Property(e => e.Insp).HasColumnName("insp");

                entity.Property(e => e.Inty).HasColumnName("inty");

                entity.Property(e => e.Setm).HasColumnName("setm");

                entity.Property(e => e.Tadis).HasColumnName("tadis");

                entity.Property(e => e.Tax17).HasColumnName("tax17");

                entity.Property(e => e.TaxReferenceNumber)
                    .HasMaxLength(100)
                    .IsUnicode(false)
                    .HasColumnName("tax_ReferenceNumber");

                entity.Property(e => e.irtaxid)
                    .HasMaxLength(100)
                    .IsUnicode(false)
                    .HasColumnName("irtaxid");

                entity.Property(e => e.TaxTaxId)
                    .HasMaxLength(100)
                    .IsUnicode(false)
                    .HasColumnName("tax_TaxId");

                entity.Property(e => e.TaxUid)
                    .HasMaxLength(100)
                    .IsUnicode(false)
                    .HasColumnName("tax_Uid");

                entity.Property(e => e.Taxid)
                    .HasMaxLength(50)
                    .IsUnicode(false)
                    .HasColumnName("taxid");

                entity.Property(e => e.Tbill).HasColumnName("tbill");

                entity.Property(e => e.Tdis).HasColumnName("tdis");

                entity.Property(e => e.Tinb)
                    .HasMaxLength(50)
                    .IsUnicode(false)
                    .HasColumnName("tinb");

                entity.Property(e => e.Tins)
                    .HasMaxLength(50)
                    .IsUnicode(false)
                    .HasColumnName("tins");

                entity.Property(e => e.Tob).HasColumnName("tob");

                // decimal(18, 2) holds up to sixteen digits before the point and two after it.
                entity.Property(e => e.Tocv)
                    .HasColumnType("decimal(18, 2)")
                    .HasColumnName("tocv");

                entity.Property(e => e.Todam).HasColumnName("todam");

                entity.Property(e => e.Tonw)
                    .HasColumnType("decimal(18, 2)")
                    .HasColumnName("tonw");

                entity.Property(e => e.Torv).HasColumnName("torv");

                entity.Property(e => e.Tprdis).HasColumnName("tprdis");

                entity.Property(e => e.Tvam).HasColumnName("tvam");
            });

            modelBuilder.Entity<TaxInvoiceRow>(entity =>
            {
                // Composite key: NorrevanRowId only has to be unique within one invoice number. By
                // convention EF Core generates no values for the parts of a composite key, so both
                // must be set before Add.
                entity.HasKey(e => new { e.NorrevanInvoiceNo, e.NorrevanRowId });

                entity.ToTable("TaxInvoice_Row");

                // Holds the header's invoice number, but no relationship is configured in this
                // model, so EF Core neither links nor loads the header row.
                entity.Property(e => e.NorrevanInvoiceNo).HasColumnName("norrevan_InvoiceNo");

                entity.Property(e => e.NorrevanRowId).HasColumnName("norrevan_RowID");

                entity.Property(e => e.Adis).HasColumnName("adis");

                entity.Property(e => e.Am)
                    .HasColumnType("decimal(18, 2)")
                    .HasColumnName("am");

                entity.Property(e => e.Dis).HasColumnName("dis");

                entity.Property(e => e.Fee)
                    .HasColumnType("decimal(18, 2)")
                    .HasColumnName("fee");

                entity.Property(e => e.Odam).HasColumnName("odam");

                entity.Property(e => e.Odr)
                    .HasColumnType("decimal(18, 2)")
                    .HasColumnName("odr");

                entity.Property(e => e.Olam).HasColumnName("olam");

                entity.Property(e => e.Olr)
                    .HasColumnType("decimal(18, 2)")
                    .HasColumnName("olr");

                entity.Property(e => e.Prdis).HasColumnName("prdis");

                entity.Property(e => e.Sstid)
                    .HasMaxLength(50)
                    .IsUnicode(false)
                    .HasColumnName("sstid");

                // varchar(1000), the widest text column in the model.
                entity.Property(e => e.Sstt)
                    .HasMaxLength(1000)
                    .IsUnicode(false)
                    .HasColumnName("sstt");

                entity.Property(e => e.Tsstam).HasColumnName("tsstam");

                entity.Property(e => e.Vam).HasColumnName("vam");

                entity.Property(e => e.Vra)
                    .HasColumnType("decimal(18, 2)")
                    .HasColumnName("vra");
            });
            modelBuilder.Entity<TaxInvoiceLog>(entity =>
            {
                entity.ToTable("TaxInvoiceLog");
                // There is no HasKey call: EF Core takes Id as the key from its name and, since it
                // is a long without ValueGeneratedNever, expects the database to generate it on
                // insert.
                entity.Property(e => e.Id).HasColumnName("id");

                // No column name is given, so the column keeps the property name, as varchar(100).
                entity.Property(e => e.ComputerName)
                    .HasMaxLength(100)
                    .IsUnicode(false);

                // The invoice number is stored without a configured relationship, so any number of
                // log rows can carry the same invoice number.
                entity.Property(e => e.NorrevanInvoiceNo).HasColumnName("norrevan_InvoiceNo");

                entity.Property(e => e.IpAddress)
                    .HasMaxLength(20)
                    .IsUnicode(false);

                // SQL Server datetime starts in 1753, so SendingTime must be set: an unset
                // DateTime (year 1) is out of range and the insert fails.
                entity.Property(e => e.SendingTime).HasColumnType("datetime");

                // Nullable, so a log row can be written without a user.
                entity.Property(e => e.UserId).HasColumnName("UserID");
            });

        }

    }
}
