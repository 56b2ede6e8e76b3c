/*
 * Exercises InovarMembership and the users Service on the shared database. It covers creating,
 * validating, finding, updating, renaming and deleting users and changing their passwords,
 * checking the log entry each writes. It also covers e-mail and role lookups, orphan users and
 * ValidatePasswordFull. Every test creates its own users through NewUser. The random logins keep
 * tests and repeated runs apart without cleanup.
 */
using System;
using System.Linq;
using System.Web.Security;
using MilaLia.Core;
using MilaLia.Core.Shared;
using MilaLia.Utilizadores.Logs;
using MilaLia.Utilizadores.Password;
using Service = MilaLia.Utilizadores.Utilizadores.Service;
using MilaLia.Utilizadores.Utilizadores;
using Xunit;
using Perfis = MilaLia.Utilizadores.Perfis.Service;
using Logs = MilaLia.Utilizadores.Logs.Service;

namespace Security.Tests
{
  public class UsersTests
  {
    internal static MembershipUser NewUser(string email = null)
    {
      return InovarMembership.CreateUser("u" + Guid.NewGuid().ToString("N").Substring(0, 12), "Segredo#1", email, "admin", "10.0.0.9");
    }

    private static string LastLog(TiposLog tipo, string text)
    {
      // Ending the match at ';' or a space keeps one login from matching a longer one that starts
      // with it. Single throws if no entry, or more than one entry, matches.
      return new Logs("leitor", "").GetLogsByTipo(tipo).Select(l => l.Descicao).Single(d => d.Contains(text + ";") || d.Contains(text + " "));
    }

    private static void GiveRoleInOtherApplication(int id)
    {
      // Links the user straight to profile 3, bypassing Perfis. The assertions below show
      // TemPerfisNoutrasAplicacoes counting that link.
      SQL.X(BdItem.AirTrafficUtilizadores, "INSERT INTO UtilizadorNoPerfil (FK_Utilizador, FK_PerfilDaAplicacao) VALUES (@id, 3)", SQL.Parameter("id", id));
    }

    [Fact]
    public void CreatesValidatesAndFindsUsers()
    {
      Assert.True(InovarMembership.IsProviderInovar());
      var user = NewUser("ana@exemplo.local");
      var id = (int)user.ProviderUserKey;
      Assert.Equal($"UserName:{user.UserName}; ProviderUserKey:{id}; EMail:ana@exemplo.local", LastLog(TiposLog.CriouUtilizador, "UserName:" + user.UserName));
      Assert.True(InovarMembership.ValidateUser(user.UserName, "Segredo#1"));
      Assert.False(InovarMembership.ValidateUser(user.UserName, "Segredo#2"));
      Assert.Equal(user.UserName, InovarMembership.GetUser(id).UserName);
      Assert.Equal("ana@exemplo.local", InovarMembership.GetUser(user.UserName).Email);
      Assert.Equal(id, InovarMembership.GetPkUtilizador(user.UserName));
      Assert.Equal(0, InovarMembership.GetPkUtilizador("ninguem-" + Guid.NewGuid()));
      Assert.NotNull(InovarMembership.GetAllUsers()[user.UserName]);
      // Creating a login that already exists throws, and the exception carries the
      // DuplicateUserName status.
      var duplicate = Assert.Throws<MembershipCreateUserException>(() => InovarMembership.CreateUser(user.UserName, "Outra#2", null, "admin", "10.0.0.9"));
      Assert.Equal(MembershipCreateStatus.DuplicateUserName, duplicate.StatusCode);
    }

    [Fact]
    public void UpdatesEmailAndLoginAndLogsThem()
    {
      var user = NewUser("velho@exemplo.local");
      user.Email = "novo@exemplo.local";
      InovarMembership.UpdateUserInformation(user, "admin", "10.0.0.9");
      Assert.Equal("novo@exemplo.local", InovarMembership.GetUser(user.UserName).Email);
      // The log records the old and new e-mail, joined by '»'.
      Assert.Contains("EMail: velho@exemplo.local»novo@exemplo.local;", LastLog(TiposLog.ActualizouUtilizador, "login " + user.UserName));

      // A new login equal to the user's current password is refused with
      // MembershipPasswordException.
      Assert.Throws<MembershipPasswordException>(() => InovarMembership.UpdateUserLogin(user, "Segredo#1", "admin", "10.0.0.9"));
      var newLogin = "n" + user.UserName;
      InovarMembership.UpdateUserLogin(user, newLogin, "admin", "10.0.0.9");
      // The old login no longer resolves, while the key stays the same. user.UserName still holds
      // the old login, which the log check relies on.
      Assert.Null(InovarMembership.GetUser(user.UserName));
      Assert.Equal(user.ProviderUserKey, InovarMembership.GetUser(newLogin).ProviderUserKey);
      Assert.Equal($"OldUserName:{user.UserName} NewUserName:{newLogin} ProviderUserKey:{user.ProviderUserKey}", LastLog(TiposLog.AlterouLogin, "OldUserName:" + user.UserName));
    }

    [Fact]
    public void ChangesPasswordAndLogsIt()
    {
      var user = NewUser();
      InovarMembership.ChangePassword((int)user.ProviderUserKey, user.UserName, "Nova#Senha2", "admin", "10.0.0.9");
      Assert.True(InovarMembership.ValidateUser(user.UserName, "Nova#Senha2"));
      Assert.False(InovarMembership.ValidateUser(user.UserName, "Segredo#1"));
      Assert.Equal($"UserName:{user.UserName}; ProviderUserKey:{user.ProviderUserKey};", LastLog(TiposLog.AlterouPassword, "UserName:" + user.UserName));
    }

