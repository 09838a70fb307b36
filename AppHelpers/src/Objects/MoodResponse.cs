/*
 * Mood a user recorded, with its emotions held in one string and a SavedAt time kept apart from
 * Created.
 */
using Newtonsoft.Json.Converters;
using System;

namespace App.Helpers.Objects
{
    public class MoodResponse : BaseModel
    {
        public string Mood { get; set; }
        public string Emotions { get; set; }
        public long UserId { get; set; }
        public DateTime SavedAt { get; set; }
    }
}
