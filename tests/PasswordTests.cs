/*
 * Checks PasswordConfig's rules and messages, PasswordService and PasswordConfigService, and the
 * older Service, which keeps its own rules. The two services store rules through the model store
 * and log each change. The stored rules are shared, so tests that need an empty store call
 * ForgetStoredConfig, and the others save the rules they then read.
 */
using System;
using System.Linq;
using MilaLia.Core;
using MilaLia.Core.Shared;
using MilaLia.Utilizadores.BD;
using Logs = MilaLia.Utilizadores.Logs;
using MilaLia.Utilizadores.Password;
using Xunit;

namespace Security.Tests
{
  public class PasswordTests
  {
    /// <summary>
    /// Each rule asks for one capital, one digit and one symbol. A random ID tells saved configs
    /// apart, and the default 365 days keeps expiry on.
    /// </summary>
    private static PasswordConfig Rules(int caracteres, int dias = 365) =>
      new PasswordConfig { ID = Guid.NewGuid().ToString(), MinimoCaracteres = caracteres, MinimoMaisculas = 1, MinimoDigitos = 1, MinimoSimbolos = 1, MaximoDiasAlterar = dias };

    /// <summary>
    /// Clears the current key and the whole ModelPersister table, which holds the older store.
    /// Afterwards GetConfig finds nothing and has to write a default.
    /// </summary>
    private static void ForgetStoredConfig()
    {
      NewModelPersister.DeleteModelByKey("PasswordConfigV2");
      SQL.X(BdItem.AirTrafficImagensQuod, "DELETE FROM ModelPersister", SQL.EmptyParam);
    }

    [Fact]
    public void ValidateReportsEachMissingMinimumAndInvalidCharacters()
    {
      var rules = Rules(8);
      Assert.True(rules.Validate("Abcdef1!").IsValid());
      // 'abc' fails length, capital, digit and symbol, so there are four errors.
      Assert.Equal(4, rules.Validate("abc").ErrorList.Count);
      Assert.Contains("maiúscula", rules.Validate("abcdef1!").GetErrorsToString());
      Assert.Contains("dígito", rules.Validate("Abcdefg!").GetErrorsToString());
      Assert.Contains("símbolo", rules.Validate("Abcdefg1").GetErrorsToString());
      Assert.Contains("caracter(es)", rules.Validate("Ab1!").GetErrorsToString());
      // The space and é make this a single invalid-character error, even though the password meets
      // all four minimums.
      Assert.Equal(new[] { "A password não pode conter caracteres inválidos." }, rules.Validate("Abc def1!é").ErrorList);
      // Null gives the same four errors as a too-short password.
      Assert.Equal(4, rules.Validate(null).ErrorList.Count);
    }

    [Fact]
    public void ConfigInfoAndMinimumConfig()
    {
      Assert.Equal(new[] { "- ter pelo menos 10 caracter(es).", "- ter pelo menos 1 maiúscula(s).", "- ter pelo menos 1 dígito(s).", "- ter pelo menos 1 símbolo(s)." },
        PasswordConfig.GetDefaultNew().GetConfigInfo());
      Assert.Equal(new[] { "Não existem regras de validação configuradas." }, PasswordConfig.GetDefault().GetConfigInfo());
      // 12 characters and 180 days pass the minimum, while 9 characters or 400 days do not. The
      // default with no rules fails as well.
      Assert.True(Rules(12, 180).ValidateMinimumConfig());
      Assert.False(Rules(9).ValidateMinimumConfig());
      Assert.False(Rules(12, 400).ValidateMinimumConfig());
      Assert.False(PasswordConfig.GetDefault().ValidateMinimumConfig());
    }

    [Fact]
    public void PasswordServiceValidatesAgainstStoredRulesAndLogin()
    {
      PasswordService.SaveConfig(Rules(8), "admin", "127.0.0.1");
      // With null as the second argument even 'short' passes. The one-argument call checks it
      // against the 8-character rules just saved.
      Assert.True(PasswordService.ValidatePassword("short", null).IsValid());
      Assert.False(PasswordService.ValidatePassword("short").IsValid());
      Assert.True(PasswordService.ValidatePassword("Abcdef1!").IsValid());
      // The first argument is the login. The comparison ignores case, and only this error is
      // returned.
      Assert.Equal(new[] { "A senha não pode ser igual ao login" }, PasswordService.ValidatePasswordAndLogin("Abcdef1!", "abcDEF1!").ErrorList);
      Assert.True(PasswordService.ValidatePasswordAndLogin("ana", "Abcdef1!").IsValid());
      Assert.False(PasswordService.ValidatePasswordAndLogin("ana", "Abcdef1").IsValid());
    }

