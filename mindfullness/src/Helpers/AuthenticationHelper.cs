using System;
using System.Globalization;
using System.Text;
using Android.Content;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mindfullness.src.Helpers
{
    /// <summary>
    /// The session's JWT: kept in the preferences under LoginToken and handed to the HTTP queue.
    /// </summary>
    public static class AuthenticationHelper
    {
        /// <summary>
        /// The saved token, or null when none is saved (signed out).
        /// </summary>
        public static JWTToken CheckToken(Context context)
        {
            var json = PreferencesHelper.GetValue(context, PreferencesHelper.LoginToken);
            var token = string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<JWTToken>(json);
            return string.IsNullOrWhiteSpace(token?.value?.access_token) ? null : token;
        }

        public static void SaveToken(string json, Context context)
        {
            PreferencesHelper.SaveValue(context, PreferencesHelper.LoginToken, json);
        }

        /// <summary>
        /// Every later request carries the access token as its Bearer.
        /// </summary>
        public static void InitHttpConductor(JWTToken token)
        {
            HttpConductor.Instance.SetAuthenticationToken(token?.value?.access_token);
        }
    }

    /// <summary>
    /// Reads the user out of the server's JWT and keeps it as the signed-in user.
    /// </summary>
    public static class AuthenticationTokenHelper
    {
        /// <summary>
        /// The user the access token was issued for (its claims id, exid, name, email, pick,
        /// created); null when the token is unreadable or belongs to another provider account.
        /// </summary>
        public static User GetUserFromToken(JWTToken token, string providerUserId)
        {
            try
            {
                var payload = token.value.access_token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload += new string('=', (4 - payload.Length % 4) % 4);
                var claims = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)),
                    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                var exid = (string)claims["exid"];
                if (!string.IsNullOrWhiteSpace(providerUserId) && providerUserId != exid)
                    return null;
                return new LoggedInUser
                {
                    Id = (long)claims["id"],
                    Exid = exid,
                    Name = (string)claims["name"],
                    Email = (string)claims["email"],
                    AuthorPick = (string)claims["pick"],
                    Created = DateTime.Parse((string)claims["created"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                };
            }
            catch (Exception e)
            {
                ErrorHandler.HandleBaseError(e);
                return null;
            }
        }

        /// <summary>
        /// Stores the user (UserObject) and its provider id (ExProvId), which a later start
        /// needs to restore the session without signing in again. The public profile the user
        /// gave on this device stays (the token does not carry it).
        /// </summary>
        public static void SaveUser(Context context, User user)
        {
            var saved = new LoggedInUser(user);
            if (LocalUser.Get(context) is LoggedInUser stored && stored.Id == saved.Id)
            {
                saved.PublicName ??= stored.PublicName;
                saved.PublicSex ??= stored.PublicSex;
            }
            PreferencesHelper.SaveValue(context, PreferencesHelper.UserObject, JsonConvert.SerializeObject(saved));
            PreferencesHelper.SaveValue(context, PreferencesHelper.ExternalProviderId, user.Exid);
        }

        /// <summary>
        /// The query string that opens premium files on the CDN: the storage's current SAS token,
        /// issued to the signed-in session ("" before the first renewal).
        /// </summary>
        public static string GetPremiumMediaToken(Context context, string exid)
        {
            return AzureHelper.Instance?.SasToken ?? "";
        }
    }

    /// <summary>
    /// The signed-in user as stored on the device.
    /// </summary>
    public static class LocalUser
    {
        /// <summary>
        /// The stored user; an empty one (Id 0) when nobody is signed in.
        /// </summary>
        public static User Get(Context context)
        {
            var json = PreferencesHelper.GetValue(context, PreferencesHelper.UserObject);
            return (string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<LoggedInUser>(json)) ?? new LoggedInUser();
        }
    }

    /// <summary>
    /// The signed-in user with the public profile the chat asks for.
    /// </summary>
    public class LoggedInUser : User
    {
        public LoggedInUser()
        {
        }

        public LoggedInUser(User user)
        {
            Id = user.Id;
            Created = user.Created;
            Exid = user.Exid;
            Name = user.Name;
            Email = user.Email;
            AuthorPick = user.AuthorPick;
            if (user is LoggedInUser l)
            {
                PublicName = l.PublicName;
                PublicSex = l.PublicSex;
            }
        }

        public string PublicName { get; set; }

        /// <summary>
        /// Null until the user has told it.
        /// </summary>
        public int? PublicSex { get; set; }
    }
}
