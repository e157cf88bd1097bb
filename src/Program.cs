/*
 * Reads the command line, splits off an optional "-sync" flag and opens FrmPrincipal with the
 * program name and the remaining arguments.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Inside.Sincronizador
{
    static class Program
    {
        /// <summary>
        /// Inside.Sincronizador.exe Programa [-sync] [argumentos do programa...]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Example: "Loja -sync a b" gives sync true and "a b"; "Loja a b" gives false and "a
            // b". With no arguments, args[0] throws.
            var sync = args.Length > 1 && args[1].Equals("-sync", StringComparison.OrdinalIgnoreCase);
            var argumentos = string.Join(" ", args.Skip(sync ? 2 : 1));

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmPrincipal(args[0], sync, argumentos));
        }
    }
}
