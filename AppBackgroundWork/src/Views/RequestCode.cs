using App.Background.Work.Helpers;

namespace App.Background.Work.Views
{
    /// <summary>
    /// Permission request codes that BaseActivity routes; they are PermissionHelper's codes, so a
    /// result comes back under the code it was requested with.
    /// </summary>
    public enum RequestCode
    {
        Library = PermissionHelper.LibraryRequest,
        Internet = PermissionHelper.InternetRequest,
        NetworkState = PermissionHelper.AccessNetwrokState
    }
}
