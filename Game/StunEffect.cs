using UnityEngine;

/// <summary>
/// Marks a stunned body: bots do not drive it and it cannot take the crown.
/// </summary>
public class StunEffect : MonoBehaviour
{
}
