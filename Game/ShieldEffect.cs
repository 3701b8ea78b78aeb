using UnityEngine;

/// <summary>
/// Marks a body as shielded and shows the shield prefab until the component is destroyed.
/// </summary>
public class ShieldEffect : MonoBehaviour
{
    private GameObject visual;

    public static ShieldEffect Create(GameObject target, Transform visualParent)
    {
        var shield = target.AddComponent<ShieldEffect>();
        shield.visual = Instantiate(GameInfo.Instance.shieldEffectPrefab, visualParent, false);
        return shield;
    }

    void OnDestroy()
    {
        if (visual != null)
        {
            Destroy(visual);
        }
    }
}
