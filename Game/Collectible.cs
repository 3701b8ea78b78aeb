/*
 * A networked pickup that gives a randomly chosen powerup to the local player's hero on trigger
 * contact, hides itself, and respawns with a new pick after a delay. Initialize moves the state
 * from UNINITIALIZED to READY. After that the state moves between READY and WAITING_FOR_RESPAWN.
 * SetState applies the renderer, collider and effect changes for each state. A collect is
 * announced with a CollectedEvent packet, and each subscribed instance whose id matches runs the
 * same OnCollected path. Only the owner picks the next powerup. Serialize and Deserialize carry
 * the state byte and the powerup index.
 */
using UnityEngine;
using System;

public class Collectible : NetworkComponent
{
    private class CollectedEvent
    {
        public int collectibleId {get; set;}
    }

    public enum State
    {
        UNINITIALIZED,
        READY,
        WAITING_FOR_RESPAWN
    }

    public ScriptableEvent collectEvent;

    public float respawnDelay;
    /// <summary>
    /// Negative means no countdown. OnCollected sets this to respawnDelay, and Update counts it
    /// down.
    /// </summary>
    private float respawnTimer = -1.0f;

    public Ability[] powerups;
    private Ability currentPowerup;

	public GameObject activeEffect;
	public GameObject collectEffect;
	public GameObject spawnEffect;

    public AudioSource activeSfx;
    public AudioSource collectSfx;
    public AudioSource spawnSfx;

    private MyRandom myRandom;

    public Renderer myRenderer;
    private Collider myCollider;

    private State state = State.UNINITIALIZED;

    /// <summary>
    /// Indexes powerups when that array is non-empty, otherwise GameInfo.Instance.powerups. It is
    /// written as a single byte.
    /// </summary>
    private byte currentPowerupIndex = 0;


    void Awake ()
    {
        myCollider = GetComponent<Collider> ();

		if (myRenderer == null) {
			myRenderer = GetComponent<Renderer> ();
		}
    }

	// Use this for initialization
	void Start ()
    {
        Network.SubscribePacket<CollectedEvent>(OnReceiveCollectedEvent);
    }

    void OnDestroy() 
    {
        myRandom = null;
        Network.UnsubscribePacket<CollectedEvent>(OnReceiveCollectedEvent);
    }


    public override void Serialize(LiteNetLib.Utils.NetDataWriter writer)
    {
        writer.Put((byte)state);
        writer.Put(currentPowerupIndex);
    }

    public override void Deserialize(LiteNetLib.Utils.NetDataReader reader, byte sender)
    {
        // The state byte is read before the index, in the order Serialize writes them.
        State newState = (State)reader.GetByte();

        currentPowerupIndex = reader.GetByte();

        // SetState runs after the index is stored, so READY resolves the received powerup.
        SetState(newState);
    }

    public void Initialize(byte owner)
    {
        this.owner = owner;
        if (myRandom == null)
        {
            // Seeded from Network.SessionCreateTime, so the sequence of picks follows from that
            // value and from the order of calls.
            myRandom = new MyRandom(Network.SessionCreateTime);
        }
        // Only an instance whose state is still UNINITIALIZED picks here. One that already
        // received a state, for example through Deserialize, keeps it.
        if (state == State.UNINITIALIZED)
        {
            PickNextPowerup();
        }
    }

    private void OnReceiveCollectedEvent(object packetObj, LiteNetLib.DeliveryMethod deliveryMethod)
    {
        CollectedEvent packet = (CollectedEvent)packetObj;
        if (packet.collectibleId == id)
        {
            OnCollected();
        }
    }

    private void OnCollected()
    {
        if (collectEffect != null)
        {
            collectEffect.SetActive(true);
            collectEffect.GetComponent<ParticleSystem>().Play();
        }
    
        // The collector and each receiver start the countdown, but Update lets only the owner act
        // when it ends.
        respawnTimer = respawnDelay;

        SetState(State.WAITING_FOR_RESPAWN);

        collectSfx?.Play();
    }

    private void Update()
    {
        if(respawnTimer >= 0.0f)
        {
            respawnTimer -= Time.deltaTime;
            // Once the timer falls below zero, the outer check stops the countdown. A non-owner
            // waits for a state change from elsewhere, such as Deserialize.
            if (respawnTimer <= 0 && (state == State.WAITING_FOR_RESPAWN) && (owner == Network.playerId))
            {
                PickNextPowerup();
            }
        }
    }

    private void PickNextPowerup()
    {
        // A non-empty local powerups list takes precedence over the shared GameInfo list.
        if (powerups.Length > 0)
        {
            currentPowerupIndex = (byte)myRandom.Range(0, powerups.Length);
        }
        else
        {
            if (GameInfo.Instance.powerups.Length > 0)
            {
                currentPowerupIndex = (byte)myRandom.Range(0, GameInfo.Instance.powerups.Length);
            }
            else
            {
                Debug.LogError("Powerup list not defined");
            }
        }

        networkBitsDirty = 1;
        SetState(State.READY);
    }

    private void SetState(State newState)
    {
        if (newState == State.READY)
        {
            currentPowerup = null;
            if (powerups.Length > 0)
            {
                // With an index past the list, currentPowerup stays null and an error is logged.
                // The state still becomes READY, but Collect refuses it.
                if (powerups.Length > currentPowerupIndex)
                {
                    currentPowerup = powerups[currentPowerupIndex];
                }
            }
            else if (GameInfo.Instance.powerups.Length > currentPowerupIndex)
            {
                currentPowerup = GameInfo.Instance.powerups[currentPowerupIndex];
            }

            if (currentPowerup != null)
            {
                myRenderer.enabled = true;
                myCollider.enabled = true;

                // The spawn effect is skipped on the first READY, so only respawns show it.
                // spawnSfx plays only when spawnEffect is set.
                if (state != State.UNINITIALIZED)
                {
                    if (spawnEffect != null)
                    {
                        spawnEffect.SetActive(true);
                        spawnEffect.GetComponent<ParticleSystem>().Play();

                        spawnSfx?.Play();
                    }
                }

                if (activeEffect != null)
                {
                    activeEffect.SetActive(true);
                    activeEffect.GetComponent<ParticleSystem>().Play();

                    activeSfx?.Play();
                }
            }
            else
            {
                Debug.LogError("Invalid powerup index: " + currentPowerupIndex);
            }
        }
        else if (newState == State.WAITING_FOR_RESPAWN)
        {
            currentPowerup = null;
            myRenderer.enabled = false;
            myCollider.enabled = false;
            if (activeEffect != null)
            {
                activeEffect.SetActive(false);
            }
        }
        state = newState;
    }

    private void Collect(Collider collider)
    {
        if (state != State.READY)
            return;

        if (currentPowerup == null)
            return;
        
        Hero collectingHero = collider.gameObject.GetComponentInParent<Hero>();
        
        // Only the client whose hero drives a local-player vehicle grants the powerup. The other
        // instances learn of the collect through the packet.
        if (collectingHero != null && collectingHero.vehicle != null && collectingHero.vehicle.IsLocalPlayer)
        {
            collectEvent?.Invoke();
            collectingHero.SetPowerup(currentPowerup);
            Network.Send(new CollectedEvent()
            {
                collectibleId = id
            }, LiteNetLib.DeliveryMethod.ReliableOrdered);
            OnCollected();
        }
    }

    /// <summary>
    /// Stay also collects, so a hero already inside the trigger when the pickup respawns still gets
    /// it.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        Collect(other);
    }

    void OnTriggerEnter(Collider other)
    {
        Collect(other);
    }
}
