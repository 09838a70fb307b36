/*
 * Queries and changes organizations, their member subscriptions and a connection record, each call
 * queueing one HttpQueueObject on the shared HttpConductor. Reads deserialize the body with
 * Json.NET into an int, an Organization or a member map. Writes either forward the raw response or
 * ignore it and call a parameterless callback. Ids travel as a path segment or as a query
 * parameter, or not at all in the by-connection and by-user lookups.
 */
using App.Helpers.Objects.Organization;
using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace App.Helpers.Portals
{
    public class OrganizationPortal
    {
        /// <summary>
        /// The body is read as a JSON integer, so body 12 yields 12; the id is appended to the
        /// count path.
        /// </summary>
        public static void GetUsersCount(Action<int> callback, Entities.IBaseView ba, long id, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = str =>
                {
                    var resp = JsonConvert.DeserializeObject<int>(str);
                    callback(resp);
                },
                Content = string.Empty,
                Method = "get",
                Url = "api/Organizations/count/" + id,
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// The organization id goes in the query string, so id 3 gives
        /// api/OrganizationUserManagment/availableSubscriptions?organizationId=3, and the count
        /// comes back as an int.
        /// </summary>
        public static void GetAvailableSubscriptions(Action<int> callback, Entities.IBaseView baseView, long organizationId)
        {
            var hqo = new HttpQueueObject
            {
                Ba = baseView,
                CallBack = str =>
                {
                    var resp = JsonConvert.DeserializeObject<int>(str);
                    callback(resp);
                },
                Content = string.Empty,
                Method = "get",
                Url = $"api/OrganizationUserManagment/availableSubscriptions?organizationId={organizationId}"
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Json.NET reads the JSON object's property names true and false as the bool keys. The
        /// body must therefore be an object with at most those two names, each holding a member
        /// array.
        /// </summary>
        public static void GetOrganizationMembers(Action<Dictionary<bool, List<OrganizationMember>>> callback, Entities.IBaseView baseView, long organizationId)
        {
            var hqo = new HttpQueueObject
            {
                Ba = baseView,
                CallBack = str =>
                {
                    var resp = JsonConvert.DeserializeObject<Dictionary<bool, List<OrganizationMember>>>(str);
                    callback(resp);
                },
                Content = string.Empty,
                Method = "get",
                Url = $"api/OrganizationUserManagment?organizationId={organizationId}"
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Add and remove use the same URL with the link id as a query parameter, and only put
        /// versus delete differs. The raw response text is passed on unchanged.
        /// </summary>
        public static void AddSubscriptionToUser(Action<string> callback, Entities.IBaseView baseView, long userLinkId, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = baseView,
                CallBack = str =>
                {
                    callback(str);
                },
                Content = string.Empty,
                Method = "put",
                Url = $"api/OrganizationUserManagment?organizationUserLinkId={userLinkId}",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        public static void RemoveSubscriptionFromUser(Action<string> callback, Entities.IBaseView baseView, long userLinkId)
        {
            var hqo = new HttpQueueObject
            {
                Ba = baseView,
                CallBack = str =>
                {
                    callback(str);
                },
                Content = string.Empty,
                Method = "delete",
                Url = $"api/OrganizationUserManagment?organizationUserLinkId={userLinkId}"
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }
                

        /// <summary>
        /// The id is appended after the anonymous segment, so id 9 gives
        /// api/Organizations/anonymous/9, and the body is parsed into an Organization.
        /// </summary>
        public static void GetOrganization(Action<Organization> callback, Entities.IBaseView ba, long id, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = str =>
                {
                    var resp = JsonConvert.DeserializeObject<Organization>(str);
                    callback(resp);
                },
                Content = string.Empty,
                Method = "get",
                Url = "api/Organizations/anonymous/" + id,
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Carries no id: the path alone, with its trailing slash, names the lookup, and the body
        /// is parsed as in GetOrganization.
        /// </summary>
        public static void GetOrganizationByConnection(Action<Organization> callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = str =>
                {
                    var resp = JsonConvert.DeserializeObject<Organization>(str);
                    callback(resp);
                },
                Content = string.Empty,
                Method = "get",
                Url = "api/Organizations/connection/",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Same shape as GetOrganizationByConnection, differing only in the user segment of the
        /// path.
        /// </summary>
        public static void GetOrgByUser(Action<Organization> callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = str =>
                {
                    var resp = JsonConvert.DeserializeObject<Organization>(str);
                    callback(resp);
                },
                Content = string.Empty,
                Method = "get",
                Url = "api/Organizations/user/",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Posts the whole organization as JSON; the response text is dropped and callback gets no
        /// value.
        /// </summary>
        public static void Save(Action callback, Organization org, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {           
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback();
                },
                Content = JsonConvert.SerializeObject(org),
                Method = "post",
                Url = "api/Organizations",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Puts the connection object to the connection path, which DisableOrganizationConnection
        /// targets with delete.
        /// </summary>
        public static void SaveOrganizationConnection(Action callback, OrganizationConnection org, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {            
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback();
                },
                Content = JsonConvert.SerializeObject(org),
                Method = "put",
                Url = "api/Organizations/connection",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Takes no identifying argument and assigns no Content; the delete targets the connection
        /// path itself, and the response text is ignored.
        /// </summary>
        public static void DisableOrganizationConnection(Action callback, Entities.IBaseView ba, Action<HttpStatusCode, string> requestFailed)
        {            
            var hqo = new HttpQueueObject
            {
                Ba = ba,
                CallBack = strId =>
                {
                    callback();
                },
                Method = "delete",
                Url = "api/Organizations/connection",
                RequestFailed = requestFailed
            };

            HttpConductor.Instance.AddToQueue(hqo);
        }

        /// <summary>
        /// Every member is static, so an instance carries nothing, and the constructor does no
        /// work.
        /// </summary>
        public OrganizationPortal()
        {
        }
    }
}
