/*
 * Read-status command codes; members without a value count up from CMND_RINPUT = 0, so
 * CMND_RCAMERAINFO is 20.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum readstatus_cmd
    {
        CMND_RINPUT = 0,
        CMND_RACKF,
        CMND_RPPARMS,
        CMND_RSNUMBER,
        CMND_RBOTTLE,
        CMND_RVER,
        CMND_RACCELEROMETER,
        CMND_RBAROMETER,
        CMND_RTOUCH,
        CMND_RTIME,
        CMND_RCALIB,
        CMND_RBOTTLE_MAP,
        CMND_RBOTTLE_MAP2,
        CMND_RREFR_SCALE,
        CMND_RCDATA,
        CMND_RPCNT,
        CMND_RMESSAGES,
        CMND_RDOUTPUT,
        CMND_RERRORS,
        CMND_RCAMERA,
        CMND_RCAMERAINFO,

        /// <summary>
        /// The explicit values here leave a gap after 20; a member added after
        /// CMND_RAPP_FILE_DOWNLOAD would implicitly take 26.
        /// </summary>
        CMND_GET_STATUS = 44,

        CMND_RAPP_FILE_DOWNLOAD=25,
    };
}
