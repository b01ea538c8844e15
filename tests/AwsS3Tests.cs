using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Serenity.Functions;
using Stubs;
using Xunit;

namespace Serenity.Tests
{
    public class AwsS3Tests
    {
        [Fact]
        public async Task UploadStoresTheBytesUnderTheKey()
        {
            string prefix = Loopback.FreePrefix();
            using S3Server server = new(prefix);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", prefix);
            Environment.SetEnvironmentVariable("AWS_REGION", "us-east-1");
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test");
            byte[] art = new byte[70000];
            new Random(1).NextBytes(art);

            await AwsS3.upload(new MemoryStream(art), "0A1B.png", "album-art-bucket");

            using HttpClient client = new();
            Assert.Equal(art, await client.GetByteArrayAsync(prefix + "album-art-bucket/0A1B.png"));
        }
    }
}
