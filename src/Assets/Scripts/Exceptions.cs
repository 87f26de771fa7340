/*
 * Exception types for missing attributes, entity fields and layers, and for layer decoding
 * failures. Each one carries a message built from its arguments.
 */
using System;

#region Attribute Exceptions

public class AttributeNotFoundException : Exception
{
    public AttributeNotFoundException(string attribute) : base(attribute)
    {
    }
}

#endregion

#region Entity Exceptions

public class EntityFieldNotFoundException : Exception
{
    public EntityFieldNotFoundException(string layer, string key, string field) : base(
        "Field '" + field + "' not found for entity with key '" + key + "' in layer '" + layer + "'")
    {
    }
}

#endregion

#region Layer Exceptions

public class LayerDecodingException : Exception
{
    public Exception innerException;

    public string layer;

    /// <summary>
    /// Only the composed message reaches the base Exception; the cause is kept in the public
    /// innerException field.
    /// </summary>
    public LayerDecodingException(string layer, string message, Exception innerException) : base(
            GetLayerDecodingExceptionMessage(layer, message, innerException)
        )
    {
        this.layer = layer;
        this.innerException = innerException;
    }

    public static string GetLayerDecodingExceptionMessage(string layer, string message,
        Exception innerException)
    {
        // For layer "a", message "b" and a cause with message "c", the result is
        // "LayerDecodingException[a]: b, InnerException[c]". A YAML error that wraps a
        // serialization error appends that inner error's message instead, and a null cause adds
        // nothing.
        var r = "LayerDecodingException[" + layer + "]: " + message;
        if (innerException != null)
            if (innerException is YamlDotNet.Core.YamlException &&
                innerException.InnerException is System.Runtime.Serialization.SerializationException)
                r += "; the error is: " + innerException.InnerException.Message;
            else
                r += ", InnerException[" + innerException.Message + "]";

        return r;
    }
}

public class LayerNotFoundException : Exception
{
    public LayerNotFoundException(string layer) : base(layer)
    {
    }
}

#endregion
