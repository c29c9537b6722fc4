// The job agent's part, and no more: creates the job, configures it from the settings file that the
// first argument names, fills the run's DataMap from appSettings and from key=value arguments, and runs it.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Common.Logging;
using Common.Logging.Simple;
using Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob;
using Jalbeno.JobAgent.Jobs;

namespace JobAgent
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            LogManager.Adapter = new ConsoleOutLoggerFactoryAdapter();
            Run(args, ConfigurationManager.AppSettings);
        }

        public static void Run(string[] args, NameValueCollection appSettings)
        {
            var job = new ExchangeCalendarSynchronisationJob();
            Console.WriteLine(job.GetName(CultureInfo.CurrentUICulture));
            Console.WriteLine(job.GetDescription(CultureInfo.CurrentUICulture));
            using (var settings = File.OpenRead(args[0]))
            {
                job.Configure(new XmlSerializer(Type.GetType(job.SettingsType, true)).Deserialize(settings));
            }
            var executionContext = new AgentJobExecutionContext();
            foreach (var key in appSettings.AllKeys)
            {
                executionContext.DataMap[key] = appSettings[key];
            }
            foreach (var pair in args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)))
            {
                executionContext.DataMap[pair[0]] = pair[1];
            }
            job.Execute(executionContext);
        }
    }
}
