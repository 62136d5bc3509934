/*
 * Holds named integer exit codes for IKEv2 connections, with -1 for forced termination and 0 for
 * success.
 */
namespace SyreTec.VpnServices.IKEv2
{
    class ExitStatus
    {
        public const int forceTermination = -1;
        public const int success = 0;
        public const int authenFailed = 800;
        public const int timeOut = 868;

        public const int serverDomainEmpty = 623;
        public const int connectionDialed = 756;
    }
}
