// Stand-in for the NativeWebSocket package: WebSocket over ClientWebSocket; received messages wait for DispatchMessageQueue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace NativeWebSocket
{
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closing,
        Closed
    }

    public enum WebSocketCloseCode
    {
        NotSet = 0,
        Normal = 1000,
        Away = 1001,
        ProtocolError = 1002,
        UnsupportedData = 1003,
        Undefined = 1004,
        NoStatus = 1005,
        Abnormal = 1006,
        InvalidData = 1007,
        PolicyViolation = 1008,
        TooBig = 1009,
        MandatoryExtension = 1010,
        ServerError = 1011,
        TlsHandshakeFailure = 1015
    }

    public static class WebSocketFactory
    {
        public static WebSocket CreateInstance(string url)
        {
            return new WebSocket(url);
        }
    }

    public class WebSocket
    {
        private readonly string m_Url;
        private readonly List<byte[]> m_Messages = new List<byte[]>();
        private readonly SemaphoreSlim m_SendLock = new SemaphoreSlim(1, 1);
        private ClientWebSocket m_Socket;

        public event Action OnOpen;
        public event Action<byte[]> OnMessage;
        public event Action<string> OnError;
        public event Action<WebSocketCloseCode> OnClose;

        public WebSocket(string url)
        {
            m_Url = url;
        }

        public WebSocketState State
        {
            get
            {
                ClientWebSocket socket = m_Socket;
                if (socket == null) return WebSocketState.Closed;
                switch (socket.State)
                {
                    case System.Net.WebSockets.WebSocketState.Connecting: return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open: return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived: return WebSocketState.Closing;
                    default: return WebSocketState.Closed;
                }
            }
        }

        /// <summary>
        /// Connects, raises OnOpen, then receives until the socket closes and raises OnClose; a failure to
        /// connect raises OnError then OnClose(Abnormal). The events are raised on the caller's context (the
        /// frame loop, when called from a script); the receiving itself runs on the thread pool.
        /// </summary>
        public async Task Connect()
        {
            try
            {
                m_Socket = new ClientWebSocket();
                await m_Socket.ConnectAsync(new Uri(StandIn.Rewrite(m_Url)), CancellationToken.None);
                OnOpen?.Invoke();
                WebSocketCloseCode code = await Task.Run(Receive);
                OnClose?.Invoke(code);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
                OnClose?.Invoke(WebSocketCloseCode.Abnormal);
            }
            finally
            {
                m_Socket?.Dispose();
            }
        }

        private async Task<WebSocketCloseCode> Receive()
        {
            byte[] buffer = new byte[8192];
            try
            {
                while (m_Socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    using (MemoryStream message = new MemoryStream())
                    {
                        WebSocketReceiveResult r;
                        do
                        {
                            r = await m_Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                            message.Write(buffer, 0, r.Count);
                        }
                        while (!r.EndOfMessage && r.MessageType != WebSocketMessageType.Close);

                        if (r.MessageType == WebSocketMessageType.Close)
                        {
                            // The server closed first: answer its close (unless Close() already did).
                            await m_SendLock.WaitAsync().ConfigureAwait(false);
                            try
                            {
                                if (m_Socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                                {
                                    await m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                                }
                            }
                            finally
                            {
                                m_SendLock.Release();
                            }
                            return r.CloseStatus.HasValue ? (WebSocketCloseCode)(int)r.CloseStatus.Value : WebSocketCloseCode.NoStatus;
                        }
                        lock (m_Messages)
                        {
                            m_Messages.Add(message.ToArray());
                        }
                    }
                }
                return WebSocketCloseCode.Normal;
            }
            catch (Exception)
            {
                return WebSocketCloseCode.Abnormal;
            }
        }

        /// <summary>
        /// Sends one binary message; sends go out one at a time, in the order they were called.
        /// </summary>
        public async Task Send(byte[] bytes)
        {
            await m_SendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (State == WebSocketState.Open)
                {
                    await m_Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, CancellationToken.None).ConfigureAwait(false);
                }
            }
            finally
            {
                m_SendLock.Release();
            }
        }

        public async Task Close()
        {
            await m_SendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (State == WebSocketState.Open)
                {
                    await m_Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                }
            }
            finally
            {
                m_SendLock.Release();
            }
        }

        /// <summary>
        /// Hands the messages received since the last call to OnMessage, in order, on the calling thread.
        /// </summary>
        public void DispatchMessageQueue()
        {
            byte[][] messages;
            lock (m_Messages)
            {
                messages = m_Messages.ToArray();
                m_Messages.Clear();
            }
            foreach (byte[] message in messages)
            {
                OnMessage?.Invoke(message);
            }
        }
    }
}
