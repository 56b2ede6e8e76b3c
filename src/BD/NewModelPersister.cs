using System.Data.SqlClient;
using System;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Data;
using MilaLia.Core.Shared;
using ServiceStack.Text;
using ServiceStack;
using MilaLia.Core;

namespace MilaLia.Utilizadores.BD
{
    /// <summary>
    ///     Serviço para guardas objetos em JSON em forma de chave valor na BD
    /// </summary>
    public class NewModelPersister
    {
        /// <summary>
        ///     Variável para auxiliar a verificar corretamente se a tabela de carimbos existe
        /// </summary>
        private static bool DataStoreCreated = false;

        /// <summary>
        ///     Nome da tabela no formato das nossas regras
        /// </summary>
        private const string DataStoreName = "_NewModelPersistence";

        #region Queries

        /// <summary>
        ///     Inserir registo na tabela
        /// </summary>
        private const string insertQuery = @"insert into {0}({1},{2},{3},{4},{5},{6},{7}) values(@key, @value, @valueStr, @userLog, getdate(), @userLog, getdate())";

        /// <summary>
        ///     Atualizar registo na tabela
        /// </summary>
        private const string updateQuery = @"update {0} set {1} = @value, {2} = @valueStr, {3} = getdate(), {4} = @userLog where {5} = @key";

        /// <summary>
        ///     Query que verifica se um registo existe
        /// </summary>
        private const string existsQuery = @"select 1 from {0} where {1} = @key";

        /// <summary>
        ///     Apagar o registo
        /// </summary>
        private const string deleteQuery = @"Delete from {0} where {1} = @key;";

        /// <summary>
        ///     Verifica se a data do registo é maior que uma data definida
        /// </summary>
        private const string tooOldQuery = @"select 1 from {0} where {1} = @key and ModifiedOn > @data";

        /// <summary>
        ///     Ver se o registo existe e obter o seu conteúdo
        /// </summary>
        private const string loadQuery = @"select {0} from {1} where {2} = @key";

        #endregion

        #region fields

        /// <summary>
        ///     O campo do índice da tabela
        /// </summary>
        private const string PkField = "Pk_NewModelPersistence";
        /// <summary>
        ///     O campo com o tipo do objecto guardado
        /// </summary>
        private const string TypeField = "TypeName";
        /// <summary>
        ///     O campo com o objecto guardado em JSON
        /// </summary>
        private const string ModelField = "Model";
        /// <summary>
        ///     NOME DOS CAMPOS LOG
        /// </summary>
        private const string CreatedOn = "CreatedOn";
        private const string CreatedBy = "CreatedBy";
        private const string ModifiedOn = "ModifiedOn";
        private const string ModifiedBy = "ModifiedBy"; 

        #endregion


