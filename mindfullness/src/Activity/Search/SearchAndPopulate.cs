/*
 * Runs a backend search for the given criteria and fills a horizontal card list with the results.
 * The portal's result callback moves the work onto the UI thread, where it stops if the list is
 * null or the activity has been destroyed. Empty results hide the list. Otherwise the cards are
 * built, an adapter is picked by premium eligibility, and the list is initialised before act is
 * invoked. Exceptions in that block go to ErrorHandler, and the status callback passed to the
 * portal does nothing.
 */
using System;
using System.Linq;
using Android.Views;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Adapters.CardAdapters;
using mindfullness.src.Permissions;

namespace mindfullness.src.Activity.Search
{
    /// <summary>
    /// Help search activity with search Request
    /// </summary>
    public class SearchAndPopulate
    {
        public SearchAndPopulate()
        {
        }

        public static void Search(string criteria, DalvetraBaseActivity ba, HorizontalScrollMenu list, Action act)
        {
            MeditationFeedbackPortal.Search((arg) =>
            {
                ba.ExecuteOnUIThread(async () =>
                {
                    // The result arrives after the request, so the activity may already be
                    // destroyed by then.
                    if (list != null && !ba.IsDestroyed)
                    {
                        try
                        {
                            // On an empty result the list is hidden and act is not invoked.
                            if (arg.Count == 0)
                            {
                                list.Visibility = ViewStates.Gone;
                                return;
                            }

                            if (!ActivityPicker.ElidgebleForPremium(ba))
                            {
                                // OrderBy on a bool puts false first, so free items come before
                                // premium ones. The sort is stable, so the backend order is kept
                                // within each group.
                                arg = arg.OrderBy(a => a.Premium).ToList();
                            }
                            var cdn = (await ba.GetConfig()).CdnUrl;
                            var detailsCards = MenueItem.FromSearchResults(arg, ba, ActivityPicker.MeditationDetails, ba.GetType());
                            DetailsCardAdapter detailsCardAdapter = null;

                            // Users eligible for premium get the premium adapter; everyone else
                            // gets the plain one.
                            if (ActivityPicker.ElidgebleForPremium(ba))
                            {
                                detailsCardAdapter = new PremiumDetailsCardAdapter(detailsCards, ba);
                            }
                            else
                            {
                                detailsCardAdapter = new DetailsCardAdapter(detailsCards, ba);
                            }

                            // The decoration is added on the first search only, so repeated
                            // searches on the same list keep one offset.
                            var offset = new AllInOffsetDecoration((int)ba.Resources.GetDimension(Resource.Dimension.offeringCardsOffset));
                            if (list.ItemDecorationCount == 0)
                                list.AddItemDecoration(offset);
                            list.Init(detailsCardAdapter);

                            // Reached only after the list has been initialised, so act never runs
                            // for empty results or after an exception.
                            act?.Invoke();
                        }
                        catch (Exception exc)
                        {
                            ErrorHandler.HandleBaseError(exc);
                        }
                    }
                });
            }, criteria, ba, (status, message) => { });
        }
    }
}
