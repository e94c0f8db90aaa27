/*
 * Checks the order service wiring through TestHost: each registered closed service type resolves,
 * and a request's application id header selects its database. A third test checks that saving and
 * then deleting a cart leaves matching log lines.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.DB;
using Xunit;

namespace GALREVAN.OrderService.Tests
{
    public class WiringTests
    {
        [Fact]
        public void EveryRegisteredServiceResolves()
        {
            using var host = new TestHost();
            Assert.Contains(host.Registered, x => x.ServiceType == typeof(IOrderService));
            // Open generic definitions cannot be resolved directly, so only closed service types
            // are checked.
            foreach (var descriptor in host.Registered.Where(x => !x.ServiceType.IsGenericTypeDefinition))
            {
                Assert.NotNull(host.Scope.ServiceProvider.GetRequiredService(descriptor.ServiceType));
            }
        }

        [Fact]
        public void TheDatabaseFollowsTheApplicationIdOfTheRequest()
        {
            var tenant = Guid.NewGuid();
            // Adds a connection string for one extra application id, placed in the host's temp
            // folder via the {folder} token.
            using var host = new TestHost(new() { [$"OrderServiceDBSettings:{tenant}:ConnectionString"] = "Data Source={folder}/tenant.db" });
            var accessor = host.Get<IHttpContextAccessor>();

            string DataSourceFor(Guid applicationId)
            {
                // A new HttpContext on each call keeps the previous call's header from carrying
                // over, since the accessor is shared.
                accessor.HttpContext = new DefaultHttpContext();
                accessor.HttpContext.Request.Headers[HttpRequestUtils.ApplicationIdHeader] = applicationId.ToString();
                // A new scope per call makes the context get created after the header is set.
                using var request = host.Provider.CreateScope();
                return Path.GetFileName(request.ServiceProvider.GetRequiredService<OrderServiceDbContext>().Database.GetDbConnection().DataSource);
            }

            Assert.Equal("tenant.db", DataSourceFor(tenant));
            // An application id with no own setting falls back to the Default connection,
            // orders.db.
            Assert.Equal("orders.db", DataSourceFor(Guid.NewGuid()));
        }

        [Fact]
        public async Task SaveAndDeleteRunTheLogInterceptors()
        {
            using var host = new TestHost();
            var cart = await host.Get<ICartService>().GetCart(TestHost.ApplicationId, host.User);
            await host.Get<IOrderService>().DeleteAsync(TestHost.ApplicationId, cart.Id, host.User);

            Assert.Contains(host.Logs, x => x.Contains($"OrderGroup {cart.Id}: ModifyBaseOrder[type:Cart]"));
            Assert.Contains(host.Logs, x => x.Contains($"OrderGroup {cart.Id}: DeleteBaseOrder[type:Cart]"));
        }
    }
}
