/*
 * Plain data holder that pairs a username with a password, with no behaviour.
 */
using System.Web.Security;

namespace MilaLia.Utilizadores.Password
{
  public class PasswordRecoveryResult
  {
    public string Username { get; set; }
    public string Password { get; set; }
  }

}
