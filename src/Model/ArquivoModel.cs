namespace Inside.Sincronizador.Model
{
    public class ArquivoModel
    {
        public ArquivoModel(long id) =>
            this.Id = id;

        public long Id { get; private set; }
        public string NomeCompleto { get; private set; }

        /// <summary>
        /// Relative to the working directory; an empty value is the working directory itself.
        /// </summary>
        public string Diretorio { get; private set; }

        /// <summary>
        /// Lowercase hex MD5 of the uncompressed file.
        /// </summary>
        public string HashArquivo { get; private set; }

        public ArquivoModel SetNomeCompleto(string value)
        {
            this.NomeCompleto = value;
            return this;
        }

        public ArquivoModel SetDiretorio(string value)
        {
            this.Diretorio = value;
            return this;
        }

        public ArquivoModel SetHashArquivo(string value)
        {
            this.HashArquivo = value;
            return this;
        }
    }
}
