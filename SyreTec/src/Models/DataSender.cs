/*
 * Carries one session check's reply and connection flag; SessionUseCase passes it as the sender of
 * its WorkerCompleted event.
 */
namespace SyreTec.Models
{
    public class DataSender
    {
        public string returnData = string.Empty;
        public bool? isConnected;
    }
}
