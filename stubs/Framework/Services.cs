// Stand-in for the maker's shared framework (GALREVAN.Framework), written for this project:
// the cache service, the logging service, the settings readers and the request helpers.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging.Models.Enums;

namespace GALREVAN.Framework.Cache
{
    /// <summary>
    /// A cache of values by key.
    /// </summary>
    public interface ICacheService
    {
        /// <summary>
        /// The cached value, else the factory's result, which is kept unless it is null.
        /// </summary>
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);
        Task Set<T>(string key, T value);
        void Remove(string key);
    }

    public class MemoryCacheService : ICacheService
    {
        private readonly IMemoryCache _cache;

        public MemoryCacheService(IMemoryCache cache)
        {
            _cache = cache;
        }

        public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            if (_cache.TryGetValue(key, out T value))
            {
                return value;
            }
            value = await factory();
            await Set(key, value);
            return value;
        }

        public Task Set<T>(string key, T value)
        {
            if (value != null)
            {
                _cache.Set(key, value);
            }
            return Task.CompletedTask;
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }
    }
}

namespace GALREVAN.Framework.Cache.Integrations
{
    public static class CacheServiceCollectionExtensions
    {
        public static IServiceCollection RegisterCacheComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddMemoryCache();
            services.AddSingleton<ICacheService, MemoryCacheService>();
            return services;
        }
    }
}

namespace GALREVAN.Framework.Logging.Models.Enums
{
    public enum ActionEvent
    {
        UpdateEntity
    }
}

namespace GALREVAN.Framework.Logging
{
    /// <summary>
    /// Records what a user did to an entity.
    /// </summary>
    public interface ILoggingService
    {
        void TrackEvent(Guid applicationId, RequestUser actor, string module, ActionEvent action, string entityName, string entityId, string message);
    }

    /// <summary>
    /// Writes the tracked events through Microsoft.Extensions.Logging.
    /// </summary>
    public class LoggingService : ILoggingService
    {
        private readonly ILogger<LoggingService> _logger;

        public LoggingService(ILogger<LoggingService> logger)
        {
            _logger = logger;
        }

        public void TrackEvent(Guid applicationId, RequestUser actor, string module, ActionEvent action, string entityName, string entityId, string message)
        {
            _logger.LogInformation("[{ApplicationId}] {UserId} {Module} {Action} {EntityName} {EntityId}: {Message}",
                applicationId, actor?.UserId, module, action, entityName, entityId, message);
        }
    }
}

namespace GALREVAN.Framework.Configuration
{
    public static class SettingExtensions
    {
        /// <summary>
        /// The setting named name of type T: section "{T}:{name}"; null when absent.
        /// </summary>
        public static T GetSetting<T>(this IConfiguration configuration, string name)
        {
            return configuration.GetSection($"{typeof(T).Name}:{name}").Get<T>();
        }

        /// <summary>
        /// The "Default" setting of type T.
        /// </summary>
        public static T GetDefaultSetting<T>(this IConfiguration configuration)
        {
            return configuration.GetSetting<T>("Default");
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    public static class HttpRequestUtils
    {
        public const string ApplicationIdHeader = "ApplicationId";

        /// <summary>
        /// The application id of the request's ApplicationId header, or null.
        /// </summary>
        public static Guid? GetApplicationId(HttpRequest request)
        {
            return Guid.TryParse(request.Headers[ApplicationIdHeader].ToString(), out var id) ? id : null;
        }
    }
}
