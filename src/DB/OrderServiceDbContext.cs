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
