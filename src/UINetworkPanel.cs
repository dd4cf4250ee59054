/*
 * Lobby panel that animates in and out, hides other menu objects while it is shown, and lists
 * connected phone players by taking over the lobby's connect and disconnect callbacks. The toggle
 * switches between local controls and phones; with phones, Start appears only once two players are
 * connected and passes their count to the lobby before starting the game. Each player line reads
 * P, index, underscore, name and newline, and a removal renumbers the later lines to match the
 * lobby's shifted indices.
 */
using UnityEngine;
using TMPro;

public class UINetworkPanel : MonoBehaviour {
    public Animator animator;
    
    public GameObject usingPhoneDescription;
    public TextMeshPro textPlayersReady;
    public GameObject[] objectsToHide;
    public GameObject startButton;
    bool exiting;

    int playerConnected = 0;

    bool useLocalCommands = true;

    public void OnShow() {
        animator.SetBool("entering", true);
        animator.SetBool("exiting", false);
        animator.Play("EnterFromTop");
        exiting = false;
        foreach(var o in objectsToHide) {
            o.SetActive(false);
        }

        // Plain assignment replaces any handlers set earlier.
        NetworkLobby.Instance.onConnect = SignalPlayerConnect;
        NetworkLobby.Instance.onDisconnect = SignalPlayerDisconnect;
    }
    
    public void OnBackClicked() {
        animator.SetBool("exiting", true);
        animator.SetBool("entering", false);
        exiting = true;
        animator.Play("ExitFromBottom");
    }

    public void OnToggleValueChanged(bool val) {
        if(val) {
            usingPhoneDescription.SetActive(true);
            textPlayersReady.gameObject.SetActive(true);
        } else {
            usingPhoneDescription.SetActive(false);
            textPlayersReady.gameObject.SetActive(false);
        }
        // The toggle being on means phones are used, so local commands are the opposite.
        useLocalCommands = !val;
    }

    public void OnSignalStartPressed() {
        if(!useLocalCommands) {
            NetworkLobby.Instance.pNumber = playerConnected;
            NetworkLobby.Instance.StartGame();
        }
    }

    void SignalPlayerConnect(int id, string name) {
        Debug.Log("pconnect");
        textPlayersReady.text += "P" + id + "_" + name + System.Environment.NewLine;
        playerConnected++;
    }

    void SignalPlayerDisconnect(int id) {
        string tfText = textPlayersReady.text;
        // e.g. id 1 with lines for P0, P1 and P2 removes the P1 line and then renames P2_ to P1_;
        // the name must end in a newline for the removal length to match.
        int startIndex = tfText.IndexOf("P"+id+"_");
        int endIndex = tfText.IndexOf(System.Environment.NewLine, startIndex);
        tfText = tfText.Remove(startIndex, endIndex - startIndex + System.Environment.NewLine.Length);

        for(int i = id; i < playerConnected; i++) {
            tfText = tfText.Replace("P"+i+"_", "P"+(i-1)+"_");
        }

        textPlayersReady.text = tfText;
        playerConnected--;
    }

    void Update() {
        if(exiting) {
            // When the exit animation ends, the hidden menu objects are shown again.
            if(animator.GetCurrentAnimatorStateInfo(0).IsName("Ended")) {
                usingPhoneDescription.SetActive(false);
                textPlayersReady.gameObject.SetActive(false);
                foreach(var o in objectsToHide) {
                    o.SetActive(true);
                }
            }
        } else {
            if(playerConnected >= 2 || useLocalCommands) {
                startButton.SetActive(true);
            } else {
                startButton.SetActive(false);
            }
        }
    }
}