    [Fact]
    public void DeletesOnlyUsersWhoseProfilesAreAllInThisApplication()
    {
      var local = NewUser();
      var shared = NewUser();
      Perfis.AddUserToRole(local.UserName, "Operador");
      Perfis.AddUserToRole(shared.UserName, "Operador");
      GiveRoleInOtherApplication((int)shared.ProviderUserKey);
      Assert.False(Service.TemPerfisNoutrasAplicacoes((int)local.ProviderUserKey));
      Assert.True(Service.TemPerfisNoutrasAplicacoes((int)shared.ProviderUserKey));

      // The user with a profile in another application is kept and loses only this application's
      // profiles. The unknown id -1 is passed over.
      InovarMembership.DeleteUsers(new[] { (int)local.ProviderUserKey, (int)shared.ProviderUserKey, -1 }, "admin", "10.0.0.9");
      Assert.Null(InovarMembership.GetUser(local.UserName));
      Assert.Contains("ProviderUserKey:" + local.ProviderUserKey, LastLog(TiposLog.ApagouUtilizador, "UserName:" + local.UserName));
      Assert.NotNull(InovarMembership.GetUser(shared.UserName));
      Assert.Empty(Perfis.GetAllRolesOfUser(shared.UserName));
      Assert.True(Service.TemPerfisNoutrasAplicacoes((int)shared.ProviderUserKey));

      // Deleting a user who is already gone does not throw.
      InovarMembership.DeleteUser((int)local.ProviderUserKey, "admin", "10.0.0.9");
    }

    [Fact]
    public void FindsUsersByEmailAndRole()
    {
      var email = Guid.NewGuid().ToString("N") + "@exemplo.local";
      var a = NewUser(email);
      var b = NewUser(email);
      // Both keys come back in creation order. UserWithEmail returns the first login, a blank
      // address gives an empty string, and matching is on the whole address, not part of it.
      Assert.Equal(new object[] { a.ProviderUserKey, b.ProviderUserKey }, InovarMembership.UsersWithEmail(email));
      Assert.Equal(a.UserName, InovarMembership.UserWithEmail(email));
      Assert.Equal("", InovarMembership.UserWithEmail(" "));
      Assert.Empty(InovarMembership.UsersWithEmail(""));
      Assert.Empty(InovarMembership.UsersWithEmail("x" + email));

      Perfis.AddUserToRole(b.UserName, "Administrador");
      Assert.Contains(b.UserName, InovarMembership.GetAllUsersInRole("Administrador").Select(u => u.UserName));
      Assert.DoesNotContain(a.UserName, InovarMembership.GetAllUsersInRole("Administrador").Select(u => u.UserName));
    }

    [Fact]
    public void OrphanUsersHaveNeitherNameNorProfile()
    {
      var orphan = NewUser();
      var named = NewUser();
      var withRole = NewUser();
      new Service().CriaActualizaNomeUtilizador((int)named.ProviderUserKey, "Com Nome", "admin");
      Perfis.AddUserToRole(withRole.UserName, "Operador");
      // An orphan has neither a full name nor a profile, so having either one keeps a user off the
      // list.
      var orphans = InovarMembership.GetOrphanUsers().ToList();
      Assert.Contains((int)orphan.ProviderUserKey, orphans);
      Assert.DoesNotContain((int)named.ProviderUserKey, orphans);
      Assert.DoesNotContain((int)withRole.ProviderUserKey, orphans);
    }

    [Fact]
    public void ValidatePasswordFullChecksEachBranch()
    {
      var user = NewUser();
      var rules = new PasswordConfig { MinimoCaracteres = 8 };
      // Each check returns only its own message. An earlier failure stops the later ones, so ' '
      // is reported as empty and not as too short.
      Assert.Equal("A password não pode ser vazia.", PasswordService.ValidatePasswordFull("ana", " ", " ", false, true, rules).GetErrorsToString());
      // The two passwords are compared with case, so 'Abc' and 'abc' differ.
      Assert.Equal("As passwords não podem ser diferentes.", PasswordService.ValidatePasswordFull("ana", "Abc", "abc", false, true, rules).GetErrorsToString());
      Assert.Equal("A password não pode ser igual ao login.", PasswordService.ValidatePasswordFull("ana", "ana", "ana", false, true, rules).GetErrorsToString());
      // With the fourth argument true, the new password is compared with the user's current one:
      // Segredo#1 is refused and Segredo#2 passes.
      Assert.Equal("A nova password não pode ser igual à atual.", PasswordService.ValidatePasswordFull(user.UserName, "Segredo#1", "Segredo#1", true, true, rules).GetErrorsToString());
      Assert.True(PasswordService.ValidatePasswordFull(user.UserName, "Segredo#2", "Segredo#2", true, true, rules).IsValid());
      // 'Curta#2' has 7 characters, one short of MinimoCaracteres 8.
      Assert.False(PasswordService.ValidatePasswordFull(user.UserName, "Curta#2", "Curta#2", true, true, rules).IsValid());
      PasswordService.SaveConfig(rules, "admin", "10.0.0.9");
      // Without a rules argument, the rules just saved apply and the password is still refused.
      Assert.False(PasswordService.ValidatePasswordFull(user.UserName, "Curta#2", "Curta#2", false, false).IsValid());
    }
  }
}
