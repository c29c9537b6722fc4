// Stand-in for the EWS Managed API's ExchangeService: no Exchange server is called. The mailboxes
// live in the XML file that Url points at; each request reads it and each change writes it back.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ConnectingIdType { SmtpAddress }

    [Flags]
    public enum TraceFlags { None = 0, EwsRequest = 1, EwsResponse = 2 }

    public class WebCredentials
    {
        public WebCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class ExchangeService
    {
        public Uri Url { get; set; }
        public WebCredentials Credentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; }

        internal XElement Open(string operation, FolderId folderId)
        {
            if (TraceEnabled && TraceFlags != TraceFlags.None)
            {
                Console.WriteLine("EWS {0}: {1} in mailbox {2}", TraceFlags, operation, ImpersonatedUserId?.Id);
            }
            // The mailbox is chosen by the FolderId alone and the credentials are never checked,
            // whereas EWS authenticates them and needs impersonation rights to reach another
            // user's mailbox.
            var mailbox = XDocument.Load(Url.LocalPath).Root.Elements("Mailbox")
                .FirstOrDefault(m => (string)m.Attribute("SmtpAddress") == folderId.Mailbox);
            if (mailbox == null)
            {
                throw new InvalidOperationException("The SMTP address has no mailbox associated with it: " + folderId.Mailbox);
            }
            var calendar = mailbox.Element("Calendar");
            return folderId.UniqueId == null ? calendar : calendar.Elements("Folder").Single(f => (string)f.Attribute("Id") == folderId.UniqueId);
        }

        internal void Save(XElement changedFolder)
        {
            changedFolder.Document.Save(Url.LocalPath);
        }
    }
}
