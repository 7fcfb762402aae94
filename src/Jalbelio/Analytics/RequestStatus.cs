/*
 * Request states IN_PROGRESS, DONE and ERROR; without an access modifier the enum is internal to
 * its assembly.
 */
namespace Jalbelio.Analytics
{
    enum RequestStatus
    {
        IN_PROGRESS,
        DONE,
        ERROR
    }
}
