// Stands in for AWSSDK.Lambda (the AWS Lambda client; the functions themselves can't be run here): each invocation
// is recorded, with the client's endpoint, and answered as accepted without running anything.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Lambda.Model;
using Amazon.Runtime;

namespace Amazon.Lambda
{
    public class AmazonLambdaConfig
    {
        public string ServiceURL { get; set; }
        public RegionEndpoint RegionEndpoint { get; set; }
    }

    public sealed class InvocationType
    {
        public static readonly InvocationType Event = new InvocationType("Event");
        public static readonly InvocationType RequestResponse = new InvocationType("RequestResponse");
        public static readonly InvocationType DryRun = new InvocationType("DryRun");

        private InvocationType(string value) => Value = value;

        public string Value { get; }

        public override string ToString() => Value;
    }

    public class AmazonLambdaClient : IDisposable
    {
        /// <summary>Every invocation made through any client of this process, oldest first.</summary>
        public static readonly ConcurrentQueue<InvokeRequest> Invocations = new ConcurrentQueue<InvokeRequest>();

        /// <summary>
        /// This stub ignores the credentials and keeps only the config, unlike the real client,
        /// which signs each request with them.
        /// </summary>
        public AmazonLambdaClient(AWSCredentials credentials, AmazonLambdaConfig config)
        {
            Config = config;
        }

        public AmazonLambdaConfig Config { get; }

        public InvokeResponse Invoke(InvokeRequest request)
        {
            if (string.IsNullOrEmpty(request.FunctionName))
                throw new ArgumentException("FunctionName is required.");
            Invocations.Enqueue(request);
            // The returned Payload is always an empty stream here, while the real client fills it
            // with the function's response for RequestResponse calls.
            return new InvokeResponse
            {
                StatusCode = request.InvocationType == InvocationType.Event ? 202 : request.InvocationType == InvocationType.DryRun ? 204 : 200,
                ExecutedVersion = "$LATEST",
                Payload = new MemoryStream()
            };
        }

        public Task<InvokeResponse> InvokeAsync(InvokeRequest request, CancellationToken cancellationToken = default(CancellationToken)) =>
            Task.Run(() => Invoke(request), cancellationToken);

        public void Dispose()
        {
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class InvokeRequest
    {
        public string FunctionName { get; set; }
        public InvocationType InvocationType { get; set; }
        public string Payload { get; set; }
    }

    public class InvokeResponse
    {
        public int StatusCode { get; set; }
        public string ExecutedVersion { get; set; }
        public MemoryStream Payload { get; set; }
    }
}
