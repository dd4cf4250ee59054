using UnityEngine;

static class MathHalp {
    
    /// <summary>
    /// Eases in with time squared; e.g. time 0.5 gives a quarter of the way.
    /// </summary>
    public static Vector2 Squarerp(Vector2 start, Vector2 end, float time) {
        Vector2 diff = end - start;
        return start + (diff * (time*time));
    }

    /// <summary>
    /// Time 0 gives start and 1 gives end; e.g. from 0 to 8 at time 0.5 gives 2.
    /// </summary>
    public static float Squarerp(float start, float end, float time) {
        float diff = end - start;
        return start + (diff * (time * time));
    }
}
