namespace App.Helpers.Objects
{
    /// <summary>
    /// Represenation of an Author entity
    /// </summary>
    public class Author : BaseModel
    {

        /// <summary>
        /// Active
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// User ID
        /// </summary>
        public long UserId { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// IntroVideoUrl
        /// </summary>
        public string IntroVideoUrl { get; set; }
        /// <summary>
        /// Promo
        /// </summary>
        public string Promo { get; set; }
    }
}
