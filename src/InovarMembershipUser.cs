/*
 * Extends a membership user with a full name, a role list and a multi-application flag. The
 * copying constructor carries over every base field, and the extra properties stay unset until a
 * caller fills them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;

namespace MilaLia.Utilizadores
{
  public class InovarMembershipUser : MembershipUser
  {
    public InovarMembershipUser()
    {

    }

    public InovarMembershipUser(MembershipUser user)
      : base(user.ProviderName, user.UserName, user.ProviderUserKey, user.Email, user.PasswordQuestion, user.Comment, user.IsApproved, user.IsLockedOut, user.CreationDate, user.LastLoginDate, user.LastActivityDate, user.LastPasswordChangedDate, user.LastLockoutDate)
    {

    }

    public string FullName { set; get; }

    public bool IsInMultipleApplications { get; set; }

    public IEnumerable<string> Profiles { set; get; }

    /// <summary>
    /// Unboxes the provider key, so a null or non-int key throws.
    /// </summary>
    public int UserId
    {
      get
      {
        return (int)ProviderUserKey;
      }
    }

    public string ProfilesPerttyPrint()
    {
      return string.Join(", ", Profiles);
    }
  }
}
