/*
 * Exception type adding nothing to Exception: a parameterless constructor plus the protected
 * constructor used when deserializing.
 */
namespace CrtImplementationDetails
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
