// Stand-in for the EWS Managed API's calendar folders and views, on the store of ExchangeService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName { Calendar }

    public enum BasePropertySet { FirstClassProperties }

    public class FolderId
    {
        public FolderId(WellKnownFolderName folderName, string mailbox)
        {
            Mailbox = mailbox;
        }

        internal FolderId(string mailbox, string uniqueId)
        {
            Mailbox = mailbox;
            UniqueId = uniqueId;
        }

        internal string Mailbox { get; }

        internal string UniqueId { get; }
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }
    }

    public class PropertySet
    {
        /// <summary>
        /// The base property set is ignored, so appointments found here always carry every stored
        /// field, whereas EWS returns only what the property set asks for.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet, params ExtendedPropertyDefinition[] additionalProperties)
        {
            AdditionalProperties = additionalProperties;
        }

        public ExtendedPropertyDefinition[] AdditionalProperties { get; }
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
        public PropertySet PropertySet { get; set; }
    }

    public class FindItemsResults<TItem> : List<TItem>
    {
        internal FindItemsResults(IEnumerable<TItem> items) : base(items)
        {
        }

        /// <summary>
        /// Always equals the number of items returned here, whereas in EWS it is the total of
        /// matching items on the server, which can exceed the items returned.
        /// </summary>
        public int TotalCount => Count;
    }

    public class CalendarFolder
    {
        private readonly ExchangeService service;

        public CalendarFolder(ExchangeService service)
        {
            this.service = service;
        }

        public FolderId Id { get; private set; }
        public string DisplayName { get; set; }

        public static CalendarFolder Bind(ExchangeService service, FolderId id)
        {
            var folder = service.Open("GetFolder", id);
            return new CalendarFolder(service) { Id = id, DisplayName = (string)folder.Attribute("DisplayName") };
        }

        public List<CalendarFolder> FindFolders(FolderView view)
        {
            return service.Open("FindFolder", Id).Elements("Folder").Take(view.PageSize)
                .Select(f => new CalendarFolder(service) { Id = new FolderId(Id.Mailbox, (string)f.Attribute("Id")), DisplayName = (string)f.Attribute("DisplayName") })
                .ToList();
        }

        public void Save(FolderId parentFolderId)
        {
            var parent = service.Open("CreateFolder", parentFolderId);
            Id = new FolderId(parentFolderId.Mailbox, Guid.NewGuid().ToString("N"));
            parent.Add(new XElement("Folder", new XAttribute("Id", Id.UniqueId), new XAttribute("DisplayName", DisplayName)));
            service.Save(parent);
        }

        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            return new FindItemsResults<Appointment>(service.Open("FindItem", Id).Elements("Appointment")
                .Select(e => new Appointment(service, Id, e, view.PropertySet))
                .Where(a => a.Start < view.EndDate && a.End > view.StartDate));
        }
    }
}
