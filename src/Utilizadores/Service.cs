/*
 * Keeps a per-instance cache of user full names, loaded from NomesUtilizadores when the instance
 * is built. Name creates, updates and deletes write the database first and touch the cache only
 * after the write succeeds. The full-data methods combine a membership user with the cached name,
 * the user's roles and whether the user has roles in other applications. A static query answers
 * that last check and is also used by InovarMembership when deleting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Data;
using MilaLia.Core;
using MilaLia.Core.Extensions.Data;
using MilaLia.Core.Shared;

namespace MilaLia.Utilizadores.Utilizadores
{
  public class Service
  {
    /// <summary>
    /// Keys are boxed ids compared with object equality, so a boxed int 5 and a boxed long 5 are
    /// different keys.
    /// </summary>
    private Dictionary<object, string> _hashNomes;

    public Dictionary<object, string> Nomes { get { return _hashNomes; } }


    public Service()
    {
      FillHash();
    }

    #region Metodos estáticos

    /// <summary>
    /// Valida se o utilizador pertence a mais de uma aplicação.
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    public static bool TemPerfisNoutrasAplicacoes(int userId)
    {
      return TemPerfisNoutrasAplicacoes(InovarMembership.I9Provider.ApplicationName, userId);
    }

    /// <summary>
    /// Valida se o utilizador pertence a mais de uma aplicação.
    /// </summary>
    /// <param name="AplicacaoOrigem"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    public static bool TemPerfisNoutrasAplicacoes(string AplicacaoOrigem, int userId)
    {
      // True when any role of the user belongs to an application whose name differs, ignoring
      // case. E.g. origin "app1" with roles in "APP1" and "APP2" gives true because of "APP2".
      var parApplicatoOrigem = new SqlParameter("@Aplicacao", SqlDbType.VarChar, 50) { Value = AplicacaoOrigem };
      var paruserId = new SqlParameter("@fkUtilizador", SqlDbType.Int) { Value = userId };
      var sql = @"
SELECT UP.PK_UtilizadorNoPerfil 
FROM UtilizadorNoPerfil UP
    INNER JOIN PerfilDaAplicacao PA ON PA.PK_PerfilDaAplicacao = UP.FK_PerfilDaAplicacao
	INNER JOIN Aplicacao A ON PA.FK_Aplicacao = A.PK_Aplicacao 
WHERE UPPER(A.Nome) <> UPPER(@Aplicacao)
    AND UP.FK_Utilizador = @fkUtilizador";

      var ret = SQL.Q(BdItem.AirTrafficUtilizadores, sql, parApplicatoOrigem, paruserId);
      return ret.Rows.Count > 0;
    }


    #endregion

    #region FullName



    public void FillHash()
    {
      _hashNomes = new Dictionary<object, string>();

      var dt = SQL.Q(BdItem.AirTrafficUtilizadores, "SELECT Fk_Utilizador, Nome FROM NomesUtilizadores", SQL.EmptyParam);
      foreach (DataRow row in dt.Rows)
      {
        // When several rows exist for one user, the last one read is kept.
        _hashNomes[row.Try("Fk_Utilizador", 0)] = row.Try("Nome", "");
      }
    }

    public string GetUserFullName(object id)
    {
      if (!_hashNomes.ContainsKey(id))
        return "";

      return _hashNomes[id];
    }

    /// <summary>
    /// Inserts when no name row is found and updates otherwise; any database error returns false
    /// and leaves the cache unchanged. A failed lookup also reports 0, which leads to an insert
    /// attempt.
    /// </summary>
    public bool CriaActualizaNomeUtilizador(int id, string nome, string LogUser)
    {
      var sql = "";
      var parId = new SqlParameter("@fkUtilizador", SqlDbType.Int) { Value = id };
      var parNome = new SqlParameter("@Nome", SqlDbType.VarChar, 255) { Value = nome };
      var parBy = new SqlParameter("@By", SqlDbType.VarChar, 50) { Value = LogUser };
      // On insert, the same timestamp and the same user fill both the created and the modified
      // columns.
      var parOn = new SqlParameter("@On", SqlDbType.DateTime) { Value = DateTime.Now };

      if (DaPkNomeUtilizador(id) == 0)
        sql = @"INSERT INTO NomesUtilizadores (FK_Utilizador, Nome, CreatedOn, CreatedBy, ModifiedOn, ModifiedBy) VALUES (@fkUtilizador, @Nome, @On, @By, @On, @By)";
      else
        sql = @"UPDATE NomesUtilizadores SET Nome = @Nome, ModifiedOn = @On, ModifiedBy = @By WHERE FK_Utilizador = @fkUtilizador";

      try
      {
        SQL.X(BdItem.AirTrafficUtilizadores, sql, parId, parNome, parBy, parOn);
        _hashNomes[id] = nome;
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Returns false both when no row exists and when the delete fails; the cache entry is removed
    /// only after success.
    /// </summary>
    public bool ApagaNomeUtilizador(int id)
    {
      if (DaPkNomeUtilizador(id) == 0)
        return false;

      var sql = "DELETE FROM NomesUtilizadores WHERE FK_Utilizador = @fkUtilizador";
      var parId = new SqlParameter("@fkUtilizador", SqlDbType.Int) { Value = id };
      try
      {
        SQL.X(BdItem.AirTrafficUtilizadores, sql, parId);

        if (_hashNomes.ContainsKey(id))
          _hashNomes.Remove(id);

        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Callers read 0 as "no row"; any exception is also turned into 0.
    /// </summary>
    private int DaPkNomeUtilizador(int id)
    {
      var sql = @"SELECT PK_NomeUtilizador FROM NomesUtilizadores WHERE FK_Utilizador = @fkUtilizador";
      var parId = new SqlParameter("@fkUtilizador", SqlDbType.Int) { Value = id };
      try
      {
        return SQL.Q(BdItem.AirTrafficUtilizadores, sql, parId).FirstCell<int>(0);
      }
      catch
      {
        return 0;
      }
    }

    #endregion

    #region FullData


    public InovarMembershipUser GetUserFullData(int userId)
    {
      var user = InovarMembership.GetUser(userId);
      return GetUserFullData(user);
    }

    public InovarMembershipUser GetUserFullData(string userName)
    {
      var user = InovarMembership.GetUser(userName);
      return GetUserFullData(user);
    }

    /// <summary>
    /// A null user gives null. Otherwise two further lookups run: the roles, through another user
    /// lookup by id, and the other-applications query.
    /// </summary>
    public InovarMembershipUser GetUserFullData(System.Web.Security.MembershipUser user)
    {
      if (user == null)
        return null;

      var iUser = new InovarMembershipUser(user);
      iUser.FullName = GetUserFullName(iUser.UserId);
      iUser.Profiles = MilaLia.Utilizadores.Perfis.Service.GetAllRolesOfUser(iUser.UserId);
      iUser.IsInMultipleApplications = Utilizadores.Service.TemPerfisNoutrasAplicacoes(iUser.UserId);

      return iUser;
    }


    public IEnumerable<InovarMembershipUser> GetAllUsersFullData()
    {
      // Limited to the first 10000 users returned by GetAllUsers.
      return GetUsersFullData(InovarMembership.GetAllUsers().Cast<System.Web.Security.MembershipUser>());
    }

    public IEnumerable<InovarMembershipUser> GetUsersFullData(IEnumerable<System.Web.Security.MembershipUser> Users)
    {
      ConcurrentBag<InovarMembershipUser> iUsers = new ConcurrentBag<InovarMembershipUser>();

      // Results land in a ConcurrentBag, so their order is unrelated to the input order, and a
      // null input user adds a null entry.
      Parallel.ForEach(Users, x =>
      {
        iUsers.Add(GetUserFullData(x));
      });

      return iUsers;
    }

    #endregion
  }


}
