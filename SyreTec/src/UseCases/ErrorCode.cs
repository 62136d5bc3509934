/*
 * Defines the status codes SessionUseCase compares with a reply's status value to flag expired,
 * banned or password-changed accounts.
 */
namespace SyreTec.UseCases
{
    internal class ErrorCode
    {
        public const string BanUser = "107";
        public const string PasswordChange = "102";
        public const string DataNotFound = "204";
        public const string ExpireUser = "110";
    }
}
