// Stand-in for the emulator's quit tool: appends its arguments as one line to HD-Quit.log beside
// itself and exits 0.
using System;
using System.IO;

class Quit
{
    static int Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HD-Quit.log"), string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
