using System.Collections.Generic;

namespace App.Helpers.Objects
{
    /// <summary>
    /// A course: a named list of lessons.
    /// </summary>
    public class Training : BaseModel
    {
        public string Name { get; set; }
        public string Img { get; set; }
        public bool IsPremium { get; set; }
        public List<Lesson> Lessons { get; set; }
    }
}
