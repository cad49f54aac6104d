namespace Jalvefen.Windows.ASANetwork.Enums
{
    /// <summary>
    /// Описва състоянията за Konfort на вниманието.
    /// (Describes the states for the Konfort Attention.)
    /// </summary>
    public enum KonfortConnectionState
    {
        /// <summary>
        /// Конфорт начало
        /// (Konfort box starting.)
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// Конфорт кутията е инициализирана
        /// (Konfort box is initialized)
        /// </summary>
        INITIALIZED,

        /// <summary>
        /// Кутията Konfort се опитва да установи връзка.
        /// (Konfort box is trying to establish a connection.)
        /// </summary>
        CONNECTING,

        /// <summary>
        /// Кутията Konfort е открита.
        /// (Konfort box is connected.)
        /// </summary>
        CONNECTED,

        /// <summary>
        /// Konfort кутията не е свързана
        /// </summary>
        NOT_CONNECTED,

        /// <summary>
        /// Кутията Konfort е прекратила връзката.
        /// (Konfort box is disconnected.)
        /// </summary>
        DISCONNECTED,
        /// <summary>
        /// FAULTED has no summary; it is the last value, so numbering of earlier members stays
        /// unchanged if it is removed or moved.
        /// </summary>
        FAULTED
    }
}
