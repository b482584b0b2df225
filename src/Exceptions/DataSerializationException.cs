using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace WelvoNor.Exceptions
{
    /// <summary>
    /// The data serialization exception
    /// </summary>
    [Serializable]
    public class DataSerializationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSerializationException"/> class.
        /// </summary>
        public DataSerializationException()
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="DataSerializationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DataSerializationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSerializationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not null, the current exception is raised in a catch block that handles the inner exception.</param>        
        public DataSerializationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSerializationException"/> class.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected DataSerializationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Sets the SerializationInfo with information about the exception.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        #pragma warning disable S4039
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]

        #pragma warning restore S4039
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The exception adds no fields, so the base data is all that needs serializing; the
            // protected constructor restores it.
            base.GetObjectData(info, context);
        }
    }
}
