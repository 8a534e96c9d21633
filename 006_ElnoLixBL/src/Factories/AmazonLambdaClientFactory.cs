/*
 * Builds an AWS Lambda client that points at the endpoint in the AmazonLocalUrl app setting and
 * takes its credentials from a per-environment profile in the shared credentials file. The three
 * static fields are read once, on first use of the class, so later changes to the setting or to
 * the environment variables are not seen.
 */
using Amazon;
using Amazon.Lambda;
using Amazon.Runtime;
using Amazon.Runtime.CredentialManagement;
using System;
using System.Configuration;

namespace ElnoLix.BL.Factories
{
    /// <summary>
    /// Class AmazonLambdaClientFactory.
    /// </summary>
    public static class AmazonLambdaClientFactory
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
        /// Creates the amazon lambda client.
        /// </summary>
        /// <returns>AmazonLambdaClient.</returns>
        public static AmazonLambdaClient CreateAmazonLambdaClient()
        {
            // ServiceURL is set instead of a region, so requests go to the configured endpoint.
            var config = new AmazonLambdaConfig
            {
                ServiceURL = amazonLocalUrl
            };

            var credentialsFile = new SharedCredentialsFile(SharedCredentialsFile);
            // The return value is ignored; a missing profile shows up as a null profile.
            credentialsFile.TryGetProfile("elnolix_s3_profile_" + EnvironmentName, out var profile);

            AWSCredentials awsCredentials = null;
            if (profile != null)
            {
                AWSCredentialsFactory.TryGetAWSCredentials(profile, credentialsFile, out awsCredentials);
            }

            // If no profile was found, awsCredentials is still null here and is handed to the
            // client unchanged.
            var client = new AmazonLambdaClient(awsCredentials, config);

            return client;
        }
    }
}
