using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates bonus objects from prefabs and hands out increasing IDs.
/// </summary>
public class BonusManager : MonoBehaviour
{
    //Singleton
    public static BonusManager Instance;

    //Bonus list
    [SerializeField]
    private List<Transform> bonusesList;

    //Parent of the bonuses
    [SerializeField]
    private Transform bonusesParent;

    //Id of new bonus
    private int nextID;

    //To avoid awake on start
    private bool initialized = false;

    //Initialize new obj
    private void Initialize()
    {
        // Marks done first so that Awake and Update never both reset nextID.
        initialized = true;
        //Register new
        if (Instance == null)
        {
            // Only the first instance registers; later ones stay unregistered.
            Instance = this;
        }

        nextID = 0;
    }

    private void Awake()
    {
        // Reseeds Unity's random generator from the clock, truncating ticks to int, so every match
        // picks bonuses differently.
        Random.InitState((int)System.DateTime.Now.Ticks);
        if (!initialized)
        {
            Initialize();
        }
    }

    //Instantiate a new bonus if random it randomly picks a bonus.
    //Else it will pick a bonus selected by the bonusManager for balancing
    public Bonus InstantiateNewBonus(Vector2 position, bool randomBonus = true)
    {
        if (randomBonus)
        {
            if (bonusesList != null && bonusesList.Count > 0)
            {
                // Integer Range excludes the upper bound, so idx is always a valid index.
                int idx = Random.Range(0, bonusesList.Count); //Pick random bonus
                Transform newBonus = bonusesList[idx];
                // Prefabs without a Bonus component are destroyed by nobody and yield null.
                Bonus bonus = Instantiate(newBonus, bonusesParent).GetComponent<Bonus>();
                if (bonus != null)
                {
                    bonus.transform.position = position;
                    bonus.ID = nextID;
                    // IDs grow per spawned bonus, starting at zero each initialization.
                    nextID++;
                    return bonus;
                }
            }
            return null;
        }
        // Non-random spawns go through InstantiateBalancedBonus, which currently returns null.
        return InstantiateBalancedBonus(position);
    }

    public Bonus InstantiateBalancedBonus(Vector2 position)
    {
        return null;
    }

    private void Update()
    {
        if(!initialized)
        {
            Initialize();
        }
    }


}
