/*
 * A TCP client channel that sends Konfort commands to a server and reports replies and errors
 * through the base class events. SendCommand queues work on a pool thread under m_sendLock, and
 * SendTask reconnects if needed. It then sends file uploads to SendUpdateFile, report downloads to
 * GetRappFileDownload, and every other command through one serialize, SendReceive and deserialize
 * exchange. The file paths loop over blocks of MAXBLOCKSIZE bytes with a rising BlockID, and a
 * block shorter than that size ends the transfer. m_IdConn is passed by reference to each
 * deserialize call, so a reply can change the connection id used by later commands.
 */
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;
using Jalvefen.Windows.Konfort.Contracts.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvefen.Windows.Konfort.ChannelSocket {
    public class KonfortChannelClientSocket : KonfortChannelClient {

        /// <summary>
        /// Replaced by a new socket on every Connect, because a closed Socket cannot be opened
        /// again.
        /// </summary>
        private Socket m_client;
        /// <summary>
        /// Target of every Connect; changing it does not move a connection that is already open.
        /// </summary>
        private IPEndPoint m_remoteEP;
        private IKonfortSerializer m_Serializer;
        private IPAddress m_serverAddress;

        private static ManualResetEvent connectDone =
            new ManualResetEvent(false);
        private static ManualResetEvent sendDone =
            new ManualResetEvent(false);
        private static ManualResetEvent receiveDone =
            new ManualResetEvent(false);

        private static String response = String.Empty;

        /// <summary>
        /// One command's exchange at a time on the socket.
        /// </summary>
        private readonly object m_sendLock = new object();

        /// <summary>
        /// Creates a socket but does not connect; Connect must be called, or SendTask connects on
        /// first use.
        /// </summary>
        public KonfortChannelClientSocket(in int a_Port, in IPAddress serverAddress, in IKonfortSerializer a_Serializer) {
            m_serverAddress = serverAddress;
            m_client = new Socket(serverAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            m_client.ReceiveTimeout = 10000;
            m_Serializer = a_Serializer;
            SetIpAddress(serverAddress, a_Port);
        }

        /// <summary>
        /// Only the endpoint changes; the open socket keeps its current peer until Connect runs
        /// again.
        /// </summary>
        public void SetIpAddress(IPAddress serverAddress, int a_Port) {
            m_serverAddress = serverAddress;
            m_remoteEP = new IPEndPoint(serverAddress, a_Port);
        }
        public override void Connect() {
            Connect(false);
        }

        /// <summary>
        /// muteOnConnection hides the connected event when SendTask reconnects on its own; a
        /// failure is still reported through the error event.
        /// </summary>
        private void Connect(bool muteOnConnection) {
            try {
                // Errors while closing the old socket are ignored, so a socket that is already
                // closed does not stop the reconnect.
                m_client.Close();
                m_client.Dispose();
                m_client = new Socket(m_serverAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }
            catch {
            }
            try {
                m_client.Connect(m_remoteEP);
                if (!muteOnConnection) {
                    OnChannelConnected(this);
                }
            }
            catch (Exception ex) {
                OnChannelErrorConnection(this, ex.Message);
            }
        }
        /// <summary>
        /// Shutdown runs only while connected, and Close runs either way; any exception skips the
        /// disconnected event.
        /// </summary>
        public override void Disconnect() {
            try {
                if (m_client.Connected) m_client.Shutdown(SocketShutdown.Both);
                // Release the socket.  
                m_client.Close();
                OnChannelDisConnected(this);
            }
            catch {
            }
        }

        /// <summary>
        /// One request and one reply: the whole command goes out in one Send, and the reply is
        /// taken from a single Receive of at most 512 bytes. It returns whatever was gathered,
        /// which is an empty list when the send fails.
        /// </summary>
        private List<byte> SendReceive(List<byte> rawCommand) {
            var receiveBuffer = new List<byte>();
            try {
                ChannelUtils.PrintDebug("Client Sending", rawCommand.ToArray(), rawCommand.Count);
                m_client.Send(rawCommand.ToArray(), 0, rawCommand.Count, SocketFlags.None);
            }
            catch (Exception ex) {
                OnChannelErrorConnection(this, "Send failed: " + ex.Message);
                // Nothing was sent, so no reply is waited for.
                return receiveBuffer;
            }
            // Receive com data
            var buffer = new byte[512];
            var lastBytes = new List<byte>();
            try {
                // Receive blocks until data arrives; zero bytes, meaning the peer closed, leaves
                // the list empty.
                Int32 recBytes = m_client.Receive(buffer);
                if (recBytes > 0) {
                    ChannelUtils.PrintDebug("Client received", buffer, recBytes);
                    receiveBuffer.AddRange(ChannelUtils.GetSub(buffer, recBytes));
                    // The command returned here is not used; the effect kept is any change to
                    // m_IdConn, and the caller deserializes receiveBuffer again.
                    m_Serializer.deserialize(receiveBuffer, ref m_IdConn, ref lastBytes);
                }
            }
            catch (Exception ex) {
                OnChannelErrorConnection(this, "Receive failed: " + ex.Message);
            }
            return receiveBuffer;
        }
        /// <summary>
        /// Downloads a report file block by block. Each request carries the next BlockID, the loop
        /// stops when a reply's payload is shorter than MAXBLOCKSIZE, and the joined payloads are
        /// decoded by file type at the end.
        /// </summary>
        private void GetRappFileDownload(KonfortCommand aCommand)
        {

            var rappFileDwnLoad = aCommand as KCRappFileDownload;
            ReplyKCRappFileDownload ricezioneRappFileDwnLoad = null;

            uint BlockId = 0;
            // Starting at MAXBLOCKSIZE makes the loop run at least once.
            uint sizeLastBlock = ChannelUtils.MAXBLOCKSIZE;

            var rawRxData = new List<byte>();
            var totalRxData = new List<byte>();
            // primo ciclo mi faccio restituire la lunghezza della O.R.T. scaricata
            // faccio il ricevimento in più blocchi fino ad arrivare alla lunghezza totale
            // e compongo la stringa e costruisco l'ordinelist

            while (sizeLastBlock == ChannelUtils.MAXBLOCKSIZE)
            {
                try
                {
                    rappFileDwnLoad.BlockID = BlockId;
                    var rawCommand = new List<byte>();
                    var ricezione = new List<byte>();
                    // The first request carries no payload; each later one sends back the payload
                    // of the previous reply.
                    rawCommand = m_Serializer.serialize(rappFileDwnLoad, m_IdConn, rawRxData.Count == 0 ? null : rawRxData);
                    if(rawCommand == null){
                        OnChannelErrorConnection(this, "Serialization failed: cannont serialize");
                        return;
                    }

                    ricezione = SendReceive(rawCommand);
                    // deserialize hands back the reply's block payload through rawRxData.
                    var risposta = m_Serializer.deserialize(ricezione, ref m_IdConn, ref rawRxData);
                    if (risposta == null)
                    {
                        OnChannelErrorConnection(this, "Deserialization failed: cannont deserialize");
                        return;
                    }
                    if (risposta.AbstractCommand != ReplyKCRappFileDownload.ABSTRACTCOMMAND)
                    {
                        OnChannelErrorConnection(this, "Wrong reply");
                        return;
                    }

                    ricezioneRappFileDwnLoad = risposta as ReplyKCRappFileDownload;

                    // A negative reply is passed to listeners unchanged and ends the download.
                    if (!ricezioneRappFileDwnLoad.ResultOk)
                    {
                        OnReplyReceived(this, risposta, risposta.AbstractCommand);
                        return;
                    }

                    // Example: a 600-byte file comes as blocks of 248, 248 and 104 bytes, and the
                    // 104 ends the loop; a 496-byte file ends on an empty third block.
                    sizeLastBlock = (uint)rawRxData.Count;
                    totalRxData.AddRange(rawRxData);
                    BlockId++;
                }
                catch (Exception) {
                    throw;
                }
            }

            try
            {
                // Only ASA report files are decoded; any other id is reported as an error and
                // raises no reply event.
                switch (ricezioneRappFileDwnLoad.FileID)
                {
                    case RAPP_FILE_ID.RAPP_FILE_ASA_REPORT:
                    var ortReport = new KonfortOrderReportFile();
                    ortReport.Deserialize(totalRxData.ToArray());
                    ricezioneRappFileDwnLoad.File = ortReport;
                    OnReplyReceived(this, ricezioneRappFileDwnLoad, ricezioneRappFileDwnLoad.AbstractCommand);
                    break;

                    default:
                        OnChannelErrorConnection(this, string.Format("ID file not supported: {0}", ricezioneRappFileDwnLoad.FileID));
                        break;
                }
            }
            catch (Exception ex) {
                OnChannelErrorConnection(this, "Cannnot deserialize report: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Uploads the update file in MAXBLOCKSIZE blocks, one exchange per block, and stops at the
        /// first reply that is missing or not ResultOk. On success only the reply to the last block
        /// is raised.
        /// </summary>
        private void SendUpdateFile(KonfortCommand aCommand) {
            var receiveBuffer = new List<byte>();
            var rawCommand = new List<byte>();
            var lastBytes = new List<byte>();
            KonfortCommand response = null;

            // generate single block by update file
            var blocks = ChannelUtils.SplitList(new List<byte>(((aCommand as KCUpdateFile).FileUpdate.Serialize())), ChannelUtils.MAXBLOCKSIZE).ToList();
            // if current block is the last in serialize bytes insert empty block
            if (blocks.Last().Count == ChannelUtils.MAXBLOCKSIZE) {
                // Example: 496 bytes split into two full blocks, so an empty third block marks the
                // end of the file.
                blocks.Add(new List<byte>());
            }
            // set first blockID
            var updateFile = aCommand as KCUpdateFile;
            updateFile.BlockID = 0;
            foreach (var block in blocks) {
                // serialize reads BlockID before the increment, so the blocks go out numbered 0,
                // 1, 2 and on.
                rawCommand = m_Serializer.serialize(updateFile, m_IdConn, block);
                updateFile.BlockID++; // incremente block ID for next block
                if (rawCommand == null) {
                    OnChannelErrorConnection(this, "Serializzation failed: cannont serialize");
                    return;
                }
                receiveBuffer = SendReceive(rawCommand);
                try {
                    response = m_Serializer.deserialize(receiveBuffer, ref m_IdConn, ref lastBytes);
                    if (response == null) {
                        OnChannelErrorConnection(this, "Deserializzation failed: cannont deserialize");
                        return;
                    }
                    else {
                        // A reply that is not a KonfortReply makes the cast null and throws, which
                        // the catch reports as a deserialization failure.
                        if (!(response as KonfortReply).ResultOk) {
                            OnReplyReceived(this, response, response.AbstractCommand);
                            return;
                        }
                    }
                }
                catch (Exception ex) {
                    OnChannelErrorConnection(this, "Deserializzation failed: " + ex.Message);
                    return;
                }

            }
            // response holds the reply to the last block sent.
            OnReplyReceived(this, response, response.AbstractCommand);
        }

        /// <summary>
        /// Runs under m_sendLock. If reconnecting fails it returns without another event, because
        /// Connect has already reported the error.
        /// </summary>
        private void SendTask(KonfortCommand aCommand) {
            if (!m_client.Connected) {
                Connect(true);
                if (!m_client.Connected) return;
            }
            var receiveBuffer = new List<byte>();
            var rawCommand = new List<byte>();
            KonfortCommand response = null;
            var lastBytes = new List<byte>();
            try {
                if (aCommand.AbstractCommand == KCUpdateFile.ABSTRACTCOMMAND) {
                    SendUpdateFile(aCommand);
                    return;
                }
                if (aCommand.AbstractCommand == KCRappFileDownload.ABSTRACTCOMMAND)
                {
                    GetRappFileDownload(aCommand);
                    return;
                }
                // Plain commands carry no payload block.
                rawCommand = m_Serializer.serialize(aCommand, m_IdConn);
                if (rawCommand == null) {
                    OnChannelErrorConnection(this, "Serializzation failed: cannont serialize");
                    return;
                }
                receiveBuffer = SendReceive(rawCommand);
                try
                {
                    response = m_Serializer.deserialize(receiveBuffer, ref m_IdConn, ref lastBytes);
                    if (response == null) {
                        OnChannelErrorConnection(this, "Deserializzation failed: cannont deserialize");
                        return;
                    }

                    OnReplyReceived(this, response, response.AbstractCommand);
                }
                catch (Exception ex) {
                    OnChannelErrorConnection(this, "Deserializzation failed: " + ex.Message);
                    return;
                }
            }
            catch (Exception ex) {
                // Also catches what the file paths throw, such as the exception
                // GetRappFileDownload rethrows.
                OnChannelErrorConnection(this, "Serializzation failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns at once; results and errors come back only through events, raised on a pool
        /// thread. Commands sent together are exchanged one after the other.
        /// </summary>
        public override void SendCommand(KonfortCommand aCommand) {
            Task.Run(() => {
                lock (m_sendLock) SendTask(aCommand);
            });
        }
    }
}
