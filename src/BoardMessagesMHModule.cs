/*
 * Holds the settings for board messages. On app start it builds the condition set named by
 * conditions_set_name and hands it out through GetConditions. Other code reads the message spacing
 * and sound flag from it.
 */
using Jalbelio.BoardMessages;
using UnityEngine;

[System.Serializable]
public class BoardMessagesMHModule : MHModule
{ 
    private IBoardMessagesConditions conditions;

    //Only "default" conditions for now
    public Jalbelio.Framework.Modules.MHModuleProperty conditions_set_name = new Jalbelio.Framework.Modules.MHModuleProperty("conditions_set_name", "default");
    
    //time to wait before next message
    public Jalbelio.Framework.Modules.MHModuleProperty time_between_messages = new Jalbelio.Framework.Modules.MHModuleProperty("time_between_messages",3);
    public Jalbelio.Framework.Modules.MHModuleProperty has_sounds = new Jalbelio.Framework.Modules.MHModuleProperty("has_sounds", true);

    public override void AtStartApp()
    {
        switch (conditions_set_name.AsString)
        {
            case "default":
                conditions = new DefaultBoardMessagesConditions(this.has_sounds.AsBool);
                break;
            default:
                // Any set name other than "default" stops startup with an exception rather than
                // leaving conditions null.
                throw new UnityException("Unknown board message conditions!");
        }
    }

    public IBoardMessagesConditions GetConditions()
    {
        return this.conditions;
    }
}
