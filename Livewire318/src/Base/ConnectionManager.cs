/*
 * Wraps a ComsLibrary Bluetooth connection and keeps a list of Client objects in step with the
 * addresses that the connection discovers. SetupBluetooth must run first, because it creates the
 * connection and hooks the discovery and connect-finished events that the other members rely on.
 * Each discovery event merges the found addresses into Clients by address: new ones are added,
 * changed names are updated in place and vanished ones are removed, and then SearchDiscovery is
 * raised. Connect stops any search, records the client and starts connecting. When the connection
 * finishes, the Connected flag is updated from the library.
 */
using System;
using System.Collections.Generic;

namespace Livewire318.Base
{
    public class ConnectionManager
    {
        #region Private/Public Members
        private ComsLibrary.ConnectionBluetooth Con;
        public List<Livewire318.CustomTypes.Client> Clients = new List<CustomTypes.Client>();
        private bool _Connected;
        public bool Connected
        {
            get { return _Connected; }
            set { _Connected = value; }
        }

        private CustomTypes.Client SelectedClient;

        public CustomTypes.Client ConnectedClient
        {
            get { return SelectedClient; }
        }

        #endregion

        #region InterfaceEvents

        /// <summary>
        /// Subscriptions attach directly to the current Con, so they need SetupBluetooth to have
        /// run. They are not carried over to a new Con created by a later SetupBluetooth call.
        /// </summary>
        public event ComsLibrary.Connection.ComsEventHandler ConnectionComplete
        {
            add { Con.ConnectFinished += value; }
            remove { Con.ConnectFinished -= value; }
        }

        /// <summary>
        /// SetupBluetooth raises this with null arguments, so subscribers must attach before
        /// calling it.
        /// </summary>
        public event ComsEventHandler BluetoothInitialised;
        protected void OnBluetoothInitialised(EventArgs e)
        {
            if (BluetoothInitialised != null)
            {
                BluetoothInitialised(this, e);
            }
        }

        public event ComsEventHandler SearchDiscovery;
        protected void OnSearchDiscovery(EventArgs e)
        {
            if (SearchDiscovery != null)
            {
                SearchDiscovery(this, e);
            }
        }

        public event ComsLibrary.Connection.ComsEventHandler SearchComplete
        {
            add { Con.SearchComplete += value; }
            remove { Con.SearchComplete -= value; }
        }

        public event ComsLibrary.Connection.ComsEventHandler RawMessageReceiver
        {
            // Before SetupBluetooth, subscribing here does nothing at all.
            add { if (Con != null) Con.MessageReceived += value; }
            remove { if (Con != null) Con.MessageReceived -= value; }
        }

        /// <summary>
        /// This returns null whenever ReadMessages reports false.
        /// </summary>
        public string[] AllMessagesReceived
        {
            get
            {
                string[] Messages;

                if (Con.ReadMessages(out Messages))
                    return Messages;
                return null;
            }
        }

        public void ClearAllMessages()
        {
            if (Con != null)
            {
                Con.ClearBuffers();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only PlatformNotSupportedException is turned into false; any other exception from
        /// creating the connection reaches the caller.
        /// </summary>
        public bool SetupBluetooth()
        {
            try
            {
                Con = new ComsLibrary.ConnectionBluetooth();
                Con.SearchDiscovery += new ComsLibrary.Connection.ComsEventHandler(con_SearchDiscovery);
                Con.ConnectFinished += new ComsLibrary.Connection.ComsEventHandler(con_ConnectFinished);
                OnBluetoothInitialised(null);
            }
            catch (PlatformNotSupportedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An IOException from starting the search is caught here, so the caller gets no indication
        /// that the search did not start.
        /// </summary>
        public void SearchStart()
        {
            try
            {
                Con.BeginSearchForAddresses();
            }
            catch (System.IO.IOException)
            {
            }
        }

        private void con_SearchDiscovery(object sender, EventArgs e)
        {
            // Enumerating a copy means a change to Con.Addresses during the loop cannot break the
            // enumeration.
            foreach (KeyValuePair<string, string> item in new Dictionary<string, string>(Con.Addresses))
            {
                CustomTypes.Client client = new CustomTypes.Client();
                client.Name = item.Value;
                client.Address = item.Key;

                //Compare the list of Clients to make sure there is not existing address conflict
                bool addressFound = false;

                // The loop stops early only after renaming a client. For example, an address
                // already listed under the same name keeps the scan going but still marks the
                // address as found, so no duplicate is added.
                foreach (CustomTypes.Client testclient in Clients)
                {
                    if (client.Address == testclient.Address)
                    {
                        //The client address has been found within the old list
                        if (client.Name != testclient.Name)
                        {
                            //The client name has changed
                            testclient.Name = client.Name;
                            addressFound = true;
                            break;
                        }
                        else
                        {
                            addressFound = true;
                        }
                    }
                }
                //Compare with the existing list using address as the key - check for any changes
                if (!addressFound)
                {
                    //Add the new client to the existing client list
                    Clients.Add(client);
                }
            }

            //now make sure all the clients in the original list still exist...
            for (int i = Clients.Count; i > 0; i--)
            {
                // Walking backwards means RemoveAt does not shift entries that are still to be
                // checked. With 3 clients, removing index 1 still leaves index 0 to be visited.
                // This check reads the live Con.Addresses, not the copy used above.
                if (!Con.Addresses.ContainsKey(Clients[i - 1].Address))
                {
                    //Remove the Item from the list
                    Clients.RemoveAt(i - 1);
                }
            }

            // The event is raised only after the list has been fully merged and pruned.
            OnSearchDiscovery(null);
        }

        public void SearchStop()
        {
            Con.EndSearchForAddresses();
        }

        /// <summary>
        /// The client is stored before connecting, so ConnectedClient returns it even while the
        /// connection is pending or if it fails.
        /// </summary>
        public void Connect(CustomTypes.Client SelectedClient)

        {
            this.SelectedClient = SelectedClient;
            //Stop searching before trying to connect
            if (Con.SearchingForAddresses)
            {
                SearchStop();
            }

            //Start connection to the selected client
            Con.BeginConnect(SelectedClient.Address);
        }

        /// <summary>
        /// Connected reflects the library's state when the connect attempt ends, whether or not it
        /// succeeded.
        /// </summary>
        private void con_ConnectFinished(object sender, EventArgs e)
        {
            Connected = Con.IsConnected;
        }

        /// <summary>
        /// This returns false when SetupBluetooth has not created a connection; otherwise it
        /// returns the library's own result.
        /// </summary>
        public bool Send(string Message)
        {
            if (Con != null)
            {
                return Con.Send(Message);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Connected is cleared even when no connection object exists.
        /// </summary>
        public void Disconnect()
        {
            if (Con != null)
            {
                Con.Close();
            }
            Connected = false;
        }

        /// <summary>
        /// This delegate is the type of BluetoothInitialised and SearchDiscovery; the other events
        /// use the library's own ComsEventHandler.
        /// </summary>
        public delegate void ComsEventHandler(object sender, EventArgs e);

        #endregion Public Methods

    }
}
