// Stand-in for LoL Tool, the program that the launcher keeps up to date and starts (bin/LoLTool.exe):
// it says that it started, writes the same line into launched.txt beside itself, and exits.
using System;
using System.IO;

namespace LoLTool
{
    static class Program
    {
        static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string line = "LoLTool: started from " + folder;
            Console.WriteLine(line);
            File.WriteAllText(Path.Combine(folder, "launched.txt"), line + Environment.NewLine);
        }
    }
}
