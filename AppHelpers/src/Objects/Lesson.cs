using App.Helpers.Enums;

namespace App.Helpers.Objects
{
    /// <summary>
    /// Training lesson
    /// </summary>
    public class Lesson : BaseModel
    {
        /// <summary>
        /// Database Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Detailed task
        /// </summary>
        public string Task { get; set; }

        /// <summary>
        /// Published
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Intro Media Record Id
        /// </summary>
        public long IntroRecordId { get; set; }

        /// <summary>
        /// Core Media Record Id
        /// </summary>
        public long MediaRecordId { get; set; }

        /// <summary>
        /// Full Name of the Intro media
        /// </summary>
        public string IntroName { get; set; }

        /// <summary>
        /// Duration of intro media
        /// </summary>
        public int IntroDuration { get; set; }

        /// <summary>
        /// Url of Intro media
        /// </summary>
        public string IntroUrl { get; set; }

        /// <summary>
        /// Full Name of the Core Media
        /// </summary>
        public string MediaName { get; set; }

        /// <summary>
        /// Duration of Core Media
        /// </summary>
        public int MediaDuration { get; set; }

        /// <summary>
        /// Url of Core media
        /// </summary>
        public string MediaUrl { get; set; }

        /// <summary>
        /// Order in training
        /// </summary>
        public int Order { get; set; }


        /// <summary>
        /// Copied into CollectionId by both Get methods below.
        /// </summary>
        public long TrainingId { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// An int flag rather than a bool, and it is not copied into the media models built below.
        /// </summary>
        public int IsIntroPremium { get; set; }

        public int IsMediaPremium { get; set; }

        /// <summary>
        /// Builds a playable model for the intro media. Id is the lesson's Id, not the media's, so
        /// the intro and core models share an Id and differ only in MediaId.
        /// </summary>
        public BaseMediaDetailedModel GetIntroBaseModel()
        {
            return new ComplexMediaModel
            {
                TypeId = (int)MediaTypeEnum.Lesson,
                MediaId = IntroRecordId,
                Id = Id,
                Name = Name,
                Description = Description,
                Active = Active,
                CdnMediaUrl = IntroUrl,
                Details = new MediaDetails
                {
                    Duration = IntroDuration,
                    IsVideo = false
                },
                CollectionId = TrainingId
            };
        }
        /// <summary>
        /// Same as the intro version, except it uses the core media fields and takes Task as the
        /// Description.
        /// </summary>
        public BaseMediaDetailedModel GetMediaBaseModel()
        {
            return new ComplexMediaModel
            {
                TypeId = (int)MediaTypeEnum.Lesson,
                MediaId = MediaRecordId,
                Id = Id,
                Name = Name,
                Description = Task,
                Active = Active,
                CdnMediaUrl = MediaUrl,
                Details = new MediaDetails
                {
                    Duration = MediaDuration,
                    IsVideo = false
                },
                CollectionId = TrainingId
            };
        }
    }
}
