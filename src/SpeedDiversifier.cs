/*
 * Scales player speed by multiplier on apply and divides it back on revert.
 */
using UnityEngine;

public class SpeedDiversifier : Bonus
{
    public float multiplier;


    public override void ApplyTo(Player player)
    {
        player.speed *= multiplier;
    }


    public override void RevertEffect(Player player)
    {
        player.speed /= multiplier;
    }
}
