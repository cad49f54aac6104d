// Stand-in for the TPipe named-pipe library (TPipe.Server), which no package registry serves.
// It carries only the members the named-pipe channel calls and hands the work on to
// System.IO.Pipes: text messages go both ways, each written as one length-prefixed string, and
// status changes are raised through PropertyChanged("Status").
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace TPipe.Server
{
    /// <summary>
    /// Both ends share NamedPipeEnd: Attach creates the writer, and Serve reads one string after
    /// another on a background thread until the pipe fails or closes, then clears the writer so
    /// Write throws until the next Attach. The client tries once to connect, with a 3000 ms
    /// timeout; on failure it raises PipeServerErrorDetails and sets NotConnected. The server loops
    /// over a new single-instance pipe for each client until Stop clears the running flag and
    /// disposes the current stream.
    /// </summary>
    public class RemoteMessageReceivedEventArgs : EventArgs
    {
        public RemoteMessageReceivedEventArgs(string content) { Content = content; }

        public string Content { get; }
    }

    /// <summary>Common part of both ends: the status, the reader thread and the writes.</summary>
    public abstract class NamedPipeEnd<TStatus> : INotifyPropertyChanged
    {
        private TStatus status;
        private BinaryWriter writer;

        protected NamedPipeEnd(string pipeName) { PipeName = pipeName; }

        public string PipeName { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<RemoteMessageReceivedEventArgs> MessageReceived;

        public TStatus Status
        {
            get { return status; }
            protected set
            {
                status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        public void Write(string message)
        {
            var target = writer ?? throw new InvalidOperationException($"Pipe '{PipeName}' is not connected.");
            lock (target)
            {
                target.Write(message);
                target.Flush();
            }
        }

        /// <summary>Messages can be written from now on.</summary>
        protected void Attach(PipeStream stream) { writer = new BinaryWriter(stream); }

        /// <summary>Reads messages until the other end goes away.</summary>
        protected void Serve(PipeStream stream)
        {
            var reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    MessageReceived?.Invoke(this, new RemoteMessageReceivedEventArgs(reader.ReadString()));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                writer = null;
            }
        }

        protected static void Run(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();
    }

    public class NamedPipeClient : NamedPipeEnd<NamedPipeClient.CommunicationState>
    {
        public enum CommunicationState { Created, Connecting, Connected, NotConnected, Faulted, Closed }

        private NamedPipeClientStream stream;

        /// <summary>Raised with the text of an error met on the pipe.</summary>
        public event Action<string> PipeServerErrorDetails;

        public NamedPipeClient(string pipeName) : base(pipeName) { }

        public void Start()
        {
            Status = CommunicationState.Connecting;
            stream = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            try
            {
                stream.Connect(3000);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                PipeServerErrorDetails?.Invoke(ex.Message);
                Status = CommunicationState.NotConnected;
                return;
            }
            Attach(stream);
            Status = CommunicationState.Connected;
            Run(() =>
            {
                Serve(stream);
                if (Status == CommunicationState.Connected) Status = CommunicationState.Closed;
            });
        }

        public void Stop()
        {
            var wasConnected = Status == CommunicationState.Connected;
            Status = CommunicationState.Created;
            stream?.Dispose();
            if (wasConnected) Status = CommunicationState.Closed;
        }
    }

    public class NamedPipeServer : NamedPipeEnd<NamedPipeServer.PipeServerStatus>
    {
        public enum PipeServerStatus { Stopped, Active, Connected, ServingClient, Disconnected }

        private NamedPipeServerStream stream;
        private volatile bool running;

        public NamedPipeServer(string pipeName) : base(pipeName) { }

        /// <summary>Waits for one client at a time; when it leaves, waits for the next.</summary>
        public void Start()
        {
            running = true;
            Run(() =>
            {
                while (running)
                {
                    using (stream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1))
                    {
                        Status = PipeServerStatus.Active;
                        try
                        {
                            stream.WaitForConnection();
                        }
                        catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                        {
                            return;
                        }
                        Attach(stream);
                        Status = PipeServerStatus.Connected;
                        Status = PipeServerStatus.ServingClient;
                        Serve(stream);
                        if (running) Status = PipeServerStatus.Disconnected;
                    }
                }
            });
        }

        public void Stop()
        {
            running = false;
            stream?.Dispose();
            Status = PipeServerStatus.Stopped;
        }
    }
}
