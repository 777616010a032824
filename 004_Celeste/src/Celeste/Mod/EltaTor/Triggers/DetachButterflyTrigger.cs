/*
 * When the player enters, the trigger releases every follower and flies each butterfly along an
 * upward arc to a spot offset from the room's centre. OnEnter starts one coroutine per follower.
 * Followers that are not butterflies stay with their leader.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Celeste.Mod.EltaTor.Entities;

namespace Celeste.Mod.EltaTor.Triggers;

[Tracked(false)]
[CustomEntity("EltaTor/DetachButterflyTrigger")]
public class DetachButterflyTrigger : Trigger
{
    public Vector2 Target;
    
    public DetachButterflyTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {

    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // The target is the centre of the level bounds, computed once the trigger is in a scene.
        Point point = SceneAs<Level>().Bounds.Center;
        Target = new Vector2(point.X, point.Y);
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);

        for (int i = player.Leader.Followers.Count - 1; i >= 0; i--)
        {
            Add(new Coroutine(DetachFollower(player.Leader.Followers[i]), true));
        }
    }

    private IEnumerator DetachFollower(Follower follower)
    {
        if (!follower.HasLeader)
            yield break;
        yield return new SwapImmediately(FlyToCorner(follower));
    }

    private IEnumerator FlyToCorner(Follower follower)
    {
        Leader leader = follower.Leader;
        Butterfly butterfly = follower.Entity as Butterfly;
        if (butterfly == null)
            yield break;

        // The duration keeps a straight-line pace of 30 px/s; a butterfly 150 px away takes 5 s.
        float dist = (butterfly.Position - Target).Length();
        float time = dist / 30f;
        leader.LoseFollower(follower);
        butterfly.Collidable = false;

        string colour = butterfly.Colour;
        Vector2 flyAway;
        // Each colour ends 40 px off centre on both axes: Blue up-left, Green up-right, Yellow
        // down-left, Red down-right. Any other colour throws after the butterfly has already been
        // released.
        switch (colour)
        {
            case "Blue":
                flyAway = new Vector2(-40f, -40f);
                break;
            case "Green":
                flyAway = new Vector2(40f, -40f);
                break;
            case "Yellow":
                flyAway = new Vector2(-40f, 40f);
                break;
            case "Red":
                flyAway = new Vector2(40f, 40f);
                break;
            default:
                throw new System.InvalidOperationException("Encountered an unexpected colour! " + butterfly.Colour);
        }

        Audio.Play("event:/game/02_old_site/theoselfie_photo_filter", butterfly.Position);
        Vector2 from = butterfly.Position;
        // The control point sits 40 px above the midpoint, so the path arcs upward.
        SimpleCurve curve = new SimpleCurve(from, this.Target + flyAway, from + ((this.Target + flyAway - from) * 0.5f) + new Vector2(0,-40 ));
                
        for (float p = 0f; p < 1f; p += Engine.DeltaTime / time)
        {
                    
            butterfly.Position = curve.GetPoint(Ease.CubeInOut(p));
            // Moving start to the destination makes the bobbing settle around the new spot.
            butterfly.start = this.Target + flyAway;
            yield return null;
        }
    }
}
