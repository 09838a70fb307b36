using System;

namespace App.Helpers.Objects
{
    /// <summary>
    /// Common Id and Created fields for server records.
    /// </summary>
    public class BaseModel
    {
        /// <summary>
        /// Record ID
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Record creation date
        /// </summary>
        public DateTime Created { get; set; }
    }
}
