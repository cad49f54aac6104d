/*
 * Round-trips Konfort commands and replies through the serializers and checks that the typed
 * object and its fields come back. KonfortSerializer writes requests and reads replies, and
 * KonfortSerializerServer does the opposite. ToServer and ToClient serialize on one side and
 * deserialize on the other, also comparing any raw data block passed along. The last tests check
 * that failed replies lose their payload, and that damaged or unknown frames return null or throw.
 */
using System;
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Serializer;
using Xunit;

namespace Jalvefen.Tests
{
    public class SerializerTests
    {
        /// <summary>
        /// Frames are written with connection id 5. The server's deserialize fills received with
        /// the data block, which must equal the block that was sent.
        /// </summary>
        private static T ToServer<T>(KonfortCommand command, List<byte> rawData = null) where T : KonfortCommand
        {
            var frame = rawData == null ? new KonfortSerializer().serialize(command, 5) : new KonfortSerializer().serialize(command, 5, rawData);
            byte idConn = 0;
            var received = new List<byte>();
            var result = new KonfortSerializerServer().deserialize(frame, ref idConn, ref received);
            if (rawData != null) Assert.Equal(rawData, received);
            return Assert.IsType<T>(result);
        }

        /// <summary>
        /// idConn defaults to 5. The connection reply test passes 0x21 to match the id carried
        /// inside that reply.
        /// </summary>
        private static T ToClient<T>(KonfortCommand reply, List<byte> rawData = null, byte idConn = 5) where T : KonfortCommand
        {
            var frame = rawData == null ? new KonfortSerializerServer().serialize(reply, idConn) : new KonfortSerializerServer().serialize(reply, idConn, rawData);
            byte clientIdConn = 0xFF;
            var received = new List<byte>();
            var result = new KonfortSerializer().deserialize(frame, ref clientIdConn, ref received);
            if (rawData != null) Assert.Equal(rawData, received);
            return Assert.IsType<T>(result);
        }

        [Fact]
        public void EveryRequestIsReadBackOnTheServer()
        {
            var connection = ToServer<KCConnection>(new KCConnection(CONN_ACTION.CONNECT, PRM_TYPE.PRM_WRITE));
            Assert.Equal(PRM_TYPE.PRM_WRITE, connection.Permission);
            ToServer<KCGetSerialNumber>(new KCGetSerialNumber());
            ToServer<KCGetStatus>(new KCGetStatus());
            ToServer<KCClearAsaReportData>(new KCClearAsaReportData());
            Assert.Equal(TVER_TYPE.TVER_APP_USER, ToServer<KCGetVersion>(new KCGetVersion(TVER_TYPE.TVER_APP_USER)).Tver_Type);
            // A block id above 255 shows the field is not cut to one byte.
            var download = ToServer<KCRappFileDownload>(new KCRappFileDownload(RAPP_FILE_ID.RAPP_FILE_ASA_REPORT) { BlockID = 300 });
            Assert.Equal(300u, download.BlockID);
            Assert.Equal(RAPP_FILE_ID.RAPP_FILE_ASA_REPORT, download.FileID);
            // No file update object is given. The raw bytes travel as the data block, and ToServer
            // compares them.
            var update = ToServer<KCUpdateFile>(new KCUpdateFile(null, WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT) { BlockID = 2 }, new List<byte> { 0xFF, 0x00, 0x80 });
            Assert.Equal(2u, update.BlockID);
            Assert.Equal(ALARM_TYPE.WALARM_ASANETWORK_ABORT_ORDER, ToServer<KCWAlarm>(new KCWAlarm(ALARM_TYPE.WALARM_ASANETWORK_ABORT_ORDER)).MessageType);
        }

