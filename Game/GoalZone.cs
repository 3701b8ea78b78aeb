/*
 * Team of a goal trigger; scoring into one's own team's zone counts as an own goal.
 */
using UnityEngine;

public class GoalZone : MonoBehaviour
{
    public int team;
}
