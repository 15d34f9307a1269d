/*
 * Writes agent parameters to a file path, either once or with bounded retries and a delay,
 * reporting success.
 */
namespace RemoteControl.MSPA
{
    public interface IMSPAAgentParametersSerializer
    {
        void SerializeAgentParameters(string filePath);
        bool SerializeAgentParametersWithRetry(string filePath, int allowedRetries, int retryDelayMs);
    }
}
