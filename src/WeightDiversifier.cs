/*
 * Scales player weight by multiplier on apply and divides it back on revert.
 */
using UnityEngine;

public class WeightDiversifier : Bonus
{
    public float multiplier;


    public override void ApplyTo(Player player)
    {
        player.Weight *= multiplier;
    }


    public override void RevertEffect(Player player)
    {
        player.Weight /= multiplier;
    }
}
