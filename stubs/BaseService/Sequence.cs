// Stand-in for the maker's sequence service (GALREVAN.BaseService), written for this project.
// Hands out the next number of a code per application. The last numbers are kept in a JSON file
// named by the setting "SequenceSettings:FilePath", so numbers keep rising across runs.
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.BaseService.Business.Sequence.Models;

namespace GALREVAN.BaseService.Business.Sequence.Models
{
    public class SequenceResponseModel
    {
        public string Value { get; set; }
    }
}

namespace GALREVAN.BaseService.Business.Sequence
{
    public interface ISequenceService
    {
        /// <summary>
        /// The next number of the code; with withPrefix its Value starts with the code.
        /// </summary>
        Task<SequenceResponseModel> GetNextSequenceByCode(Guid applicationId, string code, bool withPrefix);
    }

    public class FileSequenceService : ISequenceService
    {
        private static readonly SemaphoreSlim Lock = new(1, 1);
        private readonly string _filePath;

        public FileSequenceService(string filePath)
        {
            _filePath = filePath;
        }

        public async Task<SequenceResponseModel> GetNextSequenceByCode(Guid applicationId, string code, bool withPrefix)
        {
            await Lock.WaitAsync();
            try
            {
                using var file = new FileStream(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                var numbers = file.Length == 0
                    ? new Dictionary<string, long>()
                    : await JsonSerializer.DeserializeAsync<Dictionary<string, long>>(file);
                var key = $"{applicationId}:{code}";
                numbers[key] = numbers.GetValueOrDefault(key) + 1;
                file.SetLength(0);
                await JsonSerializer.SerializeAsync(file, numbers);
                var number = numbers[key];
                return new SequenceResponseModel { Value = (withPrefix ? code : string.Empty) + number.ToString("D6") };
            }
            finally
            {
                Lock.Release();
            }
        }
    }
}

namespace GALREVAN.BaseService.Business
{
    public static class SequenceServiceCollectionExtensions
    {
        public static IServiceCollection RegisterSequenceServiceComponents(this IServiceCollection services, IConfiguration configuration)
        {
            var filePath = configuration["SequenceSettings:FilePath"] ?? "sequences.json";
            services.AddSingleton<ISequenceService>(new FileSequenceService(Path.GetFullPath(filePath)));
            return services;
        }
    }
}
