/*
 * Keeps one corner UI per player, keyed by identifier, together with the bonuses that UI shows.
 * InstantiateUIForPlayers must run after Awake has created the dictionary. Add and remove calls
 * update both the UI container and the list, and silently ignore identifiers that were never
 * registered. The end panel stays hidden until a delayed coroutine shows it for the winner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InGameUIManager : MonoBehaviour
{
    public static int MAX_UI_BONUSES = 3;

    //Singleton
    public static InGameUIManager Instance;

    public UIPlayer[] playerUIs;
    public UIGameEndedPanel gameEndedPanel;

    /// <summary>
    /// Struct held by value in the dictionary, but the list is a reference, so Add and Remove
    /// through the indexer still change the stored list.
    /// </summary>
    public struct PairUICount
    {
        public UIPlayer uiPlayer;
        public List<Bonus> bonuses;

        public PairUICount(UIPlayer p, List<Bonus> bonuses)
        {
            uiPlayer = p;
            this.bonuses = bonuses;
        }
    }

    public Dictionary<PlayerIdentifier, PairUICount> UIPlayerByIdentifier;




    public void RemoveEffectFromPlayer(PlayerIdentifier player, Bonus bonusToRemove)
    {
        if (UIPlayerByIdentifier.ContainsKey(player))
        {
            UIPlayerByIdentifier[player].uiPlayer.DisableContainer(bonusToRemove);
            UIPlayerByIdentifier[player].bonuses.Remove(bonusToRemove);
        }
    }


    public void AddEffectToPlayer(PlayerIdentifier player, Bonus bonus)
    {
        Debug.Log("Trying to add");
        if (UIPlayerByIdentifier.ContainsKey(player))
        {
            Debug.Log("Added");
            UIPlayerByIdentifier[player].uiPlayer.PopulateContainer(bonus);
            UIPlayerByIdentifier[player].bonuses.Add(bonus);
        }
    }

    //Must be called by the game handler to instantiate the right amount of UIs on the corners
    public void InstantiateUIForPlayers(int playerNumber)
    {
        // Identifier is index plus one, so player 1 uses playerUIs[0]; calling twice throws on the
        // duplicate dictionary key.
        for(int i = 0; i < playerNumber; i++)
        {
            playerUIs[i].gameObject.SetActive(true);
            UIPlayerByIdentifier.Add((PlayerIdentifier)(i + 1), new PairUICount(playerUIs[i], new List<Bonus>()));
        }
    }

    //Show a panel with the winner index which will always be the value of the array position + 1
    public void ShowEndGamePanelDelayed(PlayerIdentifier winner, float waitTime)
    {
        StartCoroutine(ShowEndGamePanel(waitTime, winner));
    }

    private IEnumerator ShowEndGamePanel(float delay, PlayerIdentifier winner)
    {
        yield return new WaitForSeconds(delay);
        gameEndedPanel.gameObject.SetActive(true);
        gameEndedPanel.OnShow(winner);
    }

    private void Awake()
    {
        //Register new
        if (Instance == null)
        {
            Instance = this;
        }
        UIPlayerByIdentifier = new Dictionary<PlayerIdentifier, PairUICount>();
        // Hidden from the start so the panel only appears through ShowEndGamePanel.
        gameEndedPanel.gameObject.SetActive(false);
    }
}
