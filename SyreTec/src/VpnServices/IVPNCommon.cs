/*
 * Callbacks a connection uses to reach the view model, read and set the VpnStatus, write log text
 * with optional colour, and report an IP.
 */
using SyreTec.Models;
using SyreTec.ViewModels;

namespace SyreTec.VpnServices
{
    public interface IVPNCommon
    {
        ConnectionViewModel GetConnectionViewModel();

        void SetStatus(VpnStatus status);

        VpnStatus GetStatus();

        void WriteLogs(string text, bool withColor);

        void SetIP(string ip);
    }
}
