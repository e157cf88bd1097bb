-- The README's example program "Exemplo": the program stand-in stored as Exemplo.exe, and its
-- source in the subfolder fonte. Run from the project folder after the setup has built stubs/bin.
DELETE FROM Programa WHERE Nome = 'Exemplo';
INSERT INTO Programa (Nome, Versao) VALUES ('Exemplo', '1.0.0');
\lo_import stubs/bin/Programa.exe
\set exe :LASTOID
\lo_import stubs/bin/Programa.exe.gz
\set exegz :LASTOID
\lo_import stubs/Programa.cs
\set texto :LASTOID
\lo_import stubs/bin/Programa.cs.gz
\set textogz :LASTOID
INSERT INTO ProgramaArquivo (ProgramaId, NomeCompleto, Diretorio, HashArquivo, Arquivo)
SELECT Id, 'Exemplo.exe', '', md5(lo_get(:exe)), lo_get(:exegz) FROM Programa WHERE Nome = 'Exemplo'
UNION ALL
SELECT Id, 'Programa.cs', 'fonte', md5(lo_get(:texto)), lo_get(:textogz) FROM Programa WHERE Nome = 'Exemplo';
SELECT lo_unlink(:exe), lo_unlink(:exegz), lo_unlink(:texto), lo_unlink(:textogz);
