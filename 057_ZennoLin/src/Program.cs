/*
 * Entry point that blocks on the launch call and discards its result.
 */
namespace ZennoLin
{
    class Program
    {
        static void Main(string[] args)
        {
            ZennoLin.LaunchVantageAsync().Wait();
        }
    }
}
