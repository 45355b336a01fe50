/*
 * Loads the Auth0 tenant settings from auth0.config.json in the assembly's folder and derives the
 * authorize and token endpoints from the domain. The constructor is private, so Load is the only
 * way to build an instance.
 */
using System;
using System.IO;
using System.Text.Json;

namespace LUX.Core.Auth
{
    public sealed class Auth0Config
    {
        public string Domain { get; }
        public string ClientId { get; }
        public string Audience { get; }
        public string Scopes { get; }

        public string AuthorizeEndpoint => $"https://{Domain}/authorize";
        public string TokenEndpoint => $"https://{Domain}/oauth/token";

        private Auth0Config(string domain, string clientId, string audience, string scopes)
        {
            Domain = domain;
            ClientId = clientId;
            Audience = audience;
            Scopes = scopes;
        }

        public static Auth0Config Load()
        {
            var pluginDir = Path.GetDirectoryName(typeof(Auth0Config).Assembly.Location);
            var configPath = Path.Combine(pluginDir, "auth0.config.json");
            
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException("auth0.config.json not found next to the plugin DLL. Copy auth0.config.example.json, fill in the values, and rename it.", configPath);
            }

            using var doc = JsonDocument.Parse(File.ReadAllText(configPath));
            var root = doc.RootElement;

            // Throws for a required field that is absent, JSON null or empty. A non-string value
            // makes GetString throw instead.
            string getStr(string n)
            {
                if (root.TryGetProperty(n, out var val))
                {
                    var str = val.GetString();
                    if (!string.IsNullOrEmpty(str)) return str;
                }
                throw new InvalidOperationException($"auth0.config.json is missing required field '{n}'.");
            }

            var domain = getStr("domain");
            var clientId = getStr("clientId");
            var audience = getStr("audience");
            
            // Scopes is optional. An absent, JSON null or empty value falls back to the default
            // set, which includes offline_access.
            var scopes = root.TryGetProperty("scopes", out var sVal) 
                ? sVal.GetString() 
                : "openid profile email offline_access";

            return new Auth0Config(domain, clientId, audience, 
                string.IsNullOrEmpty(scopes) ? "openid profile email offline_access" : scopes);
        }
    }
}
