/*
 * Draws the relic's key counter below the relic. It shows two bracket sprites and four slots: a
 * slot is filled when its index is below the parent's count and empty otherwise. Everything fades
 * in and rises by up to 8 pixels as the parent's displayPercent goes from 0 to 1.
 */
namespace Celeste.Mod.ObneLor {
    using Monocle;
    using Microsoft.Xna.Framework;

    public class SolDisplay : Entity {

        SolArtifact parent;

        public SolDisplay(SolArtifact parent) {
            // A depth of -10000 draws the counter in front of entities with higher depth values.
            Depth = -10000;
            this.parent = parent;
            Position = parent.Position;
        }

        public override void Render() {
            base.Render();
            parent.br.DrawCentered(new Vector2(X - 16, Y + 64 - 8 * Ease.SineInOut(parent.displayPercent)),Color.White*Ease.SineInOut(parent.displayPercent));
            // The second bracket is drawn at scale −1, mirroring the first.
            parent.br.DrawCentered(new Vector2(X + 16, Y + 64 - 8 * Ease.SineInOut(parent.displayPercent)), Color.White * Ease.SineInOut(parent.displayPercent),-1f);
            // The slot x offsets are X + 4 − 16 + 8i, which gives −12, −4, 4 and 12 for i from 0
            // to 3.
            for (int i = 0; i < 4; i++) {
                if (i < parent.count) {
                    parent.bit_b.DrawCentered(new Vector2(X + 4 - 16 + 8 * i, Y + 64 - 8 * Ease.SineInOut(parent.displayPercent)), Color.White * Ease.SineInOut(parent.displayPercent));
                } else {
                    parent.bit_a.DrawCentered(new Vector2(X + 4 - 16 + 8 * i, Y + 64 - 8 * Ease.SineInOut(parent.displayPercent)), Color.White * Ease.SineInOut(parent.displayPercent));
                }
            }

        }
    }
}
