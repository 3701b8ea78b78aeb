/*
 * Manages the networked crown in the tag game mode, which lives either loose in the world or
 * attached under a vehicle. A loose crown counts down spawnTime, sent in the create payload,
 * before appearing. An attached crown slows the vehicle to 0.7 of its max speed, sits in the Hat
 * slot, fires a shockwave, and gives the holder a boost and a shield for shieldDuration seconds.
 * When the owning client sees another player's vehicle touch it, a new crown is instantiated for
 * that player and this one is destroyed. The holder's client also earns score every half second.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LiteNetLib.Utils;
using System.Collections.Generic;

public class VehicleTag : NetworkComponent
{
    [System.NonSerialized] public Rigidbody body;
    public GameObject activeEffect;
    public GameObject spawnEffect;
    public GameObject spawnProgressEffect;
    public GameObject model;
    public TextMeshPro spawnTimerText;
    public Image spawnProgressImage;
    public float shieldDuration;
    public GameObject miniBoostPrefab;

    private CollisionEventSource collisionEventSource;
    /// <summary>
    /// Seconds left before a loose crown appears; it is also set to 3 after a transfer so repeated
    /// callbacks cannot transfer again.
    /// </summary>
    private float disableTimer;
    [System.NonSerialized] public float spawnTime;
    public VehicleController vehicle;
    /// <summary>
    /// Set at the end of Start, so OnDisable undoes the subscriptions and the speed modifier only
    /// after they were made, and only once.
    /// </summary>
    private bool isAttached;
    private ShieldEffect tagCaptureShield;
    private BoostEffect tagCaptureBoost;
    public delegate void ObjectTaggedDelegate(GameObject taggedObject);
    public static ObjectTaggedDelegate OnObjectTagged;

    private FloatStatMultiplier speedMul = new FloatStatMultiplier
    {
        modifier = 0.7f
    };

    public ParticleSystem knockbackParticles;

    public AudioSource tagSfx;

    /// <summary>
    /// Starting at 0 makes the first score tick land on the holder's first Update.
    /// </summary>
    private float scoreTimer = 0.0f;


    private float removeShieldTimer = 0.0f;

    public override void SerializeCreate(NetDataWriter writer)
    {
        base.SerializeCreate(writer);
        // Written after the base data, so DeserializeCreate must read it back in the same order.
        writer.Put(spawnTime);
    }

    public override void DeserializeCreate(NetDataReader reader)
    {
        base.DeserializeCreate(reader);
        spawnTime = reader.GetFloat();
    }

    /// <summary>
    /// Pushes every distinct rigidbody within 15 units directly away from the holder, except the
    /// holder's own body and any with a ShieldEffect. The push is a velocity change of exactly 20
    /// whatever the distance, because hitDir times 20 over its length has length 20. A loose crown
    /// does nothing here.
    /// </summary>
    private void ApplyShockwave()
    {
        if (vehicle == null)
        {
            return;
        }

        const float MAX_FORCE = 20f;
        const float RADIUS = 15.0f;

        Collider[] nearbyColliders = Physics.OverlapSphere(transform.position, RADIUS, Physics.DefaultRaycastLayers);
        // A body with several colliders is pushed once, not once per collider.
        HashSet<Rigidbody> bodies = new HashSet<Rigidbody>();
        foreach (Collider c in nearbyColliders)
        {
            if (c.attachedRigidbody != null && c.attachedRigidbody != vehicle.body)
            {
                bodies.Add(c.attachedRigidbody);
            }
        }
        foreach (Rigidbody b in bodies)
        {
            // Skip objects with shields
            if (b.GetComponent<ShieldEffect>() != null)
            {
                continue;
            }

            var hitDir = b.position - vehicle.body.position;
            var invDist = hitDir.magnitude;
            // Bodies within 0.1 of the centre are skipped, as they have no usable push direction.
            if (invDist > 0.1f)
            {
                invDist = 1.0f / invDist;
                b.AddForce(hitDir * (MAX_FORCE * invDist), ForceMode.VelocityChange);
            }
        }

        if (knockbackParticles != null)
        {
            // Resetting to world identity keeps the burst upright however the vehicle is tilted.
            knockbackParticles.transform.rotation = Quaternion.identity;
            knockbackParticles.Play();
        }
    }

    private void OnDestroy()
    {
        RemoveShield();
        TagGameMode.Instance.vehicleTagDestroyEvent.Invoke();
    }

    private void Start()
    {
        vehicle = gameObject.GetComponentInParent<VehicleController>();
        // A loose crown listens for collisions on its own child rigidbody instead of a vehicle's.
        body = vehicle != null ? vehicle.body : gameObject.GetComponentInChildren<Rigidbody>();
        if (body != null)
        {
            collisionEventSource = body.GetComponent<CollisionEventSource>();
            if (collisionEventSource == null)
            {
                // Added when missing, so the subscriptions below always have a source.
                collisionEventSource = body.gameObject.AddComponent<CollisionEventSource>();
            }
            // Stay events are handled as well as Enter events, so a contact that began during a
            // shield or stun is checked again each physics step once those end.
            collisionEventSource.EventCollisionEnter += HandleCollision;
            collisionEventSource.EventCollisionStay += HandleCollision;
            collisionEventSource.EventTriggerEnter += HandleCollisionWithCollider;
            collisionEventSource.EventTriggerStay += HandleCollisionWithCollider;

            if(vehicle)
            {
                vehicle.maxSpeed.AddModifier(speedMul);
            }
        }

        if (vehicle != null)
        {
            var attachmentHandler = vehicle.GetComponent<AttachmentHandler>();
            if (attachmentHandler == null || !attachmentHandler.AttachObjectToSlot(gameObject, "Hat"))
            {
                // Fallback when there is no Hat slot: the crown is parented to the synced body
                // transform, keeping its local pose rather than its world position.
                transform.SetParent(vehicle.bodySyncTransform.transform, false);
            }

            TagGameMode.Instance.ShowMessage(vehicle.gameObject.name + " stole the crown!");
            TagGameMode.Instance.tagCapturedEvent.Invoke();

            tagSfx.Play();

            // Only the local player's client adds the capture score, so it is counted once rather
            // than on every client.
            if(IsLocalPlayer) {
                TagGameMode.Instance.AddScore(owner, TagGameMode.Instance.scoreForCapture);
                if(IsLocalHumanPlayer) {
                    Analytics.Instance.LogCustomSingletonEvent("tag_steal");
                }
            }

            // Shield!
            FinishSpawn();
            GameObject miniBoost = GameObject.Instantiate(miniBoostPrefab, vehicle.body.transform);
            tagCaptureBoost = miniBoost.GetComponent<BoostEffect>();
            tagCaptureBoost.StartBoost(0.5f, 2f);

            tagCaptureShield = ShieldEffect.Create(vehicle.body.gameObject, vehicle.bodySyncTransform.transform);
            // Update counts this down and removes the shield when it reaches 0.
            removeShieldTimer = shieldDuration;
        }
        else if (spawnTime > 0)
        {
            StartSpawn();
        }
        else
        {
            FinishSpawn();
        }

        isAttached = true;
        // Subscribers receive the holding vehicle, or the crown itself when it is loose.
        OnObjectTagged?.Invoke(vehicle != null ? vehicle.gameObject : gameObject);
    }

    private void StartSpawn()
    {
        disableTimer = spawnTime;
        if (model != null)
        {
            model.SetActive(false);
        }
        if (spawnProgressEffect != null)
        {
            spawnProgressEffect.SetActive(true);
        }

        UpdateSpawnProgress();
    }

    private void UpdateSpawnProgress()
    {
        if (spawnTimerText != null)
        {
            // Remaining seconds are rounded up, so 2.3 s left shows 3.
            spawnTimerText.text = Mathf.CeilToInt(disableTimer).ToString();
        }
        if (spawnProgressImage != null)
        {
            // Shows the elapsed share: with spawnTime 5 and 2 s left, the fill is 0.6.
            spawnProgressImage.fillAmount = 1.0f - disableTimer / spawnTime;
        }
    }

    private void FinishSpawn()
    {
        ApplyShockwave();
        if (spawnProgressEffect != null)
        {
            spawnProgressEffect.SetActive(false);
        }
        if (spawnEffect != null)
        {
            spawnEffect.SetActive(true);
        }
        if (model != null)
        {
            model.SetActive(true);
        }
        // The active effect is shown only for a loose crown.
        if (vehicle == null && activeEffect != null)
        {
            activeEffect.SetActive(true);
        }
    }

    private void HandleCollision(Collision collision)
    {
        // Contacts whose own collider is a trigger are left to the trigger callbacks.
        if (collision.contacts[0].thisCollider.isTrigger)
        {
            return;
        }

        HandleCollisionWithCollider(collision.collider);
    }

    public void HandleCollisionWithCollider(Collider other)
    {
        // Only the owner's client decides a transfer, so it happens once across the network.
        if (IsLocalPlayer)
        {
            var otherBody = other.attachedRigidbody;
            if (otherBody == null)
            {
                return;
            }
            // A freshly captured holder is shielded, which blocks an immediate steal back; stunned
            // vehicles cannot take the crown either.
            if (vehicle?.body.GetComponent<ShieldEffect>() != null)
            {
                return;
            }
            if (otherBody.GetComponent<StunEffect>() != null)
            {
                return;
            }

            // If we are not disabled wait for a transfer
            if (disableTimer <= 0)
            {
                // Only bodies on the Vehicle or PhasingVehicle layers that carry a
                // NetworkComponent can take the crown.
                if (otherBody.gameObject.layer == LayerMask.NameToLayer("Vehicle") ||
                    otherBody.gameObject.layer == LayerMask.NameToLayer("PhasingVehicle"))
                {
                    var targetVehicle = otherBody.GetComponent<NetworkComponent>();

                    if (targetVehicle != null)
                    {
                        // A loose crown goes to any vehicle; a held one goes only to a vehicle
                        // with a different owner.
                        if (vehicle == null || targetVehicle.owner != owner)
                        {
                            Network.Scene.Instantiate(targetVehicle.owner, TagGameMode.Instance.tagVehicle, Vector3.zero, Quaternion.identity, targetVehicle);
                            // Set before destroying, so later Enter or Stay callbacks reaching
                            // this instance fail the disableTimer check.
                            disableTimer = 3;
                            if (vehicle == null)
                            {
                                Network.Scene.DestroyNetworkObject(gameObject);
                            }
                            else
                            {
                                Network.Scene.DestroyNetworkObject(gameObject);
                            }
                        }
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        // Guard so the undo below runs only after Start's setup, and at most once.
        if (!isAttached)
            return;

        isAttached = false;

        if (vehicle != null)
        {
            vehicle.maxSpeed.RemoveModifier(speedMul);
        }

        if (collisionEventSource != null)
        {
            collisionEventSource.EventCollisionEnter -= HandleCollision;
            collisionEventSource.EventCollisionStay -= HandleCollision;
            collisionEventSource.EventTriggerEnter -= HandleCollisionWithCollider;
            collisionEventSource.EventTriggerStay -= HandleCollisionWithCollider;
        }
    }

    private void Update()
    {
        // The countdown runs only for a loose crown, in scaled game time.
        if(vehicle == null && disableTimer > 0.0f) {
            disableTimer -= Time.deltaTime;

            if(disableTimer <= 0.0f) {
                TagGameMode.Instance.ShowMessage("The crown has spawned");
                FinishSpawn();
            } else {
                UpdateSpawnProgress();
            }
        }

        // Tag owner point
        if (vehicle != null)
        {
            // Remove shield
            if (tagCaptureShield != null)
            {
                removeShieldTimer -= Time.deltaTime;
                if (removeShieldTimer <= 0.0f)
                {
                    RemoveShield();
                }
            }

            // Add score
            if (IsLocalPlayer)
            {
                scoreTimer -= Time.deltaTime;
                if (scoreTimer <= 0.0f)
                {
                    // Adds half of scorePerSecond every 0.5 s; adding 0.5 rather than resetting
                    // keeps leftover time, so the rate holds with uneven frames.
                    TagGameMode.Instance.AddScore(owner, TagGameMode.Instance.scorePerSecond / 2);
                    scoreTimer += 0.5f;
                }
            }
        }
    }

    private void RemoveShield()
    {
        if (tagCaptureShield != null)
        {
            // Destroys only the ShieldEffect component; nulling the reference makes the call from
            // OnDestroy do nothing if the timer already removed it.
            Destroy(tagCaptureShield);
            tagCaptureShield = null;
        }
    }
}
