/*
 * Wraps a LineRenderer for links: both UpdateLine overloads replace the whole point list, and
 * FadeOut sets one alpha on every gradient key.
 */
using System.Collections.Generic;
using UnityEngine;

public class LinkDrawer
{
    private LineRenderer lineRenderer;

    public LinkDrawer(LineRenderer lineRenderer)
    {
        this.lineRenderer = lineRenderer;
    }

    public void UpdateLine(Vector2 start, Vector2 end)
    {
        lineRenderer.positionCount = 2;
        lineRenderer.SetPosition(0, start);
        lineRenderer.SetPosition(1, end);
    }

    public void UpdateLine(List<Vector2> points)
    {
        int count = points.Count;
        lineRenderer.positionCount = count;
        for (int i = 0; i < count; i++)
        {
            lineRenderer.SetPosition(i, points[i]);
        }
    }

    public void FadeOut(float percent)
    {
        // Example: percent 0.25 gives alpha 0.75; values above 1 clamp to 0.
        float value = Mathf.Clamp(1-percent, 0, 1);
        var gradient = lineRenderer.colorGradient;
        var keys = gradient.alphaKeys;
        for(int i = 0; i < keys.Length;i++)
        {
            keys[i].alpha = value;
        }
        // Keys and gradient are assigned back so the renderer receives the change.
        gradient.alphaKeys = keys;
        lineRenderer.colorGradient = gradient;
    }
}
