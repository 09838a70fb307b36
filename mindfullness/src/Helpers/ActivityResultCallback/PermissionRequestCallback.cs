using System;
using AndroidX.Activity.Result;

namespace mindfullness.src.Helpers.ActivityResultCallback
{
    /// <summary>
    /// Hands the answer to a permission request (granted or not) to the action.
    /// </summary>
    public class PermissionRequestCallback : Java.Lang.Object, IActivityResultCallback
    {
        private readonly Action<bool> _answered;

        public PermissionRequestCallback(Action<bool> answered)
        {
            _answered = answered;
        }

        public void OnActivityResult(Java.Lang.Object result) => _answered?.Invoke(result is Java.Lang.Boolean granted && (bool)granted);
    }
}
