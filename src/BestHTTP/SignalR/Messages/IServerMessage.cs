/*
 * Contract for a server message that reports its MessageTypes value and fills itself from parsed
 * data.
 */
namespace BestHTTP.SignalR.Messages
{
    public interface IServerMessage
    {
        MessageTypes Type { get; }

        void Parse(object data);
    }
}
