/*
 * Appends a premium media token to the intro and media URLs of flagged lessons, but only when the
 * activity's user is eligible for premium content. The Training overload just forwards its lesson
 * list.
 */
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;
using System.Collections.Generic;

namespace mindfullness.src.Activity.Trainings.Helpers
{
    public class PermissionValidator
    {
        public static void ValidateForBeingPremium(Training training, DalvetraBaseActivity activity) 
        {
            ValidateForBeingPremium(training.Lessons, activity);
        }

        public static void ValidateForBeingPremium(List<Lesson> lessons, DalvetraBaseActivity activity)
        {
            // Eligibility and token are looked up once before the loop and then shared by every
            // lesson.
            bool canSeePremium = ActivityPicker.ElidgebleForPremium(activity);
            string tokenPremium = AuthenticationTokenHelper.GetPremiumMediaToken(activity, LocalUser.Get(activity).Exid);
            foreach (Lesson lesson in lessons)
            {
                // Only a flag equal to 1 qualifies. URLs are edited in place, so validating the
                // same lesson twice appends the token twice.
                if (lesson.IsIntroPremium == 1 && canSeePremium)
                {
                    lesson.IntroUrl = lesson.IntroUrl + tokenPremium;
                }
                if (lesson.IsMediaPremium == 1 && canSeePremium)
                {
                    lesson.MediaUrl = lesson.MediaUrl + tokenPremium;
                }
            }
        }
    }
}
