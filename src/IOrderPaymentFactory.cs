/*
 * Declares asynchronous mappings between payment entities and the OrderPayment model: entity to
 * model for one item, a sequence or a paged result, and model or patch-update model back to
 * entity.
 */
using GALREVAN.OrderService.Entities;
using GALREVAN.Framework.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    public interface IOrderPaymentFactory
    {
        Task<OrderPayment> ConvertEntityToOrderPayment(BaseOrderFormPaymentEntity orderPayments);

        Task<IEnumerable<OrderPayment>> ConvertEntityToOrderPayment(IEnumerable<BaseOrderFormPaymentEntity> orderPayments);

        /// <summary>
        /// Keeps the paged wrapper on both sides, so callers get a Pagination of OrderPayment
        /// rather than a bare sequence.
        /// </summary>
        Task<Pagination<OrderPayment>> ConvertEntityToOrderPayment(Pagination<BaseOrderFormPaymentEntity> orderPayments);

        Task<BaseOrderFormPaymentEntity> MapperOrderPaymentEntity(OrderPayment orderPaymentsModel);

        Task<BaseOrderFormPaymentEntity> MapperOrderPaymentEntity(OrderPaymentPatchUpdateModel model);

        /// <summary>
        /// Receives an existing payment entity as well as the patch model, unlike the overload
        /// above.
        /// </summary>
        Task<BaseOrderFormPaymentEntity> MapperOrderPaymentEntity(OrderPaymentPatchUpdateModel model, BaseOrderFormPaymentEntity payment);

        Task<IEnumerable<BaseOrderFormPaymentEntity>> MapperOrderPaymentEntity(IEnumerable<OrderPayment> orderPayments);
    }
}
