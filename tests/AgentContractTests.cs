/*
 * Checks what the agent relies on from the job and its execution context: name and description
 * come out the same under English and German cultures, SettingsType resolves to the settings
 * class, and DataMap keys ignore case.
 */
using System;
using System.Globalization;
using Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob;
using Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob.Settings;
using Jalbeno.JobAgent.Jobs;
using Xunit;

namespace Jalbeno.JobAgent.Tests
{
    public class AgentContractTests
    {
        [Fact]
        public void JobDescribesItselfToTheAgent()
        {
            var job = new ExchangeCalendarSynchronisationJob.ExchangeCalendarSynchronisationJob();
            foreach (var culture in new[] { new CultureInfo("en-US"), new CultureInfo("de-DE") })
            {
                Assert.Equal("DAiS - Exchange Calendar Synchronisation", job.GetName(culture));
                Assert.Equal("Synchronises Department Appointments with Exchange Server.", job.GetDescription(culture));
            }
            Assert.Equal(typeof(ExchangeCalendarSynchronisationJobSettings), Type.GetType(job.SettingsType));
        }

        [Fact]
        public void DataMapKeysIgnoreCase()
        {
            var dataMap = new AgentJobExecutionContext().DataMap;
            dataMap.Add("key", "value");
            Assert.Equal("value", dataMap["KEY"]);
            // A key that differs only in case counts as the same key, so Add throws instead of
            // storing a second entry.
            Assert.Throws<ArgumentException>(() => dataMap.Add("KEY", "other"));
        }
    }
}
