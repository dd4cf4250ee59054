/*
 * Moves and rotates a Rigidbody2D in response to input events that match its identifier, fires one
 * link at a time through GameHandler, and keeps a queue of collected bonuses. It subscribes to
 * InputManager in Awake, and RemoveListeners must be called to unsubscribe. A bonus is applied
 * when enqueued and is reverted, unsubscribed and reported to GameHandler when dequeued, whether
 * it expires or RemoveBonuses hands it on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Player : MonoBehaviour {
    private const int MAX_BONUSES = 2;

    public PlayerIdentifier id;
    public float speed;

    private bool fireAllowed;

    public bool isImmune;

    private Rigidbody2D rigidBody;

    private Queue<Bonus> bonuses;

    private bool allowMovement = true;

    public bool AllowMovements {
        set {
            allowMovement = value;
        }
    }

    public float Weight {
        get {
            return rigidBody.mass;
        }
        set {
            rigidBody.mass = value;
        }
    }

    void Awake() {
        rigidBody = GetComponent<Rigidbody2D>();
        bonuses = new Queue<Bonus>();
        fireAllowed = true;
        InputManager.Instance.OnPlayerMovementListeners += Move;
        InputManager.Instance.OnPlayerFireListeners += Fire;
    }

    private void Move(PlayerIdentifier playerId, Vector2 direction) {
        if(id == playerId && allowMovement) {
            // The step scales with frame time and speed and shrinks with mass; e.g. speed 5, mass
            // 2 and a unit direction move 2.5 units per second.
            rigidBody.MovePosition(rigidBody.position + (direction * Time.deltaTime * speed /Weight));
            // Turns the body to face the direction, measured as a signed angle from up.
            rigidBody.MoveRotation(Vector2.SignedAngle(Vector2.up, direction));
        }
    }

    private void Fire(PlayerIdentifier playerId)
    {
        if(id == playerId && fireAllowed) {
            // Further fire input is ignored until LinkExpired is called.
            fireAllowed = false;
            GameHandler.Instance.StartLink(id, transform.position, transform.up);
        }
    }

    public void LinkExpired() {
        fireAllowed = true;
    }

    public void RemoveListeners() {
        InputManager.Instance.OnPlayerMovementListeners -= Move;
        InputManager.Instance.OnPlayerFireListeners -= Fire;
    }

    public void EnqueueBonus(Bonus bonus) {
        bonuses.Enqueue(bonus);
        bonus.ResetTimer();
        bonus.collected = true;
        bonus.ApplyTo(this);
        bonus.onBonusExpiredListeners += DequeueBonus;
    }

    /// <summary>
    /// The bonus also leaves the queue, so an expired one is never handed on by RemoveBonuses.
    /// </summary>
    public void DequeueBonus(Bonus bonus) {
        // Rebuilds the queue without this bonus and keeps the others in their order; if the bonus
        // is no longer queued, the queue stays the same.
        bonuses = new Queue<Bonus>(bonuses.Where(b => b != bonus));
        bonus.RevertEffect(this);
        bonus.collected = false;
        bonus.onBonusExpiredListeners -= DequeueBonus;

        GameHandler.Instance.SignalBonusExpired(id, bonus);
    }


    public Bonus[] RemoveBonuses() {
        // Hands over at most MAX_BONUSES, oldest first.
        int size = Mathf.Clamp(bonuses.Count, 0, MAX_BONUSES);
        Bonus[] ret = new Bonus[size];
        for(int i = 0; i < size; i++) {
            Bonus b = bonuses.Dequeue();
            // Dequeue has already removed it; DequeueBonus then reverts its effect and reports it
            // as expired before it is handed on.
            DequeueBonus(b);

            ret[i] = b;
        }

        return ret;
    }

    public void AddBonuses(Bonus[] adding) {
        for(int i = 0; i < adding.Length; i++) {
            EnqueueBonus(adding[i]);
        }
    }

    void OnTriggerEnter2D(Collider2D collision) {
        GameHandler.Instance.HandlePlayerCollision(id, collision.gameObject);
    }
}
