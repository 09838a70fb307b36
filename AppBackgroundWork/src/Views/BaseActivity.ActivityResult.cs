namespace App.Background.Work.Views
{
    public partial class BaseActivity
    {
        /// <summary>
        /// Request codes of the pickers BaseActivity opens. Private, so it does not clash with
        /// AndroidX.Activity.Result.ActivityResult where both namespaces are imported.
        /// </summary>
        enum ActivityResult
        {
            AudioChooser = 1001,
            ImagePicker = 1002
        }
    }
}
