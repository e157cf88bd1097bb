// Stand-in for the .NET Framework's ngen.exe, which Mono lacks: "ngen.exe install <path>" checks
// that the file is a .NET assembly and prints a line for it, or prints the exception it got.
using System;
using System.Reflection;

static class Ngen
{
    static void Main(string[] args)
    {
        try
        {
            Console.WriteLine($"Installing assembly {AssemblyName.GetAssemblyName(args[1]).FullName}");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
}
