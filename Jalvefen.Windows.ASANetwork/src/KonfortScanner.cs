/*
 * Finds devices by browsing mDNS for one fixed service type. An announcement is accepted only if
 * it carries the required TXT entry and at least one address. Its addresses are then tried in
 * order with a new KonfortConnection on a fixed port until one Open succeeds. The connected device
 * is wrapped in a KonfortDevice, initialized, cached by serial number and reported through
 * KonfortFound. If no address connects, KonfortConnectingError is raised with the instance name
 * instead. Instance names are mapped to serial numbers, so repeated announcements are skipped. A
 * device leaves the cache when it raises Disposed.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tmds.MDns;
using Jalvefen.Windows.Konfort.ChannelSocket;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Serializer;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Interfaces;

namespace Jalvefen.Windows.ASANetwork
{
    public class KonfortScanner : IKonfortScanner
    {
        #region Fields

        /// <summary>
        /// Keyed by device serial number. Besides its own thread safety, every compound
        /// check-then-act on it also takes lock(konfortDevices).
        /// </summary>
        private readonly ConcurrentDictionary<string, KonfortDevice> konfortDevices = new ConcurrentDictionary<string, KonfortDevice>();
        /// <summary>
        /// The serial number of the device found under each mDNS instance name.
        /// </summary>
        private readonly Dictionary<string, string> serviceSerialNumbers = new Dictionary<string, string>();
        private Tmds.MDns.ServiceBrowser serviceBrowser;
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly string konfortServiceName = "_sc609._tcp";
        /// <summary>
        /// Serializes the whole ServiceAdded handler, so connection attempts for different
        /// announcements run one after another.
        /// </summary>
        private readonly object lock_obj = new object();

        #endregion Fields

        #region Constructors

        public KonfortScanner()
        {
            logger.Info("Initializing Konfort device scanner...");
            logger.Debug("Creating mDNS service browser...");

            // Only ServiceAdded is subscribed, so cached devices are removed only through their
            // Disposed event.
            serviceBrowser = new Tmds.MDns.ServiceBrowser();
            serviceBrowser.ServiceAdded += ServiceBrowser_ServiceAdded;
        }

        #endregion Constructors

        #region Properties

        public event KonfortDeviceFoundEventHandler KonfortFound;

        public event KonfortConnectingErrorEventHandler KonfortConnectingError;

        /// <summary>
        /// Exposes the dictionary's live value collection rather than a copy taken under the lock.
        /// </summary>
        public IEnumerable<KonfortDevice> KonfortCachedDevices => konfortDevices.Values;

        #endregion Events

        #region Methods

        public bool IsKonfortListed(string serialNumber)
        {
            lock (konfortDevices)
            {
                var exist = konfortDevices.ContainsKey(serialNumber);
                
                logger?.Debug($"Checking if konfort '{serialNumber}' is listed in devices cache.");
                return exist;
            }
        }

        public KonfortDevice GetCachedDevice(string serialNumber)
        {
            logger?.Debug($"Retrieving konfort device '{serialNumber}'...");

            lock (konfortDevices)
            {
                // An unknown serial number gives null instead of an exception.
                if (konfortDevices.ContainsKey(serialNumber)) return konfortDevices[serialNumber];
                return null;
            }
        }

        public void Start()
        {
            logger?.Info("Start scanning available devices on the network...");
            serviceBrowser.StartBrowse(konfortServiceName, true);
        }

        public void Stop()
        {
            logger?.Info("Stop scanning available devices on the network...");
            serviceBrowser.StopBrowse();
        }

        private void ServiceBrowser_ServiceAdded(object sender, ServiceAnnouncementEventArgs e)
        {
            lock (lock_obj)
            {
                logger?.Debug($"Found service '{e.Announcement.Domain}'");
                logger?.Trace($"Found service '{string.Join(" ;;; ", e.Announcement.Txt)}'");
                // TrimEnd('=') lets an entry written as a key with an empty value still match. The
                // comparison is ordinal and so case-sensitive.
                if (!e.Announcement.Txt.Any(t => t.TrimEnd('=').Equals("147-KonfortAPP", StringComparison.Ordinal)))
                {
                    logger?.Debug("Service seems not a Konfort service because it miss txt field '147-KonfortAPP'");
                    return;
                }

                // An announcement without addresses is skipped without raising
                // KonfortConnectingError.
                if (e.Announcement.Addresses.Count() == 0)
                {
                    logger?.Warn($"Konfort '{e.Announcement.Hostname}' service misses addresses to connect to.");
                    return;
                }

                // The device is stored under its SerialNumber, which the instance name may differ
                // from: a repeated announcement is skipped by either.
                string serviceKey = e.Announcement.Instance;
                lock (konfortDevices)
                {
                    if (konfortDevices.ContainsKey(serviceKey) ||
                        (serviceSerialNumbers.TryGetValue(serviceKey, out var serialNumber) && konfortDevices.ContainsKey(serialNumber)))
                    {
                        logger?.Debug($"Konfort with serial number '{serviceKey}' is already listed.");
                        return;
                    }

                    bool isConnected = false;
                    KonfortConnection newKonfortConnection = null;

                    logger?.Debug("Found new konfort channel to connect to!");
                    // Each address gets its own serializer and socket client. Because each Open
                    // can wait up to 3 seconds, n unreachable addresses delay this handler by
                    // about 3n seconds.
                    foreach (var address in e.Announcement.Addresses)
                    {
                        logger?.Debug($"Trying to connect to server address '{address}'...");

                        // The same port is used for every address, whatever the announcement
                        // contains.
                        int port = 50697;
                        IKonfortSerializer konfortSerializer = new KonfortSerializer();
                        KonfortChannelClientSocket konfortChannelClient = new KonfortChannelClientSocket(port, address, konfortSerializer);

                        logger?.Debug("Initializing new Konfort Connection with the new channel created...");
                        newKonfortConnection = new KonfortConnection(konfortChannelClient);

                        logger?.Debug("Opening konfort device connection...");
                        // The loop stops at the first address whose Open returns true; isConnected
                        // keeps that result.
                        if (isConnected = newKonfortConnection.Open()) break;
                    }

                    if (!isConnected)
                    {
                        // The event receives the mDNS instance name, because no serial number is
                        // known yet.
                        KonfortConnectingError?.Invoke(serviceKey);
                        return;
                    }

                    KonfortDevice newKonfort = new KonfortDevice(newKonfortConnection, 10000);

                    logger?.Debug("Initializing konfort device...");
                    // Initialize runs before SerialNumber is read below.
                    newKonfort.Initialize();

                    logger?.Debug("Attacching konfort connection disconnected event...");
                    newKonfort.Disposed += Konfort_Disposed;

                    // The mapping is recorded even when TryAdd fails, so later announcements of
                    // this instance are skipped by the check above.
                    serviceSerialNumbers[serviceKey] = newKonfort.SerialNumber;
                    // A device already cached under this serial number stays; the new connection
                    // is closed without disposing, which would take the cached one out.
                    if (!konfortDevices.TryAdd(newKonfort.SerialNumber, newKonfort))
                    {
                        logger?.Debug($"Konfort with serial number '{newKonfort.SerialNumber}' is already listed.");
                        newKonfortConnection.Close();
                        return;
                    }

                    logger?.Debug("Firing new konfort found event.");
                    // Raised while both locks are held, so subscribers run inside them and delay
                    // further announcements and cache lookups.
                    KonfortFound?.Invoke(newKonfort);
                }
            }            
        }

        private void Konfort_Disposed(KonfortDevice disposedDevice)
        {
            lock (konfortDevices)
            {
                logger?.Debug($"Dispose konfort '{disposedDevice.SerialNumber}'");

                // A device whose serial number is not in the cache throws KeyNotFoundException
                // from inside its own Disposed event.
                if (!konfortDevices.TryRemove(disposedDevice.SerialNumber, out KonfortDevice disposingDevice))
                {
                    throw new KeyNotFoundException($"Cannot remove disposed device '{disposedDevice.SerialNumber}' from the scanner's cache. Serial number key not found.");
                }
            }
        }

        #endregion Methods
    }
}
