using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameHandler : MonoBehaviour
{
    //Audio Clips
    public AudioClip deathSound;
    public AudioClip bonusSound;
    public AudioClip startLinkSound;
    public AudioClip linkSoundDone;

    //Singleton
    public static GameHandler Instance;

    //Maximum player number
    [Range(1, 4)]
    public int PlayerNumber;

    //Possibly the players starting points
    public Transform[] spawnPositions;

    //Sprites of the players, in order with the way the players are identified
    public Sprite[] playerSprites;

    //Player prefab
    public Transform playerPrefab;

    //Temporary container for players
    public Transform playerContainer;

    //Link
    public Transform linkPrefab;

    //Maximum possible spawn positions. The positions are managed by this class.
    public static int maxBonusSpawnPosition = 6;

    //Spawn point of the positions.
    public Transform[] bonusSpawnPoints = new Transform[maxBonusSpawnPosition];

    //Bonus section
    [Header("Bonus Section")]
    //How many should be on the ground active
    public int maxActiveBonus;
    //Spawn time between bonuses
    public float bonusSpawnTime;

    //To define initialization sequence
    private bool initialized = false;

    //Registered player containers identified by PlayerIdentifier. Used to get any player from its identifier.
    private Dictionary<PlayerIdentifier, Player> playersByIdentifier;

    //Every still not taken bonus
    private List<Bonus> activeBonus;

    //True while a delayed bonus creation is pending
    private bool creatingBonus;

    /// <summary>
    /// Sets the player number and registers the singleton
    /// </summary>
    private void Awake()
    {
        //Using just to test without menu
        PlayerNumber = NetworkLobby.Instance.pNumber == 0 ? 2 : NetworkLobby.Instance.pNumber;

        // First instance wins; duplicates remain but are never referenced through Instance.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// From access point calls this function with the following parameters:
    /// The player who fired
    /// The fire position
    /// The fire direction
    /// </summary>
    /// <param name="player"></param>
    /// <param name="startPosition"></param>
    /// <param name="direction"></param>
    public void StartLink(PlayerIdentifier player, Vector2 startPosition, Vector2 direction)
    {
        Debug.Log("Link fired by player" + player);

        //Instantiate new Link near the player at the correct position
        var link = Instantiate(linkPrefab, playersByIdentifier[player].transform.parent).GetComponent<Link>();
        // StartPlayer must be set before the link's Start runs, which reads its transform.
        link.StartPlayer = playersByIdentifier[player];
        link.transform.position = startPosition;
        link.Direction = direction;
        AudioSource.PlayClipAtPoint(startLinkSound, startPosition);
    }

    /// <summary>
    /// Called when player collides with another object or a bonus. 
    /// </summary>
    /// <param name="player"></param>
    /// <param name="collidedObject"></param>
    public void HandlePlayerCollision(PlayerIdentifier player, GameObject collidedObject)
    {
        if (collidedObject.tag == "bonus")
        {
            Bonus bonus = collidedObject.GetComponent<Bonus>();
            // A bonus-tagged object without a Bonus component is ignored entirely.
            if (bonus == null) return;

            InGameUIManager.Instance.AddEffectToPlayer(player, bonus);
            playersByIdentifier[player].EnqueueBonus(bonus);

            

            // A bonus is only in activeBonus while on the ground, so a second touch does not free
            // its spot twice.
            if (activeBonus.Contains(bonus))
            {
                activeBonus.Remove(bonus);//Remove touched bonus
                // Position lookup uses the exact spawn point Vector2; moving a bonus would miss
                // its dictionary key and throw.
                occupiedBonusesPosition[bonus.transform.position] = false;//Make positions available
            }

            // The GameObject stays alive so the bonus timer keeps running while held; only its
            // visuals and collider go.
            Destroy(bonus.gameObject.GetComponent<SpriteRenderer>()); //Delete spriterenderer (hide sprite)
            Destroy(bonus.gameObject.GetComponent<Collider2D>()); //Delete collider (no double collision)

            AudioSource.PlayClipAtPoint(bonusSound, bonus.transform.position);
        }

        if (collidedObject.tag == "border")
        {
            // Border contact kills even if the same object also counts as a bonus.
            KillPlayer(player);
        }
    }

    /// <summary>
    /// Called from the link link when the connection is interrupted
    /// </summary>
    /// <param name="player"></param>
    public void LinkExpired(Player player)
    {
        Debug.Log("Link expired for player " + player);
        player.LinkExpired();
    }

    /// <summary>
    /// Called from the update of a link when a linking is successful
    /// </summary>
    /// <param name="startedPlayer"></param>
    /// <param name="linkedPlayer"></param>
    public void LinkSuccess(Player startedPlayer, Player linkedPlayer)
    {
        Debug.Log("Link success for player " + startedPlayer);
        // The starting player gives up all held bonuses to the linked player.
        var bonuses = startedPlayer.RemoveBonuses();
        if (bonuses != null && bonuses.Length > 0)
        {
            linkedPlayer.AddBonuses(bonuses);

            foreach(var bonus in bonuses)
            {
                // Transferred bonuses restart their full duration on the new owner.
                bonus.ResetTimer();
                InGameUIManager.Instance.AddEffectToPlayer(linkedPlayer.id, bonus);
            }
        }
    }

    /// <summary>
    /// Called when the link hits a player. If the player is immune returns false, else returns true
    /// </summary>
    /// <param name="startPlayer"></param>
    /// <param name="linkedPlayer"></param>
    /// <returns></returns>
    public bool LinkPlayers(Player startPlayer, Player linkedPlayer)
    {
        Debug.Log("Linking player " + startPlayer + " " + linkedPlayer);
        // Immunity rejects the link; the Link then animates as a failure.
        if (linkedPlayer.isImmune)
        {
            return false;
        }
        Debug.Log("Start particle animations");

        AudioSource.PlayClipAtPoint(linkSoundDone, linkedPlayer.transform.position);
        return true;
    }

    /// <summary>
    /// Call the kill coroutine and checks the win
    /// </summary>
    /// <param name="identifier"></param>
    private void KillPlayer(PlayerIdentifier identifier)
    {
        // Guards against killing an already removed player, which repeat border collisions can
        // cause.
        if (playersByIdentifier.ContainsKey(identifier))
        {
            Player player = playersByIdentifier[identifier];
            // Stops input from reaching the dying player during the death animation.
            player.RemoveListeners();
            // Removal happens before the win check so the count reflects survivors.
            playersByIdentifier.Remove(identifier);
            StartCoroutine(KillPlayer(player.gameObject));

            //Show the end panel if a player is the only one remaining
            if (playersByIdentifier.Count == 1)
            {
                foreach (KeyValuePair<PlayerIdentifier, Player> p in playersByIdentifier)
                {
                    //Show the panel after a little delay to allow the death to finish
                    InGameUIManager.Instance.ShowEndGamePanelDelayed(p.Key, 0.5f);
                    p.Value.RemoveListeners();
                }
            }
            AudioSource.PlayClipAtPoint(deathSound, player.transform.position);
        }
    }

    /// <summary>
    /// Called when a bonus expires
    /// </summary>
    /// <param name="player"></param>
    /// <param name="bonus"></param>
    public void SignalBonusExpired(PlayerIdentifier player, Bonus bonus)
    {
        Debug.Log("Removed");
        InGameUIManager.Instance.RemoveEffectFromPlayer(player, bonus);
    }

    /// <summary>
    /// Easing function to animate the player death
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    private IEnumerator KillPlayer(GameObject player)
    {
        float deathAnimationTime = 0.5f;
        float time = 0;
        float startScale = player.transform.localScale.x;
        // Scales from startScale toward zero over 0.5 s; e.g. at t=0.25 scale is 0.75 of start.
        while (time <= deathAnimationTime)
        {
            float change = EaseInQuad(time, startScale, -startScale, deathAnimationTime);
            player.transform.localScale = new Vector3(change, change);
            time += Time.deltaTime;
            yield return null;
        }
        Destroy(player);
    }

    /// <summary>
    /// Easing function, tips: 
    /// t = current time
    /// b = start value
    /// c = change in value
    /// d = total time to complete
    /// </summary>
    /// <param name="t"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    /// <param name="d"></param>
    /// <returns></returns>
    private float EaseInQuad(float t, float b, float c, float d)
    {
        // Normalizes time to 0..1; result is c·t²+b, so t=0.5, b=1, c=-1 gives 0.75.
        t /= d;
        return c * t * t + b;
    }

    //Initialize new obj
    private void Initialize()
    {
        //Not previously initialized
        playersByIdentifier = new Dictionary<PlayerIdentifier, Player>();
        activeBonus = new List<Bonus>();
        occupiedBonusesPosition = new Dictionary<Vector2, bool>();

        // Null spawn point slots are skipped; duplicate positions would throw on Add.
        foreach(var position in bonusSpawnPoints)
        {
            //Populate the occupied available positions
            if (position)
            {
                occupiedBonusesPosition.Add(position.position, false);
            }
        }

        /// Player section, spawn position based on spawnPositions array order and count, references to local / network players
        /// Player instance creation
        for (int i = 0; i < PlayerNumber; i++)
        {
            // Requires playerPrefab to carry a Player component.
            Player newPlayer = Instantiate(playerPrefab, playerContainer).GetComponent<Player>(); //This way the player are instantiated as a child of the container
            // Identifiers start at 1, so player index i maps to identifier i+1.
            newPlayer.id = (PlayerIdentifier)(i + 1); //Assign player identifier to the player
            // Players beyond the spawnPositions count keep the prefab position.
            if (spawnPositions.Length > i)
            {
                newPlayer.transform.position = spawnPositions[i].position; //Set the position
            }
            //Set the correct sprite
            newPlayer.GetComponent<SpriteRenderer>().sprite = playerSprites[i];

            playersByIdentifier.Add((PlayerIdentifier)(i + 1), newPlayer); //Register the player
        }

        // InGameUIManager must have run Awake already, so its dictionary exists.
        InGameUIManager.Instance.InstantiateUIForPlayers(PlayerNumber);

        //Instantiate first bonus list
        for (int i = 0; i < maxActiveBonus; i++)
        {
            // Spawns immediately up to maxActiveBonus, limited by free spawn points.
            RequireNewBonus();
        }

        initialized = true;
    }

    /// <summary>
    /// Request a new bonus and put it into the game
    /// </summary>
    private void RequireNewBonus()
    {
        // Takes the first free point in dictionary order, so spawning is not spread randomly.
        Vector2? availablePosition = null;
        foreach(var pair in occupiedBonusesPosition)
        {
            if (!pair.Value)
            {
                availablePosition = pair.Key;
                break;
            }
        }
        // No free spot means nothing spawns this time; Update retries later.
        if(availablePosition == null)
        {
            return;
        }
        Bonus bonus = BonusManager.Instance.InstantiateNewBonus((Vector2)availablePosition, true); //Instantiate bonus
        if (bonus != null)
        {
            activeBonus.Add(bonus); //Add bonus to bonuses actually active and available
            //Set the position occupied
            occupiedBonusesPosition[(Vector2)availablePosition] = true;
        }
    }

    //Occupied position for bonuses represented by the bonus spawn point position as key.
    private Dictionary<Vector2, bool> occupiedBonusesPosition;

    //Needed to delay the start of player lookup
    private void Update()
    {
        //Initilized in post awake
        if (!initialized)
        {
            // Deferred from Awake so other singletons' Awake calls have run before setup.
            Initialize();
        }

        //Check bonuses
        if (activeBonus.Count < maxActiveBonus && !creatingBonus)
        {
            // The creatingBonus flag keeps only one delayed spawn pending at a time.
            StartCoroutine(CreateNewBonus());
        }
    }

    IEnumerator CreateNewBonus()
    {
        // Set before waiting so Update does not start duplicate coroutines meanwhile.
        creatingBonus = true;
        yield return new WaitForSeconds(bonusSpawnTime);
        RequireNewBonus();
        creatingBonus = false;
    }
}
