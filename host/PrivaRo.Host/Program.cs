using System;
using Phone;

namespace PrivaRo.Host
{
    /// <summary>
    /// Starts the app as the phone's platform project did, then runs its main loop until stopped
    /// (Ctrl+C).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            App app = null;
            Console.CancelKeyPress += (sender, e) =>
            {
                // Leaving the app sends it to sleep, which keeps its properties, as on a phone.
                e.Cancel = true;
                PhonePlatform.RunAsync(async () =>
                {
                    app.SendSleep();
                    await app.SavePropertiesAsync();
                }).Wait();
                PhonePlatform.Quit();
            };
            app = AppHost.Start();
            PhonePlatform.Quitted.Wait();
        }
    }
}
