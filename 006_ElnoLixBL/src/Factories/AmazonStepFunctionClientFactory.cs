using Amazon;
using Amazon.Lambda;
using Amazon.Runtime;
using Amazon.Runtime.CredentialManagement;
using Amazon.StepFunctions;
using System;
using System.Configuration;

namespace ElnoLix.BL.Factories
{
    /// <summary>
    /// Class AmazonStepFunctionClientFactory.
    /// </summary>
    public static class AmazonStepFunctionClientFactory
    {
        /// <summary>
        /// The amazon local URL
        /// </summary>
        private static readonly string amazonLocalUrl = ConfigurationManager.AppSettings["AmazonLocalUrl"];
        /// <summary>
        /// The environment name
        /// </summary>
        private static readonly string EnvironmentName = Environment.GetEnvironmentVariable("NETCORE_ENVIRONMENT");
        /// <summary>
        /// The shared credentials file
        /// </summary>
        private static readonly string SharedCredentialsFile = Environment.GetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE");


        /// <summary>
        /// Creates the amazon step function client.
        /// </summary>
        /// <returns>AmazonStepFunctionsClient.</returns>
        public static AmazonStepFunctionsClient CreateAmazonStepFunctionClient()
        {
            // The region is fixed to EU West 1. The AmazonLocalUrl setting is not applied to this
            // client.
            var config = new AmazonStepFunctionsConfig
            {
                RegionEndpoint = RegionEndpoint.EUWest1
            };

            // The path comes from AWS_SHARED_CREDENTIALS_FILE, read once when the class is first
            // used.
            var credentialsFile = new SharedCredentialsFile(SharedCredentialsFile);
            // The profile name depends on the environment. For example, NETCORE_ENVIRONMENT
            // "Staging" selects "elnolix_s3_profile_Staging".
            credentialsFile.TryGetProfile("elnolix_s3_profile_" + EnvironmentName, out var profile);

            // If the profile or its credentials cannot be resolved, null credentials are passed to
            // the client.
            AWSCredentials awsCredentials = null;
            if (profile != null)
            {
                AWSCredentialsFactory.TryGetAWSCredentials(profile, credentialsFile, out awsCredentials);
            }

            var client = new AmazonStepFunctionsClient(awsCredentials, config);

            return client;
        }
    }
}
