/*
 * Reads the appointment service address, user name and password from a job data map into read-only
 * properties when the object is constructed.
 */
using System;
using System.Collections.Generic;
using Jalbeno.Framework.Annotations;

namespace Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob
{
    public class AppointmentServiceConnectionData
    {
        /// <summary>
        /// Each of the three keys must be present, because the dictionary indexer throws
        /// KeyNotFoundException otherwise. A value that is not a string throws
        /// InvalidCastException, while a null value stays null.
        /// </summary>
        public AppointmentServiceConnectionData([NotNull] IDictionary<string, object> dataMap)
        {
            if (dataMap == null) throw new ArgumentNullException("dataMap");
            Address = (string)dataMap["AppointmentServiceAddress"];
            UserName = (string)dataMap["AppointmentServiceUserName"];
            Password = (string)dataMap["AppointmentServicePassword"];
        }

        public string Address { get; }

        public string UserName { get; }

        public string Password { get; }
    }
}
