namespace App.Helpers.Objects
{
    /// <summary>
    /// Account record of a signed-in user. Exid is the provider's id and also the salt of the
    /// media keys (AesCryptoStreamHandler.GenerateKey).
    /// </summary>
    public class User : BaseModel
    {
        public string Exid { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string AuthorPick { get; set; }
    }
}
