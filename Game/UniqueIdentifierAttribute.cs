using System;

/// <summary>
/// Marks the field that holds an asset's id. It has no behaviour of its own.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class UniqueIdentifierAttribute : Attribute
{
}
