/*
 * Runs in the "Atualizador" collection, so xUnit does not run it in parallel with
 * SincronizacaoTests, which uses the same collection. The tests check how DLLs in a synced folder
 * are handled. A valid DLL, or any DLL of ServiceNFSe, still lets the program restart with
 * "-nosync". An invalid DLL in another program shows a warning, writes the exception to the log
 * and stops the restart.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Inside.Sincronizador.Tests
{
    [Collection("Atualizador")]
    public class NgenTests
    {
        /// <summary>
        /// UTF-8 text rather than an assembly image, used as a DLL that cannot be loaded.
        /// </summary>
        private static readonly byte[] naoAssembly = Encoding.UTF8.GetBytes("nao e um assembly");

        [Theory]
        [InlineData("ProgDll", true)]
        [InlineData("ServiceNFSe", false)]
        public void RegistraSoDllsValidasForaDoServiceNFSeEReinicia(string nome, bool dllValida)
        {
            // For "ServiceNFSe" the DLL gets these invalid bytes, yet Executar must still succeed,
            // so that program's DLLs are not checked.
            var pasta = Atualizador.Gravar(nome, "1.0.0",
                (nome + ".exe", "", Atualizador.Programa),
                ("Biblioteca.dll", "", dllValida ? Atualizador.Programa : naoAssembly));

            Assert.True(Atualizador.Executar(pasta, nome));

            Assert.True(File.Exists(Path.Combine(pasta, "Biblioteca.dll")));
            Assert.Equal("-nosync", Atualizador.Argumentos(pasta, nome));
        }

        [Fact]
        public void DllInvalidaMostraAvisoGravaLogENaoReinicia()
        {
            var pasta = Atualizador.Gravar("ProgDllErro", "1.0.0",
                ("ProgDllErro.exe", "", Atualizador.Programa),
                ("Falha.dll", "", naoAssembly));
            var log = Path.Combine(Atualizador.Diretorio, "Inside.Sincronizador.log");
            File.Delete(log);

            var aviso = Atualizador.ExecutarAteAviso(pasta, "ProgDllErro");
            Assert.Contains("\"Atenção\"", aviso);
            Assert.DoesNotContain("InvalidCastException", aviso);

            var registro = File.ReadAllText(log);
            Assert.Contains("BadImageFormatException", registro);
            // The log entry joins the folder and the file name with "/".
            Assert.Contains($"{pasta}/Falha.dll", registro);
            // The missing args file is what shows that the program was not restarted.
            Assert.False(File.Exists(Path.Combine(pasta, "ProgDllErro.args.txt")));
        }
    }
}
