-- Stand-in for the update database that production installs beside SQL Server: the program
-- table and the program-file table (content stored gzip-compressed), for PostgreSQL.
CREATE TABLE Programa (
    Id BIGSERIAL PRIMARY KEY,
    Nome VARCHAR(100) NOT NULL UNIQUE,
    Versao VARCHAR(20) NOT NULL,
    AtualizadoEm TIMESTAMP NOT NULL DEFAULT now()
);

CREATE TABLE ProgramaArquivo (
    Id BIGSERIAL PRIMARY KEY,
    ProgramaId BIGINT NOT NULL REFERENCES Programa (Id) ON DELETE CASCADE,
    NomeCompleto VARCHAR(260) NOT NULL,
    Diretorio VARCHAR(260) NOT NULL DEFAULT '',
    HashArquivo CHAR(32) NOT NULL,
    Arquivo BYTEA NOT NULL
);
