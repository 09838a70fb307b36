using System;
using System.Net;
using App.Background.Work.Views.Base;
using App.Helpers.Enums;
using App.Helpers.Objects;

namespace mindfullness.src.Permissions
{
    /// <summary>
    /// Loads a meditation for the meditation screen through the version 2 portal, which reports
    /// failures; the result comes on the UI thread, typed as a meditation (type 1).
    /// </summary>
    public class MeditationPortalPicker
    {
        public void GetMeditation(LogicActivity ba, Action<BaseMediaDetailedModel> success, long id, Action<HttpStatusCode, string> onFail)
        {
            App.Helpers.Portals.v2.MeditationPortal.Details(m =>
            {
                ba.RunOnUiThreadSafe(() =>
                {
                    if (m != null)
                        m.TypeId = (int)MediaTypeEnum.Meditation;
                    success?.Invoke(m);
                });
            }, ba, id, onFail);
        }
    }
}
