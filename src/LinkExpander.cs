using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

partial class LinkExpander {
    private static int WALL_MASK;

    public Action<RaycastHit2D> onLinearCollided;
    private bool extending;
    private RaycastHit2D[] hits = new RaycastHit2D[1];

    private float brokeLength;

    private List<Pair<Vector2, float>> points;

    /// <summary>
    /// Starts a link with exactly two points, start and end, each with zero as its stored angle; t1
    /// of each point is the position and t2 an angle used when pruning bends.
    /// </summary>
    public LinkExpander(Vector2 start, Vector2 end) {
        points = new List<Pair<Vector2, float>>();
        WALL_MASK = LayerMask.GetMask("Walls");

        points.Add(new Pair<Vector2, float>(start, 0));
        points.Add(new Pair<Vector2, float>(end, 0));
    }
    /// <summary>
    /// Used by MiddleBreak to build the detached half, which fills its own point list.
    /// </summary>
    private LinkExpander() {
        points = new List<Pair<Vector2, float>>();
    }

    /// <summary>
    /// Moves only the two endpoints and casts one ray on all layers; the first hit is passed to
    /// onLinearCollided, which must be set before this runs or the call throws.
    /// </summary>
    public void UpdateLinear(Vector2 start, Vector2 end) {
        points[0].t1 = start;
        points[points.Count - 1].t1 = end;

        Vector2 dir = end - start;

        int hitNumber = Physics2D.RaycastNonAlloc(start, dir, hits, dir.magnitude);

        if(hitNumber > 0) {
            onLinearCollided(hits[0]);
        }
    }

    /// <summary>
    /// Moves both endpoints, then adds a bend at a wall corner wherever a segment is blocked, and
    /// returns the point positions in order from start to end.
    /// </summary>
    public List<Vector2> UpdateLinked(Vector2 start, Vector2 end) {
        Vector2 oldStart = points[0].t1;
        Vector2 oldEnd = points[points.Count - 1].t1;

        points[0].t1 = start;
        points[points.Count - 1].t1 = end;

        // With only two points the single segment is checked once, using the old positions of both
        // ends as the past trajectory.
        if(points.Count == 2) {
            ManageCouple(start, end, oldStart, oldEnd, 1);

            return points.Select(delegate(Pair<Vector2, float> elem) { return elem.t1; }).ToList();
        }

        // Only the first and last segments are checked, because only the endpoints move; inner
        // bend points stay fixed.
        ManageCouple(start, points[1].t1, oldStart, points[1].t1, 1);
        // The last segment is checked from the end side, so a new corner goes in at Count - 1,
        // just before the endpoint.
        ManageCouple(end, points[points.Count - 2].t1, oldEnd, points[points.Count - 2].t1, points.Count - 1);

        // Runs after both inserts so that a bend added this frame can be dropped again at once if
        // the line has already swung past it.
        CheckDirect();

        return points.Select(delegate(Pair<Vector2, float> elem) { return elem.t1; }).ToList();
    }

    /// <summary>
    /// Shrinks a broken half toward points[0] as time passes; with Squarerp the length falls from
    /// brokeLength at currTime 0 to zero at currTime == totalTime, e.g. at half time it is
    /// brokeLength * 0.25.
    /// </summary>
    public List<Vector2> UpdateMiddleBroken(Vector2 start, float totalTime, float currTime, float pointNear) {
        float length = MathHalp.Squarerp(0,brokeLength, 1-(currTime/totalTime));
        points[0].t1 = start;

        int pointCount = points.Count;
        if(pointCount > 1) {
            float acc = 0;

            // Walks from the start and accumulates segment lengths until the allowed length is
            // reached.
            for(int i = 0; i < points.Count - 1; i++) {
                Vector2 vec = points[i].t1 - points[i+1].t1;
                float magnitude = vec.magnitude;
                acc += magnitude;

                if(acc >= length) {
                    // Everything after the segment that holds the cut is dropped.
                    points.RemoveRange(i+2, points.Count - (i+2));

                    // The share of this segment that goes past the allowed length; e.g. magnitude 4,
                    // acc 10, length 7 gives 0.75, so the end moves three quarters of the way back
                    // toward points[i].
                    float ratio = (acc - length)/magnitude;

                    points[i+1].t1 += vec * ratio;

                    // If the pulled-in end has passed points[i], points[i] is replaced by it and
                    // the extra point is removed, so the tail never turns back on itself.
                    if(Vector2.Dot(points[i].t1 - points[i+1].t1, vec) < 0) {
                        points[i] = points[i+1];
                        points.RemoveAt(i+1);
                    }

                    break;
                }
            }
        }

        return points.Select(delegate(Pair<Vector2, float> elem) { return elem.t1; }).ToList();
    }

