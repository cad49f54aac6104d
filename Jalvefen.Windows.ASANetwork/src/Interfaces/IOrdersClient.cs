using System.Collections.Generic;
using System.Globalization;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Models;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Models;

namespace Jalvefen.Windows.ASANetwork.Interfaces
{
    /// <summary>
    /// Поръчва клиента.
    /// (Orders client.)
    /// </summary>
    internal interface IOrdersClient
    {
        #region Properties

        /// <summary>
        /// Обърква се, когато трябва да опресним поръчките за ремонт.
        /// (Triggers, when we have to refresh the repair orders.)
        /// </summary>
        event RefreshKonfortOrdersEventHandler RefreshOrders;

        /// <summary>
        /// Обърква се, когато трябва да възобновим работата с дадена поръчка.
        /// (Triggers, when we have to resume work on a given order.)
        /// </summary>
        event ResumeOrderEventHandler ResumeOrder;

        /// <summary>
        /// Обърква се, когато поръчка е била изтрита от потребителя.
        /// (Triggers, when an order has been removed by the user.)
        /// </summary>
        event OrderDeletedEventHandler OrderDeleted;


        /// <summary>
        /// Получава/задава езика за клиентски интерфейс.
        /// (Gets/sets the language for the client interface.)
        /// </summary>
        CultureInfo Language { get; set; }

        /// <summary>
        /// Възстановява идентификатор на клиент.
        /// (Reconstitutes the client identifier.)
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Проверява дали клиентът има активни поръчки.
        /// (Checks if the client has active orders.)
        /// </summary>
        bool HasActiveOrders { get; }

        /// <summary>
        /// Възстановява серийния номер на работното Konfort устройство със заявка.
        /// (Gets the working Konfort device serial number for the given order.)
        /// </summary>
        /// <param name="orderKey">Търсен ключ (The searched key)</param>
        /// <returns>Работен серийен номер на Konfort, за доставения ключ. NULL, в противен случай.
        /// (The Konfort working serial number for the supplied key. NULL, otherwise.)</returns>
        string GetWorkingDeviceSerialNumber(OrderKey orderKey);

        #endregion



        #region Methods

        /// <summary>
        /// Установява връзка за обслужване на поръчки.
        /// (Opens the connection for order serving.)
        /// </summary>
        void Connect();

        /// <summary>
        /// Прекратява връзката за обслужване на поръчки.
        /// (Closes the connection for order serving.)
        /// </summary>
        void Disconnect(bool abortActiveOrders = false);

        /// <summary>
        /// Връща ключа на заявката за активната работна поръчка.
        /// (Returns the order key for the active working order.)
        /// </summary>
        /// <param name="workingKonfortSerialNumber">Устройството Working Konfort, което иска заявката (The working Konfort device that requests the order.)</param>
        OrderKey GetOrderKey(string workingKonfortSerialNumber);

        /// <summary>
        /// Връща поръчка за ремонт, свързана с посочения ключ.
        /// (Returns the repair order, associated with the specified key.)
        /// </summary>
        /// <param name="orderKey">Вашият ключ за заявка (Your order key.)</param>
        /// <returns>Поръчката за ремонт или NULL, ако не е намерена (The repair order or NULL, if not found.)</returns>
        RepairOrder GetOrder(OrderKey orderKey);

        /// <summary>
        /// Връща всички налични поръчки за ремонт.
        /// (Gets all available repair orders.)
        /// </summary>
        /// <param name="requestingKonfortSerialNumber">Искащия сериен номер Konfort (The requesting Konfort serial number)</param>
        /// <returns>Списъкът с поръчки за ремонт (List with repair orders)</returns>
        IEnumerable<RepairOrder> GetOrders(string requestingKonfortSerialNumber);

        /// <summary>
        /// Поема поръчка.
        /// (Take on order.)
        /// </summary>
        /// <param name="orderKey">Ключ (Key)</param>
        /// <param name="konfortSerialNumber">Сериен номер Konfort (Serial number Konfort)</param>
        TakeOrderResult TakeOrder(OrderKey orderKey, string konfortSerialNumber);

        /// <summary>
        /// Завършва поръчка.
        /// (Finalizes an order.)
        /// </summary>
        /// <param name="orderKey">Ключ (Key)</param>
        /// <param name="workingDevice">Работно устройство (Working device)</param>
        /// <param name="orderReport">Поръчай отчет (Ordering report)</param>
        void FinishOrder(OrderKey orderKey, KonfortDevice workingDevice, KonfortOrderReportFile orderReport);

        /// <summary>
        /// Уволнява поръчка.
        /// (Discharges an order.)
        /// </summary>
        /// <param name="orderKey">Ключ (Key)</param>
        void DischargeOrder(OrderKey orderKey);

        /// <summary>
        /// Абортира поръчка.
        /// (Aborts an order.)
        /// </summary>
        /// <param name="orderKey">Ключ (Key)</param>
        void AbortOrder(OrderKey orderKey);

        /// <summary>
        /// Проверява дали устройство Konfort има свързана работна поръчка.
        /// (Checks if a Konfort device has an associated working order.)
        /// </summary>
        /// <param name="konfortSerialNumber">Сериен номер Konfort (Serial number Konfort)</param>
        /// <returns>True - вярно; (True - true;) F - неверен (F - false.)</returns>
        bool HasWorkingOrder(string konfortSerialNumber);

        #endregion
    }
}
