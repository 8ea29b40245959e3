/*
 * Contract for typed per-key storage of configuration, boolean state and metrics, plus a
 * machine-wide aware-enable flag.
 */
namespace BrivoRix.Common
{
    public interface IStorage
    {
        bool GetConfig<T>(string key, out T value);
        void SetConfig<T>(string key, T value);
        bool GetState(string key, bool defaultValue = false);
        void SetState(string key, bool value);
        bool GetMetrics<T>(string key, out T value);
        void SetMetrics<T>(string key, T value);

        /// <summary>
        /// The flag has only a setter without a value, so it can be raised but not cleared here.
        /// </summary>
        bool GetAwareEnbale();
        void SetAwareEnbale();
    }
}
