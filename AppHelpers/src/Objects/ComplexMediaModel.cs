namespace App.Helpers.Objects
{
    /// <summary>
    /// Representation for objects acting as container for TrainingDays and IntroMedia
    /// </summary>
    public class ComplexMediaModel : BaseMediaDetailedModel
    {
        /// <summary>
        /// Id of the training that owns this item; Lesson sets it from TrainingId.
        /// </summary>
        public long CollectionId { get; set; }
    }
}
