using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;

namespace mindfullness.src.DataLoad.BaseUiFlow
{
    /// <summary>
    /// Base of the UI flows: keeps the activity they run in.
    /// </summary>
    public abstract class BaseUiFlow<TM, TC> : IUiFlow<TM, TC>
    {
        protected DalvetraBaseActivity Ctx { get; set; }

        public BaseUiFlow(DalvetraBaseActivity context)
        {
            Ctx = context;
        }

        public virtual void PreliminarySetup(TC container)
        {
        }

        public virtual void ApplyModel(TM model, TC container)
        {
        }

        public virtual void ConfigureUserActions(TC container)
        {
        }
    }
}