        /// <summary>
        /// Verifica se a tabela pode ser usada
        /// </summary>
        public static bool CanUse()
        {
            // Used as a probe: any failure, a missing table or a bad connection, is reported as
            // false.
            string query = "SELECT MAX({0}) FROM {1}";
            try
            {
                SQL.Q(BdItem.BdPassword, string.Format(query, ModifiedOn, DataStoreName), SQL.EmptyParam);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region SAVE AND GET

        /// <summary>
        ///     Verifica se o stamp existe na tabela
        /// </summary>
        private static bool Exists(string key)
        {
            // Only the fact that a row comes back matters, since the query selects the constant 1.
            return SQL.Q(BdItem.BdPassword, string.Format(existsQuery, DataStoreName, PkField),
                SQL.Parameter("key", key))
                .FirstCell<int>(0) > 0;
        }

        /// <summary>
        ///     Verifica se o stamp existe na tabela e se não tem nenhum mais antigo que validity
        /// </summary>
        private static bool IsFresherThan(string key, DateTime validity)
        {
            // The date is sent as a yyyymmdd string, so comparison against ModifiedOn works at day
            // level only.
            var par = SQL.Parameter("data", validity.To_yyyymmdd_ZeroPadded());
            return SQL.Q(BdItem.BdPassword, string.Format(tooOldQuery, DataStoreName, PkField), SQL.Parameter("key", key), par)
                .FirstCell<int>(0) > 0;
        }

        /// <summary>
        ///     Cria a tabela de carimbos se ela não existir
        /// </summary>
        private static void CreateDataStore()
        {
            // Cached per process once created, so a table dropped later is not recreated until
            // restart.
            if (DataStoreCreated) return;

            // With no connection string the flag stays false and later calls try again.
            if (string.IsNullOrEmpty(SQL.GetConnectionString(BdItem.BdPassword)))
            {
                DataStoreCreated = false;
                return;
            }
            // The existence check and the CREATE run in one batch, so concurrent first calls do
            // not both create the table.
            SQL.X(BdItem.BdPassword,
            string.Format(@"if not exists (select table_name from information_schema.tables where table_name = @pTable)" +
                        @"create table dbo.{0} ({1} varchar(100) primary key, {2} varchar(200), {3} text , {4} datetime, {5} varchar(50), {6} datetime, {7} varchar(50))",
                        DataStoreName, PkField, TypeField, ModelField, CreatedOn, CreatedBy, ModifiedOn, ModifiedBy),
            SQL.Parameter("pTable", DataStoreName));
            DataStoreCreated = true;
        }

        /// <summary>
        ///     Obter o objeto guardado na base de dados
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">A chave do registo da tabela</param>
        public static T DeSerializeModel<T>(string key)
        {
            CreateDataStore();
            // A missing key returns default(T), which is null for classes; PasswordConfig callers
            // rely on that to write a default.
            if (!Exists(key)) return default(T);

            return Load<T>(key);
        }

        /// <summary>
        ///     Obter o modelo se existir e não map antigo que uma data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">A chave do registo da tabela</param>
        public static T DeSerializeModel<T>(string key, DateTime fresherThan)
        {
            CreateDataStore();
            // A row not modified after fresherThan is treated as missing.
            if (!Exists(key) || !IsFresherThan(key, fresherThan)) return default(T);

            return Load<T>(key);
        }

        /// <summary>
        ///     Obtem o JSON do registo
        /// </summary>
        private static string LoadJSON(string key)
        {
            return SQL.Q(BdItem.BdPassword
                        , string.Format(loadQuery, ModelField, DataStoreName, PkField)
                        , SQL.Parameter("key", key)).FirstCell("");
        }

        /// <summary>
        ///     Retorna o objeto da tabela
        /// </summary>
        private static T Load<T>(string key)
        {
            var json = LoadJSON(key);
            return json.FromJson<T>();
        }

        #endregion

        #region COGIGO TRANSFORMADO EM SAVE E GET CUSTOM

        /// <summary>
        ///     Salvar o objeto na base de dados
        /// </summary>
        /// <param name="model">objeto a ser salvo</param>
        /// <param name="key">A chave do registo da tabela</param>
        /// <param name="UserLog">Utilizador que está realizar a operação</param>
        public static void SerializeModel<T>(T model, string key, string UserLog = "")
        {
            CreateDataStore();
            Save(key, model, UserLog);
        }


        /// <summary>
        ///     Insere ou altera o registro do objeto na tabela
        /// </summary>
        /// <param name="key">A chave do registo da tabela</param>
        /// <param name="model">objeto a ser salvo</param>
        /// <param name="UserLog">Utilizador que está realizar a operação</param>
        private static void Save<T>(string key, T model, string UserLog)
        {
            CreateDataStore();

            // The check and the write are separate statements, so two saves of a new key at once
            // can both try to insert and one fails on the primary key.
            if (Exists(key))
                Update(key, model, UserLog);
            else
                Insert(key, model, UserLog);
        }

        /// <summary>
        ///     Inserir o registo da tabela
        /// </summary>
        /// <param name="key">A chave do registo da tabela</param>
        /// <param name="model">objeto a ser salvo</param>
        /// <param name="UserLog">Utilizador que está realizar a operação</param>
        private static void Insert<T>(string key, T model, string UserLog)
        {
            var json = model.ToJson();
            // Cut to 50 characters to fit CreatedBy/ModifiedBy varchar(50); a null UserLog throws
            // here.
            UserLog = UserLog.Length > 50 ? UserLog.Substring(0, 50) : UserLog;
            SQL.X(BdItem.BdPassword, string.Format(insertQuery, DataStoreName, PkField, ModelField, TypeField, CreatedBy, CreatedOn, ModifiedBy, ModifiedOn),
                    SQL.Parameter("key", key), SQL.Parameter("value", json)
                    , SQL.Parameter("valueStr", typeof(T).ToString()), SQL.Parameter("userLog", UserLog));
        }

        /// <summary>
        ///     Atualizar o registo da tabela
        /// </summary>
        /// <param name="key">A chave do registo da tabela</param>
        /// <param name="model">objeto a ser salvo</param>
        /// <param name="UserLog">Utilizador que está realizar a operação</param>
        private static void Update<T>(string key, T model, string UserLog)
        {
            var json = model.ToJson();
            // Same 50-character limit as the insert; CreatedOn and CreatedBy are left unchanged on
            // update.
            UserLog = UserLog.Length > 50 ? UserLog.Substring(0, 50) : UserLog;
            SQL.X(BdItem.BdPassword, string.Format(updateQuery, DataStoreName, ModelField, TypeField, ModifiedOn, ModifiedBy, PkField),
                    SQL.Parameter("value", json)
                , SQL.Parameter("valueStr", typeof(T).ToString())
                , SQL.Parameter("userLog", UserLog), SQL.Parameter("key", key));
        }

        #endregion

        #region OTHERSMETHODS

        /// <summary>
        ///     Apagar o registo da tabela
        /// </summary>
        /// <param name="key">A chave do registo da tabela</param>
        public static void DeleteModelByKey(string key)
        {
            SQL.X(BdItem.BdPassword, string.Format(deleteQuery, DataStoreName, PkField), SQL.Parameter("key", key));
        }

        #endregion



    }
}
