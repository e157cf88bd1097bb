/*
 * Runs a borderless splash form that updates a program's files from a database and then launches
 * that program. On load, a background worker reads the program's record, hashes each local file
 * with MD5 and queues the missing or different ones. It also decides whether an update is required
 * from a local version file. If so, it kills running instances, writes the queued files from gzip
 * data and registers each DLL with ngen. Progress messages and any exception travel to the UI
 * thread through ReportProgress and set SistemaAtualizado and ExcecaoProcessoAtualizacao. The
 * completion handler reads those two properties to either start the program with "-nosync" or show
 * the error.
 */
using Inside.Sincronizador.Model;
using Inside.Sincronizador.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Inside.Sincronizador
{
    public partial class FrmPrincipal : Form
    {
        /// <summary>
        /// Process name used to find the record, the version file, the executable and running
        /// instances to kill.
        /// </summary>
        private readonly string nomePrograma;
        /// <summary>
        /// When true, a sync is forced even if the major and minor versions match.
        /// </summary>
        private readonly bool sync;
        private readonly string argumentos;
        /// <summary>
        /// Filled in DoWork; AtualizacaoObrigatoria and VerificarArquivosAtualizacao read it, so
        /// both must run after that call.
        /// </summary>
        private ProgramaModel programa;

        protected FrmPrincipal()
        {
            InitializeComponent();
            // Created here so VerificarArquivosAtualizacao can add to it without a null check.
            ListaArquivosAtualizacao = new List<ArquivoModel>();
        }

        public FrmPrincipal(string nomePrograma, bool sync, string argumentos) : this()
        {
            this.nomePrograma = nomePrograma;
            this.sync = sync;
            this.argumentos = argumentos;
            lblVersao.Text = $"v {Assembly.GetExecutingAssembly().GetName().Version.ToString(3)}";
        }

        public List<ArquivoModel> ListaArquivosAtualizacao { get; private set; }

        public Boolean SistemaAtualizado { get; private set; }

        public Exception ExcecaoProcessoAtualizacao { get; private set; }

        public void AtualizarProgresso(string value)
        {
            lblProgresso.Text = value;
        }

        private Boolean AtualizacaoObrigatoria()
        {
            // The version file sits next to the executable, e.g. "AppVersion.txt" when
            // nomePrograma is "App".
            var arquivoVersao = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{nomePrograma}Version.txt");

            // Verifica se já existe o arquivo de versão
            if (!File.Exists(arquivoVersao))
            {
                // No version file yet counts as a first install, so the update is mandatory.
                return true;
            }

            // Realiza a leitura da versão atual
            var versaoAtualString = File.ReadAllLines(arquivoVersao)[0].Trim();
            // Only the first line is read; an empty file or an unparsable version throws, and
            // DoWork reports that as a failure.
            var versaoAtual = Version.Parse(versaoAtualString);
            var versaoPrograma = Version.Parse(programa.Versao);

            // Only major and minor decide: local "2.3.1" against database "2.4.0" returns true,
            // while "2.3.1" against "2.3.9" falls through to the sync flag.
            if (versaoAtual.Major != versaoPrograma.Major)
            {
                return true;
            }

            if (versaoAtual.Minor != versaoPrograma.Minor)
            {
                return true;
            }
            
            return sync;
        }

        private Boolean RealizaSincronizacao()
        {
            if (AtualizacaoObrigatoria())
            {
                return true;
            }

            // Any missing or changed file found by VerificarArquivosAtualizacao also triggers a
            // sync, even when the versions match.
            if (ListaArquivosAtualizacao.Any())
            {
                return true;
            }

            return false;
        }

        private string AdicionarSeparadorDiretorio(string valor)
        {
            string retorno = valor;

            // An empty string is returned unchanged; otherwise a separator is appended only when
            // absent, so "C:\app" becomes "C:\app\" and "C:\app\" stays as it is.
            if (retorno.Length > 0)
            {
                if (!valor.Last().Equals(Path.DirectorySeparatorChar))
                {
                    retorno = $"{retorno}{Path.DirectorySeparatorChar}";
                }
            }

            return retorno;
        }

        public string GetMd5Hash(MemoryStream input)
        {
            using (var md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(input.ToArray());

                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                var stBuilder = new StringBuilder();

                // Loop through each byte of the hashed data
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    // "x2" yields two lowercase hex digits per byte, so the result is always 32
                    // characters, and HashArquivo must use the same lowercase form to match under
                    // the exact != comparison.
                    stBuilder.Append(data[i].ToString("x2"));
                }

                return stBuilder.ToString();
            }
        }

        private void SincronizarArquivos()
        {
            var diretorioArquivos = AdicionarSeparadorDiretorio(Environment.CurrentDirectory);

            foreach (var arquivo in ListaArquivosAtualizacao)
            {
                // Ignora arquivo em uso
                if (arquivo.NomeCompleto.Equals(AppDomain.CurrentDomain.FriendlyName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                bgWorkerSincronizarArquivos.ReportProgress(0, $"Sincronizando {arquivo.NomeCompleto}");

                // Diretorio is appended as a relative subfolder of the current directory, and
                // missing folders are created before writing.
                var caminhoPasta = $"{diretorioArquivos}{arquivo.Diretorio}";
                var caminhoCompletoArquivo = Path.Combine(caminhoPasta, arquivo.NomeCompleto);

                if (!Directory.Exists(caminhoPasta))
                {
                    Directory.CreateDirectory(caminhoPasta);
                }

                SalvarArquivo(arquivo, caminhoCompletoArquivo);
            }

            // ngen registration is skipped only for the program named "ServiceNFSe".
            if (nomePrograma != "ServiceNFSe")
            {
                RegistrarBibliotecas();
            }
        }

        private static void SalvarArquivo(ArquivoModel arquivo, string caminhoArquivo)
        {
            // The stored content is a gzip stream, decompressed straight into the target file.
            var arquivoBD = Core.GetInstancia().ObterArquivoPrograma(arquivo.Id);

            using (var stream = new MemoryStream(arquivoBD))
            {
                // Realiza a descompactação do arquivo
                stream.Seek(0, SeekOrigin.Begin);

                if (File.Exists(caminhoArquivo))
                {
                    // Deleting first matters because OpenOrCreate does not truncate: a shorter new
                    // file written over an old one would keep the old trailing bytes.
                    File.Delete(caminhoArquivo);
                }

                using (var dStream = new GZipStream(stream, CompressionMode.Decompress))
                {
                    using (var fileToRecover = new FileStream(caminhoArquivo, FileMode.OpenOrCreate))
                    {
                        dStream.CopyTo(fileToRecover);
                        fileToRecover.Flush();
                    }
                }
            }
        }

        private void RegistrarBibliotecas()
        {
            // Only queued files are registered, so an unchanged DLL is not passed to ngen again.
            var listaDLLs = ListaArquivosAtualizacao.Where(x => Path.GetExtension(x.NomeCompleto)
                .Equals(".dll", StringComparison.OrdinalIgnoreCase)).ToList();

            foreach (var arquivo in listaDLLs)
            {
                bgWorkerSincronizarArquivos.ReportProgress(0, $"Registrando {arquivo.NomeCompleto}");

                var diretorioArquivos = AdicionarSeparadorDiretorio(Environment.CurrentDirectory);
                var caminhoCompletoArquivo = Path.Combine($"{diretorioArquivos}{arquivo.Diretorio}", arquivo.NomeCompleto);
                RegistrarArquivo(caminhoCompletoArquivo);
            }
        }

        private void VerificarArquivosAtualizacao()
        {
            // Every file of the program is checked: missing ones are queued at once, and existing
            // ones are hashed and compared.
            var listaArquivos = Core.GetInstancia().ObterArquivosPrograma(programa.Id);
            var diretorioArquivos = AdicionarSeparadorDiretorio(Environment.CurrentDirectory);

            foreach (var arquivo in listaArquivos)
            {
                bgWorkerSincronizarArquivos.ReportProgress(0, $"Verificando {arquivo.NomeCompleto}");

                var caminhoCompletoArquivo = $"{diretorioArquivos}{Path.Combine(arquivo.Diretorio, arquivo.NomeCompleto)}";

                // Verifica se o arquivo existe, caso não exista,
                // o arquivo e adicionado a lista de sincronização
                if (!File.Exists(caminhoCompletoArquivo))
                {
                    ListaArquivosAtualizacao.Add(arquivo);
                    continue;
                }

                // Realiza a leitura do arquivo no disco
                using (var fileStream = new FileStream(caminhoCompletoArquivo, FileMode.Open, FileAccess.Read))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        fileStream.CopyTo(ms);
                        ms.Seek(0, SeekOrigin.Begin);

                        if (arquivo.HashArquivo != GetMd5Hash(ms))
                        {
                            ListaArquivosAtualizacao.Add(arquivo);
                        }
                    }
                }
            }
        }

        private void RegistrarArquivo(string caminhoArquivo)
        {
            // Registra a dll com ngen
            var ngenFile = AdicionarSeparadorDiretorio(RuntimeEnvironment.GetRuntimeDirectory()) + "ngen.exe";
            // Uses the ngen.exe from the directory of the running CLR, and waits so that a failure
            // stops the sync.
            ExecutarProcesso(ngenFile, $"install \"{caminhoArquivo}\"", true);
        }

        private void ExecutarProcesso(string executavel, string comando, bool aguarda)
        {
            // Standard output is redirected so it can be read and scanned for errors.
            using var cmd = new Process();
            var cmdStartInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                LoadUserProfile = false,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                FileName = executavel,
                Verb = "runas",
                Arguments = comando
            };

            cmd.StartInfo = cmdStartInfo;
            cmd.Start();

            if (aguarda)
            {
                // Verifica se o retorno da execução e uma exceção
                var resultadoExecucao = cmd.StandardOutput.ReadToEnd();

                if (resultadoExecucao != "")
                {
                    // Any output containing "exception", in any case, is treated as a failed
                    // registration, and the full output goes to the log.
                    if (resultadoExecucao.ToLower().Contains("exception"))
                    {
                        // From the command install "C:\dir\lib.dll", splitting on '\' gives
                        // lib.dll" and the Substring drops the closing quote.
                        var nomeDLL = comando.Split('\\').Last();
                        ExcecaoProcessoAtualizacao = new Exception($"Erro ao realizar o registro da dll {nomeDLL.Substring(0, nomeDLL.Length - 1)}.\n Para mais informações, consulte o arquivo de log.");
                        Logs.RegistrarLog(resultadoExecucao);
                        throw ExcecaoProcessoAtualizacao;
                    }
                }
            }
        }

        private void FecharPrograma()
        {
            // A null program name becomes an empty string; with no matching processes the method
            // returns at once.
            var processos = Process.GetProcessesByName(nomePrograma ?? "");

            if (!processos.Any())
            {
                return;
            }

            foreach (var processo in processos)
            {
                try
                {
                    processo.Kill();
                    // Waiting for each kill to finish lets the program's files be released before
                    // SincronizarArquivos overwrites them.
                    processo.WaitForExit();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        private void FrmPrincipal_Load(object sender, EventArgs e)
        {
            // The whole check and update runs off the UI thread; the form shows progress until
            // RunWorkerCompleted closes it.
            bgWorkerSincronizarArquivos.RunWorkerAsync();
        }

        private void BgWorkerSincronizarArquivos_DoWork(object sender, DoWorkEventArgs e)
        {
            bgWorkerSincronizarArquivos.ReportProgress(0, "Iniciando");

            try
            {
                // Realiza a leitura dos dados do programa
                programa = Core.GetInstancia().ObterDadosPrograma(nomePrograma);

                // Realiza a verificação do arquivos
                VerificarArquivosAtualizacao();

                // Verifica se tem que ser realizada uma sincronização
                if (RealizaSincronizacao())
                {
                    // Instances are closed first, and the files are then written and the DLLs
                    // registered.
                    Sincronizar();
                }

                // Reporting 100 is the only way SistemaAtualizado becomes true, including when
                // nothing needed syncing.
                bgWorkerSincronizarArquivos.ReportProgress(100, "Finalizado");
            }
            catch (Exception ex)
            {
                // The exception is sent as UserState instead of being left to the worker, so
                // ProgressChanged can store it for RunWorkerCompleted.
                bgWorkerSincronizarArquivos.ReportProgress(0, ex);
            }
        }

        private void Sincronizar()
        {
            FecharPrograma();
            SincronizarArquivos();
        }

        private void BgWorkerSincronizarArquivos_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so it may set lblProgresso directly.
            if (e.UserState is Exception)
            {
                SistemaAtualizado = false;
                ExcecaoProcessoAtualizacao = e.UserState as Exception;
            }
            else
            {
                // Each plain message resets the flag, so only the last report, "Finalizado" at
                // 100, leaves it true.
                SistemaAtualizado = e.ProgressPercentage == 100;
                AtualizarProgresso((string)e.UserState);
            }
        }

        private void ExecutarPrograma(string caminhoPrograma, string argumentos)
        {
            // Shell execute starts the program detached; the updater does not wait for it.
            Process myProcess = new Process();
            var myProcessStartInfo = new ProcessStartInfo
            {
                LoadUserProfile = false,
                RedirectStandardOutput = false,
                UseShellExecute = true,
                CreateNoWindow = true,
                FileName = caminhoPrograma,
                Arguments = argumentos
            };

            myProcess.StartInfo = myProcessStartInfo;
            myProcess.Start();
        }

        private void BgWorkerSincronizarArquivos_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!SistemaAtualizado)
                {
                    // Rethrows the stored exception, or a generic message if none was reported, so
                    // both go to the catch blocks below.
                    throw ExcecaoProcessoAtualizacao ?? throw new Exception("Ocorreu erro ao tentar realizar a atualização da aplicação, por gentileza, entre em contato contato com o suporte.");
                }

                var caminhoCompletoArquivo = Path.Combine(Environment.CurrentDirectory, $"{nomePrograma}.exe");
                // "-nosync" is appended to the original arguments when the updated program is
                // started.
                ExecutarPrograma(caminhoCompletoArquivo, $"{argumentos} -nosync");

                Close();
            }
            catch (SqlException inSqlEx)
            {
                // SQL Server error 208 is "invalid object name", read here as a missing updater
                // database; other SQL errors show their own message.
                string mensagem = inSqlEx.Number == 208 ? "O banco de atualização não foi configurado corretamente.\n Verifique com seu TI se o Inside Atualizador esta instalado corretamente." : inSqlEx.Message;
                MessageBox.Show(this, mensagem, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
            }
            catch (Exception inEx)
            {
                // Every failure path shows a warning and closes the form without starting the
                // program.
                MessageBox.Show(this, inEx.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
            }
        }
    }
}
