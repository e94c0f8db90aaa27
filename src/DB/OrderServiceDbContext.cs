using Microsoft.EntityFrameworkCore;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.DB
{
    /// <summary>
    /// The order service's database. Table names are the set names, as the given SQL uses them.
    /// </summary>
    public class OrderServiceDbContext : DbContext
    {
        public OrderServiceDbContext(DbContextOptions<OrderServiceDbContext> options) : base(options)
        {
            // The code attaches every entity it writes itself (Add, Update, Remove), and a context
            // lives as long as its scope: so that a second write of a row in the same scope does not
            // meet an instance of it still tracked, the context keeps neither what it reads nor,
            // once saved, what it wrote.
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            var result = base.SaveChanges(acceptAllChangesOnSuccess);
            ChangeTracker.Clear();
            return result;
        }

        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            ChangeTracker.Clear();
            return result;
        }

        public DbSet<BaseOrderEntity> BaseOrders { get; set; }
        public DbSet<BaseOrderFormEntity> BaseOrderForms { get; set; }
        public DbSet<BaseOrderAddressEntity> BaseOrderAddresses { get; set; }
        public DbSet<BaseOrderLineItemEntity> BaseOrderLineItems { get; set; }
        public DbSet<BaseOrderFormPaymentEntity> BaseOrderFormPayments { get; set; }
        public DbSet<OrderFormPaymentTransactionControlEntity> OrderFormPaymentTransactionControl { get; set; }
        public DbSet<TransactionControlPeriodEntity> TransactionControlPeriods { get; set; }
    }
}
