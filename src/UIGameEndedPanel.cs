/*
 * Shows the winner with an entry animation; after Back is pressed, it checks each frame whether
 * the animator has reached the Ended state and then loads the menu scene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class UIGameEndedPanel : MonoBehaviour {
    public TextMeshPro tfWinnerPlayer;

    public Animator animator;

    bool exiting;

    public void OnShow(PlayerIdentifier winner) {
        tfWinnerPlayer.text = winner.ToString();
        animator.SetBool("entering", true);
        animator.Play("EnterFromTop");
        exiting = false;
    }

    public void OnBackClicked() {
        animator.SetBool("entering", false);
        animator.SetBool("exiting", true);
        exiting = true;
    }

    void Update() {
        if(exiting) {
            // Only layer 0 is checked, and LoadScene is called on every frame in which that state
            // holds.
            if(animator.GetCurrentAnimatorStateInfo(0).IsName("Ended")) {
                Debug.Log("Finished");
                SceneManager.LoadScene("menu_scene");
            }
        }
    }
}
