using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MilaLia.Core;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Data;
using MilaLia.Core.Shared;
using MilaLia.Utilizadores.BD;

namespace MilaLia.Utilizadores.Logs
{
    /// <summary>
    ///     Item de Log
    /// </summary>
    public class LogItem
    {
        /// <summary>
        ///     IP da pessoa
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        ///     Tipo de Log
        /// </summary>
        public TiposLog Tipo { get; set; }
        /// <summary>
        ///     descrição do log
        /// </summary>
        public string Descicao { get; set; }
        /// <summary>
        ///     utilizador que provocou o evento
        /// </summary>
        public string User { get; set; }
        /// <summary>
        ///     data do evento
        /// </summary>
        public DateTime Data { get; set; }
    }

    /// <summary>
    ///     Novo DataBase para Logs
    /// </summary>
    public class Service
    {
        /// <summary>
        /// The table name is inserted into the SQL text with string.Format, so it must stay a fixed
        /// constant.
        /// </summary>
        private const string TableName = "Logs";
        /// <summary>
        /// {0} is filled with TableName; any WHERE clause is appended after it.
        /// </summary>
        private const string sqlObterLogsBase = "SELECT IP, Tipo, Descricao, CreatedBy, CreatedOn FROM {0}";

        private string _user;
        private string _ip;

        /// <summary>
        ///     Criar tabela Logs
        /// </summary>
        private static bool CriaTabela()
        {
            var schema = new Dictionary<string, Helper.DataType>();
            schema["IP"] = Helper.DataType.VARCHAR_50;
            schema["Tipo"] = Helper.DataType.VARCHAR_255;
            schema["Descricao"] = Helper.DataType.TEXT;

            return Helper.CriaTabela(TableName, schema);
        }

        /// <summary>
        ///     Instanciar classe de log
        /// </summary>
        /// <param name="user">utilizador que realizou o log</param>
        /// <param name="IP">IP do utilizador</param>
        public Service(string user, string IP)
        {
            // The table is checked, and created if needed, on every instantiation, so each log
            // write costs an extra schema query.
            if (!Helper.VerificaExisteTabela(TableName))
                if (!CriaTabela())
                    throw new DataException("Não foi possível criar a tabela de Logs");

            _user = user;
            _ip = IP;
        }


        #region GET LOG

        /// <summary>
        ///     Obter os logs do sistemas
        /// </summary>
        public IEnumerable<LogItem> GetLogs()
        {
            return GetLogsWithFilter("");
        }

        /// <summary>
        ///     Obter os logs do sistemas
        /// </summary>
        /// <param name="tipo">filtrar pelo tipo</param>
        public IEnumerable<LogItem> GetLogsByTipo(TiposLog tipo)
        {
            // The stored Tipo is the enum's Description text, not its name or number, so renaming
            // members is fine but changing a Description splits the history.
            var paramTipo = new SqlParameter("@tipo", SqlDbType.VarChar, 255) { Value = tipo.GetDescription() };

            return GetLogsWithFilter("Tipo = @tipo", paramTipo);
        }

        /// <summary>
        ///     Obter os logs do sistemas
        /// </summary>
        /// <param name="whereFilter">filtrar com where por</param>
        private IEnumerable<LogItem> GetLogsWithFilter(string whereFilter)
        {
            return GetLogsWithFilter(whereFilter, new SqlParameter[] { });
        }

        /// <summary>
        ///     Obter os logs do sistemas
        /// </summary>
        /// <param name="whereFilter">filtrar com where por</param>
        /// <param name="sqlParameters">parametros para o where</param>
        private IEnumerable<LogItem> GetLogsWithFilter(string whereFilter, params SqlParameter[] sqlParameters)
        {
            string query = string.Format(sqlObterLogsBase, TableName);

            // The filter text is escaped as a whole, so it must contain only column names and
            // parameter placeholders, not literal values.
            if (!string.IsNullOrWhiteSpace(whereFilter))
                query += " WHERE " + whereFilter.EscapeToSql();

            // The bag gives no order guarantee; callers must sort by Data themselves.
            var logs = new ConcurrentBag<LogItem>();

            foreach (DataRow dr in SQL.Q(BdItem.BdPassword, query, SQL.EmptyParam, sqlParameters).Rows)
            {
                LogItem log = new LogItem();

                log.IP = dr.Try("IP", "");               
                log.Descicao = dr.Try("Descricao", "");
                log.User = dr.Try("CreatedBy", "");
                // Rows with a null CreatedOn come back as DateTime.MinValue.
                log.Data = dr.Try("CreatedOn", DateTime.MinValue);
                // Descriptions must match a TiposLog member, so Tipo values written outside this
                // enum may not map back.
                log.Tipo = dr.Try("Tipo", "").GetEnumValueFromDescription<TiposLog>();

                logs.Add(log);
            }

            return logs;
        }

        #endregion

        #region SET LOG

        /// <summary>
        ///     Adiciona um log do sistemas
        /// </summary>
        /// <param name="tipo">tipo de log</param>
        /// <param name="descricao">descrição do log</param>
        internal void SetLog(TiposLog tipo, string descricao)
        {
            // Tipo is stored as the enum's Description, the same value that GetLogsByTipo filters
            // on.
            var paramTipo = new SqlParameter("@tipo", SqlDbType.VarChar, 255) { Value = tipo.GetDescription() };
            var paramDescricao = new SqlParameter("@descricao", SqlDbType.Text) { Value = descricao };
            var paramIP = new SqlParameter("@IP", SqlDbType.VarChar, 50) { Value = _ip };
            // 250 matches the CreatedBy VARCHAR(250) column that CriaTabela creates.
            var paramUser = new SqlParameter("@user", SqlDbType.VarChar, 250) { Value = _user };
            // Local server time, the same clock the expiry calculation uses.
            var paramTimestamp = new SqlParameter("@timestamp", SqlDbType.DateTime) { Value = DateTime.Now };

            var query = "INSERT INTO {0}(Tipo, Descricao, IP, CreatedBy, CreatedOn) VALUES(@tipo, @descricao, @IP, @user, @timestamp)";

            var parametros = new List<SqlParameter> { paramTipo, paramDescricao, paramIP, paramUser, paramTimestamp };
            SQL.I(BdItem.BdPassword, string.Format(query, TableName), parametros);
        }

        #endregion
    }
}
