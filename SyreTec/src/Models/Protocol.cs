/*
 * Defines string constants for the protocol choices. SessionUseCase compares the stored protocol
 * with ikev2 to choose the connect_type it sends.
 */
namespace SyreTec.Models
{
    internal class Protocol
    {
        public const string auto = "Auto";
        public const string udp1194 = "UDP 1194";
        public const string udp53 = "UDP 53";
        public const string tcp443 = "TCP 443";
        public const string ikev2 = "IKEv2";
    }
}
