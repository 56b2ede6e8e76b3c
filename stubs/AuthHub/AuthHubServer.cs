// Stand-in for the Auth.Hub server, a directory (LDAP) sign-in service that can't be had here: a small
// HTTP server on loopback that answers POST /api/auth/authenticate and POST /api/directory/import from
// the users in directory.json, checking the X-Api-Key header against the key it was started with.
// Start on its own: mono AuthHubStandIn.exe PORT API_KEY
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ServiceStack;

namespace AuthHubStandIn
{
  public class AuthHubServer : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _apiKey;
    private readonly List<Entry> _directory;

    public static void Main(string[] args)
    {
      using (new AuthHubServer(int.Parse(args[0]), args[1]))
      {
        Console.WriteLine("Auth.Hub stand-in listening on 127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
      }
    }

    public AuthHubServer(int port, string apiKey)
    {
      _apiKey = apiKey;
      _directory = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "directory.json")).FromJson<List<Entry>>();
      _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      _listener.Start();
      new Thread(Listen) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
      _listener.Close();
    }

    private void Listen()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try { context = _listener.GetContext(); }
        catch (Exception) { return; }
        using (var response = context.Response)
        {
          string body;
          using (var reader = new StreamReader(context.Request.InputStream))
            body = reader.ReadToEnd();
          var status = 200;
          var answer = context.Request.Headers["X-Api-Key"] != _apiKey ? Fail(out status, 401, "Invalid API key.")
            : context.Request.Url.AbsolutePath == "/api/auth/authenticate" ? Authenticate(body.FromJson<Request>())
            : context.Request.Url.AbsolutePath == "/api/directory/import" ? Import(body.FromJson<Request>())
            : Fail(out status, 404, "Not found.");
          response.StatusCode = status;
          var bytes = System.Text.Encoding.UTF8.GetBytes(answer);
          response.OutputStream.Write(bytes, 0, bytes.Length);
        }
      }
    }

    private static string Fail(out int status, int code, string error)
    {
      status = code;
      return error;
    }

    private string Authenticate(Request request)
    {
      var user = _directory.FirstOrDefault(u => string.Equals(u.SamAccountName, request.Username, StringComparison.OrdinalIgnoreCase));
      if (user == null || user.Password != request.Password)
        return new { Success = false, Error = "Invalid user name or password." }.ToJson();
      return new { Success = true, UserName = user.SamAccountName }.ToJson();
    }

    private string Import(Request request)
    {
      var users = _directory.Where(u => string.Equals(u.OU, request.OrganizationalUnit, StringComparison.OrdinalIgnoreCase))
        .Select(u => new
        {
          u.DisplayName,
          u.SamAccountName,
          u.DistinguishedName,
          Attributes = u.Ldap().Where(a => (request.Attributes ?? new string[0]).Contains(a.Key, StringComparer.OrdinalIgnoreCase))
            .ToDictionary(a => a.Key, a => a.Value)
        }).ToList();
      return new { Success = true, Users = users }.ToJson();
    }

    public class Request
    {
      public string Username { get; set; }
      public string Password { get; set; }
      public string OrganizationalUnit { get; set; }
      public string[] Attributes { get; set; }
    }

    public class Entry
    {
      public string OU { get; set; }
      public string DisplayName { get; set; }
      public string SamAccountName { get; set; }
      public string DistinguishedName { get; set; }
      public string Password { get; set; }
      public string Mail { get; set; }

      public Dictionary<string, string> Ldap()
      {
        return new Dictionary<string, string>
        {
          ["mail"] = Mail, ["displayName"] = DisplayName, ["sAMAccountName"] = SamAccountName, ["distinguishedName"] = DistinguishedName
        };
      }
    }
  }
}
