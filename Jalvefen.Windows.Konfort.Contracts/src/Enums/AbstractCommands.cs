/*
 * Numbers request commands 1 to 8 and pairs each with a reply code equal to the request plus the
 * reply offset, so subtracting the offset from a reply gives back its request.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum AbstractCommands
    {
        NONE = 0,

        CONNECTION = 1,
        GETVERSION = 2,
        GETSERIALNUMBER = 3,
        GETSTATUS = 4,
        RAPPFILEDOWNLOAD = 5,
        UPDATEFILE = 6,
        CLEARASAREPORTDATA = 7,
        WALARM = 8,

        /// <summary>
        /// Example: REPLYCONNECTION is 1 + 100 = 101; changing CommandsConst.REPLYOFFSET shifts
        /// every reply value at once.
        /// </summary>
        REPLYCONNECTION = 1 + CommandsConst.REPLYOFFSET,
        REPLYGETVERSION = 2 + CommandsConst.REPLYOFFSET,
        REPLYGETSERIALNUMBER = 3 + CommandsConst.REPLYOFFSET,
        REPLYGETSTATUS = 4 + CommandsConst.REPLYOFFSET,
        REPLYRAPPFILEDOWNLOAD = 5 + CommandsConst.REPLYOFFSET,
        REPLYUPDATEFILE = 6 + CommandsConst.REPLYOFFSET,
        REPLYCLEARASAREPORTDATA = 7 + CommandsConst.REPLYOFFSET,
        REPLYWALARM = 8 + CommandsConst.REPLYOFFSET,
    }
}
