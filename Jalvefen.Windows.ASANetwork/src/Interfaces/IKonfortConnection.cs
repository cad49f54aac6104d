using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.ASANetwork.Interfaces
{
    /// <summary>
    /// Описва връзката към Konfort устройството.
    /// (Describes the connection to the Konfort device.)
    /// </summary>
    internal interface IKonfortConnection
    {
        #region Properties

        /// <summary>
        /// Обърква се, когато връзката се затвори.
        /// (Triggers, when the connection is closed.)
        /// </summary>
        event KonfortConnectionClosedEventHandler ConnectionClosed;

        /// <summary>
        /// Обърква се, когато възникне грешка с връзка.
        /// (Triggers, when an error occurs with the connection.)
        /// </summary>
        event KonfortConnectionErrorEventHandler ConnectionError;

        /// <summary>
        /// State values come from KonfortConnectionState, starting at UNKNOWN before any connection
        /// attempt.
        /// </summary>
        KonfortConnectionState State { get; }

        #endregion



        #region Methods

        /// <summary>
        /// Открива връзка с устройството Konfort.
        /// (Opens the connection with the Konfort device.)
        /// </summary>
        /// <returns>True - отворен; (True - Opened;) и False - грешка (and False - Error.)</returns>
        bool Open();

        /// <summary>
        /// Затваря връзката с устройството Konfort.
        /// (Closes the connection with the Konfort device.)
        /// </summary>
        void Close();


        /// <summary>
        /// Изпраща команда до устройството Konfort.
        /// (Sent command to the Konfort device)
        /// </summary>
        /// <param name="command">Подаваме команда</param>
        /// <returns>Konfort отговор след подаване на команда</returns>
        KonfortReply Send(KonfortCommand command);

        #endregion
    }
}
