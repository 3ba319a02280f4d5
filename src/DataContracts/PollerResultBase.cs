/*
 * Abstract serializable base for poll results, carrying an outcome and an optional error; ToString
 * reports only the outcome, e.g. "PollResult:Failed".
 */
using System;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.valtemex.com/2008/Orion", Name = "PollerResultBase")]
    public abstract class PollerResultBase
    {
        [DataMember]
        public ResultState Outcome { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResultError Error { get; set; }

        public PollerResultBase()
        {
            // A fresh result reads Unknown until the poller sets a real outcome.
            Outcome = ResultState.Unknown;
        }

        public override string ToString()
        {
            return string.Format("PollResult:{0}", Outcome);
        }
    }
}
