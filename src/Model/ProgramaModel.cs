/*
 * Holds a program's id, name, version, update time and a list of ArquivoModel items, with chained
 * setters and methods that append to that list.
 */
using System;
using System.Collections.Generic;

namespace Inside.Sincronizador.Model
{
    public class ProgramaModel
    {

        /// <summary>
        /// Creates an empty list here, so Arquivos is not null after construction and the add
        /// methods can append without checks.
        /// </summary>
        protected ProgramaModel() =>
            Arquivos = new List<ArquivoModel>();

        /// <summary>
        /// Chains to the protected constructor first, so the list exists before Id is set.
        /// </summary>
        public ProgramaModel(long id) : this() =>
            this.Id = id;

        public long Id { get; private set; }
        public string Nome { get; private set; }
        public string Versao { get; private set; }
        public DateTime AtualizadoEm { get; private set; }
        public List<ArquivoModel> Arquivos { get; private set; }

        /// <summary>
        /// Each setter returns the same instance, so calls like SetNome(...).SetVersao(...) act on
        /// one object.
        /// </summary>
        public ProgramaModel SetNome(string value)
        {
            this.Nome = value;
            return this;
        }

        public ProgramaModel SetVersao(string value)
        {
            this.Versao = value;
            return this;
        }

        public ProgramaModel SetAtualizadoEm(DateTime value)
        {
            this.AtualizadoEm = value;
            return this;
        }

        public void AddArquivo(ArquivoModel arquivo) => 
            Arquivos.Add(arquivo);

        /// <summary>
        /// Appends items in the given order and keeps duplicates; a null collection makes AddRange
        /// throw.
        /// </summary>
        public void AddRangeArquivo(IEnumerable<ArquivoModel> collection) => 
            Arquivos.AddRange(collection);

    }
}
