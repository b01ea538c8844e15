using System.IO;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;

namespace Serenity.Functions
{
    public static class AwsS3
    {
        /// <summary>
        /// Puts the stream into the bucket under the key. The client is configured the AWS SDK's
        /// usual way: credentials, region, and an endpoint through AWS_ENDPOINT_URL_S3. A failure
        /// ends in the returned task and reaches no caller that does not wait for it.
        /// </summary>
        public static Task upload(Stream stream, string key, string bucket)
        {
            return Task.Run(async () =>
            {
                using AmazonS3Client client = new();
                await client.PutObjectAsync(new PutObjectRequest { InputStream = stream, Key = key, BucketName = bucket });
            });
        }
    }
}
