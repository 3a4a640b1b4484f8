/*
 * Commands to start querying hardware or processes at an integer interval and to stop each, plus
 * Die, Ping and Pong.
 */
namespace IxneVia.BL.Interfaces
{
    public interface IDockBenchmarkingAPI
    {
        void StartQueryingHardware(int i_Interval);

        void StartQueryingProcesses(int i_Interval);

        void StopQueryingHardware();

        void StopQueryingProcesses();

        void Die();

        void Ping();

        void Pong();
    }
}
