// Stand-in for the EWS Managed API's appointments and extended properties, on the store of ExchangeService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum MapiPropertyType { String }

    public enum SendInvitationsMode { SendToNone }

    public enum SendInvitationsOrCancellationsMode { SendToNone }

    public enum ConflictResolutionMode { AlwaysOverwrite }

    public enum DeleteMode { HardDelete }

    public class ExtendedPropertyDefinition
    {
        /// <summary>
        /// The MAPI type argument is dropped and loaded values always come back as strings, whereas
        /// EWS keeps the type on the definition and converts values by it.
        /// </summary>
        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Name = name;
        }

        public Guid PropertySetId { get; }
        public string Name { get; }

        public string Id => PropertySetId.ToString("B") + Name;
    }

    public class ExtendedProperty
    {
        public ExtendedPropertyDefinition PropertyDefinition { get; internal set; }
        public object Value { get; internal set; }
    }

    public class Appointment
    {
        private readonly ExchangeService service;
        private readonly List<XElement> propertiesNotLoaded = new List<XElement>();
        private FolderId folderId;
        private string id;

        public Appointment(ExchangeService service)
        {
            this.service = service;
        }

        // A stored appointment, with the extended properties that the property set names.
        internal Appointment(ExchangeService service, FolderId folderId, XElement stored, PropertySet propertySet) : this(service)
        {
            this.folderId = folderId;
            id = (string)stored.Attribute("Id");
            Start = (DateTime)stored.Element("Start");
            End = (DateTime)stored.Element("End");
            Subject = (string)stored.Element("Subject");
            Body = (string)stored.Element("Body");
            IsAllDayEvent = (bool)stored.Element("IsAllDayEvent");
            IsReminderSet = (bool)stored.Element("IsReminderSet");
            foreach (var property in stored.Elements("ExtendedProperty"))
            {
                var definition = propertySet.AdditionalProperties.FirstOrDefault(
                    d => d.PropertySetId == (Guid)property.Attribute("PropertySetId") && d.Name == (string)property.Attribute("Name"));
                if (definition == null)
                {
                    propertiesNotLoaded.Add(property);
                }
                else
                {
                    SetExtendedProperty(definition, (string)property);
                }
            }
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeZoneInfo StartTimeZone { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsAllDayEvent { get; set; }
        public bool IsReminderSet { get; set; }
        public List<ExtendedProperty> ExtendedProperties { get; } = new List<ExtendedProperty>();

        public void SetExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            ExtendedProperties.RemoveAll(p => p.PropertyDefinition.Id == definition.Id);
            ExtendedProperties.Add(new ExtendedProperty { PropertyDefinition = definition, Value = value });
        }

        /// <summary>
        /// Calling Save on an appointment that already has an ID stores a second copy under a new
        /// ID in this stub, whereas EWS throws InvalidOperationException and expects Update.
        /// </summary>
        public void Save(FolderId parentFolderId, SendInvitationsMode sendInvitationsMode)
        {
            var folder = service.Open("CreateItem", parentFolderId);
            folderId = parentFolderId;
            id = Guid.NewGuid().ToString("N");
            folder.Add(ToXml());
            service.Save(folder);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsMode)
        {
            var folder = service.Open("UpdateItem", folderId);
            Stored(folder).ReplaceWith(ToXml());
            service.Save(folder);
        }

        public void Delete(DeleteMode deleteMode)
        {
            var folder = service.Open("DeleteItem", folderId);
            Stored(folder).Remove();
            service.Save(folder);
        }

        private XElement Stored(XElement folder)
        {
            return folder.Elements("Appointment").Single(e => (string)e.Attribute("Id") == id);
        }

        private XElement ToXml()
        {
            return new XElement("Appointment", new XAttribute("Id", id),
                new XElement("Start", Start),
                new XElement("End", End),
                new XElement("Subject", Subject),
                new XElement("Body", Body),
                new XElement("IsAllDayEvent", IsAllDayEvent),
                new XElement("IsReminderSet", IsReminderSet),
                ExtendedProperties.Select(p => new XElement("ExtendedProperty",
                    new XAttribute("PropertySetId", p.PropertyDefinition.PropertySetId),
                    new XAttribute("Name", p.PropertyDefinition.Name),
                    p.Value)),
                propertiesNotLoaded);
        }
    }
}
