using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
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
            var registered = host.Services.Where(x => x.ServiceType.Namespace?.StartsWith("GALREVAN.OrderService") == true).ToList();
            Assert.Contains(registered, x => x.ServiceType == typeof(IOrderService));
            foreach (var descriptor in registered)
            {
                Assert.NotNull(host.Scope.ServiceProvider.GetRequiredService(descriptor.ServiceType));
            }
        }
    }
}
