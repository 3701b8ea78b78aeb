using UnityEngine.UI;

/// <summary>
/// The Image used for progress bars in reward rows.
/// </summary>
public class UIImage : Image
{
}
