/*
 * Serves order line items by passing each read and write to the line item repository, and for most
 * methods turns the stored entities into ILineItem objects through the factory. Saves go both
 * ways: incoming items are converted to entities by the factory, saved by the repository, and the
 * saved entities are mapped back. The single-item save and patch overloads wrap their argument in
 * an array, call the batch overloads and return the first result. CountByItemIdAsync also reads
 * orders, to label per-line-item quantity totals with each order's number and name.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Interfaces;


namespace GALREVAN.OrderService.Business
{

    public class OrderLineItemService : IOrderLineItemService
    {
        private readonly IOrderLineItemRepository _lineItemRepository;
        private readonly IOrderGroupRepository _orderGroupRepository;
        private readonly IOrderLineItemFactory _orderLineItemFactory;

        public OrderLineItemService(
            IOrderLineItemRepository lineItemRepository,
            IOrderGroupRepository orderGroupRepository,
            IOrderLineItemFactory orderLineItemFactory
        )
        {
            _lineItemRepository = lineItemRepository;
            _orderGroupRepository = orderGroupRepository;
            _orderLineItemFactory = orderLineItemFactory;
        }

        /// <summary>
        /// Requests page 1 with a page size of 9999, so the result is a single page of at most that
        /// many items however many ids are passed.
        /// </summary>
        public async Task<IEnumerable<ILineItem>> GetAllByIdsAsync(Guid applicationId, List<Guid> ids)
        {
            var res = await GetAllAsync(applicationId, new OrderLineItemQueryModel { PageSize = 9999, CurrentPage = 1, ListId = ids });
            
            return res.Content;
        }

        /// <summary>
        /// Keeps the repository's total, page and page-size figures and replaces only the content
        /// with the factory-mapped items.
        /// </summary>
        public virtual async Task<Pagination<ILineItem>> GetAllAsync(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            var resGetAll = await _lineItemRepository.GetAllAsync(applicationId, queryModel);
            var lineItems = await _orderLineItemFactory.MapperOrderLineItem(resGetAll.Content);
            return new Pagination<ILineItem>(lineItems, resGetAll.TotalRecords, resGetAll.CurrentPage, resGetAll.PageSize);
        }

        public virtual async Task<IEnumerable<ILineItem>> GetByOrderAsync(
            Guid applicationId,
            Guid orderId
        )
        {
            var items = await _lineItemRepository.GetByOrderAsync(applicationId, orderId);
            return await _orderLineItemFactory.MapperOrderLineItem(items);
        }

        /// <summary>
        /// Totals quantities for line items whose ItemId is in itemIds and whose Type metadata
        /// equals orderType, returning an empty list when none match.
        /// </summary>
        public virtual async Task<IEnumerable<LineItemCountByItemIdModel>> CountByItemIdAsync(
            Guid applicationId,
            string orderType,
            List<string> itemIds
        )
        {
            var res = new List<LineItemCountByItemIdModel>();
            //lineItems
            var lineItems = await _lineItemRepository.ListAllAsync(
                applicationId,
                new OrderLineItemQueryModel {
                    ListItemId = itemIds,
                    MetaDataQueries = new List<MetadataFilterQuery> {
                        new MetadataFilterQuery {
                            CombineOperators = "AND",
                            LinkCombineOperators = "OR",
                            Filters = new List<MetadataFilterObject> {
                                new MetadataFilterObject {
                                    LinkCombineOperators = "AND",
                                    FieldName = "Type",
                                    Compare = new List<CompareModel> {
                                        new CompareModel {
                                            FieldValues = orderType,
                                            FieldOperator = "EQ",
                                            DataType = "TEXT"
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            );

            // The order query is skipped when no line item matches, so an empty match costs a
            // single repository call.
            if (lineItems.Any())
            {
                // Lazy projection that repeats an OrderId when one order has several matching line
                // items.
                var parentIds = lineItems.Select(x => x.OrderId);

                //orders
                var orders = await _orderGroupRepository.ListAllAsync(
                    applicationId,
                    new BaseOrderQueryModel
                    {
                        ListId = parentIds,
                        Type = orderType
                    }
                );

                // LineItemId is part of the key, so each entry is one line item, not one ItemId;
                // an order with two line items for item X yields two entries, each with its own
                // summed Quantity.
                var mappingData = lineItems.GroupBy(x => new {
                    x.LineItemId, x.ItemId, x.ItemName, x.OrderId
                }).Select(x => {

                    // Linear search of the loaded orders for each group; an order absent from that
                    // list, such as one whose Type differs, leaves OrderNumber and OrderName null.
                    var o = orders.FirstOrDefault(z => z.Id == x.Key.OrderId);
                    return new LineItemCountByItemIdModel
                    {
                        LineItemId = x.Key.LineItemId,
                        ItemId = x.Key.ItemId,
                        ItemName = x.Key.ItemName,
                        OrderId = x.Key.OrderId,
                        OrderNumber = o?.OrderNumber,
                        OrderName = o?.Name,
                        Quantity = x.Sum(z => z.Quantity)
                    };
                });

                // mappingData is lazy and is enumerated here, which is when the order lookups and
                // sums actually run.
                res.AddRange(mappingData);
            }

            return res;
        }

        public virtual async Task<ILineItem> FindAsync(
            Guid applicationId,
            Guid id
        )
        {
            var lineItem = await _lineItemRepository.FindAsync(applicationId, id);
            return await _orderLineItemFactory.MapperOrderLineItem(lineItem);
        }

        public virtual async Task<ILineItem> SaveAsync(Guid applicationId, ILineItem lineItem, Guid actorId)
        {
            // The batch overload converts the item through the factory.
            var res = await SaveAsync(applicationId, new[] { lineItem }, actorId);
            // FirstOrDefault gives null if the batch call returns no items.
            return res.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<ILineItem>> SaveAsync(Guid applicationId, IEnumerable<ILineItem> lineItems, Guid actorId)
        {
            // The as cast hands null to the factory for any item that is not an OrderLineItem.
            var orderLineItems = await lineItems.SelectAsync(async x => await _orderLineItemFactory.ConvertToLineItemEntity(x as OrderLineItem));
            var orderLineItemEntities = await _lineItemRepository.SaveAsync(applicationId, orderLineItems, actorId);
            return await _orderLineItemFactory.MapperOrderLineItem(orderLineItemEntities);
        }

        public virtual async Task<ILineItem> PatchUpdateAsync(Guid applicationId, Models.OrderLineItemPatchUpdateModel lineItem, Guid actorId)
        {
            var res = await PatchUpdateAsync(applicationId, new[] { lineItem }, actorId);
            // FirstOrDefault gives null if the batch patch returns no items.
            return res.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<ILineItem>> PatchUpdateAsync(Guid applicationId, IEnumerable<Models.OrderLineItemPatchUpdateModel> lineItems, Guid actorId)
        {
            // Patch models go to the repository as they are; only the returned entities pass
            // through the factory.
            var orderLineItemEntities = await _lineItemRepository.PatchUpdateAsync(applicationId, lineItems, actorId);
            return await _orderLineItemFactory.MapperOrderLineItem(orderLineItemEntities);
        }

        public virtual async Task<IEnumerable<ILineItem>> DeleteAsync(Guid applicationId, IEnumerable<Guid> ids, Guid actorId)
        {
            // The entities the repository returns for the deleted ids are mapped like any read
            // result.
            var orderLineItemEntities = await _lineItemRepository.DeleteAsync(applicationId, ids, actorId);
            return await _orderLineItemFactory.MapperOrderLineItem(orderLineItemEntities);
        }
    }
}
