// Stands in for AWSSDK.StepFunctions (the AWS Step Functions client; the state machines can't be run here): each
// started execution is recorded with its input and gets an execution ARN; stopping one marks it aborted.
using System;
using System.Collections.Concurrent;
using Amazon;
using Amazon.Runtime;
using Amazon.StepFunctions.Model;

namespace Amazon.StepFunctions
{
    public class AmazonStepFunctionsConfig
    {
        public RegionEndpoint RegionEndpoint { get; set; }
        public string ServiceURL { get; set; }
    }

    public class AmazonStepFunctionsClient : IDisposable
    {
        /// <summary>Every execution started through any client of this process, by execution ARN.</summary>
        public static readonly ConcurrentDictionary<string, Execution> Executions = new ConcurrentDictionary<string, Execution>();

        /// <summary>
        /// The credentials are ignored in this stub, which sends nothing to AWS; the real client
        /// signs each request with them.
        /// </summary>
        public AmazonStepFunctionsClient(AWSCredentials credentials, AmazonStepFunctionsConfig config)
        {
            Config = config;
        }

        public AmazonStepFunctionsConfig Config { get; }

        /// <summary>arn:aws:states:REGION:ACCOUNT:stateMachine:NAME gives arn:aws:states:REGION:ACCOUNT:execution:NAME:ID.</summary>
        public StartExecutionResponse StartExecution(StartExecutionRequest request)
        {
            var parts = (request.StateMachineArn ?? "").Split(':');
            // Any ARN of this shape is accepted whether or not the state machine exists, and bad
            // input gives a plain AmazonServiceException, where the SDK throws
            // InvalidArnException, ExecutionAlreadyExistsException or
            // ExecutionDoesNotExistException.
            if (parts.Length < 7 || parts[5] != "stateMachine")
                throw new AmazonServiceException("Invalid State Machine Arn: '" + request.StateMachineArn + "'");
            string name = string.IsNullOrEmpty(request.Name) ? Guid.NewGuid().ToString() : request.Name;
            string arn = string.Join(":", parts[0], parts[1], parts[2], parts[3], parts[4], "execution", parts[6], name);
            // Status stays RUNNING until StopExecution, since nothing runs the state machine here.
            var execution = new Execution { ExecutionArn = arn, StateMachineArn = request.StateMachineArn, Input = request.Input, Status = "RUNNING", StartDate = DateTime.UtcNow };
            if (!Executions.TryAdd(arn, execution))
                throw new AmazonServiceException("Execution Already Exists: '" + arn + "'");
            return new StartExecutionResponse { ExecutionArn = arn, StartDate = execution.StartDate, HttpStatusCode = System.Net.HttpStatusCode.OK };
        }

        public StopExecutionResponse StopExecution(StopExecutionRequest request)
        {
            if (request.ExecutionArn == null || !Executions.TryGetValue(request.ExecutionArn, out var execution))
                throw new AmazonServiceException("Execution Does Not Exist: '" + request.ExecutionArn + "'");
            lock (execution)
            {
                if (execution.Status == "RUNNING")
                {
                    execution.Status = "ABORTED";
                    execution.StopDate = DateTime.UtcNow;
                    execution.Cause = request.Cause;
                    execution.Error = request.Error;
                }
                return new StopExecutionResponse { StopDate = execution.StopDate ?? DateTime.UtcNow, HttpStatusCode = System.Net.HttpStatusCode.OK };
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace Amazon.StepFunctions.Model
{
    public class Execution
    {
        public string ExecutionArn { get; set; }
        public string StateMachineArn { get; set; }
        public string Input { get; set; }
        public string Status { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? StopDate { get; set; }
        public string Cause { get; set; }
        public string Error { get; set; }
    }

    public class StartExecutionRequest
    {
        public string StateMachineArn { get; set; }
        public string Name { get; set; }
        public string Input { get; set; }
    }

    public class StartExecutionResponse : AmazonWebServiceResponse
    {
        public string ExecutionArn { get; set; }
        public DateTime StartDate { get; set; }
    }

    public class StopExecutionRequest
    {
        public string ExecutionArn { get; set; }
        public string Cause { get; set; }
        public string Error { get; set; }
    }

    public class StopExecutionResponse : AmazonWebServiceResponse
    {
        public DateTime StopDate { get; set; }
    }
}
