/*
 * Drives a raycast-suspension vehicle on a Rigidbody. FixedUpdate casts one ray per wheel to
 * measure compression, then applies tilt balancing, steering torque, downforce, engine force and
 * per-wheel spring and damping forces, all as accelerations. Awake finds each wheel's anchor point
 * on the body collider and spawns wheel meshes under bodySyncTransform. LateUpdate smooths
 * steering and places those meshes, which also start and end surface trails. Collision-stay
 * callbacks count contacts between physics steps, and FixedUpdate resets the count when it
 * finishes.
 */
using Finger;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class VehicleController : NetworkComponent
{
	public string vehicleId;
    public Rigidbody body;
    public SyncTransform bodySyncTransform;
    public Transform centerOfMass;
	public Vector3 downforce;
    
	[Header("Engine")]
	public FloatStat acceleration = 25;
	public FloatStat maxSpeed = 28;
	public Vector3 forceOffset = Vector3.zero;
	public FloatStat wallClimbing = 0.1f;

	public FloatStat steerForce = 40;
	public FloatStat maxTurnSpeed = 3.5f;
	[Header("Steering")]
	public AnimationCurve steerSpeedCurve;
	public float leanForceSide;
	public float steeringSmoothing = 10;

	[Header("Suspension")]
	
	public FloatStat springForce = 15;
	public FloatStat springDamping = 0.35f;
	[Range(0, 1)]
    public float upwardSuspension = 0;
	public FloatStat suspensionDistance = 0.3f;

	[Header("Wheels")]
    public GameObject wheelMesh;
	public FloatStat wheelScale = 1;
	public float wheelTurnAngle = 40;
	public FloatStat wheelFriction = 4;
	public FloatStat slipFriction = 0.5f;
	public FloatStat slipTime = 2;
	public FloatStat slipRecoverSpeed = 5;
	public bool preventChassisPenetration = true;
	public FloatStat wheelForwardDamping = 0.2f;
	public FloatStat wheelSideDamping = 0.9f;
	[Range(0f, 2f)]
	public float wheelForceDistribution = 1;

	[System.Serializable]
	public class Wheel
	{
		public Transform transform;
		public bool turn;
		[System.NonSerialized]
		public Vector3 meshRoot;
		[System.NonSerialized]
		public Vector3 pointOnCollider;
		[System.NonSerialized]
		public Collider contact;
		[System.NonSerialized]
		public Vector3 contactPoint, contactNormal;
		[System.NonSerialized]
		public float contactDistance;
		[System.NonSerialized]
		public float compression;
		[System.NonSerialized]
		public float compressionUnclamped;
		[System.NonSerialized]
		public GameObject mesh;
		[System.NonSerialized]
		public float radius;
		[System.NonSerialized]
		public float smoothedY;
		[System.NonSerialized]
		public float rotation;
		[System.NonSerialized]
		public WheelTrail trail;
		[System.NonSerialized]
		public float airTime;
		/// <summary>
		/// distribution is ignored; returns the body-local anchor point computed in Awake.
		/// </summary>
		public Vector3 GetLocalPosition(float distribution)
		{
			return pointOnCollider;
		}
		public Vector3 GetWorldPosition(float distribution)
		{
			return transform.parent.TransformPoint(pointOnCollider);
		}
	}
	public Wheel[] wheels;

	/// <summary>
	/// FixedUpdate and LateUpdate read throttle, brake and steer, but nothing in this class writes
	/// them; currentSpeed is rewritten every FixedUpdate.
	/// </summary>
	[System.NonSerialized]
	public float throttle, brake, steer, currentSpeed;
	float smoothedSteer;
	/// <summary>
	/// Rises while steering up to slipTime, jumps to slipTime while braking, resets in the air and
	/// decays otherwise; it blends steering friction toward slipFriction.
	/// </summary>
	private float slipTimer;
	public GameObject hull;
	public ParticleSystem sprayParticles;
	public ParticleSystem dirtParticles;

	[System.NonSerialized]
    public Vector3 lastGroundPosition;

    [System.NonSerialized]
	public BoolStat enableSteering = true;
	[System.NonSerialized]
	public BoolStat enableEngine = true;
	public float tiltBalancingForce = 1f;
	private SurfaceInfo currentSurface;
    private MatchPlayerInfo matchPlayer;
    private FloaterText playerNameFloater;
    private FloaterText scoreGainFloater;
	public Transform fxRootRear;

	void Awake()
	{
		// Each collision-stay callback bumps numContacts, which isColliding reads and FixedUpdate
		// clears.
		var collEvtSource = body.GetComponent<CollisionEventSource>();
		if (collEvtSource == null)
		{
			collEvtSource = body.gameObject.AddComponent<CollisionEventSource>();
		}
		collEvtSource.EventCollisionStay += (collision) => 
		{
			numContacts++;
		};

		// Suspension rays skip the "Vehicle" layer and layer 2, Unity's Ignore Raycast layer.
		wheelMask = ~(1 << LayerMask.NameToLayer("Vehicle") | 1 << 2);
		body.centerOfMass = centerOfMass.localPosition;

		for (int i = 0; i < wheels.Length; i++)
		{
			Wheel wheel = wheels[i];

			// This is the horizontal direction from the centre of mass to the wheel; ClosestPoint
			// from a point 100 units out along it lands on that side of the collider's surface.
			Vector3 dir = wheel.transform.position - body.worldCenterOfMass;
			dir.y = 0;
			wheel.pointOnCollider = body.GetComponent<Collider>().ClosestPoint(wheel.transform.position + dir * 100);
			// The anchor is kept in body-local space so it follows the body.
			wheel.pointOnCollider = body.transform.InverseTransformPoint(wheel.pointOnCollider);
			wheel.meshRoot = body.transform.InverseTransformPoint(wheel.transform.position);

			// The wheelMesh prefab needs a WheelTrail in its children, or the next lines throw.
			wheel.mesh = Instantiate(wheelMesh, bodySyncTransform.transform);
			wheel.trail = wheel.mesh.GetComponentInChildren<WheelTrail>();
			wheel.trail.vehicle = this;
		}

		// This must run before UpdateWheelMeshes, because it sets the wheel radius that mesh
		// placement uses.
		WheelPropertiesChanged();
		UpdateWheelMeshes();
	}

	private bool isColliding
	{
		get
		{
			return numContacts > 0;
		}
	}


	private void Start()
	{
		matchPlayer = TagGameMode.Instance.Match.GetPlayer(owner);

		var vehicleMesh = this.hull.GetComponentInChildren<Renderer>();
		// With a hull renderer 1 unit tall, the floaters sit 2.5 units above the hull.
		var playerOffset = (vehicleMesh.bounds.size.y + 1.5f) * Vector3.up;

		playerNameFloater = FloaterRenderer.AddFloater<FloaterText>(GameInfo.Instance.playerNameFloaterPrefab,
		 								hull.transform, playerOffset, new Vector2(0, 48));
		playerNameFloater.text.text = matchPlayer.name;

        if (IsLocalHumanPlayer)
        {
			scoreGainFloater = FloaterRenderer.AddFloater<FloaterText>(GameInfo.Instance.playerScoreFloaterPrefab,
		 								hull.transform, playerOffset, new Vector2(-3, 81));
			
			// OnDestroy unsubscribes under the same IsLocalHumanPlayer check.
			TagGameMode.Instance.Match.OnScoreUpdated += UpdatePlayerScore;
        }
    }

    private void UpdatePlayerScore(MatchPlayerInfo pi)
    {
		// The score event fires for any player, so only this vehicle's player is forwarded.
		if (pi == matchPlayer)
		{
			scoreGainFloater.GetComponent<ScoreFloater>().OnScoreUpdated(pi);
		}
    }

    private void OnDestroy()
	{
		foreach (var wheel in wheels)
		{
			// Wheel meshes live under bodySyncTransform, not this object, so they are destroyed
			// explicitly.
			if (wheel.mesh != null)
				Destroy(wheel.mesh);
		}

		FloaterRenderer.RemoveFloater(playerNameFloater);
		
		if (IsLocalHumanPlayer)
		{
			FloaterRenderer.RemoveFloater(scoreGainFloater);
			TagGameMode.Instance.Match.OnScoreUpdated -= UpdatePlayerScore;
		}
	}
	void OnDrawGizmos()
	{
		float susLength = worldSuspensionDistance;
		foreach (var wheel in wheels)
		{	
			Debug.DrawRay(wheel.transform.position, -body.transform.up * susLength, Color.green);
			Gizmos.DrawWireSphere(wheel.transform.position, wheel.radius);
			Gizmos.DrawWireSphere(wheel.transform.position - body.transform.up * susLength, wheel.radius);

			var wheelPos = wheel.GetLocalPosition(wheelForceDistribution);
			Debug.DrawRay(body.transform.TransformPoint(wheelPos), -body.transform.up * susLength, Color.blue);
		}
	}

	private float worldSuspensionDistance
	{
		get
		{
			// For example, 0.3 suspension on a body with y scale 2 gives 0.6 world units.
			return suspensionDistance.value * body.transform.localScale.y;
		}
	}
	void Update()
	{
		// Only the editor reapplies wheel scale every frame, so inspector changes show at once;
		// builds rely on the call in Awake.
		if (!Application.isEditor)
			return;

		WheelPropertiesChanged();
	}

	public void WheelPropertiesChanged()
    {
		for (int i = 0; i < wheels.Length; i++)
		{
			Wheel wheel = wheels[i];
			if (wheel.mesh != null)
			{
				wheel.mesh.transform.localScale = Vector3.one * wheelScale.value;

				if (wheel.mesh.GetComponentInChildren<Renderer>() != null)
				{
					// The radius is half of wheelScale, so scale 1.2 gives 0.6. Without a renderer
					// the radius keeps its previous value.
					wheel.radius = (wheelScale.value) * 0.5f;
				}
			}
		}
	}
	private int wheelMask;
	private int numContacts;

    public void FixedUpdate()
    {
		if (!body.gameObject.activeSelf)
			return;

		// This is signed speed along the body's forward axis. relativeSpeed is its magnitude as a
		// fraction of maxSpeed: 14 of 28 gives 0.5, and it can exceed 1.
		currentSpeed = Vector3.Dot(body.velocity, body.transform.forward);
		var relativeSpeed = Mathf.Abs(currentSpeed) / maxSpeed.value;

        foreach (var wheel in wheels)
		{
			var dist = worldSuspensionDistance;
			// The ray starts at the wheel's local x and z, at the height of its collider anchor.
			Vector3 p0 = body.transform.TransformPoint(new Vector3(wheel.transform.localPosition.x, wheel.pointOnCollider.y, wheel.transform.localPosition.z));

			// Example at scale 1: meshRoot.y 0, radius 0.5 and anchor y 0.2 give 0.7 + 0.5 = 1.2,
			// plus 0.3 of travel, so the ray is 1.5 long.
			float len = dist + (wheel.radius + Mathf.Max(wheel.pointOnCollider.y - (wheel.meshRoot.y - wheel.radius), -wheel.radius)) * body.transform.localScale.y;
			RaycastHit hit;
			if (body.detectCollisions && Physics.Raycast(p0, -body.transform.up, out hit, len, wheelMask))
			{
				Debug.DrawRay(p0, -body.transform.up * hit.distance, Color.red);

				wheel.contact = hit.collider;
				wheel.contactNormal = hit.normal;
				wheel.contactPoint = hit.point;
				// The hit distance is re-based to the wheel bottom. With the numbers above the
				// offset is -0.7, so a hit at 1.2 gives 0.5.
				wheel.contactDistance = hit.distance + ((wheel.meshRoot.y - wheel.radius - wheel.pointOnCollider.y)) * body.transform.localScale.y;

				// A contactDistance equal to the radius gives compression 1, and one at the full
				// ray length gives 0. Closer hits push the unclamped value above 1, which
				// strengthens the spring.
				wheel.compressionUnclamped = 1 - (wheel.contactDistance - wheel.radius * body.transform.localScale.y) / dist;
				wheel.compression = Mathf.Clamp01(wheel.compressionUnclamped);
			}
			else
			{
				wheel.contact = null;
				// The old contactNormal stays, but zero compression makes the spring force zero.
				wheel.compressionUnclamped = wheel.compression = 0;

				Debug.DrawRay(p0, -body.transform.up * dist, Color.green);
			}
		}

		// Each wheel with almost no compression subtracts 1/N, so four wheels with one lifted give
		// 0.75.
		var wheelsCompressed = 1f;
		var currentFriction = 0f;
		inAir = true;
		for (int i = 0; i < wheels.Length; i++)
		{
			Wheel wheel = wheels[i];
			if (wheel.compression < 0.01f)
				wheelsCompressed -= 1f / wheels.Length;
			if (wheel.contact != null)
			{
				wheel.airTime = 0;
				inAir = false;
				// Friction is averaged over all wheels, and airborne wheels add nothing. Four
				// wheels on material friction 0.6 with wheelFriction 4 sum to 2.4, which the clamp
				// cuts to 1.
				currentFriction += wheel.contact.material.dynamicFriction * wheelFriction.value / wheels.Length;
			}
			else
			{
				wheel.airTime += Time.fixedDeltaTime;
			}
		}
		currentFriction = Mathf.Clamp01(currentFriction);
		if (inAir)
		{
			slipTimer = 0f;
		}

		// Unless more than half the wheels are compressed, grip falls to 0.2. With four wheels,
		// all four must be compressed to record lastGroundPosition.
		var correctedFriction = 0.2f;
		if (wheelsCompressed > 0.5f)
			correctedFriction = currentFriction;
		if (wheelsCompressed > 0.9f)
			lastGroundPosition = body.position;

		// Braking puts slipTimer at its maximum, so friction while steering drops fully to
		// slipFriction.
		if (brake > 0.01f)
		{
			slipTimer = slipTime.value;
		}

		// World up in body space yields a roll torque that grows with sideways tilt; the pitch
		// term is multiplied by zero.
		var bodyUp = body.transform.InverseTransformVector(Vector3.up);

		body.AddTorque(body.transform.TransformVector(new Vector3(bodyUp.z * 0, 0f, -bodyUp.x)) * tiltBalancingForce, ForceMode.Acceleration);

		// Steering needs it to be enabled, steering input beyond 0.03 (raw or smoothed) and the
		// body not upside down.
		if (enableSteering.value && (Mathf.Abs(smoothedSteer) > 0.03f || Mathf.Abs(steer) > 0.03f) && body.transform.up.y > 0)
		{
			slipTimer = Mathf.Min(slipTimer + Time.deltaTime, slipTime.value);

			// This is 1 with no yaw and 0 at maxTurnSpeed: a yaw of 1.75 against 3.5 gives 0.5.
			var relativeAngularSpeed = 1 - Mathf.Clamp01(Mathf.Abs(body.angularVelocity.y) / maxTurnSpeed.value);
			

			// Negative throttle mirrors steering so reversing turns the expected way.
			var direction = (throttle < 0) ? -1 : 1;
			var turnForceFactor = correctedFriction * relativeAngularSpeed * smoothedSteer * direction * steerForce.value;

			if (brake > 0.01f) // when braking + steering
			{
				// Braking scales the turn by speed, so a car braking at a standstill barely turns;
				// pushing into a wall doubles it; otherwise steerSpeedCurve shapes it by speed.
				turnForceFactor *= relativeSpeed;
			}
			else if (throttle > 0 && isColliding && relativeSpeed < 0.05f) // when throttling at a wall + steering
			{
				turnForceFactor *= 2;
			}
			else // default
			{
				turnForceFactor *= steerSpeedCurve.Evaluate(relativeSpeed);
			}
			// With slipFriction 0.5 and the timer at half, grip is multiplied by 0.75. The engine
			// and wheel damping below use this reduced value.
			correctedFriction *= Mathf.Lerp(1, slipFriction.value, slipTimer / slipTime.value);
			
			Vector3 torque = body.transform.TransformDirection(new Vector3(0, turnForceFactor, 0));
			// Torque is kept to world yaw only.
			torque.x = torque.z = 0;
			body.AddTorque(torque, ForceMode.Acceleration);

			if (dirtParticles != null)
			{
				// Different start (above 0.5) and stop (below 0.2) thresholds keep the particles
				// from flickering.
				if (!dirtParticles.isEmitting && wheelsCompressed > 0.5f)
				{
					dirtParticles.Play();
				}
				else if (dirtParticles.isEmitting && wheelsCompressed < 0.2f)
				{
					dirtParticles.Stop();
				}
			}
		}
		else
		{
			// With slipRecoverSpeed 5 and a 0.02 step, the timer shrinks by 10% per step.
			slipTimer *= (1f - Time.deltaTime * slipRecoverSpeed.value);

			if (dirtParticles != null && dirtParticles.isEmitting)
				dirtParticles.Stop();
		}
		
		{
			// Lean roll follows the smoothed steer whenever any wheel is compressed.
			if (wheelsCompressed > 0.01f && Mathf.Abs(leanForceSide) > 0.001f)
			{
				var torque = new Vector3(0, 0, -leanForceSide * smoothedSteer);
				
				body.AddRelativeTorque(torque, ForceMode.Acceleration);
			}
		}
		
		// Downforce is projected onto world vertical. It is applied only while the projection
		// keeps the configured sign, so a flipped body gets none, and it scales with speed up to
		// maxSpeed.
		var downforceVec = Vector3.Project(body.transform.TransformVector(downforce), Vector3.up);
		if ((downforce.y < 0 && downforceVec.y < 0) ||  (downforce.y > 0 && downforceVec.y > 0))
		{
			downforceVec *= Mathf.Min(relativeSpeed, 1);
			body.AddForce(downforceVec, ForceMode.Acceleration);
		}

		var force = 0f;
		if (enableEngine.value)
		{
			// Example: full grip, all wheels down, half of maxSpeed, acceleration 25 and throttle
			// 1 give 1·1·0.5·25 = 12.5. At or above maxSpeed the force is zero.
			force = correctedFriction * wheelsCompressed * (1 - Mathf.Min(relativeSpeed, 1)) * acceleration.value * throttle;
            Vector3 wheelsForce = new Vector3(0f, 0f, force);
            wheelsForce = body.transform.TransformVector(wheelsForce);
            // wallClimbing 0 keeps the push horizontal, and 1 pushes fully along the body's
            // forward axis.
            wheelsForce = Vector3.Lerp(Vector3.ProjectOnPlane(wheelsForce, Vector3.up), wheelsForce, wallClimbing.value);
            body.AddForceAtPosition(wheelsForce, body.worldCenterOfMass + body.transform.TransformVector(forceOffset), ForceMode.Acceleration);
		}

		foreach (var wheel in wheels)
		{
			var springForceVec = wheel.contactNormal * springForce.value * wheel.compressionUnclamped;

			// This has the form 2·ζ·√k. A spring of 15 at full compression gives √15 ≈ 3.87, which
			// times 0.7 is about 2.71.
			var damping = 2 * springDamping.value * Mathf.Sqrt(springForceVec.magnitude);
			var wheelPos = wheel.GetLocalPosition(wheelForceDistribution);
			// Forces act at the wheel's x and z, but at centre-of-mass height plus forceOffset.
			wheelPos.y = centerOfMass.localPosition.y + forceOffset.y;
			Vector3 pos = body.transform.TransformPoint(wheelPos);

			Vector3 pointVelocity;
			Vector3 dampingForce;
			if (wheel.compression > 0.01f)
			{
				pointVelocity = body.GetPointVelocity(pos);

				var localVelocity = body.transform.InverseTransformVector(pointVelocity);
				localVelocity.x *= wheelSideDamping.value * correctedFriction;
				// Forward damping is dropped while the engine pushes the same way the point is
				// moving, so it does not fight acceleration.
				if (Mathf.Abs(force) < 0.01f || System.Math.Sign(force) != System.Math.Sign(localVelocity.z))
				{
					localVelocity.z *= wheelForwardDamping.value * correctedFriction;
				}
				else
				{
					localVelocity.z *= 0f;
				}
				localVelocity.y *= damping;

				dampingForce = body.transform.TransformVector(localVelocity);
			}
            else
			{
				pointVelocity = Vector3.zero;
				dampingForce = Vector3.zero;
			}

			// upwardSuspension 0 pushes along the contact normal, and 1 pushes only along body up.
			var vehForce = Vector3.Lerp(springForceVec, Vector3.Project(springForceVec, body.transform.up), upwardSuspension) - dampingForce;

			body.AddForceAtPosition(vehForce, pos, ForceMode.Acceleration);

			// A non-kinematic body under a wheel is pushed down in proportion to compression and
			// this vehicle's mass.
			var colliderBody = wheel.contact ? wheel.contact.attachedRigidbody : null;
			if (colliderBody != null && !colliderBody.isKinematic)
			{
			 	colliderBody.AddForceAtPosition(-body.transform.up * wheel.compressionUnclamped * body.mass, pos, ForceMode.Force);
			}

			Debug.DrawRay(pos, vehForce, Color.blue);
		}

		// Clearing here means isColliding reflects only contacts reported since the previous
		// physics step.
		numContacts = 0;
	}

	void LateUpdate()
	{
		// With steeringSmoothing 10 and a frame of about 0.016 s, smoothedSteer moves about 16% of
		// the way toward steer each frame.
		smoothedSteer = Mathf.Lerp(smoothedSteer, steer, Time.smoothDeltaTime * steeringSmoothing);

		UpdateWheelMeshes();
	}

	[System.NonSerialized]
	public bool inAir;

	void UpdateWheelMeshes()
	{
		SurfaceInfo wheelSurface = null;
		foreach (var wheel in wheels)
		{
			// Spin comes from the total speed, so wheels roll forward even while sliding or
			// reversing. For example, 10 m/s on radius 0.5 is 20 rad/s, about 1146°/s.
			var wheelAngularSpeed = (body.velocity.magnitude / (wheel.radius * body.transform.localScale.y));
			wheel.rotation += Time.smoothDeltaTime * wheelAngularSpeed * 360 / (2 * Mathf.PI);

			if (wheel.trail != null)
			{
				if (wheel.contact != null)
				{
					// The last grounded wheel that has a SurfaceInfo sets wheelSurface.
					var surface = wheel.contact.GetComponent<SurfaceInfo>();
					if (surface != null)
						wheelSurface = surface;
					
					if (surface != null && surface.leaveTrail)
					{
						wheel.trail.StartTrail(surface);
					}
					else
					{
						wheel.trail.EndTrail();
					}
				}
				else if (wheel.airTime > 0.2f)
				{
					// A trail ends only after 0.2 s in the air, so short hops keep it going.
					wheel.trail.EndTrail();
				}
			}

			var meshLocalPos = wheel.meshRoot;
			meshLocalPos.y = meshLocalPos.y - wheel.radius;
			var radius = wheel.radius;

			if (wheel.contact != null)
			{
				// Grounded meshes chase the contact point raised by the radius quickly (rate 60);
				// airborne ones droop by suspensionDistance more slowly (rate 10).
				var targetY = bodySyncTransform.transform.InverseTransformPoint(wheel.contactPoint + bodySyncTransform.transform.up *
					radius * bodySyncTransform.transform.localScale.y).y;
				wheel.smoothedY = Mathf.Lerp(wheel.smoothedY, targetY, Time.smoothDeltaTime * 60);
			}
			else
			{
				var targetY = meshLocalPos.y - suspensionDistance.value;
				wheel.smoothedY = Mathf.Lerp(wheel.smoothedY, targetY, Time.smoothDeltaTime * 10);
			}
			
			if (preventChassisPenetration)
			{
				// This keeps the mesh from rising above meshLocalPos.y.
				wheel.smoothedY = Mathf.Min(wheel.smoothedY, meshLocalPos.y);
			}
			var finalPos = new Vector3(meshLocalPos.x, wheel.smoothedY, meshLocalPos.z);
				
			wheel.mesh.transform.position = bodySyncTransform.transform.TransformPoint(finalPos);

			// Wheels right of the centre of mass spin the other way and are turned 180 degrees, so
			// one mesh serves both sides.
			var isLeftWheel = meshLocalPos.x + 0.01f < body.centerOfMass.x;
			var rot = Quaternion.Euler(isLeftWheel ? wheel.rotation : -wheel.rotation, isLeftWheel ? 0 : 180, 0);
			if (wheel.turn)
			{
				// Steered wheels also yaw by smoothedSteer × wheelTurnAngle, so 0.5 × 40 gives
				// 20°.
				wheel.mesh.transform.rotation = bodySyncTransform.transform.rotation * Quaternion.Euler(0, smoothedSteer * wheelTurnAngle, 0) * rot;
			}
			else
			{
				wheel.mesh.transform.rotation = bodySyncTransform.transform.rotation * rot;
			}
			
		}

		UpdateWheelSurface(wheelSurface);
	}

	private void UpdateWheelSurface(SurfaceInfo wheelSurface)
	{
	}

    public bool HasShieldEffect()
    {
		// This is false when body is missing or has no ShieldEffect.
		return body != null && body.GetComponent<ShieldEffect>() != null;
    }
}
