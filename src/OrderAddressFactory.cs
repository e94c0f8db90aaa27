/*
 * Converts order address entities to OrderAddress models and back with AutoMapper. Every call
 * builds a new mapper configuration that holds maps in both directions. The list overloads map
 * each element through the single-item methods using SelectAsync. The async single-item methods do
 * no awaited work beyond Task.Delay(0).
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// OrderAddress 工厂
    /// </summary>
    public class OrderAddressFactory : IOrderAddressFactory
    {
        /// <summary>
        /// 实体对象转换Model
        /// </summary>
        public virtual async Task<OrderAddress> MapperOrderAddress(BaseOrderAddressEntity orderAddress)
        {
            // The configuration and mapper are rebuilt on every call, so mapping n addresses
            // builds n configurations.
            var mapper = OrderAddressMapper();
            await Task.Delay(0);
            return mapper.Map<BaseOrderAddressEntity, OrderAddress>(orderAddress);
        }

        /// <summary>
        /// 实体列表对象转换Model列表
        /// </summary>
        public virtual async Task<IEnumerable<OrderAddress>> MapperOrderAddress(IEnumerable<BaseOrderAddressEntity> orderAddresses)
        {
            return await orderAddresses.SelectAsync(async x => await MapperOrderAddress(x));
        }

        /// <summary>
        /// Model转换实体对象
        /// </summary>
        public virtual async Task<BaseOrderAddressEntity> MapperOrderAddressEntity(OrderAddress orderAddressModel)
        {
            var mapper = OrderAddressMapper();
            await Task.Delay(0);
            return mapper.Map<OrderAddress, BaseOrderAddressEntity>(orderAddressModel);
        }

        /// <summary>
        /// Model列表转换实体对象列表
        /// </summary>
        public virtual async Task<IEnumerable<BaseOrderAddressEntity>> MapperOrderAddressEntity(IEnumerable<OrderAddress> orderAddresses)
        {
            return await orderAddresses.SelectAsync(async x => await MapperOrderAddressEntity(x));
        }

        private IMapper OrderAddressMapper()
        {
            var config = new MapperConfiguration(cfg =>
            {
                // With these settings, a null source collection maps to null instead of an empty
                // collection, and null member values stay null.
                cfg.AllowNullCollections = true;
                cfg.AllowNullDestinationValues = true;
                // MemberList.None turns off validation of unmapped members, so properties with no
                // matching name are simply left unset.
                cfg.CreateMap<BaseOrderAddressEntity, OrderAddress>(MemberList.None);
                cfg.CreateMap<OrderAddress, BaseOrderAddressEntity>(MemberList.None);
            });
            // The same mapper serves both directions, because both maps live in one configuration.
            return config.CreateMapper();
        }


    }
}
