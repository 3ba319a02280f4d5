using System;
using System.Runtime.Serialization;
using ValteMex.Logging;

namespace ValteMex.Orion.Pollers.Framework
{

    /// <summary>
    /// This class provides an error code along with the descriptive message from the poller.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.valtemex.com/2008/Orion", Name = "ResultError")]
    public class ResultError
    {
        public const int ERROR_CODE_NO_OIDS_RETURNED = 0x0FA0;//4000

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        [DataMember(EmitDefaultValue = false)]
        public uint ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets any error messages.
        /// </summary>
        /// <value>The error message.</value>
        [DataMember(EmitDefaultValue = false)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gives code 0 and no message, which are both omitted on serialization.
        /// </summary>
        public ResultError()
            : this(0, null)
        {
        }

        public ResultError(uint errorCode)
            : this(errorCode, null)
        {
        }

        public ResultError(uint errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public override string ToString()
        {
            var result = new System.Text.StringBuilder("ResultError: ");

            // The code is printed in hex, so 4000 shows as FA0.
            result.AppendFormat("ErrorCode={0:X}", this.ErrorCode);
            // Only a null message is skipped. An empty string still adds the separator.
            if (ErrorMessage != null)
            {
                result.AppendFormat(", ErrorMessage={0}", this.ErrorMessage);
            }

            return result.ToString();
        }
    }
}
