using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts;
using TPipe.Server;

namespace Jalvefen.Windows.Konfort.ChannelTPipe
{
    /// <summary>
    /// Control handler for the named pipe server
    /// </summary>
    /// 
    public class konfortChannelServerTPipe: KonfortChannelClient
    {        
        private NamedPipeServer m_NamedPipe;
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
            // The connection id of the connection reply is kept for every later frame.
            if (aCommand.AbstractCommand == ReplyKCConnection.ABSTRACTCOMMAND)
            {
                m_IdConn = ((ReplyKCConnection)aCommand).IDConn;
            }
            // Same Latin-1 conversion as the client: one character a byte.
            string message = System.Text.Encoding.GetEncoding(28591).GetString((this.m_Serializer.serialize(aCommand, this.m_IdConn).ToArray<byte>()));       
                 this.m_NamedPipe.Write(message);
        }        

        /// <summary>
        /// Initialization of new instance
        /// </summary>
        /// <param name="pipeName">A given name for the Named Pipe</param>
        /// 
        public konfortChannelServerTPipe(string pipeName, IKonfortSerializer aSerializer)
        {
            this.m_Serializer = aSerializer;
            //TPipeStuff
            m_NamedPipe = new NamedPipeServer(pipeName);
            // Subscribe to relevant pipe events
            m_NamedPipe.PropertyChanged += M_NamedPipe_PropertyChanged;
            m_NamedPipe.MessageReceived += M_NamedPipe_MessageReceived;            
        }
      
        private void M_NamedPipe_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Handle pipe status updates
            if (e.PropertyName == "Status")
            {
                switch (m_NamedPipe.Status)
                {
                    // Active raises no event; the pipe is waiting for a client.
                    case NamedPipeServer.PipeServerStatus.Active:
                        // Pipe is open and available only in one instance                        
                        break;                    
                    // A client attaching reports disconnected, and only ServingClient reports
                    // connected, so listeners see connected only once data can flow.
                    case NamedPipeServer.PipeServerStatus.Connected:
                        // A client has connected to server
                        OnChannelDisConnected(this);
                        break;
                    case NamedPipeServer.PipeServerStatus.ServingClient:
                        // Data exchange between client and server takes place here
                        OnChannelConnected(this);
                        break;
                    // A client leaving raises no event, so listeners keep the last reported state
                    // until the status changes again.
                    case NamedPipeServer.PipeServerStatus.Disconnected:
                        // The client has disconnected
                        break;
                    default:
                        // Other connection statuses
                        break;
                }
            }
              
        }

        #region Remote Call Statistics
        private void M_NamedPipe_MessageReceived(object sender, RemoteMessageReceivedEventArgs args)
        {
            // Do your remote call logic in this method
            List<byte> rawData = new List<byte>();

            List<byte> listContent = new List<byte>((System.Text.Encoding.GetEncoding(28591).GetBytes(args.Content)));
            // m_IdConn is passed by ref and may be replaced by the id carried in the message,
            // which later sends then reuse.
            KonfortCommand cmd = this.m_Serializer.deserialize(listContent, 
                                                                ref this.m_IdConn, 
                                                                ref rawData                    // ignored by custom serializer
                                                              );
            
            OnReplyReceived(this, cmd, cmd.AbstractCommand);     
        }
        #endregion

    }


}
