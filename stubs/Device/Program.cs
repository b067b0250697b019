// The device's start: `dotnet run --project stubs/Device` launches TalveTia and reads a person's inputs from
// standard input, one a line, printing the screen after each (see README.md for the commands).
using System;
using System.IO;
using Xamarin.Forms.Internals;

namespace TalveTia.Device
{
    public static class Program
    {
        public static void Main()
        {
            var folder = Environment.GetEnvironmentVariable("TALVETIA_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".talvetia-device");
            DeviceHost.OpenRequested += what => Console.WriteLine("opens " + what);
            DeviceHost.LogWriter = line => Console.Error.WriteLine("log: " + line);
            var phone = new Phone(folder);
            Console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line);
                try
                {
                    Console.Write(phone.Send(line.Trim()));
                }
                catch (Exception e)
                {
                    Console.WriteLine((e.InnerException ?? e).Message);
                }
            }
        }
    }
}
