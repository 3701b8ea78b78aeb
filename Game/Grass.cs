/*
 * Models a grass patch that squashes its Y scale while rigidbodies are inside its trigger, adding
 * drag to them. It springs back after DOWN_TIME seconds with no contact. Short grass, shielded
 * bodies and shockwaves set forceDown instead, which flattens it fast and releases every tracked
 * body's extra drag.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Grass : ShockwaveTarget {

    float linearDrag;
    float angularDrag;
    float velocityMultiplier = 0.7f;
    float height = 1;
    /// <summary>
    /// Bodies currently inside the trigger, each carrying the extra drag added on entry.
    /// </summary>
    List<Rigidbody> bodies = new List<Rigidbody>();

    const float FLATTEN_SPEED = 4; // Units per second
    const float RECOVER_SPEED = 0.5f;
    const float DOWN_TIME = 3.0f;

    public GameObject model;

    public ParticleSystem hitParticles;

    ParticleSystem.MainModule particleMain;

    private void Start() {

        if (hitParticles != null) {
            hitParticles.Stop();
            particleMain = hitParticles.main;
        }
    }

    float downTimer;
    bool forceDown;

    private void Update() {
        // Drops destroyed bodies so that a vanished car does not hold the grass down.
        bodies.RemoveAll(x => x == null);

        if (bodies.Count > 0 || forceDown) {

            if (bodies.Count > 0 && forceDown) {
                // Forced flattening releases the extra drag on every tracked body and stops
                // tracking them.
                RemoveAllBodies();
            }

            if (forceDown) {
                // The floor of 0.05 keeps the scale above zero; at 20 units per second, full
                // height drops to the floor in about 0.05 s.
                height = Mathf.Clamp(height - 20 * Time.deltaTime, 0.05f, 1);
            } else {
                height = Mathf.Clamp(height - FLATTEN_SPEED * Time.deltaTime, 0.05f, 1);
            }


            transform.localScale = new Vector3(1, height, 1);

            // Reset on every pressed frame, so recovery waits DOWN_TIME after the last contact.
            downTimer = 0;

            // Forced mode ends once the grass is at its floor height.
            if (height < 0.06f) {
                forceDown = false;
            }

        }
        else {
            if (height < 1 && downTimer > DOWN_TIME) {
                // Recovery from 0.05 to 1 at 0.5 per second takes about 1.9 s.
                height = Mathf.Clamp01(height + RECOVER_SPEED * Time.deltaTime);
                transform.localScale = new Vector3(1, height, 1);
            }
            else {
                downTimer += Time.deltaTime;
            }
        }
    }

    private void OnTriggerEnter(Collider other) {
        if (other.attachedRigidbody == null || bodies.Contains(other.attachedRigidbody)) {
            return;
        }

        if (hitParticles != null && !hitParticles.isPlaying) {
            hitParticles.gameObject.SetActive(true);
            hitParticles.Play();
            // Particle speed follows impact speed, so a body moving at 10 units per second gives a
            // multiplier of 1.
            particleMain.startSpeedMultiplier = 0.1f * other.attachedRigidbody.velocity.magnitude;
        }

        // Much larger drag when moving through a grass head!            
        if (height < 0.4f || other.attachedRigidbody.GetComponent<ShieldEffect>() != null) {
            // Grass already below 0.4 height, or a shielded body, flattens the patch instead of
            // slowing the body.
            forceDown = true;
        }
        else {
            bodies.Add(other.attachedRigidbody);
            other.attachedRigidbody.drag += linearDrag;
            other.attachedRigidbody.angularDrag += angularDrag;
            // The velocity cut to 70% happens once, on entry only.
            other.attachedRigidbody.velocity *= velocityMultiplier;
        }
    }


    private void OnTriggerExit(Collider other) {
        // Only bodies that received drag on entry have it removed, which keeps the added and
        // removed drag balanced.
        if (other.attachedRigidbody == null || !bodies.Contains(other.attachedRigidbody)) {
            return;
        }

        bodies.Remove(other.attachedRigidbody);
        other.attachedRigidbody.drag -= linearDrag;
        other.attachedRigidbody.angularDrag -= angularDrag;
    }

    void RemoveAllBodies() {
        foreach (Rigidbody body in bodies) {
            if (body != null) {
                body.drag -= linearDrag;
                body.angularDrag -= angularDrag;
            }
        }
        bodies.Clear();
    }

    public override void OnShockwaveHit(Vector3 source) {

        float d = (source - transform.position).magnitude;

        // The delay grows with distance at 0.018 s per unit, so a source 50 units away flattens
        // the patch after 0.9 s, giving an outward wave.
        StartCoroutine(ForceDownAfter(0.018f * d));
    }

    IEnumerator ForceDownAfter(float delay) {
        yield return new WaitForSeconds(delay);
        forceDown = true;
    }

}
