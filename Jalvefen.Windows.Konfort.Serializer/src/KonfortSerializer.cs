/*
 * Routes each command or raw frame to the serializer for its type by trying every serializer in a
 * fixed order until one returns a non-null result. KonfortSerializer builds outgoing frames with
 * the KC* serializers and parses incoming frames with the Reply* ones. KonfortSerializerServer
 * does the opposite: it parses incoming frames with the KC* serializers and builds outgoing frames
 * with the Reply* ones. The KC* serializers return null through GenericSerializer when the
 * abstract command, context byte or command ID differs. The first match wins, and null from a
 * whole chain means no serializer accepted the input.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Serializer.Command;

namespace Jalvefen.Windows.Konfort.Serializer
{
    /// <summary>
    /// Classe contenente i riferimenti ai singoli serializzatori dei comandi client.
    /// </summary>
    public class KonfortSerializer : IKonfortSerializer
    {
        /// <summary>
        /// The KC* serializers keep only the three identifiers set in their constructors and no
        /// per-call state. One instance of each therefore serves every call.
        /// </summary>
        private KCConnectionSerializer m_ConnectionSerializer = new KCConnectionSerializer();
        private KCClearAsaReportDataSerializer m_ClearAsaReportDataSerializer = new KCClearAsaReportDataSerializer();
        private KCGetSerialNumberSerializer m_GetSerialNumberSerializer = new KCGetSerialNumberSerializer();
        private KCGetStatusSerializer m_GetStatusSerializer = new KCGetStatusSerializer();
        private KCGetVersionSerializer m_GetVersionSerializer = new KCGetVersionSerializer();
        private KCRappFileDownloadSerializer m_RappFileDownloadSerializer = new KCRappFileDownloadSerializer();
        private KCUpdateFileSerializer m_UpdateFileSerializer = new KCUpdateFileSerializer();
        private KCWAlarmSerializer m_WAlarmSerializer = new KCWAlarmSerializer();

        /// <summary>
        /// In this class the Reply* serializers are used only by deserialize, and the KC* ones only
        /// by serialize.
        /// </summary>
        private ReplyKCClearAsaReportDataSerializer m_ReplyClearAsaReportDataSerializer = new ReplyKCClearAsaReportDataSerializer();
        private ReplyKCConnectionSerializer m_ReplyConnectionSerializer = new ReplyKCConnectionSerializer();
        private ReplyKCGetSerialNumberSerializer m_ReplyGetSerialNumberSerializer = new ReplyKCGetSerialNumberSerializer();
        private ReplyKCGetStatusSerializer m_ReplyGetStatusSerializer = new ReplyKCGetStatusSerializer();
        private ReplyKCGetVersionSerializer m_ReplyGetVersionSerializer = new ReplyKCGetVersionSerializer();
        private ReplyKCRappFileDownloadSerializer m_ReplyRappFileDownloadSerializer = new ReplyKCRappFileDownloadSerializer();
        private ReplyKCUpdateFileSerializer m_ReplyUpdateFileSerializer = new ReplyKCUpdateFileSerializer();
        private ReplyKCWAlarmSerializer m_ReplyWAlarmSerializer = new ReplyKCWAlarmSerializer();

        public KonfortSerializer()
        {
            m_ConnectionSerializer = new KCConnectionSerializer();
        }

        /// <summary>
        /// Offers the raw frame to each Reply* serializer in the order below and returns the first
        /// command produced, or null if none accepts it. idConn and rawData are passed by reference
        /// to every attempt. A value one attempt leaves in them is seen by the later attempts and
        /// by the caller.
        /// </summary>
        public KonfortCommand deserialize(List<byte> aRawCommand, ref byte idConn, ref List<byte> rawData)
        {
            KonfortCommand ret = m_ReplyClearAsaReportDataSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ReplyConnectionSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ReplyGetSerialNumberSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ReplyGetStatusSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ReplyGetVersionSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ReplyRappFileDownloadSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ReplyUpdateFileSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ReplyWAlarmSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);

            return ret;
        }

        /// <summary>
        /// Tries each KC* serializer until one returns a frame, which happens when Initialize finds
        /// the command's AbstractCommand equal to that serializer's own. A serializer that does not
        /// match returns null before any bytes are built. If no serializer claims the command, the
        /// result is null.
        /// </summary>
        public List<byte> serialize(KonfortCommand aCommand, byte idConn)
        {
            List<byte> ret = m_ConnectionSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ClearAsaReportDataSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_GetSerialNumberSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_GetStatusSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_GetVersionSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_RappFileDownloadSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_UpdateFileSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_WAlarmSerializer.SerializeCommand(aCommand, idConn);

            return ret;
        }

        /// <summary>
        /// Same chain, but rawData reaches each serializer's three-argument GetPars. Serializers
        /// that don't override it fall back to the two-argument version and ignore the data, while
        /// KCUpdateFileSerializer uses it as the block payload. A null rawData takes the
        /// two-argument path inside SerializeCommand.
        /// </summary>
        public List<byte> serialize(KonfortCommand aCommand, byte idConn, List<byte> rawData)
        {
            List<byte> ret = m_ConnectionSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ClearAsaReportDataSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_GetSerialNumberSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_GetStatusSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_GetVersionSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_RappFileDownloadSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_UpdateFileSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_WAlarmSerializer.SerializeCommand(aCommand, idConn, rawData);

            return ret;
        }
    }

    /// <summary>
    /// Classe contenente i riferimenti ai singoli serializzatori dei comandi server.
    /// </summary>
    public class KonfortSerializerServer : IKonfortSerializer
    {
        /// <summary>
        /// Same serializers as the client class, with the roles swapped: KC* serializers parse
        /// incoming frames and Reply* serializers build outgoing ones.
        /// </summary>
        private KCConnectionSerializer m_ConnectionSerializer = new KCConnectionSerializer();
        private KCClearAsaReportDataSerializer m_ClearAsaReportDataSerializer = new KCClearAsaReportDataSerializer();
        private KCGetSerialNumberSerializer m_GetSerialNumberSerializer = new KCGetSerialNumberSerializer();
        private KCGetStatusSerializer m_GetStatusSerializer = new KCGetStatusSerializer();
        private KCGetVersionSerializer m_GetVersionSerializer = new KCGetVersionSerializer();
        private KCRappFileDownloadSerializer m_RappFileDownloadSerializer = new KCRappFileDownloadSerializer();
        private KCUpdateFileSerializer m_UpdateFileSerializer = new KCUpdateFileSerializer();
        private KCWAlarmSerializer m_WAlarmSerializer = new KCWAlarmSerializer();

        private ReplyKCClearAsaReportDataSerializer m_ReplyClearAsaReportDataSerializer = new ReplyKCClearAsaReportDataSerializer();
        private ReplyKCConnectionSerializer m_ReplyConnectionSerializer = new ReplyKCConnectionSerializer();
        private ReplyKCGetSerialNumberSerializer m_ReplyGetSerialNumberSerializer = new ReplyKCGetSerialNumberSerializer();
        private ReplyKCGetStatusSerializer m_ReplyGetStatusSerializer = new ReplyKCGetStatusSerializer();
        private ReplyKCGetVersionSerializer m_ReplyGetVersionSerializer = new ReplyKCGetVersionSerializer();
        private ReplyKCRappFileDownloadSerializer m_ReplyRappFileDownloadSerializer = new ReplyKCRappFileDownloadSerializer();
        private ReplyKCUpdateFileSerializer m_ReplyUpdateFileSerializer = new ReplyKCUpdateFileSerializer();
        private ReplyKCWAlarmSerializer m_ReplyWAlarmSerializer = new ReplyKCWAlarmSerializer();

        public KonfortSerializerServer()
        {
            m_ConnectionSerializer = new KCConnectionSerializer();
        }

        /// <summary>
        /// Each KC* deserializer first runs IsDeserializable. A frame is rejected unless it has at
        /// least 7 bytes, correct STX and ETX, a matching checksum, context byte and command-ID
        /// byte. After a match, ExtractPars may still throw on a length mismatch. That exception
        /// leaves this method instead of falling through to the next serializer.
        /// </summary>
        public KonfortCommand deserialize(List<byte> aRawCommand, ref byte idConn, ref List<byte> rawData)
        {
            // The connection serializer comes first here, while the client's deserialize starts
            // with the clear-report one. The order only matters if two serializers accepted the
            // same frame.
            KonfortCommand ret = m_ConnectionSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_ClearAsaReportDataSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_GetSerialNumberSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_GetStatusSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_GetVersionSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_RappFileDownloadSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            // Of the KC* serializers, only this one writes to rawData: it appends the data block
            // of an update-file frame. Such frames need a non-null list, and the list should start
            // empty if it is to hold just this block.
            if (ret == null)
                ret = m_UpdateFileSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);
            if (ret == null)
                ret = m_WAlarmSerializer.DeSerializeCommand(aRawCommand, ref idConn, ref rawData);

            return ret;
        }

        /// <summary>
        /// Builds the outgoing frame with the first Reply* serializer whose SerializeCommand
        /// returns non-null. Null means none accepted the command.
        /// </summary>
        public List<byte> serialize(KonfortCommand aCommand, byte idConn)
        {
            List<byte> ret = m_ReplyClearAsaReportDataSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ReplyConnectionSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ReplyGetSerialNumberSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ReplyGetStatusSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ReplyGetVersionSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ReplyRappFileDownloadSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ReplyUpdateFileSerializer.SerializeCommand(aCommand, idConn);
            if (ret == null)
                ret = m_ReplyWAlarmSerializer.SerializeCommand(aCommand, idConn);

            return ret;
        }

        /// <summary>
        /// Passes rawData to every Reply* serializer in the same order. What each does with the
        /// data depends on that serializer.
        /// </summary>
        public List<byte> serialize(KonfortCommand aCommand, byte idConn, List<byte> rawData)
        {
            List<byte> ret = m_ReplyClearAsaReportDataSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ReplyConnectionSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ReplyGetSerialNumberSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ReplyGetStatusSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ReplyGetVersionSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ReplyRappFileDownloadSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ReplyUpdateFileSerializer.SerializeCommand(aCommand, idConn, rawData);
            if (ret == null)
                ret = m_ReplyWAlarmSerializer.SerializeCommand(aCommand, idConn, rawData);

            return ret;
        }
    }
}
