using Jalvefen.Windows.ASANetwork.Models;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Models;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Разделя, когато клиент са завършили поръчка за ремонт.
    /// (Describes the event handler we use, when clients have finished their repair order.)
    /// </summary>
    /// <param name="orderKey">Key за заявката (The order key.)</param>
    /// <param name="orderReportFileContent">Докладен файл след завършване на поръчката (The order report file, after order has been finished.)</param>
    internal delegate void OrderCompletedEventHandler(OrderKey orderKey, KonfortOrderReportFile orderReportFileContent);

    /// <summary>
    /// Разделя, когато поръчка е била изтрита от потребителя.
    /// (Describes the event handler we use, when an order has been removed by the user.)
    /// </summary>
    /// <param name="orderKey">Заявката се премахва (The order to be removed.)</param>
    /// <param name="workingKonfortSerialNumber">Серийния номер на устройството, което го е последвало (The Serial Number of the device that followed it.)</param>
    public delegate void OrderDeletedEventHandler(OrderKey orderKey, string workingKonfortSerialNumber);
}
