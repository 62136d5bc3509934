// Stand-in for the DotRas library (the Windows RAS phone book and devices), which no package
// registry reachable here serves. The phone book keeps its entries in memory; no RAS device is
// reported, and dialing itself is left to rasdial.exe as IKEv2Process does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DotRas
{
    public enum RasPhoneBookType
    {
        AllUsers
    }

    public enum RasVpnStrategy
    {
        IkeV2Only
    }

    public enum RasPreSharedKey
    {
        Client
    }

    public class RasNetworkProtocols
    {
        public bool IPv6 { get; set; } = true;
    }

    public class RasDevice
    {
        public string Name { get; set; }

        /// <summary>
        /// The RAS devices of this machine: none outside Windows.
        /// </summary>
        public static ReadOnlyCollection<RasDevice> GetDevices()
        {
            // Always empty in this stub, whereas DotRas lists the RAS devices installed in
            // Windows.
            return new List<RasDevice>().AsReadOnly();
        }
    }

    public class RasEntry
    {
        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public RasVpnStrategy VpnStrategy { get; set; }

        public RasDevice Device { get; set; }

        public RasNetworkProtocols NetworkProtocols { get; set; } = new RasNetworkProtocols();

        internal RasPhoneBook Owner { get; set; }

        internal Dictionary<RasPreSharedKey, string> PreSharedKeys { get; } = new Dictionary<RasPreSharedKey, string>();

        public static RasEntry CreateVpnEntry(string name, string serverAddress, RasVpnStrategy strategy, RasDevice device)
        {
            return new RasEntry { Name = name, PhoneNumber = serverAddress, VpnStrategy = strategy, Device = device };
        }

        /// <summary>
        /// Keeps the entry's changes; it must belong to a phone book.
        /// </summary>
        public bool Update()
        {
            if (Owner == null)
            {
                throw new InvalidOperationException("The entry is not in a phone book.");
            }
            // Nothing is written here, whereas DotRas saves the entry's changes to the phone book
            // file.
            return true;
        }

        public bool Remove()
        {
            return Owner != null && Owner.Entries.Remove(this);
        }

        public bool UpdateCredentials(RasPreSharedKey key, string value)
        {
            Update();
            PreSharedKeys[key] = value;
            return true;
        }
    }

    public class RasEntryCollection : Collection<RasEntry>
    {
        private readonly RasPhoneBook owner;

        internal RasEntryCollection(RasPhoneBook owner)
        {
            this.owner = owner;
        }

        public RasEntry this[string name]
        {
            get
            {
                RasEntry entry = this.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    throw new KeyNotFoundException("No entry named " + name + ".");
                }
                return entry;
            }
        }

        public bool Contains(string name)
        {
            return this.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        protected override void InsertItem(int index, RasEntry item)
        {
            if (Contains(item.Name))
            {
                throw new ArgumentException("An entry named " + item.Name + " is already in the phone book.");
            }
            item.Owner = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }
    }

    public class RasPhoneBook
    {
        public RasPhoneBook()
        {
            Entries = new RasEntryCollection(this);
        }

        public string Path { get; private set; }

        public RasEntryCollection Entries { get; }

        /// <summary>
        /// Only records the path in this stub; DotRas loads the file's entries, while here Entries
        /// holds only what was added in memory.
        /// </summary>
        public void Open(string phoneBookPath)
        {
            Path = phoneBookPath;
        }

        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "Network", "Connections", "Pbk", "rasphone.pbk");
        }
    }
}
