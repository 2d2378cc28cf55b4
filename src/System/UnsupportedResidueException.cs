/*
 * Declares ten exception types that signal specific failures while parsing input and building
 * structures. All derive directly from Exception and sit in the System namespace, so any file with
 * using System can name them without another import. Each offers the three usual public
 * constructors, which pass the message and inner exception to Exception, plus a protected
 * constructor taking serialization data.
 */
using System;
using System.Runtime.Serialization;

namespace System
{
    [Serializable]
    public class UnsupportedResidueException : Exception
    {
        public UnsupportedResidueException()
            : base()
        {
        }

        /// <summary>
        /// The message passed here is what Main prints after !!! for UnsupportedResidueException,
        /// followed by a hint to use -h.
        /// </summary>
        public UnsupportedResidueException(string message) : base(message)
        {
        }

        public UnsupportedResidueException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected UnsupportedResidueException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    public class UnsupportedCHARMMResidueException : Exception
    {
        public UnsupportedCHARMMResidueException()
            : base()
        {
        }

        public UnsupportedCHARMMResidueException(string message)
            : base(message)
        {
        }

        public UnsupportedCHARMMResidueException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected UnsupportedCHARMMResidueException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    /// <summary>
    /// In PosProcessor.link this exception ends the search at one residue: it is caught, the node's
    /// rotation counter is reset, and false is returned so the caller backtracks. Main reports any
    /// that reach it as unresolved collisions.
    /// </summary>
    public class UnresolvedAtomicCollisionException : Exception
    {
        public UnresolvedAtomicCollisionException()
            : base()
        {
        }

        public UnresolvedAtomicCollisionException(string message)
            : base(message)
        {
        }

        public UnresolvedAtomicCollisionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected UnresolvedAtomicCollisionException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Thrown by PosProcessor.joinResidues when a parent does not list a child's link atom; Main
    /// reports it as an input format error.
    /// </summary>
    public class InputFormatException : Exception
    {
        public InputFormatException()
            : base()
        {
        }

        public InputFormatException(string message)
            : base(message)
        {
        }

        public InputFormatException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InputFormatException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    public class InputFileFormatException : Exception
    {
        public InputFileFormatException()
            : base()
        {
        }

        public InputFileFormatException(string message)
            : base(message)
        {
        }

        public InputFileFormatException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InputFileFormatException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Main reports this as a rotation error, with no PDB file built.
    /// </summary>
    public class DihedralAngleException : Exception
    {
        public DihedralAngleException()
            : base()
        {
        }

        public DihedralAngleException(string message)
            : base(message)
        {
        }

        public DihedralAngleException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DihedralAngleException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Main reports this as a connection error caused by the linkage specification.
    /// </summary>
    public class InvalidLinkageException : Exception
    {
        public InvalidLinkageException()
            : base()
        {
        }

        public InvalidLinkageException(string message)
            : base(message)
        {
        }

        public InvalidLinkageException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InvalidLinkageException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    public class NoSuchAtomException : Exception
    {
        public NoSuchAtomException()
            : base()
        {
        }

        public NoSuchAtomException(string message)
            : base(message)
        {
        }

        public NoSuchAtomException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NoSuchAtomException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    public class EmptyAtomNameException : Exception
    {
        public EmptyAtomNameException()
            : base()
        {
        }

        public EmptyAtomNameException(string message)
            : base(message)
        {
        }

        public EmptyAtomNameException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected EmptyAtomNameException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    public class MissingTemplateFileException : Exception
    {

        public MissingTemplateFileException()
            : base()
        {
        }

        public MissingTemplateFileException(string message)
            : base(message)
        {
        }

        public MissingTemplateFileException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected MissingTemplateFileException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
