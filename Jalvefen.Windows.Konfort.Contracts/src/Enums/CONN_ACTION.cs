/*
 * Connection actions, numbered 0, 1 and 2 in declaration order.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum CONN_ACTION
    {
        CONNECT = 0,
        DISCONNECT,
        MODIFY_CONNECTION,
    };
}
