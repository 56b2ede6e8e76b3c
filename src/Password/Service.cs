using System;
using MilaLia.Utilizadores.BD;

namespace MilaLia.Utilizadores.Password
{
    /// <summary>
    ///     Novo Database
    /// </summary>
    public class Service
    {
        /// <summary>
        ///     Referente ao indice no NewModelPersister
        /// </summary>
        internal static string GetKey()
        {
            // Key of the config row in the NewModelPersister table; changing it orphans the stored
            // config and a default will be created.
            return "PasswordConfig";
        }

        /// <summary>
        ///     Obter as configurações da BD
        /// </summary>
        public static PasswordConfig GetConfig()
        {
            // Returns null when no row exists for the key, which leads to the default below.
            PasswordConfig config = NewModelPersister.DeSerializeModel<PasswordConfig>(GetKey());

            if (config == null)
            {
                var d = PasswordConfig.GetDefault();

                // The default is saved on first read, so later reads and saves work on a persisted
                // row recorded as changed by "SISTEMA".
                SaveConfig(d, "SISTEMA");

                return d;
            }

            return config;
        }

        /// <summary>
        ///     Guardar as configurações na BD
        /// </summary>
        /// <param name="config">configurações a ser guardadas</param>
        /// <param name="UserLog">utilizador que realiza a alteração</param>
        public static void SaveConfig(PasswordConfig config, string UserLog)
        {
            NewModelPersister.SerializeModel(config, GetKey(), UserLog);
        }

        /// <summary>
        ///     Validar a password somente com as regras
        /// </summary>
        /// <param name="password">Password a ser validada</param>
        public static PasswordValidationResult ValidatePassword(string password)
        {
            return ValidatePassword(password, GetConfig());
        }
        /// <summary>
        ///     Validar a password apenas com as regras
        /// </summary>
        /// <param name="password">Password a ser validada</param>
        /// <param name="config">Configurações a ser validadas</param>
        public static PasswordValidationResult ValidatePassword(string password, PasswordConfig config)
        {
            if (config == null) return new PasswordValidationResult();

            return config.Validate(password);
        }

        /// <summary>
        ///     Verificar os dias que faltam para alterar a password
        /// </summary>
        /// <param name="dataUltimaAlteracaoPassword">ultima data que a password foi alterada</param>
        /// <returns></returns>
        public static int? PasswordDaysLeftToChange(DateTime dataUltimaAlteracaoPassword)
        {
            PasswordConfig config = GetConfig();

            // A limit of zero or less means no expiry, shown by returning null.
            if (config.MaximoDiasAlterar <= 0)
                return null;

            // The cast truncates toward zero: 0.9 days left and 0.9 days overdue both give 0.
            return (int)(dataUltimaAlteracaoPassword.AddDays(config.MaximoDiasAlterar) - DateTime.Now).TotalDays;
        }

        /// <summary>
        ///     Verificar a HA quanto tempo a senha não é alterada, caso esteja fora do período é true.
        /// </summary>
        /// <param name="dataUltimaAlteracaoPassword">data da ultima alteração</param>
        public static bool IsPasswordDateExpired(DateTime dataUltimaAlteracaoPassword)
        {
            var diasRestantes = PasswordDaysLeftToChange(dataUltimaAlteracaoPassword);
            // Without an expiry rule the date never expires.
            if (diasRestantes == null) return false;
            // Zero also counts as expired.
            return diasRestantes <= 0;
        }
        
    }
}
