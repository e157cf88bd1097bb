using Npgsql;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Inside.Sincronizador.Tests
{
    /// <summary>
    /// Runs the built updater as a child process under the display, against the update database
    /// of its own App.config.
    /// </summary>
    public static class Atualizador
    {
        private static readonly string raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public static readonly string Diretorio = Path.Combine(raiz, "src", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48");

        public static readonly byte[] Programa = File.ReadAllBytes(Path.Combine(raiz, "stubs", "bin", "Programa.exe"));

        private static readonly string conexao = ConfigurationManager.OpenExeConfiguration(Path.Combine(Diretorio, "Inside.Sincronizador.exe"))
            .ConnectionStrings.ConnectionStrings["Atualizacao"].ConnectionString;

        /// <summary>
        /// Stores the program anew with its files (name, folder, uncompressed content) and returns
        /// its working folder.
        /// </summary>
        public static string Gravar(string nome, string versao, params (string Nome, string Diretorio, byte[] Conteudo)[] arquivos)
        {
            using (var banco = new NpgsqlConnection(conexao))
            {
                banco.Open();
                Executar(banco, "DELETE FROM Programa WHERE Nome = @nome", ("nome", nome));
                var id = Executar(banco, "INSERT INTO Programa (Nome, Versao) VALUES (@nome, @versao) RETURNING Id", ("nome", nome), ("versao", versao));

                foreach (var arquivo in arquivos)
                {
                    Executar(banco, "INSERT INTO ProgramaArquivo (ProgramaId, NomeCompleto, Diretorio, HashArquivo, Arquivo) VALUES (@id, @nome, @diretorio, @hash, @arquivo)",
                        ("id", id), ("nome", arquivo.Nome), ("diretorio", arquivo.Diretorio), ("hash", Md5(arquivo.Conteudo)), ("arquivo", Compactar(arquivo.Conteudo)));
                }
            }

            return Pasta(nome);
        }

        public static string Pasta(string nome)
        {
            var pasta = Path.Combine(Path.GetTempPath(), "sincronizador-" + nome);
            if (Directory.Exists(pasta))
            {
                Directory.Delete(pasta, true);
            }
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        /// <summary>
        /// Runs the updater until it ends by itself (true) or 30 seconds pass, when it is ended.
        /// </summary>
        public static bool Executar(string pasta, string argumentos)
        {
            using (var atualizador = Iniciar(pasta, argumentos))
            {
                var terminou = atualizador.WaitForExit(30000);
                Encerrar(atualizador);
                return terminou;
            }
        }

        /// <summary>
        /// Runs the updater until the display shows the warning dialog, then ends it; returns the
        /// windows and controls that the display showed then (xwininfo -tree), followed by the
        /// exceptions that Mono traced in the updater.
        /// </summary>
        public static string ExecutarAteAviso(string pasta, string argumentos)
        {
            var excecoes = new StringBuilder();
            using (var atualizador = Iniciar(pasta, argumentos, excecoes))
            {
                var tela = "";
                Aguardar(() => (tela = Tela()).Contains("\"Atenção\""));
                Encerrar(atualizador);
                return tela + excecoes;
            }
        }

        /// <summary>
        /// A native process named like the program, as a running copy of it.
        /// </summary>
        public static Process IniciarCopia(string pasta, string nome)
        {
            var copia = Path.Combine(pasta, nome);
            File.Copy("/bin/sleep", copia);
            return Process.Start(copia, "60");
        }

        /// <summary>
        /// What the program stand-in was restarted with, or null when it was not restarted.
        /// </summary>
        public static string Argumentos(string pasta, string nome)
        {
            var arquivo = Path.Combine(pasta, nome + ".args.txt");
            Aguardar(() => File.Exists(arquivo) && new FileInfo(arquivo).Length > 0);
            return File.Exists(arquivo) ? File.ReadAllText(arquivo) : null;
        }

        private static Process Iniciar(string pasta, string argumentos, StringBuilder excecoes = null)
        {
            // Mono's trace prints each exception thrown in the updater, also those that its message
            // loop swallows; as an option of this mono only, it leaves ngen.exe's output as it is.
            var atualizador = Process.Start(new ProcessStartInfo("mono", $"{(excecoes != null ? "--trace=E:all " : "")}\"{Path.Combine(Diretorio, "Inside.Sincronizador.exe")}\" {argumentos}")
            {
                WorkingDirectory = pasta,
                UseShellExecute = false,
                RedirectStandardOutput = excecoes != null
            });
            if (excecoes != null)
            {
                atualizador.OutputDataReceived += (_, linha) => excecoes.AppendLine(linha.Data);
                atualizador.BeginOutputReadLine();
            }
            return atualizador;
        }

        private static void Encerrar(Process processo)
        {
            if (!processo.HasExited)
            {
                processo.Kill();
            }
            processo.WaitForExit();
        }

        private static void Aguardar(Func<bool> condicao)
        {
            for (var i = 0; i < 300 && !condicao(); i++)
            {
                Thread.Sleep(100);
            }
        }

        private static string Tela()
        {
            var informacao = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            informacao.EnvironmentVariables["LC_ALL"] = "C.UTF-8";
            using (var xwininfo = Process.Start(informacao))
            {
                return xwininfo.StandardOutput.ReadToEnd();
            }
        }

        private static string Md5(byte[] conteudo) =>
            string.Concat(MD5.Create().ComputeHash(conteudo).Select(x => x.ToString("x2")));

        private static byte[] Compactar(byte[] conteudo)
        {
            var stream = new MemoryStream();
            using (var gzip = new GZipStream(stream, CompressionMode.Compress))
            {
                gzip.Write(conteudo, 0, conteudo.Length);
            }
            return stream.ToArray();
        }

        private static object Executar(NpgsqlConnection banco, string sql, params (string Nome, object Valor)[] parametros)
        {
            using (var comando = new NpgsqlCommand(sql, banco))
            {
                foreach (var parametro in parametros)
                {
                    comando.Parameters.AddWithValue(parametro.Nome, parametro.Valor);
                }
                return comando.ExecuteScalar();
            }
        }
    }
}
