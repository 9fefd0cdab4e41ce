using UnityEngine;

// Base of the planet's hero opportunities (boulder pile, fires, storm): the robot remarks on one when it first
// walks into its area, and is pleased once the subclass reports it Completed.
public class HeroOpportunity : MonoBehaviour
{
    public bool introPlayed;
    public LocalizedString introThought;
    public LocalizedString completedThought;

    public virtual void TrySetup()
    {
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (!introPlayed && !other.isTrigger && other.GetComponentInParent<WalkControl>() && WalkControl.Instance.landedPlanet != null && !RobotThoughts.waitForDialog && !ConflictManager.Instance.conflictActive)
        {
            introPlayed = true;
            RobotThoughts.Instance.NewWordBubble(introThought.tag, WalkControl.Instance.mouth, VocalizationManager.VocalizationType.Identify);
        }
    }

    protected void Completed()
    {
        RobotThoughts.Instance.NewWordBubble(completedThought.tag, WalkControl.Instance.mouth, VocalizationManager.VocalizationType.Celebrate);
    }
}
