/*
 * Entity at depth -10500 that copies the tracked Player's position each update and stays where it
 * is while no player exists.
 */
using Celeste;
using Monocle;

namespace Celeste.Mod.EltaTor.Entities;

public class GolfUI : Entity
{
    public GolfUI()
    {
        Depth = -10500;
    }
    public override void Update()
    {
        base.Update();
        Level level = SceneAs<Level>();

        Player player = level.Tracker.GetEntity<Player>();
        if (player == null)
        {
            return;
        }
        Position = player.Position;
    }
}
