// Stand-in for the main program "IxveLin 2.0.exe", which is not part of this project: it only
// records the arguments it was started with, on the console and in IxveLin.log in its working
// directory.
using System;
using System.IO;

namespace Belvotra.IxveLin
{
    static class Program
    {
        static void Main(string[] args)
        {
            string line = string.Format("{0:s} started with {1} argument(s): {2}", DateTime.Now, args.Length, string.Join(" ", args));
            Console.WriteLine(line);
            File.AppendAllText("IxveLin.log", line + Environment.NewLine);
        }
    }
}
