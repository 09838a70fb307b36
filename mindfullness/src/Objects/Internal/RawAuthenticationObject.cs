/*
 * Carries a token, its provider and a user id as strings.
 */
namespace mindfullness.src.Objects.Internal
{
    public class RawAuthenticationObject
    {
        public string Token { get; set; }

        public string Provider { get; set; }

        public string UserId { get; set; }
    }
}
