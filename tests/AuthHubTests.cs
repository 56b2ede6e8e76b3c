using System;
using System.Configuration;
using System.Linq;
using AuthHubStandIn;
using MilaLia.Utilizadores.AuthHub;
using Xunit;

namespace Security.Tests
{
  public class AuthHubTests
  {
    private const string Operacoes = "OU=Operacoes,DC=exemplo,DC=local";

    /// <summary>
    /// Starts the Auth.Hub stand-in where the config's AuthHub:BaseUrl points, with the given key.
    /// </summary>
    private static AuthHubServer Server(string apiKey = null)
    {
      // The port is read from the same AuthHub:BaseUrl setting the client uses, so the client
      // reaches this server.
      var port = new Uri(ConfigurationManager.AppSettings["AuthHub:BaseUrl"]).Port;
      return new AuthHubServer(port, apiKey ?? ConfigurationManager.AppSettings["AuthHub:ApiKey"]);
    }

    [Fact]
    public void ValidatesDirectoryUsers()
    {
      Assert.True(AuthHubClient.IsConfigured());
      using (Server())
      {
        Assert.True(AuthHubClient.ValidateUser("asousa", "Segredo#2026"));
        Assert.False(AuthHubClient.ValidateUser("asousa", "Segredo#2027"));
        Assert.False(AuthHubClient.ValidateUser("ninguem", "Segredo#2026"));
      }
      using (Server("outra-chave"))
        Assert.False(AuthHubClient.ValidateUser("asousa", "Segredo#2026"));
    }

    [Fact]
    public void ImportsTheUsersOfAnOrganizationalUnit()
    {
      using (Server())
      {
        var result = AuthHubClient.ImportOuUsers(Operacoes);
        Assert.True(result.Success);
        Assert.Equal(new[] { "asousa:ana.sousa@exemplo.local", "rmatos:rui.matos@exemplo.local" },
          result.Users.Select(u => u.SamAccountName + ":" + u.Attributes["mail"]));
        Assert.Equal("CN=Ana Sousa," + Operacoes, result.Users[0].DistinguishedName);
        Assert.Equal("Ana Sousa", result.Users[0].DisplayName);
      }
      using (Server("outra-chave"))
      {
        var refused = AuthHubClient.ImportOuUsers(Operacoes);
        Assert.False(refused.Success);
        Assert.Equal("Invalid API key.", refused.Error);
      }
    }
  }
}