    [Fact]
    public void VerificationCodeHasEightDigits()
    {
      var codes = Enumerable.Range(0, 50).Select(_ => PasswordService.GerarCodigoVerificacao()).ToList();
      // Eight digits, and the first one is never 0. The check below only shows that 50 codes are
      // not all the same.
      Assert.All(codes, c => Assert.Matches("^[1-9][0-9]{7}$", c));
      Assert.True(codes.Distinct().Count() > 1);
    }

    [Fact]
    public void GetConfigWritesTheDefaultOnce()
    {
      ForgetStoredConfig();
      // With nothing stored, GetConfig writes a default with no minimums and 365 days.
      // PasswordConfigService then reads that same config back, with the same ID.
      var first = PasswordService.GetConfig();
      Assert.Equal(0, first.MinimoCaracteres);
      Assert.Equal(365, first.MaximoDiasAlterar);
      Assert.Equal(first.ID, PasswordConfigService.GetConfig().ID);

      ForgetStoredConfig();
      // Passing true writes the 10-character default instead. Later calls without the argument
      // return that stored config.
      var minimum = PasswordService.GetConfig(true);
      Assert.Equal(10, minimum.MinimoCaracteres);
      Assert.Equal(minimum.ID, PasswordService.GetConfig().ID);
    }

    [Fact]
    public void SavedRulesDriveExpiryAndAreLogged()
    {
      var ip = Guid.NewGuid().ToString("N").Substring(0, 12);
      var rules = Rules(12, 180);
      PasswordService.SaveConfig(rules, "ana", ip);
      Assert.Equal(rules.ID, PasswordService.GetConfig().ID);
      Assert.True(PasswordService.ValidateConfigMinimumRules());
      // 180 days, changed 10 days ago, gives 169 days left, not 170. A change made 181 days ago
      // counts as expired.
      Assert.Equal(169, PasswordService.PasswordDaysLeftToChange(DateTime.Now.AddDays(-10)));
      Assert.False(PasswordService.IsPasswordDateExpired(DateTime.Now.AddDays(-10)));
      Assert.True(PasswordService.IsPasswordDateExpired(DateTime.Now.AddDays(-181)));

      // The random IP picks out this run's log entry among those from earlier runs.
      var log = new Logs.Service("leitor", "").GetLogsByTipo(Logs.TiposLog.AlterarRegrasPasswords).Single(l => l.IP == ip);
      Assert.Equal("ana", log.User);
      Assert.Contains(rules.ID, log.Descicao);

      // MaximoDiasAlterar 0 turns expiry off. Days left becomes null and nothing expires even
      // after 1000 days, while 4 characters falls below the minimum rules.
      PasswordConfigService.SaveConfig(Rules(4, 0), "ana", ip);
      Assert.False(PasswordService.ValidateConfigMinimumRules());
      Assert.Null(PasswordService.PasswordDaysLeftToChange(DateTime.Now.AddDays(-1000)));
      Assert.False(PasswordService.IsPasswordDateExpired(DateTime.Now.AddDays(-1000)));
    }

    [Fact]
    public void CheckMigrationMovesTheOldConfigToTheNewKey()
    {
      ForgetStoredConfig();
      var old = Rules(11);
      // Puts a config under the old PasswordConfig key as ServiceStack JSON. CheckMigration must
      // copy it to PasswordConfigV2, and the old table is cleared before the check so other tests
      // don't see it.
      SQL.X(BdItem.AirTrafficImagensQuod, "INSERT INTO ModelPersister (KeySuplement, SerielizedModel) VALUES (@k, @m)",
        SQL.Parameter("k", "PasswordConfig"), SQL.Parameter("m", ServiceStack.Text.JsonSerializer.SerializeToString(old)));
      PasswordService.CheckMigration();
      SQL.X(BdItem.AirTrafficImagensQuod, "DELETE FROM ModelPersister", SQL.EmptyParam);
      Assert.Equal(old.ID, NewModelPersister.DeSerializeModel<PasswordConfig>("PasswordConfigV2")?.ID);
    }

    [Fact]
    public void OlderServiceKeepsItsOwnConfig()
    {
      // Service keeps its rules under the PasswordConfig key, so clearing that key makes it write
      // a 365-day default with no minimums. That is why 'x' passes.
      NewModelPersister.DeleteModelByKey("PasswordConfig");
      var first = Service.GetConfig();
      Assert.Equal(365, first.MaximoDiasAlterar);
      Assert.Equal(first.ID, Service.GetConfig().ID);
      Assert.True(Service.ValidatePassword("x").IsValid());

      Service.SaveConfig(Rules(8, 30), "admin");
      Assert.False(Service.ValidatePassword("x").IsValid());
      // 30 days, changed 10 days ago, gives 19 days left. Changed 31 days ago is expired.
      Assert.Equal(19, Service.PasswordDaysLeftToChange(DateTime.Now.AddDays(-10)));
      Assert.True(Service.IsPasswordDateExpired(DateTime.Now.AddDays(-31)));
    }
  }
}
