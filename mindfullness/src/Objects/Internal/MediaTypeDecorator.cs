/*
 * Maps each media type (meditation and practice) to its image and name resources, a factory for a
 * new record, and callbacks that save, edit and load through the portals. GetExistingMediaTypes
 * builds the list, and each callback captures the CDN base URL passed in. GetDecorator picks the
 * entry that matches a model's runtime type. Records being sent out have the CDN base removed from
 * their media and thumbnail URLs. Loaded practice records get it back on the UI thread before the
 * caller's success callback runs.
 */
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Entities;
using App.Helpers.Enums;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Worker;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mindfullness.src.Objects.Internal
{
    /// <summary>
    /// A per-type table of resources and portal operations. MediaType matches the type ids used
    /// across the app: 1 meditation, 2 practice.
    /// </summary>
    public class MediaTypeDecoration
    {
        public int MediaType { get; set; }

        /// <summary>
        /// Android drawable resource id shown when a record of this type has no image.
        /// </summary>
        public int MainImagePlaceholder { get; set; }

        /// <summary>
        /// Android string resource id for the type's display name.
        /// </summary>
        public int UserVisibleName { get; set; }

        /// <summary>
        /// Success receives a long and failure receives an HTTP status code and a message; the
        /// portal decides which one is called.
        /// </summary>
        public Action<BaseMediaDetailedModel, LogicActivity, Action<long>, Action<System.Net.HttpStatusCode, string>> Save { get; set; }

        public Action<BaseMediaDetailedModel, LogicActivity, Action<long>, Action<System.Net.HttpStatusCode, string>> Edit { get; set; }

        public Func<BaseMediaDetailedModel> New { get; set; }

        /// <summary>
        /// Arguments are the activity, the success callback, the record id and the failure
        /// callback, in that order.
        /// </summary>
        public Action<LogicActivity, Action<BaseMediaDetailedModel>, long, Action<System.Net.HttpStatusCode, string>> Get { get; set; }
        /// <summary>
        /// Returns the activity type used to present a record of this type.
        /// </summary>
        public Func<Android.Content.Context, Type> GetPresentingViewByTypeId { get; set; }
    }

    public class MediaTypeGenerator
    {
        /// <summary>
        /// Each call creates new decoration objects and lambdas; cdnUrl is captured by every
        /// URL-rewriting callback.
        /// </summary>
        public static List<MediaTypeDecoration> GetExistingMediaTypes(string cdnUrl)
        {
            var ret = new List<MediaTypeDecoration>();
            ret.Add(new MediaTypeDecoration
            {
                MediaType = (int)MediaTypeEnum.Meditation,
                MainImagePlaceholder = Resource.Drawable.AppIcon_512,
                UserVisibleName = Resource.String.meditation,
                Save = (rec, ba, success, failed) => {
                    // The CDN prefix is stripped before saving, so stored URLs do not depend on
                    // the host.
                    rec.CdnMediaUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnMediaUrl, cdnUrl);
                    rec.CdnThumbUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnThumbUrl, cdnUrl);
                    // rec must really be a Meditation; otherwise the as cast hands null to the
                    // portal.
                    MeditationPortal.Save(success, rec as Meditation, ba, failed);
                },
                Get = (ba, success, id, onFail) => {
                    // Meditation loading is handed to the picker, which passes the loaded record
                    // to success.
                    var picker = new mindfullness.src.Permissions.MeditationPortalPicker();
                    picker.GetMeditation(ba, success, id, onFail);
                },
                Edit = (rec, ba, success, failed) => {
                    // The strip rewrites the caller's object in place, so after Edit its URLs no
                    // longer carry the CDN base.
                    rec.CdnMediaUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnMediaUrl, cdnUrl);
                    rec.CdnThumbUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnThumbUrl, cdnUrl);
                    MeditationPortal.Edit(success, rec as Meditation, ba, failed);
                },
                New = () =>
                {
                    return new Meditation();
                },
                GetPresentingViewByTypeId = ctx =>
                {
                    // Both meditation and practice entries return the same details activity.
                    return Permissions.ActivityPicker.MeditationDetails(ctx);
                }
            });
            ret.Add(new MediaTypeDecoration
            {
                MediaType = (int)MediaTypeEnum.Practice,
                MainImagePlaceholder = Resource.Drawable.neuron,
                UserVisibleName = Resource.String.practice,

                Save = (rec, ba, success, failed) => {
                    rec.CdnMediaUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnMediaUrl, cdnUrl);
                    rec.CdnThumbUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnThumbUrl, cdnUrl);
                    PracticePortal.Save(success, rec, ba, failed);
                },
                Get = (ba, success, id, onFail) =>
                {
                    PracticePortal.Details
                       ((p) =>
                       {
                           // Running on the UI thread means success can touch views directly.
                           ba.RunOnUiThreadSafe(() =>
                           {
                               // TypeId is set here because the practice detail response is given
                               // type 2 at this point.
                               p.TypeId = (int)MediaTypeEnum.Practice;
                               // On load, the CDN prefix is added back so the URLs can be played.
                               p.CdnMediaUrl = AzureHelper.Instance.GetPublicString(p.CdnMediaUrl, cdnUrl);
                               p.CdnThumbUrl = AzureHelper.Instance.GetPublicString(p.CdnThumbUrl, cdnUrl);
                               success?.Invoke(p);
                           });
                       }, ba, id, onFail);
                },
                Edit = (rec, ba, success, failed) => {
                    rec.CdnMediaUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnMediaUrl, cdnUrl);
                    rec.CdnThumbUrl = AzureHelper.Instance.GetStrippedUrl(rec.CdnThumbUrl, cdnUrl);
                    PracticePortal.Edit(success, rec, ba, failed);
                },
                New = () => {
                    return new Practice();
                },
                GetPresentingViewByTypeId = ctx =>
                {
                    return Permissions.ActivityPicker.MeditationDetails(ctx);
                }
            });
            return ret;
        }

        /// <summary>
        /// Returns null for any model that is neither Meditation nor Practice (typeId 0). It
        /// rebuilds the whole list on every call.
        /// </summary>
        public static MediaTypeDecoration GetDecorator(BaseMediaDetailedModel mod, string cdnUrl)
        {
            // With a model of any other type, typeId stays 0 and matches neither entry.
            var typeId = 0;
            if (mod is Meditation)
            {
                typeId = (int)MediaTypeEnum.Meditation;
            }
            // This check runs after the Meditation one, so a model that passes both ends up with
            // the Practice id.
            if (mod is Practice)
            {
                typeId = (int)MediaTypeEnum.Practice;
            }
            return GetExistingMediaTypes(cdnUrl).Where(mt => mt.MediaType == typeId).FirstOrDefault();
        }
    }
}
