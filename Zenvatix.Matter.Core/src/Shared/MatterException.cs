using System;

namespace Zenvatix.Matter.Shared;

/// <summary>
/// Base of the library's own exceptions.
/// </summary>
public class MatterException : Exception
{
    public MatterException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// A discovery that could not be carried out.
/// </summary>
public class MatterDiscoveryException : MatterException
{
    public MatterDiscoveryException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// The mDNS layer could not be started.
/// </summary>
public class MatterMdnsInitialisationException : MatterException
{
    public MatterMdnsInitialisationException(string message, Exception innerException) : base(message, innerException) { }
}
