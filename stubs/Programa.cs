// Stand-in for the program being updated, which is outside this project: it writes the
// arguments it was started with to <name>.args.txt beside itself.
using System.IO;
using System.Reflection;

static class Programa
{
    static void Main(string[] args)
    {
        var exe = Assembly.GetEntryAssembly().Location;
        File.WriteAllText(Path.ChangeExtension(exe, ".args.txt"), string.Join(" ", args));
    }
}
