/*
 * Decides whether a connection is allowed from the expired and banned flags and shows a message
 * for the first one that applies. An expired user also gets the payment URL opened through
 * Process.Start.
 */
using System.Diagnostics;
using SyreTec.Utils;

namespace SyreTec.UseCases
{
    internal class UserUseCase
    {
        private MessageUtils messageUtils = new MessageUtils();

        public bool GetRoleConnect(bool isExpire, bool isBan)
        {

            if (isExpire)
            {
                messageUtils.ShowMessage("User time remaining has been Expired.\r\nPlease recharge to get premium again.", "info");
                Process.Start(Config.urlPayment);
            }
            else if (isBan)
            {
                messageUtils.ShowMessage("Banned!\r\n Your account has been banned.\r\nPlease contact SyreTec support.", "info");
            }

            // Returns true only when both flags are false; when both are set, only the expiry
            // message is shown.
            return !isExpire && !isBan;
        }
    }
}
