/*
 * Maps order addresses both ways between the BaseOrderAddressEntity stored form and the
 * OrderAddress model, each direction with single and collection overloads, all asynchronous.
 */
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderAddressFactory
    {
        Task<OrderAddress> MapperOrderAddress(BaseOrderAddressEntity orderAddress);

        Task<IEnumerable<OrderAddress>> MapperOrderAddress(IEnumerable<BaseOrderAddressEntity> orderAddresses);

        Task<BaseOrderAddressEntity> MapperOrderAddressEntity(OrderAddress orderAddress);

        Task<IEnumerable<BaseOrderAddressEntity>> MapperOrderAddressEntity(IEnumerable<OrderAddress> orderAddresses);
    }
}
