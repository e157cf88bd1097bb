using System;
using System.IO;

namespace Inside.Sincronizador.Utils
{
    public static class Logs
    {
        /// <summary>
        /// Appends the message, with date and time, to Inside.Sincronizador.log beside the updater.
        /// </summary>
        public static void RegistrarLog(string mensagem)
        {
            var arquivoLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Inside.Sincronizador.log");
            File.AppendAllText(arquivoLog, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {mensagem}{Environment.NewLine}");
        }
    }
}
