// Stands in for the phone's screen and touch: reads commands, one a line, from standard input and prints what the phone shows.
using System;

namespace BriteDex.Device
{
    public static class Program
    {
        public static void Main()
        {
            var console = Console.Out;
            var phone = new Phone();
            console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    console.WriteLine("> " + line);
                console.Write(phone.Do(line));
                if (line.Trim() == "quit")
                    break;
            }
        }
    }
}
