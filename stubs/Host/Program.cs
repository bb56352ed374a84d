// The start command: runs RalreNor on this "phone" until its window closes (exit code 1 if the app crashed).
// Typed lines on stdin are Phone commands.
using System;
using System.Threading;

namespace AndroidStandIn
{
    static class Program
    {
        static int Main()
        {
            var phone = Phone.Start();
            Console.WriteLine(Phone.Help);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string command = line;
                    UiThread.Post(() => phone.Command(command));
                }
            }) { IsBackground = true }.Start();
            phone.PumpUntil(() => false, Timeout.Infinite);
            return phone.Crash == null ? 0 : 1;
        }
    }
}
