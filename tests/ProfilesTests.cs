/*
 * Checks the Perfis service's adding and removing of roles by user id and by login, and the users
 * Service's full names and full user data. Both tests work on a fresh user from UsersTests.NewUser
 * and assume the application's roles are exactly Administrador and Operador.
 */
using System;
using System.Linq;
using MilaLia.Utilizadores.Utilizadores;
using Xunit;
using Perfis = MilaLia.Utilizadores.Perfis.Service;

namespace Security.Tests
{
  public class ProfilesTests
  {
    [Fact]
    public void AddsAndRemovesRolesByIdAndName()
    {
      var user = UsersTests.NewUser();
      var id = (int)user.ProviderUserKey;
      Assert.Equal(new[] { "Administrador", "Operador" }, Perfis.GetAllRoles());

      // Repeated, blank and already-held role names cause no error and no duplicate rows. The list
      // below names each role once.
      Perfis.AddUserToRoles(user.UserName, new[] { "Operador", "Operador", " ", "Operador,Administrador" });
      Perfis.AddUserToRoles(id, new[] { "Operador", "Administrador" });
      Perfis.AddUserToRole(id, "Administrador");
      Assert.Equal(new[] { "Administrador", "Operador" }, Perfis.GetAllRolesOfUser(id));

      // Administrador is still there afterwards, so 'Operador,Administrador' is taken as one name
      // matching no role rather than being split. The same goes for the unknown and empty names.
      Perfis.RemoveUserFromRoles(user.UserName, new[] { "Operador", "Operador", "Inexistente", "", "Operador,Administrador" });
      Assert.Equal(new[] { "Administrador" }, Perfis.GetAllRolesOfUser(user.UserName));
      Perfis.RemoveUserFromRole(id, "Administrador");
      Assert.Empty(Perfis.GetAllRolesOfUser(id));

      Perfis.AddUserToRole(user.UserName, "Operador");
      Perfis.RemoveUserFromRole(user.UserName, "Operador");
      Perfis.AddUserToRoles(id, Perfis.GetAllRoles());
      Perfis.RemoveUserFromRoles(id, new[] { "Operador" });
      Assert.Equal(new[] { "Administrador" }, Perfis.GetAllRolesOfUser(id));
      Perfis.RemoveUserFromAllRoles(id);
      Assert.Empty(Perfis.GetAllRolesOfUser(user.UserName));
      // An id with no user gives an empty list rather than an exception.
      Assert.Empty(Perfis.GetAllRolesOfUser(-1));
    }

    [Fact]
    public void KeepsFullNamesAndFullData()
    {
      var user = UsersTests.NewUser();
      var id = (int)user.ProviderUserKey;
      var service = new Service();
      // A user with no full name gives an empty string, and deleting a name that does not exist
      // returns false.
      Assert.Equal("", service.GetUserFullName(id));
      Assert.False(service.ApagaNomeUtilizador(id));
      Assert.True(service.CriaActualizaNomeUtilizador(id, "Ana Sousa", "admin"));
      // A second call for the same id updates the name and still returns true. A new Service
      // instance sees the change.
      Assert.True(service.CriaActualizaNomeUtilizador(id, "Ana Maria Sousa", "admin"));
      Assert.Equal("Ana Maria Sousa", new Service().GetUserFullName(id));
      Perfis.AddUserToRoles(id, Perfis.GetAllRoles());

      var full = service.GetUserFullData(id);
      Assert.Equal("Ana Maria Sousa", full.FullName);
      // Profiles are joined with ', ' in name order.
      Assert.Equal("Administrador, Operador", full.ProfilesPerttyPrint());
      Assert.False(full.IsInMultipleApplications);
      Assert.Equal(id, service.GetUserFullData(user.UserName).UserId);
      Assert.Null(service.GetUserFullData("ninguem-" + Guid.NewGuid()));

      var listed = service.GetAllUsersFullData().Single(u => u.UserId == id);
      Assert.Equal("Ana Maria Sousa", listed.FullName);
      Assert.Equal(new[] { "Administrador", "Operador" }, listed.Profiles);

      Assert.True(service.ApagaNomeUtilizador(id));
      Assert.Equal("", service.GetUserFullName(id));
      // FillHash reloads the names, and the deleted one does not come back.
      service.FillHash();
      Assert.Equal("", service.GetUserFullName(id));
    }
  }
}
