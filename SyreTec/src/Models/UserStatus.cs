/*
 * Defines string constants for user status; GetServerList(true) gives every private server the Pay
 * user type.
 */
namespace SyreTec.Models
{
    internal class UserStatus
    {
        public const string Ban = "ban";
        public const string Expire = "expire";
        public const string Pay = "pay";
        public const string Premium = "premium";
        public const string Trial = "trial";
    }
}
