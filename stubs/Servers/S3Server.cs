// Stand-in for Amazon S3: keeps what is PUT into a bucket, in memory, and returns it on GET. The
// AWS SDK sends uploads aws-chunked; their chunks are joined again. Signatures are not checked.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;

namespace Stubs
{
    public class S3Server : LoopbackServer
    {
        private readonly ConcurrentDictionary<string, byte[]> objects = new();

        public S3Server(string prefix) : base(prefix)
        {
        }

        protected override (int Status, byte[] Body) Handle(HttpListenerRequest request, byte[] body)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "PUT")
            {
                objects[path] = request.Headers["Content-Encoding"]?.Contains("aws-chunked") == true ? Unchunk(body) : body;
                return (200, Array.Empty<byte>());
            }

            return objects.TryGetValue(path, out byte[] stored) ? (200, stored) : (404, Encoding.UTF8.GetBytes("<Error><Code>NoSuchKey</Code></Error>"));
        }

        // Each chunk is its size in hex (and maybe ";chunk-signature=..."), CRLF, the data, CRLF;
        // a chunk of size 0 ends the data, and trailers follow it.
        private static byte[] Unchunk(byte[] body)
        {
            using MemoryStream data = new();
            int start = 0;
            while (true)
            {
                int end = start;
                while (body[end] != '\r')
                {
                    end++;
                }

                int size = Convert.ToInt32(Encoding.ASCII.GetString(body, start, end - start).Split(';')[0], 16);
                if (size == 0)
                {
                    return data.ToArray();
                }

                data.Write(body, end + 2, size);
                start = end + 2 + size + 2;
            }
        }
    }
}