    /// <summary>
    /// Cuts the link at half its length; this object keeps the half from points[0], and the
    /// returned one holds the other half in reverse, so its points[0] is the old end.
    /// </summary>
    public LinkExpander MiddleBreak() {
        extending = false;

        LinkExpander ret = new LinkExpander();
        ret.extending = false;

        int cutIndex = 0;

        float myLength = Length;

        float lengthInfluenced = 0;
        for(int i = 0; i < points.Count - 1; i++) {
            Vector2 vec = points[i+1].t1 - points[i].t1;
            float magnitude = vec.magnitude;
            lengthInfluenced += magnitude;
            
            if(lengthInfluenced >= myLength/2) {
                float half = myLength/2;

                // Where the midpoint falls inside this segment; e.g. magnitude 4, lengthInfluenced
                // 10, half 7 gives 0.25.
                float ratio = (magnitude - (lengthInfluenced - half))/magnitude;

                Vector2 pos = points[i].t1 + vec*ratio;
                // Two equal points are inserted at the cut so that each half ends on its own copy
                // of the midpoint.
                points.Insert(i+1, new Pair<Vector2, float>(pos, 0));
                points.Insert(i+1, new Pair<Vector2, float>(pos, 0));

                // The second copy and everything after it go to the returned half.
                cutIndex = i+2;
                break;
            }
        }

        // Copied backward so that the detached half runs from the old end toward the cut.
        for(int i = points.Count - 1; i >= cutIndex; i--) {
            ret.points.Add(points[i]);
        }
        points.RemoveRange(cutIndex, points.Count - cutIndex);

        // Each half remembers its length at the break as the starting length for
        // UpdateMiddleBroken.
        brokeLength = Length;
        ret.brokeLength = ret.Length;
        return ret;
    }

    public float Length {
        get {
            float ret = 0;
            for(int i = 0; i < points.Count - 1; i++) {
                ret += Vector2.Distance(points[i].t1, points[i+1].t1);
            }
            return ret;
        }
    }

    /// <summary>
    /// Removes bend points next to either end once the turn angle from the current end falls below
    /// the angle stored when the bend was made, which means the link no longer needs to wrap that
    /// corner.
    /// </summary>
    private void CheckDirect() {
        while(points.Count >= 3) {
            Vector2 a = points[0].t1;
            Vector2 b = points[1].t1;
            Vector2 c = points[2].t1;
            Vector2 va = a-b;
            Vector2 vc = c-b;
            float angle = Quaternion.FromToRotation(va, vc).eulerAngles.z;
            Debug.Log(angle);
            if(angle < points[1].t2) {
                points.RemoveAt(1);
            } else {
                break;
            }
        }

        // Same check from the end side; a and c are swapped and so are the vectors, so the angle is
        // read from start to end as in the first loop and a bend both loops reach gets one verdict.
        // A bend inserted from this side stored its angle the other way round, so it is dropped only
        // once the line has turned past straight.
        while(points.Count >= 3) {
            int count = points.Count;
            Vector2 a = points[count - 1].t1;
            Vector2 b = points[count - 2].t1;
            Vector2 c = points[count - 3].t1;
            Vector2 va = c-b;
            Vector2 vc = a-b;
            float angle = Quaternion.FromToRotation(va, vc).eulerAngles.z;
            Debug.Log(angle);
            if(angle < points[count - 2].t2) {
                points.RemoveAt(count - 2);
            } else {
                break;
            }
        }
    }

