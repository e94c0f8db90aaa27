/*
 * Seeds three orders once and runs every query test against them, so the results are fixed by the
 * seed data. OrderQueryFixture saves Alpha and Charlie as the host's user and Bravo as a second
 * user, and records each saved id by name. OrderQueryTests then calls the service's query methods
 * and compares the names that come back. Most checks sort the names, so they test which orders
 * match. The sorting tests keep the returned order.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using Xunit;

namespace GALREVAN.OrderService.Tests
{
    /// <summary>
    /// Three orders saved as a host saves them: Alpha (an order of the host's user), Bravo (an order
    /// of "cust-b", saved by another user) and Charlie (a cart of the host's user).
    /// </summary>
    public sealed class OrderQueryFixture : IAsyncLifetime
    {
        /// <summary>
        /// One host, and so one store, is shared by every test in the class. Tests here only read,
        /// so the seeded rows stay as saved.
        /// </summary>
        public readonly TestHost Host = new();
        /// <summary>
        /// The second actor. Bravo is the only order it saves, so the CreatedByUserId filter should
        /// return Bravo alone.
        /// </summary>
        public readonly RequestUser OtherUser = new() { UserId = Guid.NewGuid(), UserName = "b", FullName = "Tran Thi B" };
        /// <summary>
        /// Saved ids keyed by order name. The ListId filter test reads its ids from here.
        /// </summary>
        public readonly Dictionary<string, Guid> Ids = new();

        /// <summary>
        /// xUnit calls this once before the first test of the class. The created, payment, term-end
        /// and order dates are fixed so the date filters give known results. Last-modified dates
        /// are not set here, so they come from the time of saving.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Alpha and Charlie use the host user's id as their customer id, so customer filters
            // on that id match both.
            var user = Host.User.UserId.ToString();
            await Save(Host.User, new OrderGroup
            {
                Type = "Order", Name = "Alpha", CustomerId = user, CustomerName = "Nguyen Van An", WorkflowState = "Draft",
                CreatedOnDate = new DateTime(2024, 3, 10, 10, 0, 0), CustomTermEndDate = new DateTime(2024, 6, 1, 10, 0, 0),
                LastPaymentDate = new DateTime(2024, 3, 11, 9, 0, 0), OrderDate = new DateTime(2024, 3, 10, 10, 0, 0),
                OrderFormsTotal = 100, CreatedChannel = "Web",
                MetadataContentObjs = new() { new MetadataValue { FieldName = "Region", FieldValues = "North" } },
            });
            // Bravo is the only order with a status, IsSync set to true, a total of 200 and the
            // "App" channel. Each of those filters should therefore return Bravo alone.
            await Save(OtherUser, new OrderGroup
            {
                Type = "Order", Name = "Bravo", CustomerId = "cust-b", CustomerName = "Tran Thi B", WorkflowState = "Done",
                StatusEnumObj = OrderStatusEnum.Paid, IsSync = true,
                CreatedOnDate = new DateTime(2024, 3, 12, 8, 0, 0), CustomTermEndDate = new DateTime(2024, 7, 1, 10, 0, 0),
                LastPaymentDate = new DateTime(2024, 4, 1, 10, 0, 0), OrderDate = new DateTime(2024, 4, 2, 10, 0, 0),
                OrderFormsTotal = 200, CreatedChannel = "App",
                MetadataContentObjs = new() { new MetadataValue { FieldName = "Region", FieldValues = "South" } },
            });
            // Charlie is a cart with IsSync explicitly false and no order, payment or term-end
            // dates. Date filters on those fields never match it.
            await Save(Host.User, new OrderGroup
            {
                Type = "Cart", Name = "Charlie", CustomerId = user, IsSync = false, CreatedOnDate = new DateTime(2024, 5, 1, 10, 0, 0),
            });
        }

        private async Task Save(RequestUser actor, OrderGroup order)
        {
            // Saves through the service with the given actor and stores the returned id under the
            // order's name. A repeated name would overwrite the earlier id.
            Ids[order.Name] = (await Host.Get<IOrderService>().SaveAsync(TestHost.ApplicationId, order, actor)).Id;
        }

        public Task DisposeAsync()
        {
            // Disposing the host ends the shared store after the last test in the class.
            Host.Dispose();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Querying orders, and the filters, paging and sorting it rests on.
    /// </summary>
    public class OrderQueryTests : IClassFixture<OrderQueryFixture>
    {
        private static readonly Guid App = TestHost.ApplicationId;
        private readonly OrderQueryFixture _fixture;
        private readonly IOrderService _service;

        public OrderQueryTests(OrderQueryFixture fixture)
        {
            _fixture = fixture;
            _service = fixture.Host.Get<IOrderService>();
        }

        /// <summary>
        /// With sorted true, the names are ordered alphabetically, so the result order does not
        /// affect the check. Pass false to check the order the service returned.
        /// </summary>
        private static string Names(Pagination<IOrderGroup> page, bool sorted = true) =>
            string.Join(",", sorted ? page.Content.Select(x => x.Name).OrderBy(x => x) : page.Content.Select(x => x.Name));

        [Fact]
        public async Task QueryOrders_AllByUserAndByCustomer()
        {
            var user = _fixture.Host.User;
            // Without a filter every seeded order comes back. Filtering by the host's user leaves
            // Alpha and Charlie, the two orders it saved whose customer id is also its own.
            Assert.Equal("Alpha,Bravo,Charlie", Names(await _service.GetAllAsync(App, new BaseOrderQueryModel())));
            Assert.Equal("Alpha,Charlie", Names(await _service.GetAllByUser(App, new BaseOrderQueryModel(), user)));
            Assert.Equal("Bravo", Names(await _service.GetAllByCustomerIdAsync(App, "cust-b")));
            // The customer id matches both Alpha and Charlie. The extra Type filter drops Charlie,
            // which is a cart.
            Assert.Equal("Alpha", Names(await _service.GetAllByCustomerIdAsync(App, user.UserId.ToString(), new BaseOrderQueryModel { Type = "Order" })));
            // The repository's own page: the last modified first.
            var page = await _fixture.Host.Get<IOrderGroupRepository>().GetAllAsync(App, new BaseOrderQueryModel());
            Assert.Equal("Charlie,Bravo,Alpha", string.Join(",", page.Content.Select(x => x.Name)));
        }

        /// <summary>
        /// Each row names one filter set in the switch below and the sorted names it must return.
        /// </summary>
        [Theory]
        [InlineData("Type", "Charlie")]
        [InlineData("Status", "Bravo")]
        [InlineData("IsSyncTrue", "Bravo")]
        [InlineData("IsSyncFalseMatchesNull", "Alpha,Charlie")]
        [InlineData("WorkflowStates", "Alpha,Bravo")]
        [InlineData("CustomerIdIgnoringCase", "Alpha,Charlie")]
        [InlineData("CreateOnDateFromWidenedToMidnight", "Bravo,Charlie")]
        [InlineData("CreateOnDateToWidenedToDayEnd", "Alpha,Bravo")]
        [InlineData("LastModifiedOnDateWidened", "Alpha,Bravo,Charlie")]
        [InlineData("CustomTermEndDateWidened", "Alpha,Bravo")]
        [InlineData("LastPaymentDateByDay", "Alpha")]
        [InlineData("OrderDate", "Bravo")]
        [InlineData("OrderDateRange", "Alpha")]
        [InlineData("OrderDateMonth", "Bravo")]
        [InlineData("OrderFormsTotal", "Bravo")]
        [InlineData("CreatedByUserId", "Bravo")]
        [InlineData("LastModifiedByUserId", "Alpha,Charlie")]
        [InlineData("CreatedChannelIgnoringCase", "Alpha")]
        [InlineData("ListId", "Alpha,Charlie")]
        [InlineData("FullTextSearch", "Bravo")]
        [InlineData("ListTextSearchAnyTerm", "Alpha,Bravo")]
        [InlineData("Metadata", "Alpha")]
        public async Task GetAll_AppliesEachFilter(string filter, string expected)
        {
            // All three orders are saved while the tests run, so last-modified dates fall on
            // today. The range from today 23:00 to today 00:00 still matches all three, because
            // the from bound moves back to midnight and the to bound moves to the day's end.
            var today = DateTime.UtcNow.Date;
            // Widening example: a from bound of 12 March 20:00 becomes 12 March 00:00, so Bravo,
            // created at 08:00 that day, matches along with Charlie. A to bound of 12 March 06:00
            // becomes the end of that day, so Alpha and Bravo match. The term-end range 1 June
            // 23:00 to 1 July 05:00 likewise takes in Alpha at 1 June 10:00 and Bravo at 1 July
            // 10:00.
            var query = filter switch
            {
                "Type" => new BaseOrderQueryModel { Type = "Cart" },
                "Status" => new BaseOrderQueryModel { StatusEnumObj = OrderStatusEnum.Paid },
                "IsSyncTrue" => new BaseOrderQueryModel { IsSync = true },
                "IsSyncFalseMatchesNull" => new BaseOrderQueryModel { IsSync = false },
                "WorkflowStates" => new BaseOrderQueryModel { WorkflowStates = new() { "Done", "Draft" } },
                "CustomerIdIgnoringCase" => new BaseOrderQueryModel { CustomerId = _fixture.Host.User.UserId.ToString().ToUpperInvariant() },
                "CreateOnDateFromWidenedToMidnight" => new BaseOrderQueryModel { CreateOnDateFrom = new DateTime(2024, 3, 12, 20, 0, 0) },
                "CreateOnDateToWidenedToDayEnd" => new BaseOrderQueryModel { CreateOnDateTo = new DateTime(2024, 3, 12, 6, 0, 0) },
                "LastModifiedOnDateWidened" => new BaseOrderQueryModel { LastModifiedOnDateFrom = today.AddHours(23), LastModifiedOnDateTo = today },
                "CustomTermEndDateWidened" => new BaseOrderQueryModel { CustomTermEndDateFrom = new DateTime(2024, 6, 1, 23, 0, 0), CustomTermEndDateTo = new DateTime(2024, 7, 1, 5, 0, 0) },
                "LastPaymentDateByDay" => new BaseOrderQueryModel { LastPaymentDateFrom = new DateTime(2024, 3, 11, 23, 0, 0), LastPaymentDateTo = new DateTime(2024, 3, 11) },
                "OrderDate" => new BaseOrderQueryModel { OrderDate = new DateTime(2024, 4, 2, 15, 0, 0) },
                "OrderDateRange" => new BaseOrderQueryModel { OrderDateFrom = new DateTime(2024, 3, 10, 23, 0, 0), OrderDateTo = new DateTime(2024, 3, 31) },
                "OrderDateMonth" => new BaseOrderQueryModel { OrderDateMonth = new DateTime(2024, 4, 15) },
                "OrderFormsTotal" => new BaseOrderQueryModel { OrderFormsTotal = 200 },
                "CreatedByUserId" => new BaseOrderQueryModel { CreatedByUserId = _fixture.OtherUser.UserId },
                "LastModifiedByUserId" => new BaseOrderQueryModel { LastModifiedByUserId = _fixture.Host.User.UserId },
                "CreatedChannelIgnoringCase" => new BaseOrderQueryModel { CreatedChannel = "web" },
                "ListId" => new BaseOrderQueryModel { ListId = new[] { _fixture.Ids["Alpha"], _fixture.Ids["Charlie"] } },
                "FullTextSearch" => new BaseOrderQueryModel { FullTextSearch = "Tran" },
                "ListTextSearchAnyTerm" => new BaseOrderQueryModel { ListTextSearch = new() { "Alph", "cust-b" } },
                _ => new BaseOrderQueryModel
                {
                    MetaDataQueries = new()
                    {
                        new MetadataFilterQuery
                        {
                            // The field name and value are lowercase, while Alpha stores "Region"
                            // and "North". The expected match therefore shows that metadata text
                            // comparison ignores case.
                            Filters = new() { new MetadataFilterObject { FieldName = "region", Compare = new() { new CompareModel { FieldValues = "north", FieldOperator = "EQ", DataType = "TEXT" } } } },
                        },
                    },
                },
            };

            // OrderDate 2 April 15:00 matches Bravo at 2 April 10:00 by day. OrderDateMonth 15
            // April matches Bravo's April date. "Tran" matches only Bravo's customer name. The
            // list search matches an order if any term hits: "Alph" matches Alpha's name and
            // "cust-b" matches Bravo's customer id.
            Assert.Equal(expected, Names(await _service.GetAllAsync(App, query)));
        }

        [Fact]
        public async Task GetAll_PagesWithTotalsAndDefaults()
        {
            // Page 2 of size 2 over three matches holds only the third one.
            var page = await _service.GetAllAsync(App, new BaseOrderQueryModel { PageSize = 2, CurrentPage = 2 });
            // TotalRecords counts every match, not just the rows on this page.
            Assert.Equal((3, 2, 2), (page.TotalRecords, page.CurrentPage, page.PageSize));
            Assert.Equal("Charlie", Names(page));

            // Without paging values, the page is 1 and the page size is 20.
            var first = await _service.GetAllAsync(App, new BaseOrderQueryModel());
            Assert.Equal((3, 1, 20), (first.TotalRecords, first.CurrentPage, first.PageSize));
        }

        [Theory]
        [InlineData(null, "Bravo,Alpha,Charlie")]
        [InlineData("-Name", "Charlie,Bravo,Alpha")]
        public async Task GetAll_SortsByNewestNumberOrByGivenField(string sort, string expected)
        {
            // Without a sort, the expected order is Bravo, then Alpha, then Charlie, the cart with
            // no order number. "-Name" sorts by name, descending.
            Assert.Equal(expected, Names(await _service.GetAllAsync(App, new BaseOrderQueryModel { Sort = sort }), false));
        }
    }
}
