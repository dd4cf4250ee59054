using System.Collections.Generic;
using UnityEngine;

public partial class InputManager : MonoBehaviour
{
    /// <summary>
    /// Serializable so fire keys can be assigned per player in the inspector.
    /// </summary>
    [System.Serializable]
    public struct PairKeyPlayer
    {
        public KeyCode key;
        public PlayerIdentifier player;
    }

    [System.Serializable]
    public struct PairKeyValue
    {
        public KeyCode key;
        public Vector2 direction;
    }

    [System.Serializable]
    public struct PlayerMovementInputCodes
    {
        public PlayerIdentifier player;
        public List<PairKeyValue> InputKeyCode;
    }
    

    //Access point for listeners, just add a delegate on onPlayerMovementListeners to add a [player index,movement vector] listener.
    //Always insert a normalized vector.
    public delegate void OnPlayerInput(PlayerIdentifier player, Vector2 direction);
    //Followed by player index and the vector index, directions in pair will be summed and then normalized
    public event OnPlayerInput OnPlayerMovementListeners;

    public delegate void OnPlayerFire(PlayerIdentifier player);
    public event OnPlayerFire OnPlayerFireListeners;
    

    //Singleton
    public static InputManager Instance;

    //List of players key codes.
    [SerializeField]
    public List<PairKeyPlayer> playersFireCode;

    [SerializeField]
    public List<PlayerMovementInputCodes> playersMovementsCode;

    public bool useRemoteControl;

    //Last direction of each phone player, by remote id
    private Dictionary<int, Vector2> remoteDirections = new Dictionary<int, Vector2>();

    private void Awake()
    {
        //Register new
        if (Instance == null)
        {
            Instance = this;
        }
        // A nonzero lobby player count means input comes from the network, not the keyboard.
        useRemoteControl = NetworkLobby.Instance.pNumber != 0;

        if (useRemoteControl)
        {
            // Remote callbacks replace keyboard input; Update returns early in this mode.
            NetworkLobby.Instance.fireCallback = SignalRemoteFire;
            NetworkLobby.Instance.moveCallback = SignalRemoteMove;
        }
    }

    private void SignalRemoteFire(int id)
    {
        // Remote ids are zero-based; identifiers start at 1. Throws if no fire listener is
        // attached.
        OnPlayerFireListeners((PlayerIdentifier)(id+1));
    }

    private void SignalRemoteMove(int id, Vector2 direction)
    {
        // Remote directions are passed through unnormalized; Update moves the player with the last one.
        remoteDirections[id] = direction;
    }


    private void Update()
    {
        // Keyboard is ignored entirely while remote control is active; a phone's last direction moves
        // its player every frame, as a held key does.
        if (useRemoteControl)
        {
            foreach (KeyValuePair<int, Vector2> remote in remoteDirections)
            {
                if (remote.Value != Vector2.zero && OnPlayerMovementListeners != null)
                {
                    OnPlayerMovementListeners((PlayerIdentifier)(remote.Key + 1), remote.Value);
                }
            }
            return;
        }

        foreach (PlayerMovementInputCodes pair in playersMovementsCode)
        {
            Vector2 direction = Vector2.zero;
            foreach (PairKeyValue pairInner in pair.InputKeyCode)
            {
                if (Input.GetKey(pairInner.key))
                {
                    
                    // Opposite keys cancel; e.g. left plus right gives zero and no event.
                    direction += pairInner.direction;
                }
            }

            //Normalize
            direction.Normalize();

            //Signal if key pressed
            if (direction != Vector2.zero && OnPlayerMovementListeners != null)
            {
                OnPlayerMovementListeners(pair.player, direction);
            }
        }
        //Check for fire
        foreach(PairKeyPlayer pair in playersFireCode)
        {
            // Fires once per key press, not while the key is held.
            if (Input.GetKeyDown(pair.key))
            {
                // Throws if a fire key is pressed with no listener attached.
                OnPlayerFireListeners(pair.player);
            }
        }
    }
}
