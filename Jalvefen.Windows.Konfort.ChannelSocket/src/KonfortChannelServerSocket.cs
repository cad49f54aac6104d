/*
 * A TCP server channel that accepts Konfort clients, decodes what they send and answers them.
 * Connect binds and listens. Each accepted connection replaces m_handler and starts its own
 * ReadCallback loop over a StateObject. Every read is deserialized on its own and raised as a
 * reply event, while update-file blocks build up in rawData until a short block completes the
 * file. SendCommand answers through m_handler, so replies go to the newest connection. A report
 * download reply is cut into MAXBLOCKSIZE blocks, and only the block the client asked for is sent.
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

namespace Jalvefen.Windows.Konfort.ChannelSocket {
    /// <summary>
    /// Per-connection receive state; message is cleared after each read, while rawData collects
    /// update-file blocks across reads. workSocket is the connection the reads belong to.
    /// </summary>
    public class StateObject {
        public Socket workSocket;
        public const int BufferSize = 512;
        public byte[] buffer = new byte[BufferSize];
        public List<byte> message = new List<byte>();
        public List<byte> rawData = new List<byte>();
    }

    public class KonfortChannelServerSocket : KonfortChannelClient {

        IPEndPoint m_localEndPoint;
        Socket m_socListener;
        /// <summary>
        /// The most recently accepted connection; each new accept closes the previous one, and
        /// every send goes here.
        /// </summary>
        Socket m_handler;
        private IKonfortSerializer m_Serializer;

        public KonfortChannelServerSocket(in int a_Port, in IKonfortSerializer a_Serializer) {
            m_Serializer = a_Serializer;
            m_socListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress ipAddress = null;
            // The loop keeps overwriting ipAddress, so the last IPv4 address in the host's list is
            // used, not the first.
            for (int i = 0; i < ipHostInfo.AddressList.Length; ++i) {
                if (ipHostInfo.AddressList[i].AddressFamily == AddressFamily.InterNetwork) {
                    ipAddress = ipHostInfo.AddressList[i];
                }
            }
            m_localEndPoint = new IPEndPoint(ipAddress, a_Port);
            m_socListener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Listens on the given address instead of the host's last IPv4 address.
        /// </summary>
        public KonfortChannelServerSocket(in int a_Port, in IKonfortSerializer a_Serializer, IPAddress ipAddress) {
            m_Serializer = a_Serializer;
            m_localEndPoint = new IPEndPoint(ipAddress, a_Port);
            m_socListener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        }


        public override void Connect() {
            try {
                m_socListener.Bind(m_localEndPoint);
                // A backlog of 100 pending connections; accepting starts only after the bind
                // succeeds.
                m_socListener.Listen(100);

                StartAccepting();
            }
            catch (Exception e) {
                Console.WriteLine(e.ToString());
                OnChannelErrorConnection(this, e.Message);
            }
        }

        private void StartAccepting() {
            try {
                m_socListener.BeginAccept(new AsyncCallback(AcceptCallback), m_socListener);
            }
            catch (Exception e) {
                Console.WriteLine(e.ToString());
                OnChannelErrorConnection(this, e.Message);
            }
        }

        /// <summary>
        /// Closing the previous handler first means one client is served at a time; that
        /// connection's pending read then fails and its loop stops.
        /// </summary>
        private void AcceptCallback(IAsyncResult ar) {
            if (m_handler != null) {
                // Release the socket.  
                m_handler.Close();
                m_handler.Dispose();
            }

            Socket listener = (Socket)ar.AsyncState;
            try {
                m_handler = listener.EndAccept(ar);
            }
            catch (ObjectDisposedException) {
                // The listener was closed by Disconnect: accepting ends here.
                return;
            }
            StateObject state = new StateObject { workSocket = m_handler };

            OnChannelConnected(this);

            // The read loop starts before accepting resumes, and each connection has one receive
            // outstanding at a time.
            state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
            StartAccepting();
        }

        /// <summary>
        /// Handles one completed read: it decodes the read, raises an event, and posts the next
        /// read only while the connection is open.
        /// </summary>
        public void ReadCallback(IAsyncResult ar) {
            StateObject state = (StateObject)ar.AsyncState;
            // The loop reads its own connection, even when a newer one has replaced m_handler.
            Socket handler = state.workSocket;

            int bytesRead = 0;
            try {
                bytesRead = handler.EndReceive(ar);
            }
            catch (SocketException) {
                // The client dropped the connection, e.g. reset it.
                OnChannelErrorConnection(this, "Disconnected");
                return;
            }
            catch {
                return;
            }
            var lastBytes = new List<byte>();
            if (bytesRead > 0) {
                state.message.AddRange(ChannelUtils.GetSub(state.buffer, bytesRead));
                try {
                    // Each read is taken as one whole frame, and lastBytes receives that frame's
                    // block payload.
                    var response = m_Serializer.deserialize(state.message, ref m_IdConn, ref lastBytes);
                    // A frame that cannot be read is reported, and the next one is read as usual.
                    if (response == null) {
                        OnChannelErrorConnection(this, "Deserializzation failed: cannont deserialize");
                    }

                    else {
                        // Full blocks are stored and the command is raised unchanged for each one.
                        // A block shorter than MAXBLOCKSIZE, an empty one included, completes the
                        // file. Example: 600 bytes arrive as 248, 248 and 104, and the third read
                        // builds the 600-byte file.
                        if (response.AbstractCommand == KCUpdateFile.ABSTRACTCOMMAND) {
                            var updateFileCommand = (response as KCUpdateFile);
                            // if current packet is not a full block it is the last one
                            if (lastBytes.Count < ChannelUtils.MAXBLOCKSIZE) {
                                // add last bytes read
                                if (lastBytes.Count > 0) {
                                    state.rawData.AddRange(lastBytes);
                                }
                                // create update file (local)
                                var updateFile = new UpdateOrderListFile();
                                updateFile.Deserialize(state.rawData.ToArray());
                                updateFileCommand.FileUpdate = updateFile;
                                // Cleared so the next upload starts empty.
                                state.rawData.Clear();
                                OnReplyReceived(this, updateFileCommand, updateFileCommand.AbstractCommand);
                            }
                            else {
                                // first packet of update file; must restart update file
                                if (updateFileCommand.BlockID == 0) {
                                    // A BlockID of 0 drops blocks left over from an upload that
                                    // never finished.
                                    state.rawData.Clear();
                                }
                                state.rawData.AddRange(lastBytes);
                                OnReplyReceived(this, response, response.AbstractCommand);
                            }
                        }
                        else {
                            // clear lastbytes
                            state.rawData.Clear();
                            OnReplyReceived(this, response, response.AbstractCommand);
                        }
                    }

                }
                catch (Exception ex) {
                    OnChannelErrorConnection(this, "Deserializzation failed: " + ex.Message);
                }

            }
            // Cleared after every read, whatever the outcome, so a bad frame is not carried into
            // the next read.
            state.message.Clear();
            // A read of zero bytes means the client closed the connection.
            if(bytesRead > 0 && handler.Connected) {
                try {
                    handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                }
                catch {
                    OnChannelErrorConnection(this, "Disconnected");
                }
            }
            else {
                OnChannelErrorConnection(this, "Disconnected");
            }
        }

        public override void Disconnect() {
            if ((m_handler != null) && m_handler.Connected) {
                // Release the socket.  
                m_handler.Shutdown(SocketShutdown.Both);
            }
            m_handler?.Close();
            // A listening socket is bound, never connected: closing it frees the port.
            if (m_socListener.IsBound) {
                // Release the socket.  
                m_socListener.Close();
                OnChannelDisConnected(this);
            }
        }

        /// <summary>
        /// A null rawData means a command without payload; otherwise rawData is sent as the block
        /// payload. The whole frame goes out in one Send on the newest connection.
        /// </summary>
        private void SendCore(KonfortCommand aCommand, List<byte> rawData) {
            if (rawData != null) {
                var byteData = m_Serializer.serialize(aCommand, m_IdConn, rawData).ToArray();
                m_handler.Send(byteData, 0, byteData.Length, 0);
            }
            else {
                var byteData = m_Serializer.serialize(aCommand, m_IdConn).ToArray();
                m_handler.Send(byteData, 0, byteData.Length, 0);
            }
        }

        public override void SendCommand(KonfortCommand aCommand) {
            if (aCommand.AbstractCommand == ReplyKCConnection.ABSTRACTCOMMAND) {
                // Kept so that later frames carry the id given to the client.
                m_IdConn = ((ReplyKCConnection)aCommand).IDConn;
            }
            // in risposta all'ort pulling passa qua (inviare i file)
            if (aCommand.AbstractCommand == ReplyKCRappFileDownload.ABSTRACTCOMMAND)
            {
                var rappFileDownloadReply = aCommand as ReplyKCRappFileDownload;
                // The file is serialized again for each request, and blocks follow the same rule
                // as the client upload: a full last block is followed by an empty one.
                var blocks = ChannelUtils.SplitList(new List<byte>(rappFileDownloadReply.File.Serialize()), ChannelUtils.MAXBLOCKSIZE).ToList();
                if (blocks.Last().Count == ChannelUtils.MAXBLOCKSIZE)
                {
                    blocks.Add(new List<byte>());
                }

                // A BlockID past the last block gets a reply built with 1 and no payload. Example:
                // 600 bytes make blocks 0 to 2, so BlockID 3 gets that reply.
                if (rappFileDownloadReply.BlockID >= blocks.Count)
                {
                    SendCore(new ReplyKCRappFileDownload(1, null, rappFileDownloadReply.FileID), null);
                    return;
                }

                // The requested block goes back under the same BlockID.
                var blockReply = new ReplyKCRappFileDownload(0, null, rappFileDownloadReply.FileID);
                blockReply.BlockID = rappFileDownloadReply.BlockID;
                SendCore(blockReply, blocks[(int)blockReply.BlockID]);
                return;
            }


            // Every other command is sent as it is, without a payload.
            SendCore(aCommand, null);
        }
    }
}
