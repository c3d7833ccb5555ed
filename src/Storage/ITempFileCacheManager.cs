/*
 * Stores and fetches byte arrays by string token; ABP registers implementations as transient.
 */
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Zaltavan.EC.Storage;

public interface ITempFileCacheManager : ITransientDependency
{
	Task SetFileAsync(string token, byte[] content);
	Task<byte[]> GetFileAsync(string token);
}
