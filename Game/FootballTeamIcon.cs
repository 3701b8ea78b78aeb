/*
 * Colours this sprite red or blue at start, by the team of the vehicle's owner, found through the
 * TargetIndicator above it.
 */
using UnityEngine;

public class FootballTeamIcon : MonoBehaviour
{
    void Start()
    {
        VehicleController vehicle = GetComponentInParent<TargetIndicator>().vehicle;
        if (vehicle != null)
        {
            Debug.Log("asd: " + vehicle.owner);
            int team = FootballGameMode.Instance.GetPlayerTeam(vehicle.owner);
            GetComponent<SpriteRenderer>().color = team == 0 ? Color.red : Color.blue;
        }
    }
}
