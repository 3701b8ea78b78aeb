using System;

/// <summary>
/// Marks a property as a network-synchronized variable
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class NetworkSyncVar : Attribute {
}
