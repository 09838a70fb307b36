/*
 * Data holder for a media item's id, type id and title, derived from Java.Lang.Object so Android
 * APIs can hold it.
 */
using System;
using Android.Provider;

namespace App.Background.Work.Helpers.Objects
{
    public class MediaIdentifier : Java.Lang.Object
    {
        public MediaIdentifier()
        {
        }

        public long Id { get; set; }
        public int TypeId { get; set; }
        public string Title { get; set; }
    }
}
