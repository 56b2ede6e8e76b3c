using System.ComponentModel;

namespace MilaLia.Utilizadores.Logs
{
    /// <summary>
    ///     Tipos de Log
    /// </summary>
    public enum TiposLog
    {
        /// <summary>utilizador foi criado</summary>
        [Description("6D86ADB6-F086-40A7-A37D-6BE10DE9AFCC")]
        CriouUtilizador,
        /// <summary>utilizador foi atualizado</summary>
        [Description("D03F9E34-44DE-4FA1-A698-52E13341C42E")]
        ActualizouUtilizador,
        /// <summary>utilizador alterou a sua password</summary>
        [Description("774B109E-6F26-4A88-9DFE-F4D7E7C6CF6A")]
        AlterouPassword,
        /// <summary>utilizador alterou o seu login</summary>
        [Description("30428D5C-F6DF-45A0-96CC-6F555B72BE33")]
        AlterouLogin,
        /// <summary>utilizador foi apagado</summary>
        [Description("10FCF797-0D6A-4C0B-944D-E7CD961DD1BA")]
        ApagouUtilizador,
        /// <summary>configurações/regras das senhas foram alteradas</summary>
        [Description("ALTERAR#REGRAS#PASSWORDS")]
        AlterarRegrasPasswords,
        /// <summary>falha ao enviar email de alteração</summary>
        [Description("ALTERAR#PASSWORD#EMAIL#FALHADO")]
        AlterarPasswordEmailFalhado
    }
}
