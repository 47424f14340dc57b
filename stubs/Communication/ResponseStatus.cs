// Stand-in for the maker's device library and the gateway, which can't be had here.
namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// The answer to a message: one success value under the names the callers use, and one failure.
    /// </summary>
    public enum ResponseStatus
    {
        Failed,
        OK,
        Ok = OK,
        Success = OK,
        ACK = OK,
        Ack = OK,
        Succeeded = OK,
        NoError = OK
    }
}
