/*
 * Contract for a job: an id, a name and description for a given culture, a settings type string, a
 * concurrency flag and execution against a context.
 */
using System.Globalization;

namespace Jalbeno.JobAgent.Jobs
{
    public interface IAgentJob
    {
        string GetName(CultureInfo cultureInfo);

        string Id { get; }

        string GetDescription(CultureInfo cultureInfo);

        string SettingsType { get; }

        bool DisallowConcurrentExecution { get; }

        void Execute(IAgentJobExecutionContext executionContext);
    }
}
