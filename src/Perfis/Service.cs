/*
 * Manages role membership through the configured ASP.NET Roles provider. Overloads taking an id
 * look up the user name and silently do nothing when no user or name is found. The name-based
 * methods compare the requested roles with the user's current ones. Only missing roles are added,
 * only held roles are removed, and the Roles call is skipped when nothing is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;

namespace MilaLia.Utilizadores.Perfis
{
  public class Service
  {
    public static void AddUserToRole(int userId, string userRole)
    {
      var user = Utilizadores.InovarMembership.GetUser(userId);
      if (user != null && !string.IsNullOrWhiteSpace(user.UserName))
      {
        AddUserToRoles(user.UserName, new[] { userRole });
      }
    }

    public static void AddUserToRole(string userName, string userRole)
    {
      AddUserToRoles(userName, new[] { userRole });
    }

    public static void AddUserToRoles(int userId, IEnumerable<string> userRoles)
    {
      var user = Utilizadores.InovarMembership.GetUser(userId);
      if (user != null && !string.IsNullOrWhiteSpace(user.UserName))
      {
        AddUserToRoles(user.UserName, userRoles);
      }
    }

    public static void AddUserToRoles(string userName, IEnumerable<string> userRoles)
    {
      var roles = Roles.GetRolesForUser(userName);

      // Duplicates, roles already held, blank names and names containing a comma are dropped,
      // using case-sensitive comparison. E.g. a user in "Admin" who asks for "Admin", "Leitor",
      // "Leitor" and "a,b" gets only "Leitor" added.
      userRoles = userRoles.Distinct().Except(roles)
        .Where(p => !string.IsNullOrWhiteSpace(p) && !p.Contains(','));

      if (userRoles.Any())
      {
        Roles.AddUserToRoles(userName, userRoles.ToArray());
      }
    }

    public static void RemoveUserFromRole(int userId, string userRole)
    {
      var user = Utilizadores.InovarMembership.GetUser(userId);
      if (user != null && !string.IsNullOrWhiteSpace(user.UserName))
      {
        RemoveUserFromRoles(user.UserName, new[] { userRole });
      }
    }

    public static void RemoveUserFromRole(string userName, string userRole)
    {
      RemoveUserFromRoles(userName, new[] { userRole });
    }

    public static void RemoveUserFromRoles(int userId, IEnumerable<string> userRoles)
    {
      var user = Utilizadores.InovarMembership.GetUser(userId);
      if (user != null && !string.IsNullOrWhiteSpace(user.UserName))
      {
        RemoveUserFromRoles(user.UserName, userRoles);
      }
    }

    public static void RemoveUserFromRoles(string userName, IEnumerable<string> userRoles)
    {
      var roles = Roles.GetRolesForUser(userName);

      // Intersecting with the current roles keeps only roles the user holds, so removing a role
      // the user does not hold is a no-op.
      userRoles = userRoles.Distinct()
        .Intersect(roles)
        .Where(p => !string.IsNullOrWhiteSpace(p) && !p.Contains(','));

      if (userRoles.Any())
      {
        Roles.RemoveUserFromRoles(userName, userRoles.ToArray());
      }
    }

    public static void RemoveUserFromAllRoles(int userId)
    {
      var user = Utilizadores.InovarMembership.GetUser(userId);
      if (user != null && !string.IsNullOrWhiteSpace(user.UserName))
      {
        RemoveUserFromAllRoles(user.UserName);
      }
    }

    /// <summary>
    /// Passes every existing role; the intersection in RemoveUserFromRoles narrows the list to the
    /// roles the user holds.
    /// </summary>
    public static void RemoveUserFromAllRoles(string userName)
    {
      var allRoles = Roles.GetAllRoles();
      RemoveUserFromRoles(userName, allRoles);
    }



    public static IEnumerable<string> GetAllRoles()
    {
      return Roles.GetAllRoles();
    }

    public static IEnumerable<string> GetAllRolesOfUser(int userId)
    {
      // Returns an empty array, not null, when the user is missing.
      var user = Utilizadores.InovarMembership.GetUser(userId);
      if (user != null && !string.IsNullOrWhiteSpace(user.UserName))
      {
        return GetAllRolesOfUser(user.UserName);
      }
      return new string[0];
    }

    public static IEnumerable<string> GetAllRolesOfUser(string userName)
    {
      return Roles.GetRolesForUser(userName);
    }
  }
}
