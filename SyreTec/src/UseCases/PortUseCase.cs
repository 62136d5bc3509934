/*
 * Builds the port and protocol choices and the current selection from application settings. It
 * also splits the saved selection into a protocol and a port for connecting. When either bypass
 * mode setting is on, only tcp443 is offered and selected. Otherwise five options are listed, and
 * the last saved choice, or auto, is selected. GetPortAndProtocol reads the same lastPortselected
 * value that GetSelectedItem returns.
 */
using System;
using System.Collections.ObjectModel;
using SyreTec.Models;
using SyreTec.Properties;

namespace SyreTec.UseCases
{
    class PortUseCase
    {

        public PortUseCase()
        {
        }

        public ObservableCollection<string> GetInitialPortSource()
        {
            ObservableCollection<string> comboboxPortItemsSource = new ObservableCollection<string>();
            if (Settings.Default.UseBypassmode1 || Settings.Default.UseBypassmode2)
            {
                comboboxPortItemsSource.Add(Protocol.tcp443);
            }
            else
            {
                comboboxPortItemsSource.Add(Protocol.auto);
                comboboxPortItemsSource.Add(Protocol.ikev2);
                comboboxPortItemsSource.Add(Protocol.udp1194);
                comboboxPortItemsSource.Add(Protocol.udp53);
                comboboxPortItemsSource.Add(Protocol.tcp443);
            }

            return comboboxPortItemsSource;
        }

        public string GetSelectedItem()
        {
            if (Settings.Default.UseBypassmode1 || Settings.Default.UseBypassmode2)
            {
                return Protocol.tcp443;
            }
            else if (!string.IsNullOrEmpty(Settings.Default.lastPortselected))
            {
                return Settings.Default.lastPortselected;
            }
            else
            {
                return Protocol.auto;
            }
        }


        public DataConnect GetPortAndProtocol()
        {
            // The result starts as IKEv2 with an empty port. That default is kept only when IsAuto
            // is set and the saved choice equals Protocol.ikev2.
            DataConnect dataConnect = new DataConnect(Protocol.ikev2, "");
            if (!Settings.Default.IsAuto || !IsProtocolIKEv2())
            {
                // The saved choice is split on single spaces. A value with exactly one space, such
                // as "udp 1194", gives Protocol "udp" and Port "1194". Any other number of parts
                // leaves the IKEv2 default in place.
                string[] arr = Settings.Default.lastPortselected.Split(' ');
                if (arr.Length == 2)
                {
                    dataConnect.Protocol = arr[0];
                    dataConnect.Port = arr[1];
                }
            }
            return dataConnect;
        }

        public Boolean IsProtocolIKEv2()
        {
            if (Settings.Default.lastPortselected == Protocol.ikev2)
            {
                return true;
            }
            else
            {
                return false;
            }

        }



    }
}
