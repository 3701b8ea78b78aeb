/*
 * Drives a bot vehicle with a NavMeshAgent and replicates its steering as a single control byte.
 * Only the machine where the bot is a local bot runs the AI. On that machine, Update samples the
 * ground and steers toward the priority target or else the normal target. It then applies the byte
 * locally and flags it dirty when it differs from the last serialized one. Other machines decode
 * the same byte in Deserialize. Tag events switch the target between return or wander points and
 * the tagged object, while a personality supplies timed behaviours.
 */
using AI;
using UnityEngine;
using UnityEngine.AI;
using System;
using Behaviour = AI.Behaviour;

public class VehicleAI : NetworkComponent
{
	public GameObject[] returnTargets;
	public GameObject[] wanderTargets;
    public GameObject[] powerupTargets;

    /// <summary>
    /// True while this vehicle is the object last reported by VehicleTag.OnObjectTagged; it chooses
    /// the branch taken by PickTarget.
    /// </summary>
    private bool isTagged;

    private VehicleController vehicle;
    private Hero hero;
    private NavMeshAgent agent;
    private GameObject sensor;
    /// <summary>
    /// Seconds spent below 1 unit/s of speed, summed across frames and cleared only when Update
    /// resets the agent path.
    /// </summary>
    private float stuckTimer;

    private int vehicleLayer;
    private int groundHitMask;

    public Personality personality;
    public Behaviour currentBehaviour;
    public float currentBehaviourDuration;

	/// <summary>
	/// Pairs a target object with the first Rigidbody in its children, so Update can lead a moving
	/// target by its velocity; body stays null for objects without one.
	/// </summary>
	[Serializable]
	public class Target 
	{
		public GameObject gameObject;
		public Rigidbody body;

		public void Set(GameObject gameObject)
		{
			this.gameObject = gameObject;
			this.body = gameObject != null ? gameObject.GetComponentInChildren<Rigidbody>() : null;
		}

		public bool IsSet() 
		{
			return gameObject != null;
		}

		public void Clear() 
		{
			this.gameObject = null;
			this.body = null;
		}
	}

	public Target target = new Target();
	/// <summary>
	/// Update steers toward priorityTarget whenever it is set, otherwise toward target.
	/// </summary>
	public Target priorityTarget = new Target();

    /// <summary>
    /// The high bit of the control byte requests a powerup; the low seven bits carry steering from
    /// 0 to 127.
    /// </summary>
    private const byte ControlAction = 128;

    private bool localBot;
	private byte localControls; // Latest state of our AI: we don't write this directly to the vehicle, see Update
	private byte sentControls; // Set after we send one update

	/// <summary>
	/// Records the written byte as sent, so the dirty check in Update flags only later changes.
	/// </summary>
	public override void Serialize(LiteNetLib.Utils.NetDataWriter writer) 
    {
		writer.Put(localControls);
		sentControls = localControls;
	}

	public override void Deserialize(LiteNetLib.Utils.NetDataReader reader, byte sender)
	{
		byte remoteControls = reader.GetByte();
        ApplyControls(remoteControls);
	}

	/// <summary>
	/// Steering bits 0..127 become -1..1 and throttle is always full. For example 0 gives -1, 127
	/// gives 1, and 255 gives 1 plus a powerup. Nothing happens until Start has cached both
	/// components.
	/// </summary>
	private void ApplyControls(byte controls) 
	{
		if (this.vehicle == null || this.hero == null) 
		{
			return;
		}

		localControls = controls;
		vehicle.steer = ((controls & ~ControlAction) / 127f) * 2f - 1f;
		vehicle.throttle = 1f;

		if ((controls & ControlAction) != 0)
		{
			hero.UsePowerup();
		}
	}

