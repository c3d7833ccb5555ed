/*
 * Maps the module's entities to tables for EF Core and sets the limits of their string columns.
 * Saving adds one step before the normal ABP pipeline: each modified subscription item is given
 * the state its row still holds in the database, so handlers that run during the save can compare
 * the old state with the new one. That value lives only in memory, because the model ignores it as
 * a column.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Identity;
using Zaltavan.EC.FaceToFacePays;
using Zaltavan.EC.Payments;
using Zaltavan.EC.Resources;
using Zaltavan.EC.Subscriptions;

namespace Zaltavan.EC.EntityFrameworkCore;

public class ECDbContext : AbpDbContext<ECDbContext>
{
    public DbSet<Resource> Resources { get; set; }
    public DbSet<ResourceType> ResourceTypes { get; set; }
    public DbSet<ResourceCategory> ResourceCategories { get; set; }
    public DbSet<MeasureUnit> MeasureUnits { get; set; }
    public DbSet<Subscription> Subscriptions { get; set; }
    public DbSet<SubscriptionItem> SubscriptionItems { get; set; }
    public DbSet<SubscriptionChange> SubscriptionChanges { get; set; }
    public DbSet<SubscriptionItemChange> SubscriptionItemChanges { get; set; }
    public DbSet<SubscriptionItemObserver> SubscriptionItemObservers { get; set; }
    public DbSet<SubscriptionPayment> SubscriptionPayments { get; set; }
    public DbSet<FaceToFacePay> FaceToFacePays { get; set; }
    /// <summary>
    /// Identity users share this context with the module's own entities.
    /// </summary>
    public DbSet<IdentityUser> Users { get; set; }

    public ECDbContext(DbContextOptions<ECDbContext> options) : base(options)
    {
    }

    /// <summary>An updated subscription item carries its state before the change into its update event.</summary>
    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        // ToList takes a snapshot of the entries before the awaits below, so the tracker's set is
        // not enumerated while database reads are in progress. Each entry costs one round trip to
        // the database, so saving many changed items means as many reads.
        foreach (var entry in ChangeTracker.Entries<SubscriptionItem>().Where(e => e.State == EntityState.Modified).ToList())
        {
            // This value is read before the base save, while the row still holds the old state;
            // after the save it would return the new one. If the row no longer exists in the
            // database, the result is null and PreviousState becomes null instead of throwing.
            entry.Entity.PreviousState = (await entry.GetDatabaseValuesAsync(cancellationToken))?
                .GetValue<SubscriptionItemStatus>(nameof(SubscriptionItem.State));
        }

        // Runs the ordinary ABP save with PreviousState already set on every modified item.
        return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    /// <summary>String lengths as the entities' checks state them.</summary>
    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base configuration runs first so ABP can set up its own entities and conventions;
        // the settings below only add to it.
        base.OnModelCreating(builder);

        builder.Entity<Resource>(b =>
        {
            // Only Name is required for a resource; the other texts may be null but are capped in
            // length. On SQLite the length is written into the column type, but the database does
            // not enforce it.
            b.Property(x => x.Name).IsRequired().HasMaxLength(128);
            b.Property(x => x.DisplayName).HasMaxLength(128);
            b.Property(x => x.Alias).HasMaxLength(128);
            b.Property(x => x.Description).HasMaxLength(256);
        });
        builder.Entity<ResourceType>(b =>
        {
            b.Property(x => x.Name).IsRequired().HasMaxLength(64);
            b.Property(x => x.DisplayName).HasMaxLength(64);
            b.Property(x => x.Alias).HasMaxLength(64);
            b.Property(x => x.Description).HasMaxLength(128);
        });
        builder.Entity<ResourceCategory>(b =>
        {
            b.Property(x => x.Name).IsRequired().HasMaxLength(64);
            b.Property(x => x.DisplayName).HasMaxLength(64);
            b.Property(x => x.Alias).HasMaxLength(64);
            b.Property(x => x.Description).HasMaxLength(128);
        });
        builder.Entity<MeasureUnit>(b =>
        {
            b.Property(x => x.Name).IsRequired().HasMaxLength(64);
            b.Property(x => x.DisplayName).HasMaxLength(64);
            b.Property(x => x.Alias).HasMaxLength(64);
            b.Property(x => x.Description).HasMaxLength(128);
        });
        builder.Entity<Subscription>(b =>
        {
            b.Property(x => x.Name).HasMaxLength(128);
            b.Property(x => x.DisplayName).HasMaxLength(128);
            b.Property(x => x.Remark).HasMaxLength(256);
            b.Property(x => x.AmountNotEqualReason).HasMaxLength(265);
        });
        builder.Entity<SubscriptionItem>(b =>
        {
            // Subscription item limits come from shared constants instead of literals, so the
            // model stays in step with everything else that uses those constants.
            b.Property(x => x.Name).HasMaxLength(SubscriptionItemConsts.MaxNameLength);
            b.Property(x => x.Location).HasMaxLength(SubscriptionItemConsts.MaxLocationLength);
            b.Property(x => x.Description).HasMaxLength(SubscriptionItemConsts.MaxDescriptionLength);
            b.Property(x => x.Group).HasMaxLength(SubscriptionItemConsts.MaxGroupLength);
            b.Property(x => x.Title).HasMaxLength(SubscriptionItemConsts.MaxTitleLength);
            b.Property(x => x.Url).HasMaxLength(SubscriptionItemConsts.MaxUrlLength);
            b.Property(x => x.StartTimeStr).HasMaxLength(SubscriptionItemConsts.MaxStartTimeStrLength);
            b.Property(x => x.EndTimeStr).HasMaxLength(SubscriptionItemConsts.MaxEndTimeStrLength);
            b.Property(x => x.ClassNames).HasMaxLength(SubscriptionItemConsts.MaxClassNamesLength);
            // PreviousState is not mapped. It is filled only by SaveChangesAsync above and is
            // never stored or loaded.
            b.Ignore(x => x.PreviousState);
        });
        builder.Entity<SubscriptionChange>(b => b.Property(x => x.Remark).HasMaxLength(128));
        builder.Entity<SubscriptionItemChange>(b => b.Property(x => x.Remark).HasMaxLength(SubscriptionItemChangeConsts.MaxRemarkLength));
        builder.Entity<SubscriptionItemObserver>(b => b.Property(x => x.Remark).HasMaxLength(128));
        builder.Entity<SubscriptionPayment>(b =>
        {
            b.Property(x => x.Number).HasMaxLength(64);
            b.Property(x => x.Description).HasMaxLength(1024);
            b.Property(x => x.TransactionNumber).HasMaxLength(64);
            b.Property(x => x.BillNumber).HasMaxLength(64);
            b.Property(x => x.CancellationReason).HasMaxLength(256);
            // A subscription payment must carry a currency, while a face-to-face pay may leave its
            // currency null.
            b.Property(x => x.Currency).IsRequired().HasMaxLength(32);
            b.Property(x => x.CustomerRemark).HasMaxLength(512);
            b.Property(x => x.StaffRemark).HasMaxLength(512);
            b.Property(x => x.RefundableReason).HasMaxLength(256);
        });
        builder.Entity<FaceToFacePay>(b =>
        {
            // Number is the only required text of a face-to-face pay.
            b.Property(x => x.Number).IsRequired().HasMaxLength(128);
            b.Property(x => x.Currency).HasMaxLength(32);
            b.Property(x => x.Payer).HasMaxLength(128);
            b.Property(x => x.NoteToPayer).HasMaxLength(256);
            b.Property(x => x.PaymentMethodName).HasMaxLength(128);
            b.Property(x => x.FailureCode).HasMaxLength(32);
            b.Property(x => x.FailureMessage).HasMaxLength(128);
            b.Property(x => x.Description).HasMaxLength(256);
            b.Property(x => x.ReturnUrl).HasMaxLength(256);
            b.Property(x => x.CancelUrl).HasMaxLength(256);
        });
    }
}
