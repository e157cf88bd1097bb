/*
 * Unit tests that build FrmPrincipal and the models directly, with no database call. They check
 * that the form loads its resource images, that MD5 hashing reads the whole stream, and that the
 * model setters chain and file lists keep every added item.
 */
using Inside.Sincronizador.Model;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Inside.Sincronizador.Tests
{
    public class ModelTests
    {
        [Fact]
        public void FormularioCarregaImagensDosRecursos()
        {
            using (var formulario = new FrmPrincipal("Teste", false, ""))
            {
                Assert.NotNull(formulario.BackgroundImage);
                Assert.NotNull(formulario.Icon);
            }
        }

        [Fact]
        public void GetMd5HashCobreOArquivoInteiro()
        {
            using (var formulario = new FrmPrincipal("Teste", false, ""))
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("abc")))
            {
                // The position is moved to the end first, so the assertion passes only if the hash
                // covers all three bytes from the start, not from the current position.
                stream.Seek(0, SeekOrigin.End);
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", formulario.GetMd5Hash(stream));
            }
        }

        [Fact]
        public void ProgramaModelEncadeiaEAcumulaArquivos()
        {
            var data = new DateTime(2026, 1, 2);
            var programa = new ProgramaModel(7).SetNome("Loja").SetVersao("2.1.0").SetAtualizadoEm(data);
            var arquivo = new ArquivoModel(1).SetNomeCompleto("Loja.exe").SetDiretorio("").SetHashArquivo("00");

            programa.AddArquivo(arquivo);
            // The same arquivo instance is added a second time, so Arquivos keeps duplicates and
            // the Ids read 1, 1, 2.
            programa.AddRangeArquivo(new[] { arquivo, new ArquivoModel(2) });

            Assert.Equal((7L, "Loja", "2.1.0", data), (programa.Id, programa.Nome, programa.Versao, programa.AtualizadoEm));
            Assert.Equal(new long[] { 1, 1, 2 }, programa.Arquivos.ConvertAll(x => x.Id));
            Assert.Throws<ArgumentNullException>(() => programa.AddRangeArquivo(null));
        }
    }
}
