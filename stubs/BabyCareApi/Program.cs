// Stand-in for the PrivaRo backend web API: the command-line start.
// dotnet run --project stubs/BabyCareApi -- --urls http://127.0.0.1:5080
using System;
using System.Threading.Tasks;

namespace BabyCareApi
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                    url = args[i + 1];
                else if (args[i].StartsWith("--urls="))
                    url = args[i].Substring("--urls=".Length);
            }

            RunningServer server;
            try
            {
                server = await Server.StartAsync(url);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }

            Console.WriteLine($"BabyCareApi listening on {server.BaseUrl} (Ctrl+C stops it)");
            await server.WaitForShutdownAsync();
            return 0;
        }
    }
}
