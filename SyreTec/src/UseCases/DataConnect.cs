/*
 * Holds a protocol and port pair, which PortUseCase fills in from the saved port selection.
 */
namespace SyreTec.UseCases
{
    class DataConnect
    {
        public string Protocol { get; set; }

        public string Port { get; set; }

        public DataConnect()
        {
        }

        public DataConnect(string protocol, string port)
        {
            Protocol = protocol;
            Port = port;
        }
    }
}
