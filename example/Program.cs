/*
 * Runs the library once from start to finish, the way a calling web application would. It first
 * removes the example logins left by an earlier run, then creates two users with full names and
 * profiles. It saves the default password rules and checks two passwords against them, then
 * changes one user's password and login. Finally it lists the example users, their creation log
 * entries, a stored model and two Auth.Hub sign-ins. Calls that log are given Admin and Ip, which
 * show up as the user and IP of the resulting log entries.
 */
using System;
using System.Linq;
using MilaLia.Utilizadores.AuthHub;
using MilaLia.Utilizadores.BD;
using MilaLia.Utilizadores.Logs;
using MilaLia.Utilizadores.Password;
using MilaLia.Utilizadores.Utilizadores;
using Perfis = MilaLia.Utilizadores.Perfis.Service;
using Logs = MilaLia.Utilizadores.Logs.Service;
using Service = MilaLia.Utilizadores.Utilizadores.Service;

namespace Example
{
  /// <summary>
  /// What a calling web application does with the library, in one run.
  /// </summary>
  public static class Program
  {
    private const string Admin = "exemplo.admin";
    private const string Ip = "127.0.0.1";

    public static void Main()
    {
      var nomes = new Service();
      // exemplo.rui.matos is in the list because Rui is renamed to it further down. Without this
      // cleanup, the CreateUser calls below would throw with DuplicateUserName on a second run, as
      // UsersTests checks.
      foreach (var login in new[] { "exemplo.ana", "exemplo.rui", "exemplo.rui.matos" })
      {
        var id = InovarMembership.GetPkUtilizador(login);
        // GetPkUtilizador returns 0 for a login that does not exist, so on a first run all three
        // logins are skipped.
        if (id == 0) continue;
        nomes.ApagaNomeUtilizador(id);
        InovarMembership.DeleteUser(id, Admin, Ip);
        Console.WriteLine($"Apagado o utilizador anterior {login}");
      }

      var ana = InovarMembership.CreateUser("exemplo.ana", "Ana#Segredo2026", "ana@exemplo.local", Admin, Ip);
      var rui = InovarMembership.CreateUser("exemplo.rui", "Rui#Segredo2026", "rui@exemplo.local", Admin, Ip);
      Console.WriteLine($"Criados: {ana.UserName} (pk {ana.ProviderUserKey}), {rui.UserName} (pk {rui.ProviderUserKey})");
      // ProviderUserKey is an object that holds the int key of the user, so it is cast before
      // being used as an id.
      nomes.CriaActualizaNomeUtilizador((int)ana.ProviderUserKey, "Ana Sousa", Admin);
      nomes.CriaActualizaNomeUtilizador((int)rui.ProviderUserKey, "Rui Matos", Admin);
      Perfis.AddUserToRole(ana.UserName, "Administrador");
      Perfis.AddUserToRole(rui.UserName, "Operador");

      // GetDefaultNew asks for at least 10 characters, 1 capital, 1 digit and 1 symbol. So 'curta'
      // below fails every rule, while 'Nova#Senha2026' (14 characters, with N, S, digits and #)
      // passes.
      PasswordService.SaveConfig(PasswordConfig.GetDefaultNew(), Admin, Ip);
      Console.WriteLine("Regras das passwords:" + Environment.NewLine + string.Join(Environment.NewLine, PasswordService.GetConfig().GetConfigInfo()));
      foreach (var password in new[] { "curta", "Nova#Senha2026" })
      {
        var result = PasswordService.ValidatePassword(password);
        Console.WriteLine($"Password '{password}': " + (result.IsValid() ? "válida" : "recusada" + Environment.NewLine + result.GetErrorsToString()));
      }

      InovarMembership.ChangePassword((int)rui.ProviderUserKey, rui.UserName, "Nova#Senha2026", Admin, Ip);
      // Prints True, then False: once changed, the old password no longer validates.
      Console.WriteLine($"{rui.UserName} entra com a nova password: {InovarMembership.ValidateUser(rui.UserName, "Nova#Senha2026")}, com a antiga: {InovarMembership.ValidateUser(rui.UserName, "Rui#Segredo2026")}");
      // UpdateUserLogin keeps the key but leaves rui.UserName at the old login, so the next line
      // reads the new login back by key and prints exemplo.rui -> exemplo.rui.matos.
      InovarMembership.UpdateUserLogin(rui, "exemplo.rui.matos", Admin, Ip);
      Console.WriteLine($"Login alterado: {rui.UserName} -> {InovarMembership.GetUser((int)rui.ProviderUserKey).UserName}");

      // GetAllUsersFullData returns every stored user, so the count covers all of them and the
      // loop keeps only the exemplo. logins.
      var todos = nomes.GetAllUsersFullData().OrderBy(u => u.UserId).ToList();
      Console.WriteLine($"Utilizadores ({todos.Count}), os do exemplo:");
      foreach (var user in todos.Where(u => u.UserName.StartsWith("exemplo.")))
        Console.WriteLine($"  {user.UserId} {user.UserName} '{user.FullName}' {user.Email} perfis: {user.ProfilesPerttyPrint()} noutras aplicações: {user.IsInMultipleApplications}");

      Console.WriteLine("Log de utilizadores criados no exemplo:");
      // CriouUtilizador descriptions read 'UserName:<login>; ProviderUserKey:<pk>; EMail:<email>',
      // which is why matching on 'UserName:exemplo.' finds this example's users.
      foreach (var log in new Logs(Admin, Ip).GetLogsByTipo(TiposLog.CriouUtilizador).Where(l => l.Descicao.Contains("UserName:exemplo.")).OrderBy(l => l.Data))
        Console.WriteLine($"  {log.Data:yyyy-MM-dd HH:mm:ss} {log.User} {log.IP} {log.Descicao}");

      NewModelPersister.SerializeModel(new Preferencias { Tema = "escuro", LinhasPorPagina = 25 }, "exemplo.preferencias", Admin);
      var preferencias = NewModelPersister.DeSerializeModel<Preferencias>("exemplo.preferencias");
      Console.WriteLine($"Modelo guardado e lido: Tema={preferencias.Tema}, LinhasPorPagina={preferencias.LinhasPorPagina}");

      // These answers depend on the Auth.Hub server at the AuthHub:BaseUrl setting accepting the
      // AuthHub:ApiKey setting; asousa with Segredo#2026 is the pair the tests expect it to
      // accept.
      Console.WriteLine($"Auth.Hub configurado: {AuthHubClient.IsConfigured()}; asousa com a password certa: {AuthHubClient.ValidateUser("asousa", "Segredo#2026")}, com outra: {AuthHubClient.ValidateUser("asousa", "errada")}");
    }

    public class Preferencias
    {
      public string Tema { get; set; }
      public int LinhasPorPagina { get; set; }
    }
  }
}
