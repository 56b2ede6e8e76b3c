using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.ComponentModel;
using MilaLia.Core;
using MilaLia.Core.Extensions;
using MilaLia.Core.Shared;
using MilaLia.Utilizadores.BD;
using System.Data.SqlClient;
using MilaLia.Core.Extensions.Data;

namespace MilaLia.Utilizadores.BD
{
    /// <summary>
    ///     Helper para a BD
    /// </summary>
    internal class Helper
    {
        /// <summary>
        ///     Tipos de coluna do sistema
        /// </summary>
        public enum DataType
        {
            /// <summary>
            ///     INT
            /// </summary>
            [Description("INT")]
            INT,
            /// <summary>
            ///     FLOAT
            /// </summary>
            [Description("FLOAT")]
            FLOAT,
            /// <summary>
            ///     BIT
            /// </summary>
            [Description("BIT")]
            BIT,
            /// <summary>
            ///     IMAGE
            /// </summary>
            [Description("IMAGE")]
            IMAGE,
            /// <summary>
            ///     TEXT
            /// </summary>
            [Description("TEXT")]
            TEXT,
            /// <summary>
            ///     VARCHAR(10)
            /// </summary>
            [Description("VARCHAR(10)")]
            VARCHAR_10,
            /// <summary>
            ///     VARCHAR(50)
            /// </summary>
            [Description("VARCHAR(50)")]
            VARCHAR_50,
            /// <summary>
            ///     VARCHAR(255)
            /// </summary>
            [Description("VARCHAR(255)")]
            VARCHAR_255,
            /// <summary>
            ///     VARCHAR(500)
            /// </summary>
            [Description("VARCHAR(500)")]
            VARCHAR_500,
            /// <summary>
            ///     VARCHAR(4000)
            /// </summary>
            [Description("VARCHAR(4000)")]
            VARCHAR_4000,
            /// <summary>
            ///     VARCHAR(8000)
            /// </summary>
            [Description("VARCHAR(8000)")]
            VARCHAR_8000,
            /// <summary>
            ///     VARCHAR(MAX)
            /// </summary>
            [Description("VARCHAR(MAX)")]
            VARCHAR_MAX,
            /// <summary>
            ///     DATETIME
            /// </summary>
            [Description("DATETIME")]
            DATETIME
        }

        /// <summary>
        ///     Criar tabela no formato e auditar
        /// </summary>
        /// <param name="tabela">nome da nova tabela</param>
        /// <param name="schema">Colunas e tipos - (Coluna, tipo)</param>
        /// <param name="identityName">Nome da Primary Key e que irá se comportar como Identity da tabela</param>
        public static bool CriaTabela(string tabela, Dictionary<string, DataType> schema, string identityName = "")
        {
            // Converts each enum member to its SQL type through the Description attribute.
            var schemaString = schema.ToDictionary(k => k.Key, v => v.Value.GetDescription());

            return CriaTabela(tabela, schemaString, identityName);
        }
        /// <summary>
        ///     Criar tabela no formato e auditar
        /// </summary>
        /// <param name="tabela">nome da nova tabela</param>
        /// <param name="schema">Colunas e tipos - (Coluna, tipo)</param>
        /// <param name="identityName">Nome da Primary Key e que irá se comportar como Identity da tabela</param>
        public static bool CriaTabela(string tabela, Dictionary<string, string> schema, string identityName = "")
        {
            // Returns false when the table already exists, so callers cannot tell "already
            // existed" apart from "not created".
            if (VerificaExisteTabela(tabela)) return false;

            var identityNameFinal = identityName;
            if (string.IsNullOrEmpty(identityNameFinal))
            {
                // With no explicit key name, the text up to the first underscore and that
                // underscore are removed: "_NewModelPersistence" gives "PK_NewModelPersistence"
                // and "Logs" gives "PK_Logs". Replace removes every occurrence of the prefix, not
                // only the leading one.
                var prefix = tabela.Split('_')[0] + "_";
                identityNameFinal = "PK_" + (tabela.Replace(prefix, ""));
            }

            // The table and column names are joined into the SQL text directly, so they must come
            // from code, not from input.
            string queryCreate = "CREATE TABLE [dbo].[" + tabela + "] (" + identityNameFinal + " INT IDENTITY PRIMARY KEY";

            foreach (var item in schema)
                queryCreate += ", " + item.Key + " " + item.Value;

            // Every table made this way gets these six audit columns; the log and persister code
            // write CreatedOn/CreatedBy by these names.
            queryCreate += ", CreatedOn DATETIME NULL, CreatedBy VARCHAR(250) NULL, ModifiedOn DATETIME NULL, ModifiedBy VARCHAR(250) NULL, DeletedOn DATETIME NULL, DeletedBy VARCHAR(250) NULL)";

            SQL.X(BdItem.BdPassword, queryCreate, SQL.EmptyParam);
            return true;
        }

        /// <summary>
        ///     Verificar se a tabela existe
        /// </summary>
        /// <param name="tabela">tabela a ser verificada</param>
        public static bool VerificaExisteTabela(string tabela)
        {
            string query = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE (TABLE_TYPE = 'BASE TABLE') AND (TABLE_NAME = @pTabela)";
            // The name is passed as a parameter and also escaped, so a name containing characters
            // the escape changes would not match.
            return SQL.Q(BdItem.BdPassword, query, SQL.Parameter("pTabela", tabela.EscapeToSql())).Rows.Count > 0;
        }

    }
}
