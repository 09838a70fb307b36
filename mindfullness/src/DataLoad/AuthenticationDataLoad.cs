/*
 * Signs in with a provider token through AuthenticationPortal.Authenticate and reports the
 * deserialized JWTToken as the result Value. A 401 embedded in the response body and a portal
 * error callback are both turned into Failed. As an IEnqueryLoadData it runs only when enqueued,
 * and the caller's callback receives the token.
 */
using System;
using App.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using Java.Interop;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;
using Newtonsoft.Json;

namespace mindfullness.src.DataLoad
{
    public class AuthenticationDataLoad : BaseLoadData, IEnqueryLoadData
    {
        protected string Token { get; set; }
        protected string Provider { get; set; }
        public Action<DataLoadResult> CallBack { get;  set; }

        public AuthenticationDataLoad(Android.Content.Context ctx, DalvetraBaseActivity view, string token, string provider) : base(ctx,view)
        {
            Token = token;
            Provider = provider;
        }

        public override void LoadData()
        {
            App.Helpers.Portals.v2.AuthenticationPortal.Authenticate(Token,
                Provider,
                (string result) =>
                {
                    // A body containing both "statuscode" and "401" in any case counts as
                    // unauthorized and is not deserialized.
                    if(result.Contains("statuscode", StringComparison.OrdinalIgnoreCase) && result.Contains("401", StringComparison.OrdinalIgnoreCase))
                    {
                        Failed(new Exception("statuscode 401"));
                        return;
                    }    
                    var r = JsonConvert.DeserializeObject<JWTToken>(result);
                    Succeded(new DataLoadResult() { Value = r});
                },
                View, (code, message) => Failed(new Exception("Authenticate failed: " + code)));
        }
    }
}
