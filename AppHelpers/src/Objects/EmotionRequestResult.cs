/*
 * Response wrapper that holds the list of EmotionReaction groups.
 */
using System.Collections.Generic;

namespace App.Helpers.Objects
{
    public class EmotionRequestResult
    {
        public List<EmotionReaction> Reactions { get; set; }
    }
}
