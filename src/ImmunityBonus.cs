/*
 * Marks the player immune on apply and clears immunity on revert.
 */
using UnityEngine;

public class ImmunityBonus : Bonus
{
    public override void ApplyTo(Player player)
    {
        player.isImmune = true;
    }

    public override void RevertEffect(Player player)
    {
        player.isImmune = false;
    }
}