        [Fact]
        public void EveryReplyIsReadBackOnTheClient()
        {
            Assert.Equal(0x21, ToClient<ReplyKCConnection>(new ReplyKCConnection(0, 0x21), idConn: 0x21).IDConn);
            Assert.Equal("AKCAT123456", ToClient<ReplyKCGetSerialNumber>(new ReplyKCGetSerialNumber(0, "AKCAT123456")).SerialNumber);
            // A non-ASCII letter in the order id must survive the encoding.
            var status = ToClient<ReplyKCGetStatus>(new ReplyKCGetStatus(0, KonfortRequestType.ORD_TAKE, "Ä-17|2"));
            Assert.Equal(KonfortRequestType.ORD_TAKE, status.KonfortRequestType);
            Assert.Equal("Ä-17|2", status.ID_order);
            // An empty order id reads back as an empty string, not null.
            Assert.Equal("", ToClient<ReplyKCGetStatus>(new ReplyKCGetStatus(0, KonfortRequestType.ORD_GET_LIST, "")).ID_order);
            var version = ToClient<ReplyKCGetVersion>(new ReplyKCGetVersion(0, 258, 3, 7, 'K', 'F', 'T'));
            // A major number of 258 reads back whole, so that field is wider than one byte.
            Assert.Equal("258.3.7KFT", $"{version.Major}.{version.Minor}.{version.Debug}{version.NameRes0}{version.NameRes1}{version.NameRes2}");
            var block = ToClient<ReplyKCRappFileDownload>(new ReplyKCRappFileDownload(0, null, RAPP_FILE_ID.RAPP_FILE_ASA_REPORT) { BlockID = 4 }, new List<byte> { 1, 2, 3 });
            Assert.Equal(4u, block.BlockID);
            Assert.Equal(WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT, ToClient<ReplyKCUpdateFile>(new ReplyKCUpdateFile(WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT, 0)).FileID);
            Assert.True(ToClient<ReplyKCClearAsaReportData>(new ReplyKCClearAsaReportData(0)).ResultOk);
            Assert.Equal(2, ToClient<ReplyKCWAlarm>(new ReplyKCWAlarm(2)).Result);
        }

        [Fact]
        public void FailedRepliesCarryNoPayload()
        {
            var status = ToClient<ReplyKCGetStatus>(new ReplyKCGetStatus(1, KonfortRequestType.ORD_TAKE, "1|1"));
            // A nonzero result drops the payload, so the request type reads back as None.
            Assert.Equal(KonfortRequestType.None, status.KonfortRequestType);
            Assert.False(status.ResultOk);
            Assert.Equal(RAPP_FILE_ID.NONE, ToClient<ReplyKCRappFileDownload>(new ReplyKCRappFileDownload(1, null, RAPP_FILE_ID.RAPP_FILE_ASA_REPORT)).FileID);
            Assert.Equal(WFILE_UPDATE_ID.NONE, ToClient<ReplyKCUpdateFile>(new ReplyKCUpdateFile(WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT, 1)).FileID);
        }

        [Fact]
        public void BadFramesAreRefused()
        {
            var frame = new KonfortSerializer().serialize(new KCGetVersion(TVER_TYPE.TVER_APP_USER), 1);
            byte idConn = 0;
            var raw = new List<byte>();
            var server = new KonfortSerializerServer();

            var badChecksum = new List<byte>(frame);
            // The second-to-last byte is the checksum. Raising it alone makes the frame fail its
            // check.
            badChecksum[badChecksum.Count - 2]++;
            Assert.Null(server.deserialize(badChecksum, ref idConn, ref raw));

            // A context no serializer knows, with a checksum that matches it.
            var wrongContext = new List<byte>(frame);
            // Byte 2 holds the context. The checksum rises by the same amount, so only the context
            // is wrong.
            wrongContext[2] = (byte)ContextType.CTXT_TEST;
            wrongContext[wrongContext.Count - 2] += (byte)(ContextType.CTXT_TEST - ContextType.CTXT_READ_STATUS);
            Assert.Null(server.deserialize(wrongContext, ref idConn, ref raw));

            // The parameter count claims one byte more than the frame holds.
            var sizeMismatch = new List<byte>(frame);
            // Byte 4 holds the parameter count. The checksum is raised along with it, so the size
            // mismatch is what fails, and it throws instead of returning null.
            sizeMismatch[4]++;
            sizeMismatch[sizeMismatch.Count - 2]++;
            Assert.Throws<Exception>(() => server.deserialize(sizeMismatch, ref idConn, ref raw));

            // A two-byte frame is too short and reads as null.
            Assert.Null(server.deserialize(new List<byte> { 0x02, 0x03 }, ref idConn, ref raw));
            // The client serializer returns null when asked to write a reply.
            Assert.Null(new KonfortSerializer().serialize(new ReplyKCWAlarm(0), 1));
        }
    }
}
