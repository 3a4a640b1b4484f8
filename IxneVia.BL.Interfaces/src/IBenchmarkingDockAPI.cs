/*
 * Callbacks that deliver hardware and process stats as strings, plus Ping and Pong.
 */
namespace IxneVia.BL.Interfaces
{
    public interface IBenchmarkingDockAPI
    {
        void OnSystemHardwareInfoReady(string i_Stats);

        void OnProcessUsageInfoReady(string i_Stats);

        void Ping();

        void Pong();
    }
}
