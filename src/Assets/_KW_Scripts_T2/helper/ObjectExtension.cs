using UnityEngine;

public static class ObjectExtension
{
    /// <summary>
    /// Get the value of an attribute via reflection
    /// </summary>
    public static T GetAttribute<T>(this object obj, string attribute)
    {
        var propInfo = obj.GetType().GetProperty(attribute) ?? throw new AttributeNotFoundException(attribute);
        return (T) propInfo.GetValue(obj);
    }
}