	private void Start()
	{
		preferredNetworkChannel = LiteNetLib.DeliveryMethod.ReliableSequenced;

		allowOwnershipTransfer = false;

		hero = GetComponent<Hero>();
		vehicle = GetComponent<VehicleController>();

    	vehicleLayer = LayerMask.NameToLayer("Vehicle");
    	// Every layer except Vehicle, so the ground probe ignores vehicles.
    	groundHitMask = ~(1 << LayerMask.NameToLayer("Vehicle"));

		// Only local bots build a nav agent and subscribe to tag events; other copies are driven
		// solely by Deserialize.
		localBot = Network.IsLocalBotPlayer(GetComponent<NetworkComponent>().owner);

		if (!localBot) 
		{
			return;
		}

        if (GameInfo.Instance.AIPersonalities != null)
        {
            personality = GameInfo.Instance.AIPersonalities[UnityEngine.Random.Range(0, GameInfo.Instance.AIPersonalities.Length)];
        }

        returnTargets = GameObject.FindGameObjectsWithTag("Target");
        wanderTargets = GameObject.FindGameObjectsWithTag("Respawn");
        powerupTargets = GameObject.FindGameObjectsWithTag("Powerup");

		// The agent only plans. It never writes position, rotation or up axis to the transform,
		// and Update feeds it the vehicle's real velocity and ground point instead.
		agent = gameObject.AddComponent<NavMeshAgent>(); 
		agent.areaMask = (1 << NavMesh.GetAreaFromName("Walkable")) | (1 << NavMesh.GetAreaFromName("Jump")) | (1 << NavMesh.GetAreaFromName("Sand")); // Use these nav mesh surfaces
        agent.updatePosition = agent.updateRotation = agent.updateUpAxis = false;
		agent.radius = 2;
		agent.height = 2;
		agent.autoRepath = true;
		agent.autoTraverseOffMeshLink = true;
		agent.autoBraking = true;

		// Removed in OnDestroy under the same localBot check.
		VehicleTag.OnObjectTagged += OnObjectTagged;

		PickTarget();
	}

	private void OnDestroy()
	{
		Destroy(sensor);

		if (localBot) {
			VehicleTag.OnObjectTagged -= OnObjectTagged;
		}
	}

	/// <summary>
	/// Picks a random return target, else a random wander target, else clears the target.
	/// </summary>
	private void SetTagTarget() 
	{
		if (returnTargets.Length > 0)
		{
			target.Set(returnTargets[UnityEngine.Random.Range(0, returnTargets.Length)]);
		}
		else if (wanderTargets.Length > 0)
		{
			target.Set(wanderTargets[UnityEngine.Random.Range(0, wanderTargets.Length)]);
		}
		else
		{
			target.Clear();
		}
	}

	/// <summary>
	/// Runs for every tag event: if this vehicle was tagged it heads to a tag target, otherwise it
	/// targets the tagged object.
	/// </summary>
	private void OnObjectTagged(GameObject taggedObject)
	{
		isTagged = (taggedObject == vehicle.gameObject);

		if (isTagged) 
		{
			SetTagTarget();
		} 
		else 
		{
			target.Set(taggedObject);
		}
	}

	public void PickTarget() 
	{
		if (isTagged) 
		{
			SetTagTarget();
		}
		else 
		{
			// Targets the root object of the first VehicleTag found in the scene.
			this.target.Set(FindObjectOfType<VehicleTag>().transform.root.gameObject);
		}
	}

