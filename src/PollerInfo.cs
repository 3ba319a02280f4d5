/*
 * Holds a poller type name made of four dot-separated parts and converts between that text and its
 * parts. Parsing goes through the constructor or Parse, and ComposeFullName joins the parts back
 * with dots.
 */
using System;
using System.Text;

namespace ValteMex.Orion.Pollers.Framework
{
    public class PollerInfo
    {
        private const char PollerTypeDelimiter = '.';

        #region Properties

        public string NetObjectType
        {
            get;
            private set;
        }

        public string ResultType
        {
            get;
            private set;
        }

        public string PollingTechnology
        {
            get;
            private set;
        }

        public string PollingMethod
        {
            get;
            private set;
        }

        #endregion

        public PollerInfo(string fullname)
        {
            if (string.IsNullOrEmpty(fullname))
            {
                throw new ArgumentNullException("fullname");
            }

            // With a count of 4 the split stops after three dots, so any further dots stay in the
            // last part: "Node.Rate.SNMP.Get.V2" gives PollingMethod "Get.V2", and ComposeFullName
            // rebuilds the same text.
            string[] parts = fullname.Split(new[] { PollerTypeDelimiter }, 4, StringSplitOptions.None);

            // Fewer than three dots fails here, while empty parts such as those in "a..b.c" are
            // accepted as empty strings.
            if (parts.Length < 4)
            {
                throw new ArgumentException("Invalid poller fullname syntax.", "fullname");
            }

            NetObjectType = parts[0];
            ResultType = parts[1];
            PollingTechnology = parts[2];
            PollingMethod = parts[3];
        }

        /// <summary>
        /// With all parts empty, ComposeFullName returns "...".
        /// </summary>
        public PollerInfo()
        {
            NetObjectType = string.Empty;
            ResultType = string.Empty;
            PollingTechnology = string.Empty;
            PollingMethod = string.Empty;
        }

        public string ComposeFullName()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(NetObjectType);
            builder.Append(PollerTypeDelimiter);
            builder.Append(ResultType);
            builder.Append(PollerTypeDelimiter);
            builder.Append(PollingTechnology);
            builder.Append(PollerTypeDelimiter);
            builder.Append(PollingMethod);

            return builder.ToString();
    }

        public static PollerInfo Parse(string pollerType)
        {
            return new PollerInfo(pollerType);
        }
    }
}
