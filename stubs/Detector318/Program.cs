/*
 * STAND-IN for the 318 radar detector, run by hand beside the program: see StandInDetector.cs.
 *   dotnet run --project stubs/Detector318 -- [--port 5318] [--lite] [--firmware MI-151-2] [--boot] [--name WELNONEX-318-0001]
 * Each line typed on standard input goes to the connected program as an unsolicited message, e.g. a
 * target 02,1,0,0,A,45.0,K,35.0,-62.5 or output 1 on OS,1,1.
 */
using System;
using System.Collections.Generic;

namespace Detector318
{
    static class Program
    {
        static void Main(string[] args)
        {
            List<string> options = new List<string>(args);
            Func<string, string, string> option = (name, fallback) =>
            {
                int at = options.IndexOf(name);
                return at >= 0 && at + 1 < options.Count ? options[at + 1] : fallback;
            };

            using (StandInDetector detector = new StandInDetector(int.Parse(option("--port", "5318")), options.Contains("--lite"),
                option("--firmware", "MI-151-2"), options.Contains("--boot"), option("--name", "WELNONEX-318-0001")))
            {
                Console.WriteLine("318 stand-in detector on 127.0.0.1:{0}; lines typed here go to the program.", detector.Port);
                string line;
                while ((line = Console.ReadLine()) != null)
                    detector.Send(line);
            }
        }
    }
}
