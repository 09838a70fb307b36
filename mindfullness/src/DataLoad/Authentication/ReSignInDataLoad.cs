/*
 * Exchanges the stored token for a new one through AuthenticationPortal.ReSignIn and reports the
 * deserialized JWTToken as the result Value. It implements IEnqueryLoadData, so it runs only when
 * enqueued with a callback and never in a page's initial batch.
 */
using System;
using App.Helpers;
using App.Helpers.Entities;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;
using Newtonsoft.Json;

namespace mindfullness.src.DataLoad.Authentication
{
    public class ReSignInDataLoad : BaseLoadData,IEnqueryLoadData
    {
        protected string Token { get; set; }
        public Action<DataLoadResult> CallBack { get;  set; }
        public ReSignInDataLoad(Android.Content.Context ctx, DalvetraBaseActivity view,string token) : base(ctx,view)
        {
            Token = token;
        }

        public override void LoadData()
        {
            App.Helpers.Portals.v2.AuthenticationPortal.ReSignIn(Token,
                    (string newToken) =>
                    {
                        // The portal returns raw JSON, which is parsed here before being wrapped
                        // in the result.
                        var r = JsonConvert.DeserializeObject<JWTToken>(newToken);
                        Succeded(new DataLoadResult() { Value = r });
                    },
                    View);
        }
    }
}
