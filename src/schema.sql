-- The maker's user tables that the library reads and writes but never creates, for MariaDB.
-- Logs and _NewModelPersistence are created by the library itself.
CREATE DATABASE IF NOT EXISTS utilizadores;
USE utilizadores;

CREATE TABLE IF NOT EXISTS Utilizador (
  PK_Utilizador INT AUTO_INCREMENT PRIMARY KEY,
  Login VARCHAR(255) NOT NULL UNIQUE,
  Password VARCHAR(255) NOT NULL,
  Email VARCHAR(255),
  CreatedOn DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS Aplicacao (
  PK_Aplicacao INT AUTO_INCREMENT PRIMARY KEY,
  Nome VARCHAR(50) NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS PerfilDaAplicacao (
  PK_PerfilDaAplicacao INT AUTO_INCREMENT PRIMARY KEY,
  FK_Aplicacao INT NOT NULL,
  Nome VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS UtilizadorNoPerfil (
  PK_UtilizadorNoPerfil INT AUTO_INCREMENT PRIMARY KEY,
  FK_Utilizador INT NOT NULL,
  FK_PerfilDaAplicacao INT NOT NULL
);

CREATE TABLE IF NOT EXISTS NomesUtilizadores (
  PK_NomeUtilizador INT AUTO_INCREMENT PRIMARY KEY,
  FK_Utilizador INT NOT NULL,
  Nome VARCHAR(255),
  CreatedOn DATETIME,
  CreatedBy VARCHAR(50),
  ModifiedOn DATETIME,
  ModifiedBy VARCHAR(50)
);

-- The calling application, another application, and their roles.
INSERT IGNORE INTO Aplicacao (PK_Aplicacao, Nome) VALUES (1, 'Security'), (2, 'Outra');
INSERT IGNORE INTO PerfilDaAplicacao (PK_PerfilDaAplicacao, FK_Aplicacao, Nome) VALUES
  (1, 1, 'Administrador'), (2, 1, 'Operador'), (3, 2, 'Consulta');

CREATE DATABASE IF NOT EXISTS imagens;
USE imagens;

CREATE TABLE IF NOT EXISTS ModelPersister (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  KeySuplement VARCHAR(255) NOT NULL,
  SerielizedModel TEXT
);
