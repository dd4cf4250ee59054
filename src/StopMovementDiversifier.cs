/*
 * Blocks the player's movement on apply and allows it again on revert.
 */
using UnityEngine;

public class StopMovementDiversifier : Bonus
{
    public override void ApplyTo(Player player)
    {
        player.AllowMovements = false;
    }


    public override void RevertEffect(Player player)
    {
        player.AllowMovements = true;
    }
}
