namespace GALREVAN.OrderService.DB
{
    /// <summary>
    /// Database settings of the order service: the connection string of its database.
    /// </summary>
    public class OrderServiceDBSettings
    {
        public string ConnectionString { get; set; }
    }
}
