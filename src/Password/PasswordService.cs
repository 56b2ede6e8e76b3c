using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace MilaLia.Utilizadores.Password
{
    /// <summary>
    ///     Validar, guardar e verificar as regras da password
    /// </summary>
    public class PasswordService
    {
        #region CONFIGURAÇÕES

        /// <summary>
        ///     Obter se necessário nova as configurações 
        /// </summary>
        /// <param name="newMinConfig">criar uma config minimo (não pesquisa da bd)</param>
        public static PasswordConfig GetConfig(bool newMinConfig = false)
        {
            // Delegates to PasswordConfigService; with newMinConfig true the minimum config is
            // built without reading the database.
            return PasswordConfigService.GetConfig(newMinConfig);
        }

        /// <summary>
        ///     Verifica se esta disponniel o novo serviço, caso não faz a migração
        /// </summary>
        public static void CheckMigration()
        {
            PasswordConfigService.CheckMigration();
        }

        /// <summary>
        ///     Guardar as configurações para a BD
        /// </summary>
        /// <param name="config">configurações a serem guardadas</param>
        /// <param name="user">utilizador que realiza a alteração</param>
        /// <param name="ip">IP do utilizador</param>
        public static void SaveConfig(PasswordConfig config, string user, string ip)
        {
            PasswordConfigService.SaveConfig(config, user, ip);
        }

        /// <summary>
        ///     Adiciona um log da alteração das regras das passwords
        /// </summary>
        /// <param name="user">utilizador que realiza a alteração</param>
        /// <param name="ip">IP do utilizador</param>
        public static void SaveLog(string user, string ip)
        {
            PasswordConfigService.SaveLog(user, ip);
        }



        #endregion


        #region VALIDAÇÕES

        /// <summary>
        ///     Validar a password e se a password é diferente do login
        /// </summary>
        /// <param name="login">Login a ser verificado</param>
        /// <param name="password">Password a ser verificado</param>
        /// <returns></returns>
        public static PasswordValidationResult ValidatePasswordAndLogin(string login, string password)
        {
            // Compared case-insensitively, so a password that differs from the login only in
            // letter case is still rejected; a null login throws here.
            if (login.Equals(password,StringComparison.OrdinalIgnoreCase)) return new PasswordValidationResult(){ ErrorList = new string[] { "A senha não pode ser igual ao login" }.ToList() };
            return ValidatePassword(password);
        }

        /// <summary>
        ///     Valida a password switch ao cadastro
        /// </summary>
        /// <param name="login">Login a ser validado</param>
        /// <param name="password">Password da Página</param>
        /// <param name="password2">Password da Repetição</param>
        /// <param name="isAlteracao">Esta a realizar uma alteração</param>
        /// <param name="validaVazia">Deve validar se a senha é vazia</param>
        /// <returns></returns>
        public static PasswordValidationResult ValidatePasswordFull(string login, string password, string password2, bool isAlteracao, bool validaVazia)
        {
            // Loads the current config on every call; use the overload with a config to validate
            // against rules not yet saved.
            return ValidatePasswordFull(login, password, password2, isAlteracao, validaVazia, GetConfig());
        }
        /// <summary>
        ///     Valida a password switch ao cadastro
        /// </summary>
        /// <param name="login">Login a ser validado</param>
        /// <param name="password">Password da Página</param>
        /// <param name="password2">Password da Repetição</param>
        /// <param name="isAlteracao">Esta a realizar uma alteração</param>
        /// <param name="validaVazia">Deve validar se a senha é vazia</param>
        /// <param name="config">Configurações a ser validadas</param>
        /// <returns></returns>
        public static PasswordValidationResult ValidatePasswordFull(string login, string password, string password2, bool isAlteracao, bool validaVazia, PasswordConfig config)
        {
            var errors = new List<string>();

            // The checks form an else-if chain, so at most one of these errors is reported; the
            // rule checks run only when none of them applies.
            if (validaVazia && string.IsNullOrWhiteSpace(password))
            {
                errors.Add("A password não pode ser vazia.");
            }
            else
            if( password != password2 )
            {
                errors.Add("As passwords não podem ser diferentes.");
            }
            else
            if (password == login)
            {
                errors.Add("A password não pode ser igual ao login.");
            }
            else
            if (isAlteracao && Membership.ValidateUser(login, password))
            {
                errors.Add("A nova password não pode ser igual à atual.");
            }

            // The earlier errors are returned without running the configured rules.
            if (errors.Any()) return new PasswordValidationResult(){ ErrorList = errors };

            return ValidatePassword(password, config);
        }
        /// <summary>
        ///     Valida a password somente com as regras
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
            // With no config every password passes, because the result carries no errors.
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

            // A MaximoDiasAlterar of zero or less means passwords never expire, signalled by null.
            if (config.MaximoDiasAlterar <= 0)
                return null;

            // Casting to int truncates toward zero: with 30 days and a change made 29.5 days ago
            // the result is 0, and 30.5 days ago it is also 0 instead of -1.
            return (int)(dataUltimaAlteracaoPassword.AddDays(config.MaximoDiasAlterar) - DateTime.Now).TotalDays;
        }

        /// <summary>
        ///     Verificar a HA quanto tempo a senha não é alterada, caso esteja fora do período é true.
        /// </summary>
        /// <param name="dataUltimaAlteracaoPassword">data da ultima alteração</param>
        public static bool IsPasswordDateExpired(DateTime dataUltimaAlteracaoPassword)
        {
            var diasRestantes = PasswordDaysLeftToChange(dataUltimaAlteracaoPassword);
            // No expiry rule means the password is never expired.
            if (diasRestantes == null) return false;
            // Zero counts as expired, so the last partial day before the deadline already reports
            // expired.
            return diasRestantes <= 0;
        }

        /// <summary>
        ///     Validar as regras minimas do sistema
        /// </summary>
        public static bool ValidateConfigMinimumRules()
        {
            return GetConfig().ValidateMinimumConfig();
        }

        #endregion


        #region LOG

        /// <summary>
        ///     Adiciona ao log a falha do envio do email referente a alteração da password
        /// </summary>
        /// <param name="user">dados do utilizador alterado</param>
        /// <param name="erro">erro ocorrido</param>
        /// <param name="userLog">utilizador que realiza a alteração</param>
        /// <param name="ip">IP do utilizador</param>
        public static void SaveLogAlterarPasswordEnvioEmail(MembershipUser user, string erro, string userLog, string ip)
        {
            // ProviderUserKey must be non-null or this line throws before the log is written.
            string texto = "Erro ao enviar email de password alterada para o utilizador com o login:" + user.UserName + " e pk: " + user.ProviderUserKey.ToString() + ". Erro: " + erro;

            // Creating the log service may create the Logs table, and throws DataException if that
            // fails.
            Logs.Service service = new Logs.Service(userLog, ip);

            service.SetLog(Logs.TiposLog.AlterarPasswordEmailFalhado, texto);
        }

        #endregion

        #region PASSWORD RESET/EXPIRED

        /// <summary>
        ///     Gerar um codigo de 8 digitos de verificação para redefenir a password
        /// </summary>
        public static string GerarCodigoVerificacao()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            // The result always has 8 digits: the modulo gives 0 to 89999998, so codes run from
            // 10000000 to 99999998 and 99999999 never appears.
            return (10000000 + BitConverter.ToUInt32(bytes, 0) % 89999999).ToString();
        }

        #endregion
    }
}