    /**
    * Foreach collider that intersects the strlight line between posA and posB there is the need to add both the points b1 and b2 that make up the bounds of the collider
    * if both this points and the source ones both have both posA and posB in their linear trajectory, then the link will by passe the obstacle
    * to check which b1 and b2 are correct I will check if they are included in the direct trajectory from A and B and from their 'past' points.
    */
    private void ManageCouple(Vector2 posA, Vector2 posB, Vector2 wasPosA, Vector2 wasPosB, int insertIndex) {
        // Only the Walls layer is cast; a first hit exactly at posB does not count as a block.
        Vector2 vec = posB - posA;
        RaycastHit2D[] wallHits = Physics2D.RaycastAll(posA, vec, vec.magnitude, WALL_MASK);

        if(wallHits.Length > 0 && wallHits[0].point != posB) {
            List<Vector2> collidersPoints = new List<Vector2>();

            for(int i = 0; i < wallHits.Length; i++) {
                if(!wallHits[i].collider.isTrigger) {
                    // Each solid wall gives its four box corners as possible bends; this expects a
                    // BoxCollider2D on the hit object.
                    Bounds b = wallHits[i].transform.GetComponent<BoxCollider2D>().bounds;
                    collidersPoints.Add(b.min);
                    collidersPoints.Add(new Vector2(b.min.x, b.max.y));
                    collidersPoints.Add(b.max);
                    collidersPoints.Add(new Vector2(b.max.x, b.min.y));
                }
            }

            List<Vector2> validPos = new List<Vector2>();

            for(int i = 0; i < collidersPoints.Count; i++) {
                Vector2 curr = collidersPoints[i];
                // A corner shared by two walls is tested once.
                if(validPos.Contains(curr)) {
                    continue;
                }

                vec = curr - posA;

                int hitNumber = Physics2D.RaycastNonAlloc(posA, vec, hits, vec.magnitude, WALL_MASK);

                // A corner counts only if a ray from each of posA, posB, wasPosA and wasPosB
                // reaches it with no wall hit, or with its first wall hit within 0.2 units of it.
                if(hitNumber > 0 && Vector2.Distance(hits[0].point, curr) > 0.2f) {
                    continue;
                }

                vec = curr - posB;

                hitNumber = Physics2D.RaycastNonAlloc(posB, vec, hits, vec.magnitude, WALL_MASK);

                if(hitNumber > 0 && Vector2.Distance(hits[0].point, curr) > 0.2f) {
                    continue;
                }

                vec = curr - wasPosA;

                hitNumber = Physics2D.RaycastNonAlloc(wasPosA, vec, hits, vec.magnitude, WALL_MASK);

                if(hitNumber > 0 && Vector2.Distance(hits[0].point, curr) > 0.2f) {
                    continue;
                }

                vec = curr - wasPosB;

                hitNumber = Physics2D.RaycastNonAlloc(wasPosB, vec, hits, vec.magnitude, WALL_MASK);

                if(hitNumber > 0 && Vector2.Distance(hits[0].point, curr) > 0.2f) {
                    continue;
                }

                validPos.Add(curr);
            }

            if(validPos.Count == 0) {
                return;
            }
            
            // Among the valid corners, the one nearest posA is used.
            Vector2 closer = Vector2.zero;
            float minDistance = float.PositiveInfinity;

            for(int i = 0; i < validPos.Count; i++) {
                float dist = Vector2.Distance(posA, validPos[i]);
                if(dist < minDistance) {
                    closer = validPos[i];
                    minDistance = dist;
                }
            }

            // The angle at the corner is stored with the bend as the threshold CheckDirect
            // compares against later.
            float rotZ = Quaternion.FromToRotation(posA - closer, posB - closer).eulerAngles.z;

            Pair<Vector2, float> newPair = new Pair<Vector2, float>(closer, rotZ);
            points.Insert(insertIndex, newPair);
        }
    }
}
