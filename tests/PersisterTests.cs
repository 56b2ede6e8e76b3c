/*
 * Checks NewModelPersister's save, overwrite, date-filtered read and delete of one model. Also
 * checks that the Logs service creates its table and reads back the entries written by the
 * password services. The assembly attribute runs all test classes one at a time: they share the
 * same tables, and LogsTests drops the Logs table.
 */
using System;
using System.Linq;
using MilaLia.Core;
using MilaLia.Core.Shared;
using MilaLia.Utilizadores.BD;
using MilaLia.Utilizadores.Logs;
using Service = MilaLia.Utilizadores.Logs.Service;
using MilaLia.Utilizadores.Password;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
  public class PersisterTests
  {
    [Fact]
    public void SavesLoadsOverwritesAndDeletesAModel()
    {
      // A fresh key per run keeps this model apart from those of other tests.
      var key = "model-" + Guid.NewGuid();
      // The apostrophe and accented letter, and the quotes in the next save, check that such text
      // comes back unchanged.
      NewModelPersister.SerializeModel(new PasswordConfig { ID = "d'Ávila", MinimoDigitos = 2 }, key, "tester");
      Assert.True(NewModelPersister.CanUse());
      var inserted = NewModelPersister.DeSerializeModel<PasswordConfig>(key);
      Assert.Equal("d'Ávila", inserted.ID);
      Assert.Equal(2, inserted.MinimoDigitos);

      // Saving under the same key replaces the model instead of adding a second one.
      NewModelPersister.SerializeModel(new PasswordConfig { ID = "O'Neil disse \"olá\"", MinimoDigitos = 3 }, key, "tester");
      // A date filter returns the model only when it was saved after that date. A date of
      // yesterday finds it, and tomorrow gives null.
      var loaded = NewModelPersister.DeSerializeModel<PasswordConfig>(key, DateTime.Now.AddDays(-1));
      Assert.Equal("O'Neil disse \"olá\"", loaded.ID);
      Assert.Equal(3, loaded.MinimoDigitos);
      Assert.Null(NewModelPersister.DeSerializeModel<PasswordConfig>(key, DateTime.Now.AddDays(1)));

      NewModelPersister.DeleteModelByKey(key);
      Assert.Null(NewModelPersister.DeSerializeModel<PasswordConfig>(key));
    }
  }

  public class LogsTests
  {
    [Fact]
    public void CreatesTheTableAndReadsLogsBack()
    {
      // With the table dropped, GetLogs must create it again and return an empty list.
      SQL.X(BdItem.BdPassword, "DROP TABLE IF EXISTS Logs", SQL.EmptyParam);
      var service = new Service("leitor", "");
      Assert.Empty(service.GetLogs());

      // SaveLog and SaveConfig both write AlterarRegrasPasswords entries, which is why the filter
      // below finds two IPs.
      PasswordService.SaveLog("ana", "10.1.1.1");
      PasswordConfigService.SaveConfig(PasswordConfig.GetDefaultNew(), "rui", "10.2.2.2");
      // MembershipUser's constructor needs the provider name to match a provider registered in the
      // config.
      PasswordService.SaveLogAlterarPasswordEnvioEmail(new System.Web.Security.MembershipUser("InovarTruncaturaMembershipProvider", "marta", 7, "", "", "", true, false,
        DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now), "smtp em baixo", "admin", "10.3.3.3");

      // Entries written in quick succession can share a timestamp, so the IP breaks ties.
      var all = service.GetLogs().OrderBy(l => l.Data).ThenBy(l => l.IP).ToList();
      Assert.Equal(new[] { "10.1.1.1", "10.2.2.2", "10.3.3.3" }, all.Select(l => l.IP));
      Assert.Equal(new[] { "ana", "rui", "admin" }, all.Select(l => l.User));
      Assert.All(all, l => Assert.InRange(l.Data, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1)));

      var rules = service.GetLogsByTipo(TiposLog.AlterarRegrasPasswords).Select(l => l.IP).OrderBy(ip => ip);
      Assert.Equal(new[] { "10.1.1.1", "10.2.2.2" }, rules);
      var email = service.GetLogsByTipo(TiposLog.AlterarPasswordEmailFalhado).Single();
      Assert.Equal(TiposLog.AlterarPasswordEmailFalhado, email.Tipo);
      Assert.Equal("Erro ao enviar email de password alterada para o utilizador com o login:marta e pk: 7. Erro: smtp em baixo", email.Descicao);
    }
  }
}
