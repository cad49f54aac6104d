/*
 * Carries Konfort commands between this client and a named pipe server. SendCommand serializes a
 * command with the current connection id and writes it as text. Each received message is turned
 * back into bytes, deserialized, and handed on through OnReplyReceived. Pipe status changes become
 * the base class's connect, disconnect and connection-error notifications. Server error details
 * are kept in a bounded queue. The constructor subscribes to the pipe events, and Connect then
 * starts the pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts;
using TPipe.Server;

namespace Jalvefen.Windows.Konfort.ChannelTPipe
{
    /// <summary>
    /// Client channel over a TPipe named pipe; frames travel as Latin-1 text, one character a byte,
    /// both ways.
    /// </summary>
    public class KonfortChannelClientTPipe : KonfortChannelClient {

        private NamedPipeClient m_NamedPipe;
        private IKonfortSerializer m_Serializer;
        
        public override void Connect()
        {
            // Start the named pipe            
            m_NamedPipe.Start();
        }

        public override void Disconnect()
        {
            // Stop the named pipe              
            m_NamedPipe.Stop();
        }

        public override void SendCommand(KonfortCommand aCommand)
        {
            try
            {
                // Code page 28591 maps each byte 0–255 to the character with the same code, so
                // every serialized byte becomes exactly one character and GetBytes on the
                // receiving side restores the original bytes; m_IdConn is written into every
                // frame.
                string message = System.Text.Encoding.GetEncoding(28591).GetString((this.m_Serializer.serialize(aCommand, this.m_IdConn).ToArray<byte>()));
                    this.m_NamedPipe.Write(message);
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Holds only the most recent server error details, up to 20; the initial capacity matches
        /// the cap enforced in the handler, and the field is public so callers can read it.
        /// </summary>
        public Queue<string> m_ErrorQueue = new Queue<string>(20);
        public KonfortChannelClientTPipe(string pipeName, IKonfortSerializer aSerializer)
        {
            this.m_Serializer = aSerializer;
            
            //TPipe defines the rewritten named pipe implementation(Client version)
            m_NamedPipe = new NamedPipeClient(pipeName);
            // Subscribe to relevant pipe events
            m_NamedPipe.PropertyChanged += M_NamedPipe_PropertyChanged;
            m_NamedPipe.MessageReceived += M_NamedPipe_MessageReceived;
            m_NamedPipe.PipeServerErrorDetails += M_NamedPipe_PipeServerErrorDetails;
        }

        private void M_NamedPipe_PipeServerErrorDetails(string details)
        {
            // When 20 entries are already queued, the oldest is dropped before the new one is
            // added, so the 21st detail evicts the first.
            if (m_ErrorQueue.Count() >= 20)
            {
                m_ErrorQueue.Dequeue();
            }
            m_ErrorQueue.Enqueue(details);
        }

        /// <summary>
        /// Only the Status property is handled. NotConnected reports a connection error with an
        /// empty message, Closed reports a disconnect, and Connected reports a connection.
        /// </summary>
        private void M_NamedPipe_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Handle pipe status updates
            if (e.PropertyName == "Status")
            {
                switch (m_NamedPipe.Status)
                {
                    case NamedPipeClient.CommunicationState.NotConnected:
                        // When server card selected but application server tool closed (error is handled)
                        OnChannelErrorConnection(this, "");
                        break;
                    case NamedPipeClient.CommunicationState.Faulted:
                        break;
                    case NamedPipeClient.CommunicationState.Closed:
                        // Connection disconnected unexpectedly (error handled)
                        OnChannelDisConnected(this);
                        break;
                    case NamedPipeClient.CommunicationState.Connected:
                        // Connection established with server
                        OnChannelConnected(this);
                        break;
                    default:
                        // Other connection statuses
                        break;
                }
            }

        }  


        private void M_NamedPipe_MessageReceived(object sender, RemoteMessageReceivedEventArgs args)
        {
            List<byte> rawData = new List<byte>();

            // Reverses the Latin-1 mapping used by SendCommand, turning each character back into
            // its original byte.
            List<byte> listContent = new List<byte>((System.Text.Encoding.GetEncoding(28591).GetBytes(args.Content)));
            // The connection id is passed by ref, so a value set here is the one later SendCommand
            // frames carry.
            KonfortCommand cmd = this.m_Serializer.deserialize( listContent, 
                                                                ref this.m_IdConn, 
                                                                ref rawData                    // ignored by custom serializer
                                                              );
            
            OnReplyReceived(this, cmd, cmd.AbstractCommand);            
        }
    }
}
