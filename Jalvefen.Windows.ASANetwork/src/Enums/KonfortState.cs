namespace Jalvefen.Windows.ASANetwork.Enums
{
    /// <summary>
    /// Описва състоянията на устройствата.
    /// (Describes the state of devices.)
    /// </summary>
    public enum KonfortState
    {
        /// <summary>
        /// Konfort е неопределен.
        /// (Konfort is undefined.)
        /// </summary>
        NONE,
        /// <summary>
        /// Values follow declaration order from NONE as zero, so inserting a member shifts every
        /// later number.
        /// </summary>
        CONNECTED,
        DISCONNECTED,
        IDLE,
        TAKING_ORDER,
        PROCESSING_ORDER,
        ORDER_DELETED,
        ORDER_COMPLETED,
        /// <summary>
        /// ERROR is set explicitly to minus one, apart from the sequential values.
        /// </summary>
        ERROR = -1,
    }
}
