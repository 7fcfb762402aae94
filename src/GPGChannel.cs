/*
 * Base event for this channel; each nested empty subclass is a separate event type.
 */
using Jalbelio.Events;
using UnityEngine;

public class GPGChannel : GameEvent
{
    public string channelName = "GameChannel";

    public class OpenQuestsClick : GPGChannel { }

    public class QuestsShowDefaultIcon : GPGChannel { }

    public class QuestsConnectionTimeOut : GPGChannel { }
}
