/*
 * An exception that carries an SNMP error number and a message formatted as "Error {number} -
 * {text}". Built from a response, it uses the response's own error number and description when
 * that number is non-zero. Otherwise it scans the returned OIDs for exception value types. Two
 * subclasses also carry the partial data from subtree walks and table reads, and both reject a
 * null partial result.
 */
using ValteMex.Net.SNMP;
using System;
using System.Collections.Generic;
using System.Text;

namespace ValteMex.Orion.Pollers.Framework.SNMP
{
    public class SnmpResponseException : Exception
    {
        public SnmpResponseException(SNMPResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            StringBuilder sb = new StringBuilder();
            uint errorNr = 0;
            // With no transport error, errorNr stays 0 unless some OID holds ENDOFMIB, EXCEPTION,
            // NOSUCHINSTANCE or NOSUCHOBJECT. Example: two such OIDs give 31002 with one "Invalid
            // OID" line each. A clean response yields "Error 0 - " with no text.
            if (response.ErrorNumber == 0)
            {
                foreach (var oid in response.OIDs)
                {
                    if (oid.ValueType == SNMPValueType.ENDOFMIB || oid.ValueType == SNMPValueType.EXCEPTION || oid.ValueType == SNMPValueType.NOSUCHINSTANCE || oid.ValueType == SNMPValueType.NOSUCHOBJECT)
                    {
                        errorNr = 31002;
                        sb.AppendFormat("Invalid OID-{0}-ValueType-{1}\n", oid.OID, oid.ValueType);
                    }
                }
            }
            else
            {
                errorNr = response.ErrorNumber;
                sb.Append(response.ErrorDescription);
            }
            SetValues(errorNr, sb.ToString());
        }

        public SnmpResponseException(uint errorNumber, string message)
        {
            SetValues(errorNumber, message);
        }

        private void SetValues(uint errorNumber, string message)
        {
            ErrorNumber = errorNumber;
            // The base Exception constructor never receives this text, so Message is overridden to
            // return it. Setting ErrorNumber later does not update the stored message.
            MessageInternal = string.Format("Error {0} - {1}", errorNumber, message);
        }
        public uint ErrorNumber { get; set; }

        public string MessageInternal { get; set; }

        public override string Message
        {
            get { return MessageInternal; }
        }
    }

    /// <summary>
    /// Keeps the OIDs collected before a subtree walk failed, so callers can still use what was
    /// read.
    /// </summary>
    public class SnmpSubTreeResponseException : SnmpResponseException
    {
        public SnmpSubTreeResponseException(SNMPResponse response, List<COID> partialResult)
            : base(response)
        {
            if (partialResult == null)
            {
                throw new ArgumentNullException("partialResult");
            }
            PartialResult = partialResult;
        }

        public SnmpSubTreeResponseException(uint errorNumber, string message, List<COID> partialResult)
            : base(errorNumber, message)
        {
            if (partialResult == null)
            {
                throw new ArgumentNullException("partialResult");
            }
            PartialResult = partialResult;
        }

        public List<COID> PartialResult { get; private set; }
    }

    /// <summary>
    /// Same as the subtree variant, but the partial data is a jagged array of table cells.
    /// </summary>
    public class SnmpTableResponseException : SnmpResponseException
    {
        public SnmpTableResponseException(SNMPResponse response, COID[][] partialResult)
            : base(response)
        {
            if (partialResult == null)
            {
                throw new ArgumentNullException("partialResult");
            }
            PartialResult = partialResult;
        }

        public SnmpTableResponseException(uint errorNumber, string message, COID[][] partialResult)
            : base(errorNumber, message)
        {
            if (partialResult == null)
            {
                throw new ArgumentNullException("partialResult");
            }
            PartialResult = partialResult;
        }

        public COID[][] PartialResult { get; private set; }
    }
}
