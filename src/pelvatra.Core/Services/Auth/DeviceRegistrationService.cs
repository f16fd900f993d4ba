/*
 * Makes sure each server address has stored device credentials. Init subscribes a thread-pool
 * handler to DeviceCredentialsRequiredMessage and then publishes one for the main server. For each
 * message, the handler checks the data store and, if nothing is stored, starts a registration that
 * sends a new GUID through the network service and saves the returned secret. GetDeviceCredentials
 * reads the store and, when nothing is found, publishes the same message before throwing.
 * registerTasks, guarded by authTaskMutex, keeps a single running registration per server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Network.JsonTypes;

namespace pelvatra.Core.Services.Auth
{
    public class DeviceRegistrationService : IDeviceRegistrationService
    {
        public DeviceRegistrationService(IMvxMessenger messenger, IDataStore dataStore)
        {
            Mvx.Trace("Constructing DeviceRegistrationService...");
            this.messenger = messenger;
            this.dataStore = dataStore;
        }

        public void Init()
        {
            Mvx.Trace("Initializing DeviceRegistrationService...");
            // The subscription comes before the publish so the initial message is handled. The
            // token is kept in a field because the MvvmCross messenger drops subscriptions whose
            // token is no longer referenced.
            credentialsToken = messenger.SubscribeOnThreadPoolThread<DeviceCredentialsRequiredMessage>(LoadDeviceCredentials);
            Mvx.Trace("Subscribed to DeviceCredentialsRequiredMessage, token is {0}", credentialsToken);
            string mainServerAddress = Mvx.Resolve<INetworkService>().GetMainServerAddress();
            DeviceCredentialsRequiredMessage credentialsRequiredMessage = new DeviceCredentialsRequiredMessage(this, mainServerAddress);
            messenger.Publish(credentialsRequiredMessage);
        }

        private DeviceCredentials GetDBDeviceCredentials(string server)
        {
            // Returns the first stored row whose server matches exactly, or null.
            return dataStore.Find<DeviceCredentials>((d) => d.Server.Equals(server)).FirstOrDefault();
        }

        public DeviceCredentials GetDeviceCredentials(string server)
        {
            DeviceCredentials credentials = GetDBDeviceCredentials(server);
            
            if (credentials == null) {
                // Publishing before throwing starts a registration in the background, so a later
                // call can succeed once it is stored; this call still throws.
                messenger.Publish(new DeviceCredentialsRequiredMessage(this, server));
                Mvx.Error("There is no credentials for {0}", server);
                throw new Exception(string.Format("Credentials for {0} not found", server));
            }

            return credentials;
        }

        void LoadDeviceCredentials(DeviceCredentialsRequiredMessage message)
        {
            string serverAddress = message.ServerAddress;
            // The store check and task start happen under one lock, so two messages for the same
            // server cannot both start a registration. RegisterDeviceAsync runs up to its first
            // await while the lock is held.
            lock (authTaskMutex)
            {
                if (GetDBDeviceCredentials(serverAddress) != null)
                    return;
                // A completed task, whether it succeeded or failed, is replaced, so a failed
                // registration is retried on the next message.
                if (!registerTasks.ContainsKey(serverAddress) || registerTasks[serverAddress].IsCompleted)
                    registerTasks[serverAddress] = RegisterDeviceAsync(serverAddress);
            }
        }

        private async Task RegisterDeviceAsync(string serverAddress)
        {
            // Each attempt uses a fresh GUID. On failure nothing is stored and that GUID is
            // discarded.
            string guid = Guid.NewGuid().ToString();
            var response = await Mvx.Resolve<INetworkService>().RegisterDeviceAsync(guid);
            if (response.IsFailed)
            {
                Mvx.Warning("Device registration failed");
            } 
            else
            {
                ClientDevice device = response.Content;
                Mvx.Trace("Device registered");
                DeviceCredentials credentials = new DeviceCredentials {
                    Guid = guid,
                    Secret = device.secret,
                    Server = serverAddress
                };
                dataStore.Insert(credentials);
            }
        }

        private MvxSubscriptionToken credentialsToken;

        private readonly IMvxMessenger messenger;
        private readonly IDataStore dataStore;

        private Dictionary<string, Task> registerTasks = new Dictionary<string, Task>();

        private object authTaskMutex = new object();
    }
}
