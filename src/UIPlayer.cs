/*
 * Maps bonuses to a fixed list of UI slots: PopulateContainer fills the first slot that is not
 * occupied, and DisableContainer frees each occupied slot holding an equal bonus. If every slot is
 * occupied, the new bonus is not shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPlayer : MonoBehaviour
{
    [Serializable]
    public struct PairContainerUI {
        public UIBonusContainer container;
        public Bonus bonus;

        public PairContainerUI(UIBonusContainer cont, Bonus b) {
            container = cont;
            bonus = b;
        }
    }

    [SerializeField]
    public List<PairContainerUI> activeBonuses;

    public void PopulateContainer(Bonus bonus) {
        for(int i = 0; i < activeBonuses.Count;i ++) {
            if(!activeBonuses[i].container.occupied) {
                // PairContainerUI is a struct, so the element is copied, changed and written back;
                // assigning to a field through the list indexer would not compile.
                PairContainerUI p = activeBonuses[i];
                p.bonus =  bonus;
                activeBonuses[i] = p;
                
                activeBonuses[i].container.SetValues(bonus.revealedSprite, bonus.bonusDuration);
                activeBonuses[i].container.EnableInternal();
                break;
            }
        }
    }

    public void DisableContainer(Bonus bonusToRemove) {
        for(int i = 0; i < activeBonuses.Count; i++) {
            if(activeBonuses[i].container.occupied) {
                if(activeBonuses[i].bonus.Equals(bonusToRemove)) {
                    activeBonuses[i].container.DisableInternal();
                }
            }
        }
    }
}
