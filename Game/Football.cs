/*
 * Drives the ball on the client where its NetworkBody is local. A player car hitting it adds a
 * kick, and entering a goal trigger records the goal, spawns a new ball and destroys this one
 * after a delay. destroyTimer is -1 while idle and counts down after a goal; while it runs,
 * further hits and goals are ignored.
 */
using UnityEngine;


public class Football : NetworkComponent {

    [System.NonSerialized]
    public NetworkBody body;

    public AnimationCurve kickForce;

    CollisionEventSource collisionEventSource;

    float destroyTimer = -1;

    void Start()
    {
        body = gameObject.GetComponentInChildren<NetworkBody>();

        // Reuses the body's CollisionEventSource or adds one; OnDisable unsubscribes the same two
        // handlers.
        collisionEventSource = body.GetComponent<CollisionEventSource>();
        if (collisionEventSource == null)
        {
            collisionEventSource = body.gameObject.AddComponent<CollisionEventSource>();
        }

        collisionEventSource.EventCollisionEnter += HandleCollision;
        collisionEventSource.EventTriggerEnter += HandleCollisionWithCollider;
    }
    
    void HandleCollision(Collision collision)
    {
        if (destroyTimer >= 0)
        {
            return;
        }
        if (collision.gameObject.CompareTag("Player") && body.IsLocalPlayer)
        {
            float carSpeed = collision.rigidbody.velocity.magnitude;

            Vector3 normal = collision.contacts[0].normal;

            // The kick points from the car to the ball, and its size is kickForce sampled at the
            // car's speed; VelocityChange ignores the ball's mass.
            body.myBody.AddForce((body.transform.position-collision.rigidbody.transform.position).normalized * kickForce.Evaluate(carSpeed), ForceMode.VelocityChange);
        }
    }

    void HandleCollisionWithCollider(Collider other)
    {
        if (!body.IsLocalPlayer)
        {
            return;
        }

        if (destroyTimer >= 0)
        {
            return;
        }

        if (other.CompareTag("Target"))
        {
            GoalZone goal = other.gameObject.GetComponent<GoalZone>();
            if (goal != null)
            {
                FootballGameMode.Instance.AddGoal(body.owner, goal.team);
                FootballGameMode.Instance.SpawnBall(Vector3.zero);

                // wait a bit to avoid Impact Sound
                destroyTimer = 1.5f;
            }
        }
    }

    private void Update()
    {
        if (destroyTimer >= 0)
        {
            // destroy with delay to avoid impact sound
            destroyTimer -= Time.deltaTime;
            if (destroyTimer <= 0)
            {
                // Resetting to -1 before destroying keeps this branch from firing again.
                destroyTimer = -1;
                Network.Scene.DestroyNetworkObject(gameObject);
            }
        }
    }
    
    void OnDisable()
    {
        collisionEventSource.EventCollisionEnter -= HandleCollision;
        collisionEventSource.EventTriggerEnter -= HandleCollisionWithCollider;
    }
}
