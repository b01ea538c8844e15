// Stand-in servers' common part: an HTTP listener on this machine that answers one request at a time.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new();

        protected LoopbackServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => listener.Close();

        protected abstract (int Status, byte[] Body) Handle(HttpListenerRequest request, byte[] body);

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                using (HttpListenerResponse response = context.Response)
                {
                    using MemoryStream body = new();
                    context.Request.InputStream.CopyTo(body);
                    (int status, byte[] reply) = Handle(context.Request, body.ToArray());
                    response.StatusCode = status;
                    response.OutputStream.Write(reply);
                }
            }
        }
    }
}
