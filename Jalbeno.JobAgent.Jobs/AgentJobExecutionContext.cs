/*
 * Mutable execution context that pairs an untyped settings object with a data map shared during a
 * run.
 */
using System;
using System.Collections.Generic;

namespace Jalbeno.JobAgent.Jobs
{
    public class AgentJobExecutionContext : IAgentJobExecutionContext
    {
        public AgentJobExecutionContext()
        {
            // Keys compare ordinally ignoring case, so "Path" and "path" address one entry.
            this.DataMap = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public object JobRunSettings { get; set; }

        public IDictionary<string, object> DataMap { get; }
    }
}
