/*
 * Converts between the stored entity BaseOrderFormPaymentEntity and the OrderPayment model, either
 * singly, as a sequence or as a page. Each AutoMapper-based conversion builds a mapper from a
 * fresh configuration on every call, using MemberList.None so unmatched members are not validated.
 * The Task-returning methods do their work synchronously and wrap the result with Task.FromResult,
 * while the sequence overloads pass each element through the single-item overload with
 * SelectAsync. The patch overloads skip AutoMapper and copy only PaymentId.
 */
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Entities;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    public class OrderPaymentFactory : IOrderPaymentFactory
    {
        public virtual Task<OrderPayment> ConvertEntityToOrderPayment(BaseOrderFormPaymentEntity orderPayments)
        {
            // A null entity gives back a completed task holding null instead of throwing.
            if (orderPayments == null)
                return Task.FromResult<OrderPayment>(null);
            var mapper = OrderPaymentMapper();
            OrderPayment result = mapper.Map<BaseOrderFormPaymentEntity, OrderPayment>(orderPayments);

            return Task.FromResult(result);
        }

        public virtual async Task<IEnumerable<OrderPayment>> ConvertEntityToOrderPayment(IEnumerable<BaseOrderFormPaymentEntity> orderPayments)
        {
            // Each element goes through the single-item overload, so null elements come back as
            // null entries.
            return await orderPayments.SelectAsync(async x => await ConvertEntityToOrderPayment(x));
        }

        public virtual async Task<Pagination<OrderPayment>> ConvertEntityToOrderPayment(Pagination<BaseOrderFormPaymentEntity> orderPaymentPage)
        {
            // Paging figures are copied from the source page and only Content is converted, so
            // TotalRecords stays the overall count rather than the number of items on this page.
            var result = new Pagination<OrderPayment>(orderPaymentPage.TotalRecords, orderPaymentPage.CurrentPage, orderPaymentPage.PageSize);
            var orderPayments = await orderPaymentPage.Content.SelectAsync(async x => await ConvertEntityToOrderPayment(x));
            result.Content = orderPayments.ToList();
            return result;
        }

        #region MAPPER RESULT
        public virtual Task<BaseOrderFormPaymentEntity> MapperOrderPaymentEntity(OrderPayment orderPaymentsModel)
        {
            var mapper = OrderPaymentMapper();
            var result = mapper.Map<OrderPayment, BaseOrderFormPaymentEntity>(orderPaymentsModel);

            return Task.FromResult(result);
        }

        public virtual Task<BaseOrderFormPaymentEntity> MapperOrderPaymentEntity(OrderPaymentPatchUpdateModel model)
        {
            return MapperOrderPaymentEntity(model, null);
        }

        /// <summary>
        /// A null payment gets a new entity; otherwise the given entity is updated in place and
        /// returned. PaymentId is copied only when the patch supplies it, so a patch with PaymentId
        /// null leaves an existing entity's PaymentId unchanged.
        /// </summary>
        public virtual Task<BaseOrderFormPaymentEntity> MapperOrderPaymentEntity(OrderPaymentPatchUpdateModel model, BaseOrderFormPaymentEntity payment)
        {
            if (payment == null)
            {
                payment = new BaseOrderFormPaymentEntity();
            }

            if (model.PaymentId.HasValue)
                payment.PaymentId = model.PaymentId.Value;

            return Task.FromResult(payment);
        }

        public virtual async Task<IEnumerable<BaseOrderFormPaymentEntity>> MapperOrderPaymentEntity(IEnumerable<OrderPayment> orderPayments)
        {
            return await orderPayments.SelectAsync(async x => await MapperOrderPaymentEntity(x));
        }
        #endregion

        /// <summary>
        /// AllowNullCollections keeps null source collections as null instead of empty, and
        /// AllowNullDestinationValues lets null source values map to null.
        /// </summary>
        private AutoMapper.IMapper OrderPaymentMapper()
        {
            var config = new AutoMapper.MapperConfiguration(cfg =>
            {
                cfg.AllowNullCollections = true;
                cfg.AllowNullDestinationValues = true;

                cfg.CreateMap<BaseOrderFormPaymentEntity, OrderPayment>(AutoMapper.MemberList.None);
                cfg.CreateMap<OrderPayment, BaseOrderFormPaymentEntity>(AutoMapper.MemberList.None);
            });
            return config.CreateMapper();
        }
    }
}
