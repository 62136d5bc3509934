/*
 * Contract for a connection that is started with an IVPNCommon and stopped with Disconnect.
 */
namespace SyreTec.VpnServices
{
    internal interface IConnection
    {
        void Connect(IVPNCommon _vpnCommon);
        void Disconnect();
    }
}
