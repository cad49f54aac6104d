/*
 * Type of the IOrdersClient.ResumeOrder event; when several handlers are subscribed, invoking it
 * returns only the last handler's bool.
 */
using Jalvefen.Windows.ASANetwork.Models;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate bool ResumeOrderEventHandler(OrderKey orderKey, string konfortSerialNumber);
}
