/*
 * Base pickup that subclasses specialise through ApplyTo and RevertEffect on a Player. Awake fills
 * the countdown, and once collected is true Update drains it each frame, then notifies expiry
 * listeners and destroys the object shortly after.
 */
using UnityEngine;

public class Bonus : MonoBehaviour
{
    [HideInInspector]
    public int ID;

    public Sprite coveredSprite;
    public Sprite revealedSprite;

    public float bonusDuration;

    public bool collected = false;
    private float remaining;

    public delegate void OnBonusExpired(Bonus bonus);
    public event OnBonusExpired onBonusExpiredListeners;

    public virtual void ApplyTo(Player player)
    {
        Debug.Log("base class apply");
    }

    public virtual void RevertEffect(Player player)
    {
        Debug.Log("base class apply");
    }

    public void ResetTimer()
    {
        remaining = bonusDuration;
    }

    void Update()
    {
        if(collected)
        {
            remaining -= Time.deltaTime;
            // Expiry needs at least one listener; without one the remaining time keeps falling
            // below zero and nothing is destroyed.
            if(remaining <= 0 && onBonusExpiredListeners != null)
            {
                Debug.Log("bonus expired");
                onBonusExpiredListeners(this);
                Destroy(this.gameObject,0.1f);
            }
        }
    }

    private void Awake()
    {
        ResetTimer();
    }

}
