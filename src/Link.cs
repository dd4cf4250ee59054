/*
 * Runs a link shot as a state machine: currUpdateFunction holds the current phase and Update
 * advances timeCounter before calling it. The link grows from StartPlayer toward endPos, then
 * either retracts on failure or joins a hit player with a spring joint. A joined link either
 * breaks into two shrinking halves when overstretched, or transfers bonuses after transmissionTime
 * and fades out. Every ending phase reports LinkExpired to GameHandler and destroys the object.
 * StartPlayer and Direction must be set before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Link : MonoBehaviour
{
    [HideInInspector]
    public Vector2 Direction { get; set; }
    [HideInInspector]
    public Player StartPlayer { get; set; }

    /// <summary>
    /// Player that was hit; only set when a player tag is hit.
    /// </summary>
    private Player endPlayer;
    private Vector2 endPos;

    private Transform startPlayerTransform;
    private Transform endPlayerTransform;
    private LinkExpander segments;
    private LinkExpander segments2;
    private LinkDrawer linkDrawer;
    private LinkDrawer linkDrawer2;
    private SpringJoint2D joint;
    private SpringJoint2D joint2;

    [Header("Link generating")]
    public float linkReachEndTime;
    /// <summary>
    /// Used both as the initial reach and as the length at which the link fails or breaks.
    /// </summary>
    public float maxLinkLengthBeforeBreak;

    [Header("Link mantaining")]
    public float transmissionTime;

    [Header("Link broke")]
    public float linkFadeCompleteDistanceEqual;

    [Header("Link success")]
    public float fadeOutTime;

    //Evaluate time
    private float timeCounter;

    //Define update
    private System.Action currUpdateFunction;
    void Start()
    {
        linkDrawer = new LinkDrawer(GetComponent<LineRenderer>());
        startPlayerTransform = StartPlayer.transform;
        Vector2 position = startPlayerTransform.position;
        // Example: start at (2,3), direction (1,0) and length 5 give endPos (7,3).
        endPos = Direction * maxLinkLengthBeforeBreak + position;
        segments = new LinkExpander(position, endPos);
        segments.onLinearCollided = OnCollided;

        currUpdateFunction = UpdateWhileLinking;


        timeCounter = 0;
    }

    void Update()
    {
        timeCounter += Time.deltaTime;
        currUpdateFunction();
    }

    private void UpdateWhileLinking()
    {
        Vector2 start = startPlayerTransform.position;
        // Fraction of linkReachEndTime elapsed drives the tip from start toward endPos.
        Vector2 end = MathHalp.Squarerp(start, endPos, (timeCounter / linkReachEndTime));
        segments.UpdateLinear(start, end);
        linkDrawer.UpdateLine(start, end);
        // Counter is reset so the retraction in UpdateFailLinking starts from its full length.
        if(segments.Length >= maxLinkLengthBeforeBreak)
        {
            timeCounter = 0;
            currUpdateFunction = UpdateFailLinking;
        }
    }

    private void OnCollided(RaycastHit2D hit)
    {
        string tag = hit.transform.tag;
        if(tag == "wall" || tag == "border")
        {
            //Collide wall
            currUpdateFunction = UpdateFailLinking;
        }if(tag == "player")
        {
            // Hit object is assumed to carry a Player component.
            endPlayerTransform = hit.transform;
            endPlayer = endPlayerTransform.GetComponent<Player>();
            bool success = GameHandler.Instance.LinkPlayers(StartPlayer, endPlayer);
            if (success)
            {
                //the player is hit
                joint = startPlayerTransform.gameObject.AddComponent<SpringJoint2D>();

                // Lets the two joined players still collide with each other.
                joint.enableCollision = true;
                joint.connectedBody = endPlayerTransform.GetComponent<Rigidbody2D>();

                currUpdateFunction = UpdateLinked;
                // Length is measured to the hit player's position, so the gap from hit point to
                // centre is added to the budget; a hit 0.5 short of the centre raises it by 0.5.
                maxLinkLengthBeforeBreak += Vector2.Distance(hit.point, endPlayerTransform.position);

            }
            else
            {
                //the player is immune
                currUpdateFunction = UpdateFailLinking;
            }
            // Each phase measures its own time from zero.
            timeCounter = 0;
        }
    }

    private void UpdateFailLinking()
    {
        // Fraction runs from 1 down, pulling the tip back toward the shooter.
        Vector2 end = MathHalp.Squarerp(startPlayerTransform.position, endPos, 1 - (timeCounter / linkReachEndTime));
        linkDrawer.UpdateLine(startPlayerTransform.position, end);
        if (Vector2.Distance(end, startPlayerTransform.position) < linkFadeCompleteDistanceEqual)
        {
            // Reported before destruction so the player is notified of the expiry.
            GameHandler.Instance.LinkExpired(StartPlayer);
            Destroy(gameObject);
        }
    }

    private void UpdateLinked()
    {
        // Path between the two linked players as a list of points.
        List<Vector2> points = segments.UpdateLinked(startPlayerTransform.position, endPlayerTransform.position);
        linkDrawer.UpdateLine(points);
        if(segments.Length >= maxLinkLengthBeforeBreak)
        {
            // Overstretched link splits; the clone is a child copy with its Link removed, used
            // only to draw the second half.
            segments2 = segments.MiddleBreak();
            var link2 = Instantiate(gameObject, transform);
            Destroy(link2.GetComponent<Link>());
            linkDrawer2 = new LinkDrawer(link2.GetComponent<LineRenderer>());

            currUpdateFunction = UpdateLinkedBroke;
            timeCounter = 0;
        }
        // Transfer happens once the link holds for transmissionTime.
        if(timeCounter >= transmissionTime)
        {
            GameHandler.Instance.LinkSuccess(StartPlayer, endPlayer);
            currUpdateFunction = UpdateLinkedSuccess;
            timeCounter = 0;
        }
    }

    private void UpdateLinkedBroke()
    {
        // Each half retracts toward its own player.
        var points = segments.UpdateMiddleBroken(startPlayerTransform.position, linkReachEndTime, timeCounter, linkFadeCompleteDistanceEqual);
        var points2 = segments2.UpdateMiddleBroken(endPlayerTransform.position, linkReachEndTime, timeCounter, linkFadeCompleteDistanceEqual);

        linkDrawer.UpdateLine(points);
        linkDrawer2.UpdateLine(points2);
        // Finishes only when both halves are shorter than the threshold.
        if (segments.Length < linkFadeCompleteDistanceEqual && segments2.Length < linkFadeCompleteDistanceEqual)
        {
            GameHandler.Instance.LinkExpired(StartPlayer);
            if(joint != null)
            {
                // Removing the joint frees the players from the spring.
                Destroy(joint);
            }
            if(joint2 != null)
            {
                Destroy(joint2);
            }
            Destroy(gameObject);
        }
    }

    private void UpdateLinkedSuccess()
    {
        var points = segments.UpdateLinked(startPlayerTransform.position, endPlayerTransform.position);
        linkDrawer.UpdateLine(points);
        // Alpha drops from 1 to 0 as timeCounter reaches fadeOutTime.
        linkDrawer.FadeOut(timeCounter / fadeOutTime);
        if(timeCounter >= fadeOutTime)
        {
            GameHandler.Instance.LinkExpired(StartPlayer);
            if (joint != null)
            {
                Destroy(joint);
            }
            if (joint2 != null)
            {
                Destroy(joint2);
            }
            Destroy(gameObject);
        }
    }
}
