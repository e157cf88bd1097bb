/*
 * Reads program records, file lists and stored file contents from the update database. Core is a
 * lazily created singleton whose constructor reads the "Atualizacao" entry once. Each public query
 * hands its SQL, one parameter and a per-row callback to Consultar, which opens a new connection
 * for that call and runs the callback once per row. The callbacks write into locals of the calling
 * method, and that method returns them after Consultar ends.
 */
using Inside.Sincronizador.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;

namespace Inside.Sincronizador
{
    /// <summary>
    /// Reads the update database named by the "Atualizacao" connection string of App.config,
    /// through the DbProviderFactories provider that the entry names.
    /// </summary>
    public class Core
    {
        /// <summary>
        /// Created on the first GetInstancia call and reused after that.
        /// </summary>
        private static Core instancia;
        /// <summary>
        /// If App.config has no "Atualizacao" entry, this is null and the first query throws when
        /// it reads ProviderName.
        /// </summary>
        private readonly ConnectionStringSettings configuracao;

        private Core() =>
            configuracao = ConfigurationManager.ConnectionStrings["Atualizacao"];

        public static Core GetInstancia() =>
            instancia ?? (instancia = new Core());

        /// <summary>
        /// Returns null when no program has that name.
        /// </summary>
        public ProgramaModel ObterDadosPrograma(string nome)
        {
            ProgramaModel programa = null;
            // The callback runs once per matching row, so if several rows share the name, the last
            // row read wins. The column indexes 0 to 3 follow the SELECT order.
            Consultar("SELECT Id, Nome, Versao, AtualizadoEm FROM Programa WHERE Nome = @nome", "@nome", nome, leitor =>
                programa = new ProgramaModel(leitor.GetInt64(0))
                    .SetNome(leitor.GetString(1))
                    .SetVersao(leitor.GetString(2))
                    .SetAtualizadoEm(leitor.GetDateTime(3)));
            return programa;
        }

        public List<ArquivoModel> ObterArquivosPrograma(long idPrograma)
        {
            var arquivos = new List<ArquivoModel>();
            // Rows are added in the order the reader returns them, since there is no ORDER BY. The
            // list is empty when the program has no files.
            Consultar("SELECT Id, NomeCompleto, Diretorio, HashArquivo FROM ProgramaArquivo WHERE ProgramaId = @idPrograma", "@idPrograma", idPrograma, leitor =>
                arquivos.Add(new ArquivoModel(leitor.GetInt64(0))
                    .SetNomeCompleto(leitor.GetString(1))
                    .SetDiretorio(leitor.GetString(2))
                    .SetHashArquivo(leitor.GetString(3))));
            return arquivos;
        }

        /// <summary>
        /// The file's content as stored, gzip-compressed.
        /// </summary>
        public byte[] ObterArquivoPrograma(long idArquivo)
        {
            byte[] conteudo = null;
            // Stays null when no row has that Id. A NULL column would make the byte[] cast throw.
            Consultar("SELECT Arquivo FROM ProgramaArquivo WHERE Id = @idArquivo", "@idArquivo", idArquivo, leitor =>
                conteudo = (byte[])leitor.GetValue(0));
            return conteudo;
        }

        private void Consultar(string sql, string nomeParametro, object valor, Action<DbDataReader> lerLinha)
        {
            // The factory is looked up again on every query from the configured provider name.
            var fabrica = DbProviderFactories.GetFactory(configuracao.ProviderName);

            using (var conexao = fabrica.CreateConnection())
            using (var comando = conexao.CreateCommand())
            {
                conexao.ConnectionString = configuracao.ConnectionString;
                comando.CommandText = sql;

                var parametro = comando.CreateParameter();
                parametro.ParameterName = nomeParametro;
                parametro.Value = valor;
                comando.Parameters.Add(parametro);

                // Opened only after the parameter is bound. The using blocks dispose the reader,
                // command and connection even if the callback throws.
                conexao.Open();
                using (var leitor = comando.ExecuteReader())
                {
                    while (leitor.Read())
                    {
                        lerLinha(leitor);
                    }
                }
            }
        }
    }
}
