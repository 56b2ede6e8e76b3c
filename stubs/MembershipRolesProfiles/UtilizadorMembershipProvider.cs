// Stand-in for the maker's MembershipRolesProfiles library (not available here): the membership
// provider over the Utilizador table. Only the members that Membership and this project call work; the
// others throw NotSupportedException.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Web.Security;

namespace MembershipRolesProfiles
{
  public class UtilizadorMembershipProvider : MembershipProvider
  {
    private const string Columns = "SELECT PK_Utilizador, Login, Email, CreatedOn FROM Utilizador ";
    private string _connectionString;

    public override string ApplicationName { get; set; }

    public override void Initialize(string name, NameValueCollection config)
    {
      base.Initialize(name, config);
      _connectionString = ConfigurationManager.ConnectionStrings[config["connectionStringName"]].ConnectionString;
      ApplicationName = config["applicationName"];
    }

    public override bool ValidateUser(string username, string password)
    {
      var table = Db.Query(_connectionString, "SELECT Password FROM Utilizador WHERE Login = @p0", username);
      return table.Rows.Count > 0 && Db.VerifyPassword(password, table.Rows[0][0] as string);
    }

    public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
    {
      if (GetUser(username, false) != null)
      {
        status = MembershipCreateStatus.DuplicateUserName;
        return null;
      }
      Db.Execute(_connectionString, "INSERT INTO Utilizador (Login, Password, Email, CreatedOn) VALUES (@p0, @p1, @p2, NOW())", username, Db.HashPassword(password), email);
      status = MembershipCreateStatus.Success;
      return GetUser(username, false);
    }

    public override MembershipUser GetUser(string username, bool userIsOnline)
    {
      return First(Db.Query(_connectionString, Columns + "WHERE Login = @p0", username));
    }

    public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
    {
      return First(Db.Query(_connectionString, Columns + "WHERE PK_Utilizador = @p0", providerUserKey));
    }

    public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
    {
      return Page("", pageIndex, pageSize, out totalRecords);
    }

    public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      return Page("WHERE Email = @p0 ", pageIndex, pageSize, out totalRecords, emailToMatch);
    }

    public override void UpdateUser(MembershipUser user)
    {
      Db.Execute(_connectionString, "UPDATE Utilizador SET Email = @p0 WHERE PK_Utilizador = @p1", user.Email, user.ProviderUserKey);
    }

    /// <summary>
    /// Deletes the user's row and the profiles it holds.
    /// </summary>
    public override bool DeleteUser(string username, bool deleteAllRelatedData)
    {
      Db.Execute(_connectionString, "DELETE UtilizadorNoPerfil FROM UtilizadorNoPerfil JOIN Utilizador ON PK_Utilizador = FK_Utilizador WHERE Login = @p0", username);
      return Db.Execute(_connectionString, "DELETE FROM Utilizador WHERE Login = @p0", username) > 0;
    }

    private MembershipUserCollection Page(string where, int pageIndex, int pageSize, out int totalRecords, params object[] values)
    {
      totalRecords = Convert.ToInt32(Db.Query(_connectionString, "SELECT COUNT(*) FROM Utilizador " + where, values).Rows[0][0]);
      var users = new MembershipUserCollection();
      var sql = Columns + where + "ORDER BY PK_Utilizador LIMIT " + pageSize + " OFFSET " + pageIndex * pageSize;
      foreach (DataRow row in Db.Query(_connectionString, sql, values).Rows)
        users.Add(ToUser(row));
      return users;
    }

    private MembershipUser First(DataTable table)
    {
      return table.Rows.Count == 0 ? null : ToUser(table.Rows[0]);
    }

    private MembershipUser ToUser(DataRow row)
    {
      var created = (DateTime)row["CreatedOn"];
      return new MembershipUser(Name, (string)row["Login"], Convert.ToInt32(row["PK_Utilizador"]), row["Email"] as string,
        null, null, true, false, created, created, created, created, DateTime.MinValue);
    }

    public override bool EnablePasswordRetrieval => throw new NotSupportedException();
    public override bool EnablePasswordReset => throw new NotSupportedException();
    public override bool RequiresQuestionAndAnswer => throw new NotSupportedException();
    public override int MaxInvalidPasswordAttempts => throw new NotSupportedException();
    public override int PasswordAttemptWindow => throw new NotSupportedException();
    public override bool RequiresUniqueEmail => throw new NotSupportedException();
    public override MembershipPasswordFormat PasswordFormat => throw new NotSupportedException();
    public override int MinRequiredPasswordLength => throw new NotSupportedException();
    public override int MinRequiredNonAlphanumericCharacters => throw new NotSupportedException();
    public override string PasswordStrengthRegularExpression => throw new NotSupportedException();
    public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();
    public override string GetPassword(string username, string answer) => throw new NotSupportedException();
    public override bool ChangePassword(string username, string oldPassword, string newPassword) => throw new NotSupportedException();
    public override string ResetPassword(string username, string answer) => throw new NotSupportedException();
    public override bool UnlockUser(string userName) => throw new NotSupportedException();
    public override string GetUserNameByEmail(string email) => throw new NotSupportedException();
    public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
    public override int GetNumberOfUsersOnline() => throw new NotSupportedException();
  }
}
