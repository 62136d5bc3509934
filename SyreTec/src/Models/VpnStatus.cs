/*
 * Lists the states of the VPN connection that IVPNCommon implementations set and report.
 */
namespace SyreTec.Models
{
    public enum VpnStatus
    {
        Disconnect,
        Disconnecting,
        Connecting,
        Reconnecting,
        Waiting,
        Authenticating,
        Connected,
        ForceDisconnect
    }
}
