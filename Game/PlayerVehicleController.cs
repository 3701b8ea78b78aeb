using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// The human driver. The local player's input sets the control bits, which NetworkPlayer carries
/// to the other peers; on every peer the bits steer the vehicle and the commands use the hero's
/// powerup and ultimate.
/// </summary>
public class PlayerVehicleController : NetworkPlayer
{
    public enum Controls
    {
        Left = 1,
        Right = 2,
        Action = 4,
        Ultimate = 8
    }

    public VehicleController vehicle;
    private Hero hero;

    void Awake()
    {
        hero = GetComponent<Hero>();
    }

    public override void Update()
    {
        if (IsLocalHumanPlayer)
        {
            float horizontal = CrossPlatformInputManager.GetAxis("Horizontal");
            SetControl(Controls.Left, horizontal < 0);
            SetControl(Controls.Right, horizontal > 0);

            if (CrossPlatformInputManager.GetButtonDown("Action"))
            {
                SetControl(Controls.Action, true);
            }
            if (CrossPlatformInputManager.GetButtonDown("Ultimate"))
            {
                SetControl(Controls.Ultimate, true);
            }
        }

        // Steers -1, 0 or 1 with the throttle always on, as the bots drive.
        vehicle.steer = (GetControl(Controls.Right) ? 1 : 0) - (GetControl(Controls.Left) ? 1 : 0);
        vehicle.throttle = 1;

        if (HandleCommand(Controls.Action))
        {
            hero.UsePowerup();
        }
        if (HandleCommand(Controls.Ultimate))
        {
            hero.UseUltimate();
        }
    }
}
