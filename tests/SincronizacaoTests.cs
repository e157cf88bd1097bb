/*
 * End-to-end tests of a sync run, in the same "Atualizador" collection as NgenTests. Each test
 * records a program in the update database, prepares its folder and its local version file, and
 * may start a running copy. It then runs the sync and checks the files, the exit of the copy and
 * the arguments the program restarted with. The cases cover replacing stale files, skipping
 * identical ones, creating subfolders, choosing by local version, and an unknown program name.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Inside.Sincronizador.Tests
{
    [Collection("Atualizador")]
    public class SincronizacaoTests
    {
        [Fact]
        public void AtualizaArquivosFechaCopiaEReiniciaPrograma()
        {
            var novo = Encoding.UTF8.GetBytes("novo");
            // Inside.Sincronizador.exe is among the recorded files, and the test checks that it is
            // not written into the program folder.
            var pasta = Atualizador.Gravar("ProgAtual", "1.0.0",
                ("ProgAtual.exe", "", Atualizador.Programa),
                ("dados.txt", "", novo),
                ("igual.txt", "", novo),
                ("extra.txt", "sub", novo),
                ("Inside.Sincronizador.exe", "", novo));
            File.WriteAllText(Path.Combine(Atualizador.Diretorio, "ProgAtualVersion.txt"), "1.0.5");
            // The stale content differs from the database copy, so dados.txt must be replaced.
            File.WriteAllText(Path.Combine(pasta, "dados.txt"), "conteudo antigo e mais longo");
            var igual = Path.Combine(pasta, "igual.txt");
            File.WriteAllBytes(igual, novo);
            // igual.txt already matches and carries an old timestamp, so the check below shows
            // that identical files are not rewritten.
            File.SetLastWriteTime(igual, new DateTime(2000, 1, 1));
            // A running copy of the program, which the sync has to close before it copies files.
            var copia = Atualizador.IniciarCopia(pasta, "ProgAtual");

            Assert.True(Atualizador.Executar(pasta, "ProgAtual a b"));

            Assert.True(copia.WaitForExit(2000));
            Assert.Equal(Atualizador.Programa, File.ReadAllBytes(Path.Combine(pasta, "ProgAtual.exe")));
            Assert.Equal(novo, File.ReadAllBytes(Path.Combine(pasta, "dados.txt")));
            Assert.Equal(novo, File.ReadAllBytes(Path.Combine(pasta, "sub", "extra.txt")));
            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTime(igual));
            Assert.False(File.Exists(Path.Combine(pasta, "Inside.Sincronizador.exe")));
            // The original arguments "a b" are kept, with "-nosync" added for the restart.
            Assert.Equal("a b -nosync", Atualizador.Argumentos(pasta, "ProgAtual"));
        }

        [Theory]
        [InlineData(null, "", true)]
        [InlineData("2.1.0", "", true)]
        [InlineData("1.2.0", "", true)]
        [InlineData("1.1.7", "", false)]
        [InlineData("1.1.7", "-sync", true)]
        public void VersaoLocalDecideSincronizacao(string versaoLocal, string argumentos, bool sincroniza)
        {
            var pasta = Atualizador.Gravar("ProgVersao", "1.1.0", ("ProgVersao.exe", "", Atualizador.Programa));
            // The executable already matches the database bytes, so only the local version file
            // and "-sync" decide the case.
            File.WriteAllBytes(Path.Combine(pasta, "ProgVersao.exe"), Atualizador.Programa);
            var arquivoVersao = Path.Combine(Atualizador.Diretorio, "ProgVersaoVersion.txt");
            // Deleted so that the null case runs with no local version file at all.
            File.Delete(arquivoVersao);
            if (versaoLocal != null)
            {
                File.WriteAllText(arquivoVersao, versaoLocal);
            }
            var copia = Atualizador.IniciarCopia(pasta, "ProgVersao");

            Assert.True(Atualizador.Executar(pasta, $"ProgVersao {argumentos}"));

            // Every case restarts with "-nosync". In the "-sync" case Program strips the flag,
            // which leaves only "-nosync".
            Assert.Equal("-nosync", Atualizador.Argumentos(pasta, "ProgVersao"));
            // With the database at 1.1.0, the copy exits only when a sync happens. The one case
            // that skips it is a local 1.1.7 without "-sync".
            Assert.Equal(sincroniza, copia.WaitForExit(2000));
            if (!copia.HasExited)
            {
                // Stops the copy left running by the case that did not sync.
                copia.Kill();
            }
        }

        [Fact]
        public void ProgramaDesconhecidoMostraFormularioEAvisoSemReiniciar()
        {
            var pasta = Atualizador.Pasta("ProgNenhum");

            // The returned text holds the strings of the form and of the warning shown for a
            // program with no database record.
            var tela = Atualizador.ExecutarAteAviso(pasta, "ProgNenhum x");

            Assert.Contains("\"Atenção\"", tela);
            Assert.Contains("\"Inside Sincronizador\"", tela);
            Assert.Contains("\"v 1.0.0\"", tela);
            Assert.Contains("\"Iniciando\"", tela);
            // The folder stays empty because nothing is copied and nothing is restarted.
            Assert.Empty(Directory.GetFileSystemEntries(pasta));
        }
    }
}
