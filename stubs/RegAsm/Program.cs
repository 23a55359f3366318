// Stand-in for the .NET Framework's regasm.exe, which registers COM assemblies on Windows and
// cannot run here: it only says what it was asked to do and reports success (exit code 0).
using System;

namespace RegAsm
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("regasm stand-in: asked to run with arguments: " + string.Join(" ", args));
            return 0;
        }
    }
}
