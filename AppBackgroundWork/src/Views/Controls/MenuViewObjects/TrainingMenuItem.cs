/*
 * Full media menu item that also carries its associated training object.
 */
namespace App.Background.Work.Views.Controls.MenuViewObjects
{
    public class TrainingMenuItem : FullMediaMenuItem
    {
        public App.Helpers.Objects.Training Training { get; set; }
    }

}
