/*
 * Registers the order service's dependencies: cache and sequence components, the order database
 * context, the component license, and scoped calculators, factories, repositories, services,
 * interceptors and export services. The database registration depends on configuration: with a
 * usable default setting, a transient context picks its connection string from the application id
 * on the current HTTP request; otherwise a pooled context with one fixed connection string is
 * registered. The bindings made at the end are all scoped, so within one request scope each
 * consumer of an interface shares a single instance.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.OrderService.Entities;
using GALREVAN.BaseService.Business;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Cache.Integrations;
using GALREVAN.Framework.Configuration;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.OrderService.Business.Payment;
using GALREVAN.OrderService.Business.Payment.Export;
using GALREVAN.OrderService.DB;
using Syncfusion.Licensing;

namespace GALREVAN.OrderService.Business
{
    public static class OrderServiceCollectionExtensions
    {
        public static IServiceCollection RegisterOrderServiceComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.RegisterCacheComponents(configuration);
            services.RegisterSequenceServiceComponents(configuration);
            var defaultDbSetting = configuration.GetDefaultSetting<OrderServiceDBSettings>();
            // A default setting with a non-blank connection string selects per-tenant resolution;
            // a missing setting or a blank string falls through to the pooled branch.
            if (defaultDbSetting is not null && !string.IsNullOrWhiteSpace(defaultDbSetting.ConnectionString))
            {
                // Each resolution yields a new context instance; its connection string is chosen
                // inside this lambda from the request visible through IHttpContextAccessor.
                services.AddDbContext<OrderServiceDbContext>((serviceProvider, optionsBuilder) =>
                {
                    var connectionString = defaultDbSetting.ConnectionString;
                    var httpContextAccessor = serviceProvider.GetService<IHttpContextAccessor>();
                    // Outside an HTTP request, or when the request carries no application id, the
                    // default connection string is kept.
                    if (httpContextAccessor is not null)
                    {
                        if (httpContextAccessor.HttpContext?.Request is not null)
                        {
                            var applicationId = HttpRequestUtils.GetApplicationId(httpContextAccessor.HttpContext.Request);
                            if (applicationId.HasValue)
                            {
                                // The application id's string form names the tenant's settings.
                                var customDbSetting = configuration.GetSetting<OrderServiceDBSettings>(applicationId.ToString());
                                if (customDbSetting is null || string.IsNullOrWhiteSpace(customDbSetting.ConnectionString))
                                {
                                    // If the tenant has no usable setting, the shared "DbSettings"
                                    // section is tried next. A blank connection string there keeps
                                    // the default.
                                    customDbSetting = configuration.GetSection("DbSettings").Get<OrderServiceDBSettings>();
                                }

                                if (customDbSetting is not null && !string.IsNullOrWhiteSpace(customDbSetting.ConnectionString))
                                {
                                    connectionString = customDbSetting.ConnectionString;
                                }
                            }
                        }
                    }

                    optionsBuilder.UseSqlServer(connectionString);
                }, ServiceLifetime.Transient);
            }
            else
            {
                // Without a usable default setting, the OrderServiceDBSettings section is read,
                // then DbSettings when that section's connection string is missing or blank.
                var defaultDBSettings = configuration.GetSection("OrderServiceDBSettings").Get<OrderServiceDBSettings>();
                if (defaultDBSettings is null || string.IsNullOrWhiteSpace(defaultDBSettings.ConnectionString))
                {
                    defaultDBSettings = configuration.GetSection("DbSettings").Get<OrderServiceDBSettings>();
                }

                // The pool keeps up to 1024 context instances for reuse; the connection string is
                // fixed when the options are built, so no per-tenant choice is made in this mode.
                services.AddDbContextPool<OrderServiceDbContext>(x => x.UseSqlServer(defaultDBSettings.ConnectionString), 1024);
            }
            // Registers the Syncfusion license as a side effect of this method, so it happens
            // whenever these components are registered.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            services.AddScoped<ILineItemCalculator, DefaultLineItemCalculator>();
            services.AddScoped<IOrderFormCalculator, DefaultOrderFormCalculator>();
            services.AddScoped<IOrderStatusCalculator, DefaultOrderStatusCalculator>();
            services.AddScoped<IShipmentCalculator, DefaultShipmentCalculator>();
            services.AddScoped<ITaxCalculator, DefaultTaxCalculator>();
            services.AddScoped<IOrderCalculator, DefaultOrderCalculator>();

            services.AddScoped<IOrderGroupFactory, OrderGroupFactory>();
            services.AddScoped<IOrderFormFactory, OrderFormFactory>();
            services.AddScoped<IOrderAddressFactory, OrderAddressFactory>();
            services.AddScoped<IOrderLineItemFactory, OrderLineItemFactory>();
            services.AddScoped<IOrderPaymentFactory, OrderPaymentFactory>();

            // The repositories take the context registered above; in the transient branch each
            // repository resolved in a scope gets its own context instance.
            services.AddScoped<IOrderAddressRepository, DapperOrderAddressRepository>();
            services.AddScoped<IOrderFormRepository, DapperOrderFormRepository>();
            services.AddScoped<IOrderLineItemRepository, DapperOrderLineItemRepository>();
            services.AddScoped<IOrderPaymentRepository, DapperOrderPaymentRepository>();
            services.AddScoped<IOrderGroupRepository, DapperOrderGroupRepository>();
            
            services.AddScoped<IOrderLineItemService, OrderLineItemService>();
            services.AddScoped<IOrderService, OrderService>();
            services.AddScoped<ICartService, CartService>();
            services.AddScoped<IPaymentService, PaymentService>();
            services.AddScoped<IOrderFormService, OrderFormService>();

            services.AddScoped<IOrderGroupAfterSavedInterceptor, LogOrderGroupAfterSavedInterceptor>();
            services.AddScoped<IOrderGroupAfterDeletedInterceptor, LogOrderGroupAfterDeletedInterceptor>();
            
            // Binds the transaction control repository to the Dapper subclass, so its overridden
            // reads and saves replace the EF base versions while its other members still come from
            // the base.
            services.AddScoped<IPaymentTransactionControlRepository, DapperPaymentTransactionControlRepository>();
            services.AddScoped<ITransactionControlPeriodRepository, EfTransactionControlPeriodRepository>();

            services.AddScoped<IPaymentExportService, PaymentExportService>();
            services.AddScoped<IPaymentTransactionControlExportService, Payment.Export.PaymentTransactionControlExportService>();

            return services;
        }
    }
}
