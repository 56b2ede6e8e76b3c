/*
 * Static entry point for user accounts, built on a membership provider looked up once by its
 * registered name. Reads, creation, updates and deletion go through that provider. Password and
 * login changes go to a UserAdministration object on the users database. Each successful change
 * writes an entry through Logs.Service with the acting user and IP. Deletion checks for roles in
 * other applications and, when there are some, only strips the user's roles.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Security;
using MilaLia.Core;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Data;
using MilaLia.Utilizadores.Logs;
using MembershipRolesProfiles;
using MilaLia.Core.Shared;


namespace MilaLia.Utilizadores.Utilizadores
{
  public class InovarMembership
  {
    public const string PROVIDER_NAME = "InovarTruncaturaMembershipProvider";

    // Provider base de dados (necessário para se poder nter acesso ao UserId)
    internal static MembershipProvider I9Provider = Membership.Providers[PROVIDER_NAME];

    #region Metodos Inicializadores

    /// <summary>
    /// Checks the default provider's name, which may differ from the named provider the rest of
    /// this class uses.
    /// </summary>
    public static bool IsProviderInovar()
    {
      return Membership.Provider.Name == PROVIDER_NAME;
    }

    public static bool IsProviderLDAP()
    {
      return Membership.Provider.Name == "LdapMembershipProvider";
    }

    #endregion


    #region Login/Autenticação

    /// <summary>
    /// Goes through the default provider, not the named one.
    /// </summary>
    public static bool ValidateUser(string login, string password)
    {
      return Membership.ValidateUser(login, password);
    }

    #endregion

    #region Alterar Password

    /// <summary>
    /// Marked obsolete with error set, so any call fails to compile; the body is empty.
    /// </summary>
    [Obsolete("Já não é possível comparar as passwords antiga e nova por motivos de segurança. Usar ChangePassword sem esse parâmetro.", true)]
    internal static void ChangePassword(string username, string oldPassword, string newPassword)
    {
    }

    [Obsolete("Já não é possível comparar as passwords antiga e nova por motivos de segurança. Usar ChangePassword sem esse parâmetro.", true)]
    public static void ChangePassword(int userId, string username, string oldPassword, string newPassword, string UserLog, string IPLog)
    {
    }

    /// <summary>
    /// Sets the new password without checking the old one, then logs; the log entry is written only
    /// if the change did not throw. It uses the default provider's application name, while
    /// UpdateUserLogin uses the named provider's.
    /// </summary>
    public static void ChangePassword(int userId, string username, string newPassword, string UserLog, string IPLog)
    {
      UserAdministration adm = new UserAdministration(SQL.GetConnectionString(BdItem.AirTrafficUtilizadores), Membership.ApplicationName, 1);
      adm.ChangePassword(username, newPassword);
      var srLog = new Logs.Service(UserLog, IPLog);
      srLog.SetLog(TiposLog.AlterouPassword, "UserName:{0}; ProviderUserKey:{1};".FormatWith(username, userId));
    }

    #endregion

    #region Utilizador

    /// <summary>
    /// Devolve membershipuser com base no login.
    /// </summary>
    /// <param name="login"></param>
    /// <returns></returns>
    public static MembershipUser GetUser(string login)
    {
      // Passing false leaves the user's online status and last-activity date untouched.
      return I9Provider.GetUser(login, false);
    }

    /// <summary>
    /// Devolve membershipuser com base no id de utilizador.
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    public static MembershipUser GetUser(int userId)
    {
      return I9Provider.GetUser(userId, false);
    }


    public static MembershipUserCollection GetAllUsers()
    {
      int x;
      // Returns only the first page of up to 10000 users; the total count is discarded.
      return I9Provider.GetAllUsers(0, 10000, out x);
    }

    public static IEnumerable<MembershipUser> GetAllUsersInRole(string role)
    {
      // Lazy: each user is looked up through the named provider only when the sequence is
      // enumerated.
      return Roles.GetUsersInRole(role).Select(x => I9Provider.GetUser(x, false));
    }

    public static MembershipUser CreateUser(string login, string password, string email, string UserLog, string IPLog)
    {
      var srLog = new Logs.Service(UserLog, IPLog);

      MembershipCreateStatus status;
      // A null email becomes empty, the question and answer are empty, and the account is
      // approved. A null key leaves the key to the provider. A non-success status throws before
      // anything is logged.
      var user = I9Provider.CreateUser(login, password, email != null ? email : "", "", "", true, null, out status);
      if (status != MembershipCreateStatus.Success)
        throw new MembershipCreateUserException(status);

      srLog.SetLog(TiposLog.CriouUtilizador, $"UserName:{user.UserName}; ProviderUserKey:{user.ProviderUserKey}; EMail:{user.Email}");
      return user;
    }

    public static void UpdateUserInformation(MembershipUser user, string UserLog, string IPLog)
    {
      var srLog = new Logs.Service(UserLog, IPLog);

      // Read before the update so that the log can show the stored email followed by the new one.
      var original = InovarMembership.GetUser((int)(user.ProviderUserKey));
      I9Provider.UpdateUser(user);
      srLog.SetLog(TiposLog.ActualizouUtilizador, $"Actualizou dados do pk_utilizador {user.ProviderUserKey}: login {original.UserName}; EMail: {original.Email}»{user.Email};");
    }

    public static void UpdateUserLogin(MembershipUser user, string newLogin, string UserLog, string IPLog)
    {
      var srLog = new Logs.Service(UserLog, IPLog);
      var oldLogin = user.UserName;
      // Validating the old login with the new login as the password succeeds only when the new
      // login equals the current password, which is rejected. This check runs even when the login
      // is unchanged.
      if (Membership.ValidateUser(oldLogin, newLogin))
      {
        throw new MembershipPasswordException("O login não pode ser igual à password.");
      }

      // Ordinal comparison, so a change of case alone still renames; an identical login does
      // nothing and logs nothing.
      if (user.UserName != newLogin)
      {
        var adm = new UserAdministration(SQL.GetConnectionString(BdItem.AirTrafficUtilizadores), I9Provider.ApplicationName, 1);
        adm.ChangeLogin(oldLogin, newLogin);
        srLog.SetLog(TiposLog.AlterouLogin, $"OldUserName:{oldLogin} NewUserName:{newLogin} ProviderUserKey:{(int)user.ProviderUserKey}");
      }
    }

    /// <summary>
    /// An unknown id returns without doing anything.
    /// </summary>
    public static void DeleteUser(int userId, string UserLog, string IPLog)
    {
      var user = GetUser(userId);
      if (user == null)
      {
        return;
      }

      //Apenas remove o utilizador em qq dos casos.
      //Se tiver perfis de outras aplicações, apenas remove da aplicação (pk_applicação) atual, e nunca apaga o utilizador da tabela.

      if (!Utilizadores.Service.TemPerfisNoutrasAplicacoes((int)user.ProviderUserKey))
      {
        I9Provider.DeleteUser(user.UserName, false); //O segundo argumento (deleteAllRelatedData) não seve para nada neste Provider.
        var srLog = new Logs.Service(UserLog, IPLog);
        srLog.SetLog(TiposLog.ApagouUtilizador, $"UserName:{user.UserName}; ProviderUserKey:{user.ProviderUserKey}; EMail:{user.Email}");
      }
      else
      {
        // This roles-only path writes no log entry and leaves the account in place.
        MilaLia.Utilizadores.Perfis.Service.RemoveUserFromAllRoles(user.UserName);
      }
    }
    public static void DeleteUsers(IEnumerable<int> userIds, string UserLog, string IPLog)
    {
      // Ids are deleted one by one; an exception stops the loop and leaves the later ids
      // untouched.
      foreach (var user in userIds)
      {
        DeleteUser(user, UserLog, IPLog);
      }
    }



    /// <summary>
    /// Devolve um dos UserName associado ao email, ou '' caso não exista nenhum.
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    public static string UserWithEmail(string email)
    {
      if (string.IsNullOrWhiteSpace(email))
        return "";

      int tot;
      // Returns the first user of the first page of up to 1000 matches, in the provider's order.
      foreach (MembershipUser user in I9Provider.FindUsersByEmail(email, 0, 1000, out tot))
      {
        return user.UserName;
      }
      return "";
    }

    /// <summary>
    /// Devolve os ids dos utilizadores associados ao email, ou lista vazia caso não exista nenhum.
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    public static List<object> UsersWithEmail(string email)
    {
      var result = new List<object>();
      if (string.IsNullOrWhiteSpace(email))
        return result;

      int tot;
      foreach (MembershipUser user in I9Provider.FindUsersByEmail(email, 0, 1000, out tot))
      {
        result.Add(user.ProviderUserKey);
      }

      return result;
    }

    /// <summary>
    /// Devolve o id do utilizador via login.
    /// </summary>
    /// <param name="login"></param>
    /// <returns></returns>
    public static int GetPkUtilizador(string login)
    {
      // Returns 0 when the login is not found; otherwise returns the provider key converted to
      // int.
      var user = GetUser(login);
      if (user == null)
        return 0;
      return Convert.ToInt32(user.ProviderUserKey);
    }
    #endregion

    /// <summary>
    /// Devolve todos os utilizadores sem perfils.
    /// Necessários para poderem ser eliminados das imagens da BaseDados.
    /// Tabela UserInApplication está em desuso.
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<int> GetOrphanUsers()
    {
      // The left joins keep users with no row in either table, and the IS NULL tests select
      // exactly the users with neither a full name nor a role.
      return SQL.Q(BdItem.AirTrafficUtilizadores,
          @"SELECT Utilizador.* 
                                            FROM Utilizador 
                                                LEFT JOIN UtilizadorNoPerfil ON PK_Utilizador = UtilizadorNoPerfil.FK_Utilizador 
                                                LEFT JOIN NomesUtilizadores ON PK_Utilizador = NomesUtilizadores.FK_Utilizador 
                                            WHERE PK_NomeUtilizador IS NULL 
                                                AND PK_UtilizadorNoPerfil IS NULL", SQL.EmptyParam)
          .Distinct("PK_Utilizador");
    }


  }
}
