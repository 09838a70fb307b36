/*
 * Share of a media item by a user; adds nothing to the inherited fields.
 */
namespace App.Helpers.Objects
{
    public class MeditationShares : MeditationBaseModel
    {
    }
}