	private void Update()
	{
		// To allow better alignment between the machines we should update remote bots the same way
		// we update real players - with data coming from the network
		if (!localBot) 
		{
			return;
		}

		// A stunned vehicle gets no new controls, so it keeps its last steering while the
		// StunEffect exists.
		if (vehicle.body.GetComponent<StunEffect> () != null) 
		{
			return;
		}

        var ray = new Ray(vehicle.body.position, Vector3.down);
        RaycastHit rayHit;
        // Without ground within 10 units below, the frame is skipped and the controls stay
        // unchanged.
        if (!Physics.Raycast(ray, out rayHit, 10, groundHitMask))
    		return;

		if (!agent.isOnNavMesh)
		{
			// Navigation is broken; try to reset the controls and re-enable the navigator
			agent.enabled = false;
			agent.enabled = true;
			return;
		}

		Vector3 point = rayHit.point;

		if (vehicle.body.velocity.magnitude < 1f) {
			stuckTimer += Time.deltaTime;
		}

		// Replans when no path is pending and the path is missing, has at most two corners, or has
		// drifted over 3 units from the ground point. It also replans once slow time exceeds one
		// second.
		if ((!agent.pathPending && 
			(agent.path == null || agent.path.corners.Length <= 2 || Vector3.Distance(agent.nextPosition, point) > 3f)) || 
			(stuckTimer > 1f))
		{
			agent.ResetPath();
			stuckTimer = 0f;
		}

		Vector3 avoidanceForce = Vector3.zero;

        Target currentTarget = priorityTarget.IsSet() ? priorityTarget : target;

		if (currentTarget.body != null) 
		{
			// Aims half a second ahead of a moving body along its velocity.
			agent.destination = currentTarget.body.position + currentTarget.body.velocity * 0.5f;
		}
		else if (currentTarget.IsSet())
		{
			// An empty target keeps the last destination.
			agent.destination = currentTarget.gameObject.transform.position;
		}

		Vector3 heading = agent.desiredVelocity + avoidanceForce;
		heading.Normalize();

		Debug.DrawRay(vehicle.body.position, heading * 10, Color.yellow);

		// Calculate the angle
		float angle = Mathf.Atan2(heading.x, heading.z) - Mathf.Atan2(vehicle.body.transform.forward.x, vehicle.body.transform.forward.z);
		// Rotate the angle based on whether le should turn left or right

		if (Mathf.Abs(angle) > Mathf.PI)
		{
			// Wraps the difference into -π..π so the bot turns the short way; for example 3π/2
			// becomes -π/2.
			angle = -(2 * Mathf.PI - Mathf.Abs(angle)) * Mathf.Sign(angle);
		}

		// Clamp to 0..1
        byte controls = (byte)(Mathf.Clamp01(Mathf.Clamp(angle, -1f, 1f) * 0.5f + 0.5f) * 127f);

        // Scaling by Time.deltaTime makes this about 0.25 powerup requests per second at any frame
        // rate.
        if (UnityEngine.Random.Range(0f, 1f) < 0.25f * Time.deltaTime)
        {
            controls |= ControlAction;
        }

		// The angle is clamped to ±1 radian and mapped to 0..127, so an angle of 0 gives 63, a
		// steer of about -0.008. The XOR that follows is non-zero only when this byte differs from
		// the last serialized one.
		ApplyControls(controls);

		// Only replicate bot controls on change
		this.networkBitsDirty = (uint)controls ^ (uint)sentControls;

		// Remember to set the agent's state to the actual velocity and position of the vehicle, otherwise the nav agent may get stuck
		// We're not using autoupdate because it does not properly work with "hills"
		agent.velocity = vehicle.body.velocity;
		agent.angularSpeed = vehicle.maxTurnSpeed.value;
		agent.speed = vehicle.maxSpeed.value;
		agent.nextPosition = point;

        UpdateBehaviour();
        UseUltimate();
    }

    /// <summary>
    /// Runs the current behaviour until its duration elapses, then calls OnEnd. On the next frame
    /// it asks the personality for a new behaviour and calls OnStart without an OnUpdate.
    /// </summary>
    private void UpdateBehaviour()
    {
        if (currentBehaviour != null)
        {
            currentBehaviourDuration += Time.deltaTime;
            if (currentBehaviourDuration < currentBehaviour.duration)
            {
                currentBehaviour.OnUpdate(this, vehicle);
            }
            else
            {
                currentBehaviour.OnEnd(this, vehicle);
                currentBehaviour = null;
            }
        }
        else
        {
            currentBehaviour = personality.GetBehaviour(this, vehicle);
            currentBehaviourDuration = 0f;

            currentBehaviour.OnStart(this, vehicle);
        }   
    }

    private void UseUltimate()
    {
        if (hero.ultimate != null)
        {
            // Scaling by Time.deltaTime gives about 0.1 tries per second, only for heroes that
            // have an ultimate.
            if (UnityEngine.Random.Range(0f, 1f) < 0.1f * Time.deltaTime)
            {
                hero.UseUltimate();
            }
        }
    }
}
