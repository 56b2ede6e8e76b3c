/*
 * Calls an HTTP service, whose base URL and API key come from the appSettings keys AuthHub:BaseUrl
 * and AuthHub:ApiKey, to check a username/password pair and to list the users of a directory
 * organizational unit. Each public method reads both settings on every call, so a configuration
 * change is picked up on the next request. Requests are POSTs with JSON bodies serialized by
 * ServiceStack.Text, with the key sent in an X-Api-Key header. Responses are deserialized into the
 * nested DTO classes. ValidateUser turns every failure into false, while ImportOuUsers returns the
 * error text inside its result.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using ServiceStack.Text;

namespace MilaLia.Utilizadores.AuthHub
{
    /// <summary>
    ///     Cliente para o Auth.Hub
    ///     usado para validar utilizadores LDAP
    /// </summary>
    public static class AuthHubClient
    {

        /// <summary>
        ///     Verficia se esta configurado ou não
        /// </summary>
        public static bool IsConfigured()
        {
            string baseUrl = ConfigurationManager.AppSettings["AuthHub:BaseUrl"];
            string apiKey = ConfigurationManager.AppSettings["AuthHub:ApiKey"];
            // Both settings must be non-blank; ValidateUser and ImportOuUsers repeat this same
            // test before building any request.
            return !string.IsNullOrWhiteSpace(baseUrl) && !string.IsNullOrWhiteSpace(apiKey);
        }

        /// <summary>
        ///     validar o user LDAP
        /// </summary>
        public static bool ValidateUser(string username, string password)
        {
            string baseUrl = ConfigurationManager.AppSettings["AuthHub:BaseUrl"];
            string apiKey = ConfigurationManager.AppSettings["AuthHub:ApiKey"];

            // Missing configuration returns false, the same as wrong credentials, so a caller that
            // needs to tell them apart must call IsConfigured first.
            if (string.IsNullOrWhiteSpace(baseUrl) || string.IsNullOrWhiteSpace(apiKey))
                return false;

            try
            {
                var request = (HttpWebRequest)
                    WebRequest.Create(baseUrl.TrimEnd('/') + "/api/auth/authenticate");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("X-Api-Key", apiKey);
                // Milliseconds, so 15 seconds, applied to GetRequestStream and GetResponse.
                request.Timeout = 15000;

                string body = JsonSerializer.SerializeToString(
                    new AuthRequest { Username = username, Password = password });
                byte[] data = Encoding.UTF8.GetBytes(body);
                // The length is the UTF-8 byte count, not the character count, and it must be set
                // before GetRequestStream opens the body.
                request.ContentLength = data.Length;

                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Non-2xx statuses already arrive as WebException, so this check rejects the
                    // remaining success codes, such as 201 or 204.
                    if (response.StatusCode != HttpStatusCode.OK)
                        return false;

                    string json;
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        json = reader.ReadToEnd();

                    var result = JsonSerializer.DeserializeFromString<AuthHubAuthResult>(json);
                    // An empty or unparseable body that yields null is rejected just like Success
                    // = false.
                    return result != null && result.Success;
                }
            }
            catch (WebException ex)
            {
                // The error response, when one exists, is closed so its connection is released
                // before returning false.
                ex.Response?.Close();
                return false;
            }
            catch
            {
                // Any other exception, such as a malformed base URL or a serializer error, also
                // yields false.
                return false;
            }
        }

        /// <summary>
        ///     obter os utilizadores de uma OU LDAP
        /// </summary>
        public static OuImportResult ImportOuUsers(string organizationalUnit)
        {
            string baseUrl = ConfigurationManager.AppSettings["AuthHub:BaseUrl"];
            string apiKey = ConfigurationManager.AppSettings["AuthHub:ApiKey"];

            if (string.IsNullOrWhiteSpace(baseUrl) || string.IsNullOrWhiteSpace(apiKey))
                return new OuImportResult { Success = false, Error = "AuthHub:BaseUrl / AuthHub:ApiKey não estão configurados." };

            try
            {
                var request = (HttpWebRequest)
                    WebRequest.Create(baseUrl.TrimEnd('/') + "/api/directory/import");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("X-Api-Key", apiKey);
                // 130 seconds, against 15 for ValidateUser.
                request.Timeout = 130000;

                // Only the "mail" attribute is requested for each user of the unit.
                string body = JsonSerializer.SerializeToString(new OuImportRequest
                {
                    OrganizationalUnit = organizationalUnit,
                    Attributes = new[] { "mail" }
                });
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.Length;

                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                WebResponse response;
                // GetResponse is wrapped separately so the server's error body, not just the
                // exception text, can be returned to the caller.
                try
                {
                    response = request.GetResponse();
                }
                catch (WebException ex)
                {
                    string errorBody = null;
                    if (ex.Response != null)
                    {
                        using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                            errorBody = reader.ReadToEnd();
                        ex.Response.Close();
                    }
                    // The server's body is preferred when non-blank; a timeout has no Response, so
                    // ex.Message is used then.
                    return new OuImportResult { Success = false, Error = string.IsNullOrWhiteSpace(errorBody) ? ex.Message : errorBody };
                }

                // Unlike ValidateUser, the status code is not checked here: any response that
                // raises no exception is deserialized, and Success comes from the JSON itself.
                using (var httpResponse = (HttpWebResponse)response)
                using (var reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
                {
                    string json = reader.ReadToEnd();
                    var result = JsonSerializer.DeserializeFromString<OuImportResult>(json);
                    // A null deserialization becomes a failed result with a fixed message instead
                    // of returning null.
                    return result ?? new OuImportResult { Success = false, Error = "Resposta vazia do Auth.Hub." };
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers errors before the response (URL creation, writing the
                // body) and deserialization errors, passing their message through Error.
                return new OuImportResult { Success = false, Error = ex.Message };
            }
        }

        #region DTOs

        /// <summary>
        /// Property names become the JSON field names of the authenticate request body.
        /// </summary>
        private class AuthRequest
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }

        private class AuthHubAuthResult
        {
            public bool Success { get; set; }
            public string UserName { get; set; }
            public string WindowsUsername { get; set; }
            public string[] Groups { get; set; }
            public string Error { get; set; }
            public Dictionary<string, string> Attributes { get; set; }
        }

        /// <summary>
        /// Body of the import request; Attributes names the directory attributes asked for per
        /// user.
        /// </summary>
        private class OuImportRequest
        {
            public string OrganizationalUnit { get; set; }
            public string[] Attributes { get; set; }
        }

        /// <summary>
        ///     Utilizador do LDAP
        /// </summary>
        public class DirectoryUser
        {
            /// <summary>Nome completo (displayName do AD)</summary>
            public string DisplayName { get; set; }
            /// <summary>sAMAccountName — usado como chave de matching</summary>
            public string SamAccountName { get; set; }
            /// <summary>DN completo do objeto no AD</summary>
            public string DistinguishedName { get; set; }
            /// <summary>Atributos LDAP pedidos no import (ex.: mail → email)</summary>
            public Dictionary<string, string> Attributes { get; set; }
        }

        /// <summary>
        ///     resposta da pesquisa da OU
        /// </summary>
        public class OuImportResult
        {
            /// <summary>true se a query correu sem erro</summary>
            public bool Success { get; set; }
            /// <summary>Utilizadores da OU</summary>
            public List<DirectoryUser> Users { get; set; }
            /// <summary>Mensagem de erro (só preenchido se Success=false)</summary>
            public string Error { get; set; }
        }

        #endregion
    }
}
