/*
 * Event types for the My Account feature; a user action event carries which action happened and
 * which kind of input produced it.
 */
using Jalbelio.MyAccount;
using Jalbelio.Events;

public class MyAccountChannel : GameEvent
{
    public class MyAccountUserAction : MyAccountChannel
    {
        public MyAccountActionType actionType;
        public MyAccountInputType inputType;

        public MyAccountUserAction(MyAccountActionType actionType, MyAccountInputType inputType)
        {
            this.actionType = actionType;
            this.inputType = inputType;
        }
    }
}
