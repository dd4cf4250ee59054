/*
 * Keeps one lobby in each scene: it creates the lobby from the prefab the first time, and
 * otherwise resets the existing one and starts it again.
 */
using UnityEngine;

public class NetworkSpawner : MonoBehaviour
{

    public Transform networkPrefab;

    void Awake()
    {
        if(NetworkLobby.Instance == null) {
            Instantiate(networkPrefab);
        } else {
            NetworkLobby.Instance.Clear();
            NetworkLobby.Instance.Init();
        }
    }
}
