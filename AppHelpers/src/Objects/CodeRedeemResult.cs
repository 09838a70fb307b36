namespace App.Helpers.Objects
{
    public class CodeRedeemResult
    {
        /// <summary>
        /// System Message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Indicates if the application requires a restart after result
        /// </summary>
        public bool RequiresAppRestart { get; set; }
    }
}
