using System.Collections.Generic;
using Jalvefen.Windows.ASANetwork.Delegates;

namespace Jalvefen.Windows.ASANetwork.Interfaces
{
    /// <summary>
    /// Намира устройствата Konfort, свързани с локалната мрежа.
    /// (Finds the Konfort devices, connected to the local network.)
    /// </summary>
    public interface IKonfortScanner
    {
        #region Properties

        /// <summary>
        /// Обърква се, когато са намерени нови устройства Konfort.
        /// (Triggers, when new Konfort devices are found.)
        /// </summary>
        event KonfortDeviceFoundEventHandler KonfortFound;
        /// <summary>
        /// Passes only the serial number of the device that could not be reached, so handlers
        /// cannot see the failure cause and must look up the device through GetCachedDevice or
        /// IsKonfortListed if they need it.
        /// </summary>
        event KonfortConnectingErrorEventHandler KonfortConnectingError;

        /// <summary>
        /// Намира списък с кеширани устройства Konfort.
        /// (Gets a list of the cached Konfort devices.)
        /// </summary>
        IEnumerable<KonfortDevice> KonfortCachedDevices { get; }

        #endregion



        #region Methods

        /// <summary>
        /// Започва сканиране за потенциални устройства Konfort.
        /// (Starts the scan for potential Konfort devices.)
        /// </summary>
        void Start();

        /// <summary>
        /// Спира сканирането за устройства Konfort.
        /// (Stops the scan for Konfort devices.)
        /// </summary>
        void Stop();

        /// <summary>
        /// Проверява дали съществува кеширано устройство Konfort със следния сериен номер.
        /// (Checks, if a cached Konfort device with the following serial number exists.)
        /// </summary>
        /// <param name="serialNumber">Устройство със сериен номер (Device with a Serial Number)</param>
        bool IsKonfortListed(string serialNumber);

        /// <summary>
        /// Намира кеширано устройство Konfort с посочения сериен номер.
        /// (Gets a cached Konfort device with the specified serial number.)
        /// </summary>
        /// <param name="serialNumber">Сериен номер на Konfort устройство (The Serial Number of a Konfort device.)</param>
        KonfortDevice GetCachedDevice(string serialNumber);

        #endregion
    }
}
