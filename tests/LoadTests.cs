using System.IO;
using System.Linq;
using VelbeVio.Model;
using Xunit;

namespace VelbeVio.Tests
{
    [Collection("world")]
    public class LoadTests
    {
        [Fact]
        public void Load_BindsTheConfig_BuildsTheModel_AndSaysSo()
        {
            Assert.Contains("VelbeVioMod 1.1.0 loaded. Atlas: OK, model parts: 14", World.Log.ToString());
            string cfg = File.ReadAllText(Path.Combine("BepInEx", "config", "modmaker.velbevio.cfg"));
            Assert.Equal(11, cfg.Split('\n').Count(l => l.Contains(" = ")));
            Assert.Contains("AllMaskedAreIxrolia = false", cfg);
            Assert.NotNull(IxroliaRunner.Instance);
        }

        [Fact]
        public void Model_PartsHangOnTheSkinsBones_WithUnitNormalsPointingOut()
        {
            Assert.Equal(new[] { "foot.L", "foot.R", "head", "hips", "lowerarm.L", "lowerarm.R", "neck", "shin.L", "shin.R",
                "spine", "thigh.L", "thigh.R", "upperarm.L", "upperarm.R" }, IxroliaAssets.Parts.Select(p => p.Bone).OrderBy(b => b, System.StringComparer.Ordinal));
            Part torso = IxroliaAssets.Parts.Single(p => p.Name == "torso");
            Assert.All(torso.Nrm, n => Assert.InRange(n.Length, 0.999f, 1.001f));
            int front = Enumerable.Range(0, torso.Pos.Count).OrderByDescending(i => torso.Pos[i].Z).First();
            Assert.True(torso.Nrm[front].Z > 0.9f);
            // The top of the cap, the head's group 1.
            Part head = IxroliaAssets.Parts.Single(p => p.Name == "head");
            float cap = Enumerable.Range(0, head.Pos.Count).Where(i => head.Group[i] == 1).Max(i => head.Pos[i].Y);
            Assert.Equal(cap, IxroliaAssets.ModelHeight);
            // The cap and the straps lean forward, not sideways: the tip stays on the middle line
            // and the straps (their 2 x 22 vertices last, each start's pair first) start level.
            int tip = Enumerable.Range(0, head.Pos.Count).First(i => head.Group[i] == 1 && head.Pos[i].Y == cap);
            Assert.Equal(0f, head.Pos[tip].X, 4);
            Assert.True(head.Pos[tip].Z > 0.03f);
            int n = head.Pos.Count;
            Assert.Equal(head.Pos[n - 44].Y + head.Pos[n - 43].Y, head.Pos[n - 22].Y + head.Pos[n - 21].Y, 4);
            Assert.Equal(0.30f, IxroliaAssets.Figurine.bounds.size.y, 3);
        }

        [Fact]
        public void ComputeNormals_SmoothsOneGroupsSeam_AndKeepsGroupsApart()
        {
            // Two faces of group 0 folded at x = 0, each with its own copy of the fold's vertices,
            // and a face of group 1 on the same places as the first.
            var p = new Part("t", "t", new V3(0, 0, 0), new V3(0, 0, 0));
            int a = p.Add(new V3(-1, 0, 0), 0, 0, 0), b = p.Add(new V3(0, 0, 0), 0, 0, 0), c = p.Add(new V3(0, 1, 0), 0, 0, 0), d = p.Add(new V3(-1, 1, 0), 0, 0, 0);
            p.Quad(a, b, c, d);
            int e = p.Add(new V3(0, 0, 0), 0, 0, 0), f = p.Add(new V3(0, 0, -1), 0, 0, 0), g = p.Add(new V3(0, 1, -1), 0, 0, 0), h = p.Add(new V3(0, 1, 0), 0, 0, 0);
            p.Quad(e, f, g, h);
            int i = p.Add(new V3(-1, 0, 0), 0, 0, 1), j = p.Add(new V3(0, 0, 0), 0, 0, 1), k = p.Add(new V3(0, 1, 0), 0, 0, 1);
            p.Tri.AddRange(new[] { i, k, j });
            p.ComputeNormals();

            Assert.Equal(1f, p.Nrm[a].Z, 4);                      // (b - a) x (c - a) is +Z
            Assert.Equal(p.Nrm[b], p.Nrm[e]);                     // the fold: one normal between +Z and +X
            Assert.True(p.Nrm[b].X > 0.3f && p.Nrm[b].Z > 0.3f);
            Assert.Equal(-1f, p.Nrm[j].Z, 4);                     // group 1 keeps its own face
        }

        [Fact]
        public void MissingAtlas_OnlyLogsAnError()
        {
            PizzaAssets.Load("nowhere/pizza-atlas.png");
            IxroliaAssets.Load("nowhere/ixrolia-atlas.png");
            Assert.Contains("[Error  :VelbeVioMod] Missing nowhere/pizza-atlas.png - the pizza box will be untextured.", World.Log.ToString());
            Assert.Contains("Missing nowhere/ixrolia-atlas.png - Ixrolia will be untextured.", World.Log.ToString());
            Assert.Equal(14, IxroliaAssets.Parts.Count);
        }
    }
}
