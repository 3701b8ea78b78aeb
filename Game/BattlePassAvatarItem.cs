/*
 * Exposes front and back SpriteRenderer references, assigned in the Inspector.
 */
using UnityEngine;

public class BattlePassAvatarItem : MonoBehaviour
{
    public SpriteRenderer spriteFront;
    public SpriteRenderer spriteBack;
}
