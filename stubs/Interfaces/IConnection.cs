// Stand-in for the maker's device library and the gateway, which can't be had here.
namespace ALTALIX.Diver.Interfaces
{
    /// <summary>
    /// The link to a gateway.
    /// </summary>
    public interface IConnection
    {
        string PortName { get; }

        bool IsOpen { get; }

        void Open();

        void Close();
    }
}
