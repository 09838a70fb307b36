/*
 * Offline media entry for a user; adds no members to MeditationBaseModel.
 */
using Newtonsoft.Json;

namespace App.Helpers.Objects
{
    public class OfflineMedia : MeditationBaseModel
    {
    }
}
