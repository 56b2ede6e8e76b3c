// Stand-in for the maker's MembershipRolesProfiles library (not available here): administrative
// changes to a user's row in the Utilizador table.
namespace MembershipRolesProfiles
{
  public class UserAdministration
  {
    private readonly string _connectionString;

    /// <summary>
    /// Users are shared by every application, so the stand-in uses only the connection string.
    /// </summary>
    public UserAdministration(string connectionString, string applicationName, int applicationVersion)
    {
      _connectionString = connectionString;
    }

    /// <summary>
    /// Sets a new password, kept hashed, without asking for the old one.
    /// </summary>
    public void ChangePassword(string userName, string newPassword)
    {
      Db.Execute(_connectionString, "UPDATE Utilizador SET Password = @p0 WHERE Login = @p1", Db.HashPassword(newPassword), userName);
    }

    public void ChangeLogin(string oldLogin, string newLogin)
    {
      Db.Execute(_connectionString, "UPDATE Utilizador SET Login = @p0 WHERE Login = @p1", newLogin, oldLogin);
    }
  }
}
