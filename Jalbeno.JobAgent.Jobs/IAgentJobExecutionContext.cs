/*
 * Minimal context passed to a job's Execute, exposing only the data map.
 */
using System.Collections.Generic;

namespace Jalbeno.JobAgent.Jobs
{
    public interface IAgentJobExecutionContext
    {
        IDictionary<string, object> DataMap { get; }
    }
}
