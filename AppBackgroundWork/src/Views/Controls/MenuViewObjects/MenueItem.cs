/*
 * Turns lists of search results, practices, meditations, bookmarked, watched and training data
 * into menu items, each with a click behaviour that opens a target activity. Each factory copies
 * display fields into a FullMediaMenuItem or TrainingMenuItem. It then attaches either
 * ActionMethod, which receives an id and a type id, or ClickAction, which receives the item
 * itself. Most callbacks pass "id" and "typeid" as string parameters to Helpers.Navigation.GoTo.
 * The training factories instead fetch details through TrainingPortal and pass them as JSON under
 * "object". Several factories also take a comparison type: when both the target and the current
 * activity are that type, the current activity is finished after navigating.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using App.Helpers.Portals;
using Newtonsoft.Json;

namespace App.Background.Work.Views.Controls.MenuViewObjects
{
    /// <summary>
    /// Base type of every item the factories return; the items are built as FullMediaMenuItem or
    /// TrainingMenuItem, which hold the display fields set below.
    /// </summary>
    public class MenueItem
    {
        public long Id { get; set; }
        public string Image { get; set; }

        public int MediaType { get; set; }

        /// <summary>
        /// Navigation callback that gets an id and a type id; the closures below build their
        /// parameters from these arguments, except FromMeditationWithDetails, which fixes the type.
        /// </summary>
        public Action<long, int> ActionMethod { get; set; }
        /// <summary>
        /// Callback that receives the whole clicked item; FromBaseMediaObject,
        /// FromWatchedMediaWithTrainings and the training factories set this instead of
        /// ActionMethod.
        /// </summary>
        public Action<MenueItem> ClickAction { get; set; }

        /// <summary>
        /// Builds one item per result, in input order, and an empty input gives an empty list; the
        /// target activity type is fixed when the list is built.
        /// </summary>
        public static List<MenueItem> FromSearchResults<T>(List<T> results, BaseActivity ba, Type activity)
            where T : SearchResult
        {
            var list = new List<MenueItem>();
            foreach (var res in results)
            {
                // Duration is Duration / 60.0 cast to int, which truncates, so 150 gives 2 and 59
                // gives 0, followed by a space and the short duration unit string. Premium is read
                // only when the result is a SearchAllResult; every other SearchResult type gets 0.
                list.Add(new FullMediaMenuItem
                {
                    Id = res.EntityId,
                    Active = true,
                    Image = res.EntityThumbnail,
                    Text = res.EntityName,
                    Author = res.EntityAuthor,
                    TypeId = res.EntityType,
                    Duration = (int)(res.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = res.EntityAverageColor,
                    Rating = res.EntityRating.ToString(),
                    Premium = res is SearchAllResult result ? result.Premium : 0,
                    ActionMethod = (id, typeid) =>
                    {
                        // Navigation parameters are strings, so the numeric id and type id are
                        // turned into text with ToString.
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        Helpers.Navigation.GoTo(ba, activity, _params);
                    }
                });
            }

            // The returned list is new on each call; the input list is only read.
            return list;
        }

        /// <summary>
        /// Same as the Type overload, except activityPredicate picks the target activity at click
        /// time, with the list's activity passed as its Context, so the choice can follow state at
        /// that moment.
        /// </summary>
        public static List<MenueItem> FromSearchResults<T>(List<T> results, BaseActivity ba, Func<Context, Type> activityPredicate)
            where T : SearchResult
        {
            var list = new List<MenueItem>();
            foreach (var res in results)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = res.EntityId,
                    Active = true,
                    Image = res.EntityThumbnail,
                    Text = res.EntityName,
                    Author = res.EntityAuthor,
                    TypeId = res.EntityType,
                    Duration = (int)(res.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = res.EntityAverageColor,
                    Rating = res.EntityRating.ToString(),
                    Premium = res is SearchAllResult result ? result.Premium : 0,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        // The predicate runs on every click, not once when the list is built.
                        Helpers.Navigation.GoTo(ba, activityPredicate(ba), _params);
                    }
                });
            }

            return list;
        }
        
        /// <summary>
        /// Adds the finish rule to the predicate overload; the predicate is evaluated when the item
        /// is clicked and runs twice in one click, once for the comparison and once for GoTo.
        /// </summary>
        public static List<MenueItem> FromSearchResults<T>(List<T> results, BaseActivity ba, Func<Context, Type> activityPredicate, Type compareActivity)
            where T: SearchResult
        {
            var list = new List<MenueItem>();
            foreach (var res in results)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = res.EntityId,
                    Active = true,
                    Image = res.EntityThumbnail,
                    Text = res.EntityName,
                    Author = res.EntityAuthor,
                    TypeId = res.EntityType,
                    Duration = (int)(res.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = res.EntityAverageColor,
                    Rating = res.EntityRating.ToString(),
                    Premium = res is SearchAllResult result ? result.Premium : 0,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        // Both checks must hold: the chosen target must be compareActivity, and
                        // the activity showing the list must be exactly that type. GetType
                        // compares the runtime type, so a subclass does not match. Only then is
                        // the current screen finished after GoTo, so it does not stay under the
                        // newly opened one.
                        if (activityPredicate(ba) == compareActivity && ba.GetType() == compareActivity)
                        {
                            Helpers.Navigation.GoTo(ba, activityPredicate(ba), _params);
                            ba.Finish();
                        }
                        else { Helpers.Navigation.GoTo(ba, activityPredicate(ba), _params); } 
                    }
                });
            }

            return list;
        }
        
        /// <summary>
        /// Leaves navigation to the caller: ActionMethod passes the id and type id to onClick
        /// unchanged.
        /// </summary>
        public static List<MenueItem> FromSearchResultsForRecomendationScreen<T>(List<T> results, BaseActivity ba, Action<long, int> onClick)
            where T : SearchResult
        {
            var list = new List<MenueItem>();
            foreach (var res in results)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = res.EntityId,
                    Active = true,
                    Image = res.EntityThumbnail,
                    Text = res.EntityName,
                    Author = res.EntityAuthor,
                    TypeId = res.EntityType,
                    Duration = (int)(res.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = res.EntityAverageColor,
                    Rating = res.EntityRating.ToString(),
                    Premium = res is SearchAllResult result ? result.Premium : 0,
                    ActionMethod = (id, typeid) => onClick(id,typeid)
                });
            }

            return list;
        }
        
        //This is to be used when we do not have all the information about the object,
        //just the id and the type, so we have to go and fetch the data.
        public static List<MenueItem> FromSearchResults<T>(List<T> results, BaseActivity ba, Type activity, Type compareActivity)
            where T : SearchResult
        {
            var list = new List<MenueItem>();
            foreach (var res in results)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = res.EntityId,
                    Active = true,
                    Image = res.EntityThumbnail,
                    Text = res.EntityName,
                    Author = res.EntityAuthor,
                    TypeId = res.EntityType,
                    Duration = (int)(res.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = res.EntityAverageColor,
                    Rating = res.EntityRating.ToString(),
                    Premium = res is SearchAllResult result ? result.Premium : 0,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        // Same finish rule as the predicate overload, but with a fixed activity,
                        // so the first check is already settled when the list is built.
                        if (activity == compareActivity && ba.GetType() == compareActivity)
                        {
                            Helpers.Navigation.GoTo(ba, activity, _params);
                            ba.Finish();
                        }
                        else { Helpers.Navigation.GoTo(ba, activity, _params ); } 
                    }
                });
            }

            return list;
        }
        
        /// <summary>
        /// Practices get TypeId fixed to the Practice object type. Duration, colour and rating come
        /// from the nested Details and AgregatedValues objects, so both must be present on every
        /// element.
        /// </summary>
        public static List<MenueItem> FromPracticesWithDetails(List<Practice> meds, BaseActivity ba, Type activity, Type toCompare)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = med.Id,
                    TypeId = (int)App.Helpers.Constants.ObjectType.Practice,
                    Active = med.Active,
                    Image = med.CdnThumbUrl,
                    Text = med.Name,
                    Author = med.AuthorFullName,
                    Duration = (int)(med.Details.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = med.Details.ThumbnailAverageColor,
                    Rating = med.AgregatedValues.Rating.ToString(),
                    Premium = med.Premium,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        // The current activity closes only when it is itself the toCompare type
                        // and that type is also the target.
                        if (activity == toCompare && ba.GetType() == toCompare)
                        {
                            Helpers.Navigation.GoTo(ba, activity, _params);
                            ba.Finish();
                        }
                        else { Helpers.Navigation.GoTo(ba, activity, _params); } 
                    }
                });
            }

            return list;
        }
        
        /// <summary>
        /// Bookmarked media carry their own TypeId and flat duration, colour and rating fields, so
        /// no nested details are read; clicking opens the fixed activity without any finish rule.
        /// </summary>
        public static List<MenueItem> FromBookmarkedMedia(List<BookmarkedMedia> meds, BaseActivity ba, Type activity)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = med.Id,
                    Active = med.Active,
                    Image = med.CdnThumbUrl,
                    Text = med.Name,
                    Author = med.AuthorFullName,
                    Duration = (int)(med.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = med.ThumbnailAverageColor,
                    Rating = med.Rating.ToString(),
                    TypeId = med.TypeId,
                    Premium = med.Premium,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        Helpers.Navigation.GoTo(ba, activity, _params);
                    }
                });
            }

            return list;
        }
        
        /// <summary>
        /// Same as the Type overload above, except activityPredicate chooses the activity type when
        /// the item is clicked.
        /// </summary>
        public static List<MenueItem> FromBookmarkedMedia(List<BookmarkedMedia> meds, BaseActivity ba, Func<Context, Type> activityPredicate)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = med.Id,
                    Active = med.Active,
                    Image = med.CdnThumbUrl,
                    Text = med.Name,
                    Author = med.AuthorFullName,
                    Duration = (int)(med.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = med.ThumbnailAverageColor,
                    Rating = med.Rating.ToString(),
                    TypeId = med.TypeId,
                    Premium = med.Premium,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        Helpers.Navigation.GoTo(ba, activityPredicate(ba), _params);
                    }
                });
            }

            return list;
        }
        
        /// <summary>
        /// Meditations read duration, colour and rating from Details and AgregatedValues, and
        /// TypeId is always the Meditation object type.
        /// </summary>
        public static List<MenueItem> FromMeditationWithDetails(List<Meditation> meds, BaseActivity ba, Type activity, Type toCompare)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = med.Id,
                    Active = med.Active,
                    Image = med.CdnThumbUrl,
                    Text = med.Name,
                    Author = med.AuthorFullName,
                    Duration = (int)(med.Details.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = med.Details.ThumbnailAverageColor,
                    Rating = med.AgregatedValues.Rating.ToString(),
                    TypeId = (int) App.Helpers.Constants.ObjectType.Meditation,
                    Premium = med.Premium,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        // The type id argument passed to the callback is ignored; the parameter is
                        // always the Meditation object type, which matches the TypeId set on the
                        // item.
                        _params.Add("typeid", ((int) App.Helpers.Constants.ObjectType.Meditation).ToString());
                        if (activity == toCompare && ba.GetType() == toCompare)
                        {
                            Helpers.Navigation.GoTo(ba, activity, _params);
                            ba.Finish();
                        }
                        else { Helpers.Navigation.GoTo(ba, activity, _params); } 
                    }
                }); 
            }

            return list;
        }

        /// <summary>
        /// Converts the material to menu item
        /// </summary>
        public static List<MenueItem> FromBaseMediaObject(List<Meditation> meds, BaseActivity ba, Action<MenueItem> execute)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                // Sets no ActionMethod and no Rating. Clicks rely on execute, which every item in
                // the list shares and which receives the clicked item.
                list.Add(new FullMediaMenuItem
                {
                    Id = med.Id,
                    Active = med.Active,
                    Image = med.CdnThumbUrl,
                    Text = med.Name,
                    Author = med.AuthorFullName,
                    Duration = (int)(med.Details.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = med.Details.ThumbnailAverageColor,
                    ClickAction = execute,
                    TypeId = med.TypeId,
                    Premium = med.Premium
                });
            }

            return list;
        }

        /// <summary>
        /// Same conversion for BaseMediaDetailedModel, except that Premium is not copied from the
        /// source.
        /// </summary>
        public static List<MenueItem> FromBaseMediaObject(List<BaseMediaDetailedModel> meds, BaseActivity ba, Action<MenueItem> execute)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = med.Id,
                    Active = med.Active,
                    Image = med.CdnThumbUrl,
                    Text = med.Name,
                    Author = med.AuthorFullName,
                    Duration = (int)(med.Details.Duration / 60.0) + " " + ba.Resources.GetString(Resource.String.media_attributes_duration_short),
                    AvgColor = med.Details.ThumbnailAverageColor,
                    ClickAction = execute,
                    TypeId = med.TypeId,
                });
            }

            return list;
        }
        
        /// <summary>
        /// Watched entries supply only id, thumbnail, name, colour, type and premium, so author,
        /// duration, rating and Active are left unset.
        /// </summary>
        public static List<MenueItem> FromWatchedMedia(List<WatchedMediaExt> meds, BaseActivity ba, Type activity, Type toCompare)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = med.EntityId,
                    Image = med.EntityThumbnail,
                    Text = med.EntityName,
                    AvgColor = med.EntityAverageColor,
                    TypeId = med.EntityType,
                    Premium = med.Premium,
                    ActionMethod = (id, typeid) =>
                    {
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", id.ToString());
                        _params.Add("typeid", typeid.ToString());
                        if (activity == toCompare && ba.GetType() == toCompare)
                        {
                            Helpers.Navigation.GoTo(ba, activity, _params);
                            ba.Finish();
                        }
                        else { Helpers.Navigation.GoTo(ba, activity, _params); } 
                    }
                }); 
            }

            return list;
        }
        
        /// <summary>
        /// Like FromWatchedMedia, but it also copies MediaId and uses ClickAction, so the handler
        /// can read MediaId from the clicked item.
        /// </summary>
        public static List<MenueItem> FromWatchedMediaWithTrainings(List<WatchedMediaExt> meds, BaseActivity ba, Action<long> trainingHandler, Type activity, Type toCompare)
        {
            var list = new List<MenueItem>();
            foreach (var med in meds)
            {
                list.Add(new FullMediaMenuItem
                {
                    Id = med.EntityId,
                    Image = med.EntityThumbnail,
                    Text = med.EntityName,
                    AvgColor = med.EntityAverageColor,
                    TypeId = med.EntityType,
                    Premium = med.Premium,
                    MediaId = med.MediaId,
                    ClickAction = (item) =>
                    {
                        // Items built by this method are always FullMediaMenuItem, so the cast
                        // recovers TypeId and MediaId.
                        FullMediaMenuItem it = item as FullMediaMenuItem;

                        // Training entries whose Id is above 8 go to trainingHandler with the
                        // item's MediaId and skip navigation. For example, a Training with Id 12
                        // calls the handler, while one with Id 5 falls through to the normal id
                        // and typeid navigation.
                        if (it.TypeId == (int)App.Helpers.Constants.ObjectType.Training && it.Id > 8) 
                        {
                            // When the handler is null, clicking such an entry does nothing.
                            trainingHandler?.Invoke(it.MediaId);
                            return;
                        }
                        
                        var _params = new Dictionary<string, string>();
                        _params.Add("id", it.Id.ToString());
                        _params.Add("typeid", it.TypeId.ToString());
                        if (activity == toCompare && ba.GetType() == toCompare)
                        {
                            Helpers.Navigation.GoTo(ba, activity, _params);
                            ba.Finish();
                        }
                        else { Helpers.Navigation.GoTo(ba, activity, _params); } 
                    }
                }); 
            }

            return list;
        }

        /// <summary>
        /// Builds TrainingMenuItem objects that keep the whole Training. AvgColor is always white,
        /// and IsPremium maps to 1 or 0.
        /// </summary>
        public static List<MenueItem> FromTrainings(List<Training> trainings, LogicActivity ba, Type activity, Type toCompare)
        {
            var list = new List<MenueItem>();
            foreach (var med in trainings)
            {
                list.Add(new TrainingMenuItem
                {
                    Id = med.Id,
                    Image = med.Img,
                    Text = med.Name,
                    AvgColor = "#ffffff",
                    Premium = med.IsPremium ? 1 : 0,
                    Training = med,
                    ClickAction = (item) =>
                    {
                        // Nothing opens until TrainingPortal.Details returns data for item.Id; its
                        // callback then moves to the UI thread before navigating.
                        TrainingPortal.Details(
                            (arg) =>
                            {
                                // ExecuteOnUIThread runs the block on the UI thread, where GoTo
                                // and the possible Finish of ba take place.
                                ba.ExecuteOnUIThread(() =>
                                {
                                    var _params = new Dictionary<string, string>();
                                    // The fetched details are passed whole as JSON under "object"
                                    // instead of "id" and "typeid", so the target screen receives
                                    // the data itself rather than an id.
                                    _params.Add("object", JsonConvert.SerializeObject(arg));
                                    if (activity == toCompare && ba.GetType() == toCompare)
                                    {
                                        Helpers.Navigation.GoTo(ba, activity, _params);
                                        ba.Finish();
                                    }
                                    else { Helpers.Navigation.GoTo(ba, activity, _params); } 
                                });
                            }, 
                            ba,
                            item.Id
                        );
                    }
                }); 
            }

            return list;
        }
        
        /// <summary>
        /// Same click flow as FromTrainings, built from search results: each item gets the entity
        /// id, thumbnail, name and Premium, and details are still fetched on click by that id. No
        /// Training object is attached.
        /// </summary>
        public static List<MenueItem> FromSearchItemTrainings(List<SearchAllResult> trainings, LogicActivity ba, Type activity, Type toCompare)
        {
            var list = new List<MenueItem>();
            foreach (var med in trainings)
            {
                list.Add(new TrainingMenuItem
                {
                    Id = med.EntityId,
                    Image = med.EntityThumbnail,
                    Text = med.EntityName,
                    AvgColor = "#ffffff",
                    Premium = med.Premium,
                    ClickAction = (item) =>
                    {
                        TrainingPortal.Details(
                            (arg) =>
                            {
                                ba.ExecuteOnUIThread(() =>
                                {
                                    var _params = new Dictionary<string, string>();
                                    // Like FromTrainings, the serialized details replace the id
                                    // and type parameters.
                                    _params.Add("object", JsonConvert.SerializeObject(arg));
                                    if (activity == toCompare && ba.GetType() == toCompare)
                                    {
                                        Helpers.Navigation.GoTo(ba, activity, _params);
                                        ba.Finish();
                                    }
                                    else { Helpers.Navigation.GoTo(ba, activity, _params); } 
                                });
                            }, 
                            ba,
                            item.Id
                        );
                    }
                }); 
            }

            return list;
        }
    }
}
