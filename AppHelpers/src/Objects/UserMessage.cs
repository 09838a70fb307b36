namespace App.Helpers.Objects
{
    /// <summary>
    /// A message the server keeps for the user.
    /// </summary>
    public class UserMessage : BaseModel
    {
        public string Text { get; set; }
    }
}
