namespace GarleVel.Battle
{
    public abstract class BattleAction
    {
        public Order order;

        protected IActionManager manager;

        //boolean allows any action to be restarted, even if it's currently running
        private bool isReset;

        //when completed should this action be marked as reusable?
        private bool isInUse;

        //this action is part of a series of hint actions
        private BattleAction fromHintAction;

        //used to make sure that the action is cleaned up only exactly once
        private bool completeCalled;

        public abstract bool IsComplete();
        public abstract bool Think();
        public abstract void Act();
        public abstract void Cancel();

        public BattleAction()
        {
            IsInUse = false;
        }
        public BattleAction(IActionManager m)
        {
            manager = m;
            IsInUse = false;
        }

        public bool IsReset
        {
            get { return this.isReset; }
            set { this.isReset = value; }
        }

        /// <summary>
        /// Setting this to true starts a fresh use: reset is set, any hint link is dropped and the
        /// completion guard is cleared.
        /// </summary>
        public bool IsInUse
        {
            get { return this.isInUse; }
            set 
            { 
                this.isInUse = value;
                if(isInUse)
                {
                    isReset = true;
                    FromHintAction = null;
                    completeCalled = false;
                }
                
            }
        }

        public BattleAction FromHintAction
        {
            get { return fromHintAction; }
            set { fromHintAction = value; }
        }

        public bool CompleteCalled
        {
            get { return completeCalled; }
            set { completeCalled = value; }
        }

        /// <summary>
        /// Completion is passed up the hint chain. The self check stops direct recursion, but a
        /// longer cycle would not end.
        /// </summary>
        public void Complete()
        {
            completeCalled = true;
            if(FromHintAction != null && FromHintAction != this)
            {
                FromHintAction.Complete();
            }
            this.IsInUse = false;
        }
    }
}
