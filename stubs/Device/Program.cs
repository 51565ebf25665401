// Phone stand-in (stubs/Device): the program's start. It starts BelteNex on the phone stand-in,
// prints the screen, then reads one command a line from standard input and prints the screen
// after each (the commands of DESIGN.md, "The phone stand-in").
using System;
using BelteNex.PhoneStandIn;

namespace BelteNex.PhoneStandIn
{
    static class Program
    {
        static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var echo = Console.IsInputRedirected;
            var phone = Phone.Start();
            // The app may end the process itself (Environment.Exit).
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                if (!phone.Ended)
                    Console.WriteLine("(the app ended the program)");
            };
            Console.WriteLine(phone.Screen());
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                if (echo)
                    Console.WriteLine("> " + line);
                Console.WriteLine(phone.Run(line));
            }
            if (!phone.Ended)
                phone.Quit();
        }
    }
}
