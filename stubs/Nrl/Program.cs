// A stand-in for nrl.exe, the product's link handler, written for this project: it prints its
// command line and the .nrl file given after /l, and exits 0 (1 when no readable file was given).
using System;
using System.IO;

namespace Nrl
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("nrl: " + string.Join(" ", args));
            int l = Array.IndexOf(args, "/l");
            if (l < 0 || l + 1 >= args.Length || !File.Exists(args[l + 1]))
            {
                Console.WriteLine("nrl: no .nrl file given");
                return 1;
            }
            foreach (string line in File.ReadAllLines(args[l + 1]))
                Console.WriteLine("nrl: | " + line);
            return 0;
        }
    }
}
