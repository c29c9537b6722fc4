/*
 * xUnit builds a new instance for each test, so each test gets its own temporary copy of the
 * sample files, its own port and service host, and its own captured console, which the assertions
 * search for log and trace lines; Dispose undoes all three. Run fills appSettings from
 * JobAgent.exe.config, aims them at this test's host and store, and passes extra key=value
 * arguments that override single settings for that run. Results are read back from the store file
 * through Calendar.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using Common.Logging;
using Common.Logging.Simple;
using Xunit;

namespace Jalbeno.JobAgent.Tests
{
    // Runs the job as the example job agent does, on the service stand-in and a copy of the sample store.
    public class ExchangeCalendarSynchronisationJobTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter standardOutput = Console.Out;
        private readonly string address;
        private readonly ServiceHost host;

        public ExchangeCalendarSynchronisationJobTests()
        {
            Directory.CreateDirectory(folder);
            foreach (var file in new[] { "appointments.xml", "exchange.xml", "settings.xml" })
            {
                // Relative source paths, so the three sample files must sit in the test's working
                // directory; only the copies are changed.
                File.Copy(file, Path.Combine(folder, file));
            }
            // Port 0 lets the system pick a free loopback port; the listener only serves to learn
            // that number and is stopped so the service host can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppointmentServiceStandIn.Program.Open(address, FilePath("appointments.xml"));
            LogManager.Adapter = new ConsoleOutLoggerFactoryAdapter();
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(standardOutput);
            host.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SynchronisesTheDutiesAndUpdatesThemOnTheNextRun()
        {
            var store = XDocument.Load(FilePath("exchange.xml"));
            // An entry of the mailbox owner's own, with no extended property, in the first
            // mailbox's calendar; the assertions expect it to survive both runs as
            // Dentist||false|.
            store.Root.Element("Mailbox").Element("Calendar").Add(new XElement("Appointment", new XAttribute("Id", "own"),
                new XElement("Start", DateTime.Today.AddDays(1)), new XElement("End", DateTime.Today.AddDays(2)),
                new XElement("Subject", "Dentist"), new XElement("Body"), new XElement("IsAllDayEvent", false), new XElement("IsReminderSet", true)));
            store.Save(FilePath("exchange.xml"));

            Run();

            Assert.Equal(new[] { "Dentist||false|", "Early shift (Surgery)|Early shift, department Surgery|false|101", "On call (Surgery)|On call, department Surgery|true|102" },
                Calendar("anna.berg@example.com"));
            Assert.Equal(new[] { "Late shift (Radiology)|Late shift, department Radiology|false|201" }, Calendar("jonas.lind@example.com"));
            Assert.Contains("Skipping Eva Falk because email address is missing.", output.ToString());
            // Run returned normally, so the job is expected to log the failure for this mailbox
            // and go on with the others.
            Assert.Contains("Synchronizing appointments for carl.dahl@example.com failed.", output.ToString());

            var data = XDocument.Load(FilePath("appointments.xml"));
            data.Descendants("Duty").Single(d => (string)d.Attribute("Id") == "101").SetAttributeValue("Title", "Night shift");
            data.Descendants("Duty").Single(d => (string)d.Attribute("Id") == "102").Remove();
            data.Save(FilePath("appointments.xml"));

            Run();

            Assert.Equal(new[] { "Dentist||false|", "Night shift (Surgery)|Night shift, department Surgery|false|101" }, Calendar("anna.berg@example.com"));
            Assert.Single(Calendar("jonas.lind@example.com"));
        }

        [Fact]
        public void WritesIntoTheNamedCalendarCreatedOnce()
        {
            File.WriteAllText(FilePath("settings.xml"), File.ReadAllText(FilePath("settings.xml")).Replace("<CalendarName></CalendarName>", "<CalendarName>Duties</CalendarName>"));

            Run();
            Run();

            // Calendar's Single on the display name would throw had a second Duties folder been
            // created, and two appointments after two runs show the second run added no copies.
            Assert.Empty(Calendar("anna.berg@example.com"));
            Assert.Equal(2, Calendar("anna.berg@example.com", "Duties").Length);
        }

        [Fact]
        public void SignsInWithTheUserNameAndSkipsSigningInWithout()
        {
            var exception = Assert.Throws<Exception>(() => Run("AppointmentServicePassword=wrong"));
            Assert.Equal("Authentication failed.", exception.Message);
            Assert.Empty(Calendar("jonas.lind@example.com"));

            Run("AppointmentServiceUserName=");

            Assert.Single(Calendar("jonas.lind@example.com"));
        }

        [Fact]
        public void SynchronisesTheRunsDepartmentsWithExchangeTracing()
        {
            // Expected: only department 2 is synchronised; the stub prints a trace line only when
            // tracing is on with a flag other than None, naming the impersonated mailbox.
            Run("RunSettings.DepartmentIds=2", "ExchangeTraceEnabled=true", "ExchangeTraceFlags=EwsRequest");

            Assert.Empty(Calendar("anna.berg@example.com"));
            Assert.Single(Calendar("jonas.lind@example.com"));
            Assert.Contains("EwsRequest: CreateItem in mailbox jonas.lind@example.com", output.ToString());
            // The job is expected to have installed a certificate callback that rejects a chain
            // error; had it none, this call would throw NullReferenceException.
            Assert.False(ServicePointManager.ServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void LeavesTheStoreAloneWithoutAnAppointmentServiceAddress()
        {
            var store = File.ReadAllText(FilePath("exchange.xml"));

            Run("AppointmentServiceAddress=");

            Assert.Equal(store, File.ReadAllText(FilePath("exchange.xml")));
        }

        private string FilePath(string file)
        {
            return Path.Combine(folder, file);
        }

        private void Run(params string[] arguments)
        {
            var appSettings = new NameValueCollection();
            foreach (var setting in XDocument.Load("JobAgent.exe.config").Descendants("add"))
            {
                appSettings.Add((string)setting.Attribute("key"), (string)setting.Attribute("value"));
            }
            appSettings["AppointmentServiceAddress"] = address;
            // A file URI, since the Exchange stub loads the store from Url.LocalPath.
            appSettings["ExchangeServiceUrl"] = new Uri(FilePath("exchange.xml")).AbsoluteUri;
            global::JobAgent.Program.Run(new[] { FilePath("settings.xml") }.Concat(arguments).ToArray(), appSettings);
        }

        private string[] Calendar(string mailbox, string folderName = null)
        {
            var calendar = XDocument.Load(FilePath("exchange.xml")).Root.Elements("Mailbox")
                .Single(m => (string)m.Attribute("SmtpAddress") == mailbox).Element("Calendar");
            var calendarFolder = folderName == null ? calendar : calendar.Elements("Folder").Single(f => (string)f.Attribute("DisplayName") == folderName);
            // A missing Body or ExtendedProperty element casts to null, which string.Join writes
            // as empty; only the first ExtendedProperty is read, and Single throws if the mailbox
            // or folder is missing or repeated.
            return calendarFolder.Elements("Appointment")
                .Select(a => string.Join("|", (string)a.Element("Subject"), (string)a.Element("Body"), (string)a.Element("IsAllDayEvent"), (string)a.Element("ExtendedProperty")))
                .ToArray();
        }
    }
}
