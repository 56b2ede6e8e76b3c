/*
 * Loads and stores the password rules in the model persister under a versioned key. Loading falls
 * back to the old key in the images database and copies any config found there to the new key. If
 * nothing exists even then, GetConfig saves a default so that later calls find it. Only SaveConfig
 * also writes an audit log entry.
 */
using System;
using System.Linq;
using MilaLia.Core.Extensions.Data;

namespace MilaLia.Utilizadores.Password
{
  public class PasswordConfigService
  {
    private const string Key = "PasswordConfigV2";
    private const string oldKey = "PasswordConfig";

    /// <summary>
    /// newMinConfig matters only when nothing is stored; it picks the stricter preset as the saved
    /// default.
    /// </summary>
    public static PasswordConfig GetConfig(bool newMinConfig = false)
    {
      var config = TryLoadConfig();
      if (config == null)
      {
        // Default if not loaded
        var _default = newMinConfig ? PasswordConfig.GetDefaultNew() : PasswordConfig.GetDefault();
        SaveConfigInternal(_default, "Inovar+AZ", "");
        return _default;
      }
      return config;
    }


    /// <summary>
    /// Calls the loader only for its side effect of migrating the old config.
    /// </summary>
    public static void CheckMigration()
    {
      TryLoadConfig();
    }

    private static PasswordConfig TryLoadConfig()
    {
      var config = BD.NewModelPersister.DeSerializeModel<PasswordConfig>(Key);
      if (config != null)
      {
        return config;
      }

      var oldConfig = TryGetFromImagens();
      if (oldConfig != null)
      {
        // Saves to the actual DB to the new Key to Prevent entering again to this function.
        SaveConfigInternal(oldConfig, "Inovar+AZ", "");
        return oldConfig;
      }

      return null;
    }

    /// <summary>
    /// Returns null when the images database is unreachable, has no row for the old key, or
    /// anything throws; otherwise the first dictionary entry's value is read as ServiceStack JSON.
    /// </summary>
    private static PasswordConfig TryGetFromImagens()
    {
      try
      {
        if (!Core.SQL.CanConnectTo(Core.Shared.BdItem.AirTrafficImagensQuod))
          return null;

        var sql = "select Id, SerielizedModel from ModelPersister where KeySuplement = @p1";
        var dt = Core.SQL.Q(Core.Shared.BdItem.AirTrafficImagensQuod, sql, Core.SQL.Parameter("p1", oldKey));
        if (dt.Rows.Count == 0)
          return null;

        var dic = dt.ToDictionary<string, string>();
        if (dic == null || dic.Count == 0)
          return null;

        var serializer = new ServiceStack.Text.JsonSerializer<Password.PasswordConfig>();
        return serializer.DeserializeFromString(dic.FirstOrDefault().Value);
      }
      catch (Exception)
      {
        return null;
      }
    }

    private static void SaveConfigInternal(PasswordConfig config, string user, string ip)
    {
      var bySubSonic = BuildBySubSonic(user, ip, 50);
      BD.NewModelPersister.SerializeModel(config, Key, bySubSonic);
    }

    public static void SaveConfig(PasswordConfig config, string user, string ip)
    {
      SaveConfigInternal(config, user, ip);
      SaveLog(config, user, ip);
    }

    public static void SaveLog(string user, string ip)
    {
      SaveLog(GetConfig(), user, ip);
    }

    private static void SaveLog(PasswordConfig config, string user, string ip)
    {
      var Title = ServiceStack.Text.JsonSerializer.SerializeToString(config);
      var srLog = new Logs.Service(user, ip);
      srLog.SetLog(Logs.TiposLog.AlterarRegrasPasswords, Title);
    }

    /// <summary>
    /// The user part is cut so that both parts fit in the length; e.g. with length 50 and an
    /// 8-character ip, the user keeps at most 40 characters. A null or empty user becomes empty.
    /// </summary>
    private static string BuildBySubSonic(string user, string ip, int length = 50)
    {
      var u = Extensions.ToSafeSubstring(user, new[] { 0, length - ip.Length - 2 }.Max());
      var i = Extensions.ToSafeSubstring(ip, length);

      return string.Format("{0} {1}", u, i);
    }
  }

}
