/*
 * One bonus slot in the UI that shows a sprite and a two-decimal countdown; while the slot is
 * occupied, the countdown drops by the frame time each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBonusContainer : MonoBehaviour
{
    public Image bonusImage;
    public Text timeText;
    public bool occupied;

    private float internalTimer;

    public UIBonusContainer() {
        
    }

    public void SetValues(Sprite sprite, float timer) {
        occupied = true;
        bonusImage.sprite = sprite;
        timeText.text = timer.ToString("F2");
        internalTimer = timer;
    }

    public void DisableInternal() {
        occupied = false;
        gameObject.SetActive(false);
    }

    public void EnableInternal() {
        occupied = true;
        gameObject.SetActive(true);
    }

    void Update() {
        if(occupied) {
            internalTimer -= Time.deltaTime;
            // Clamped so the text stops at 0.00 and never shows a negative time.
            internalTimer = internalTimer < 0 ? 0 : internalTimer;
            timeText.text = internalTimer.ToString("F2");
        }
    }
}
