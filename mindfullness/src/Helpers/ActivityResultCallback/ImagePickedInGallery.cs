/*
 * Adapts a Java activity-result callback to a .NET action.
 */
using System;
using AndroidX.Activity.Result;

namespace mindfullness.src.Helpers.ActivityResultCallback
{
    /// <summary>
    /// Hands the picker's ActivityResult to the action.
    /// </summary>
    public class ImagePickedInGallery : Java.Lang.Object, IActivityResultCallback
    {
        private readonly Action<ActivityResult> _picked;

        public ImagePickedInGallery(Action<ActivityResult> picked)
        {
            _picked = picked;
        }

        /// <summary>
        /// A result that is not an ActivityResult reaches the action as null. A null action ignores
        /// the result.
        /// </summary>
        public void OnActivityResult(Java.Lang.Object result) => _picked?.Invoke(result as ActivityResult);
    }
}
