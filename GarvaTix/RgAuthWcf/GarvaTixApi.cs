using System.Threading.Tasks;

namespace RgAuthWcf
{
    public class GarvaTixApi
    {
        /// <summary>
        /// Значение "result" сервера (True/False): нужен ли новый скан инвентаря
        /// </summary>
        public async Task<bool> IsNeedRescanInventory(string result)
        {
            bool.TryParse(result, out bool need);
            return await Task.FromResult(need);
        }
    }
}
