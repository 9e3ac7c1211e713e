/*
 * Checks how IxroliaSkin dresses masked enemies. It fits 14 part meshes onto the enemy's bones,
 * falls back to one rigid part when a required bone is missing, and shares fitted meshes between
 * enemies with the same mesh. It also switches the parts and the enemy's own LOD renderers on and
 * off. Each test spawns its enemies at its own x (50 to 90) in the shared world, and Engine.Run
 * moves time on so the skin's later work has run before the asserts.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace VelbeVio.Tests
{
    [Collection("world")]
    public class MaskedTests
    {
        /// <summary>
        /// Dresses a masked by hand right after spawning, with false as Init's second argument, and
        /// returns his first IxroliaSkin.
        /// </summary>
        static IxroliaSkin Dressed(Vector3 at)
        {
            MaskedPlayerEnemy m = World.SpawnMasked(at);
            m.gameObject.AddComponent<IxroliaSkin>().Init(m, false);
            return m.GetComponent<IxroliaSkin>();
        }

        /// <summary>
        /// Includes inactive children and picks parts by their IxroliaPart_ name prefix, so it
        /// finds them under whichever bone or root they hang from.
        /// </summary>
        static MeshFilter[] Parts(Component masked)
        {
            return masked.GetComponentsInChildren<MeshFilter>(true).Where(f => f.name.StartsWith("IxroliaPart_")).ToArray();
        }

        [Fact]
        public void AllMaskedAreIxrolia_DressesEveryMaskedOnce_FittedToHisSkeleton()
        {
            // Spawned while the setting is still false, so after a short run he must still have no
            // skin.
            MaskedPlayerEnemy plain = World.SpawnMasked(new Vector3(50f, 0f, 0f));
            Engine.Run(0.05f);
            Assert.Null(plain.GetComponent<IxroliaSkin>());

            Plugin.AllMaskedAreIxrolia.Value = true;
            try
            {
                MaskedPlayerEnemy masked = World.SpawnMasked(new Vector3(50f, 0f, 5f));
                Engine.Run(0.05f);
                IxroliaSkin skin = Assert.Single(masked.gameObject.GetComponents<IxroliaSkin>());
                Assert.True(skin.Retargeted);
                Assert.False(skin.FromIxrolia);
                // One dressed before his Start keeps his one skin.
                IxroliaSkin early = Dressed(new Vector3(50f, 0f, 10f));
                Engine.Run(0.05f);
                Assert.Single(early.gameObject.GetComponents<IxroliaSkin>());
                Assert.Equal(14, skin.PartCount);
                Assert.Contains("hips=spine spine=spine.002 head=spine.004 arm=arm.L_upper leg=thigh.L scale=1.050", skin.Report);
                // Maps each part's name, minus the prefix, to the name of the bone it hangs from;
                // these bone names match the ones in the report line.
                var slots = Parts(masked).ToDictionary(f => f.name.Substring("IxroliaPart_".Length), f => f.transform.parent.name);
                Assert.Equal("spine", slots["shorts"]);
                Assert.Equal("spine.004", slots["head"]);
                Assert.Equal("arm.R_lower", slots["lowerarm.R"]);
                Assert.Equal("foot.L", slots["foot.L"]);
                // His own three LOD renderers are switched off through forceRenderingOff, while
                // every part's renderer stays on.
                Assert.All(new Renderer[] { masked.rendererLOD0, masked.rendererLOD1, masked.rendererLOD2 }, r => Assert.True(r.forceRenderingOff));
                Assert.All(Parts(masked), f => Assert.False(f.GetComponent<MeshRenderer>().forceRenderingOff));
                // Hung on his bones, the parts go where he goes: Ixrolia's cap tops his head.
                MeshFilter head = Parts(masked).Single(f => f.name == "IxroliaPart_head");
                Vector3[] world = head.sharedMesh.vertices.Select(v => head.transform.localToWorldMatrix.MultiplyPoint3x4(v)).ToArray();
                // He stands at x 50 with y 0, so the top of the head part must land near head
                // height and its middle near x 50.
                Assert.InRange(world.Max(v => v.y), 1.9f, 2.3f);
                Assert.InRange(world.Average(v => v.x), 49.9f, 50.1f);
            }
            finally { Plugin.AllMaskedAreIxrolia.Value = false; }
        }

        [Fact]
        public void SkeletonWithoutARequiredBone_GetsOneRigidIxroliaOnHisRoot()
        {
            MaskedPlayerEnemy m = World.SpawnMasked(new Vector3(60f, 0f, 0f));
            // A fresh Mesh keeps only the bindposes and is shared by all three LODs, so this
            // masked's mesh differs from the one the other tests' enemies have.
            var mesh = new Mesh { bindposes = m.rendererLOD0.sharedMesh.bindposes };
            m.rendererLOD0.sharedMesh = m.rendererLOD1.sharedMesh = m.rendererLOD2.sharedMesh = mesh;
            // After the rename the skeleton has no bone named thigh.L, which the fit requires.
            m.rendererLOD0.bones.Single(b => b.name == "thigh.L").name = "leg";
            IxroliaSkin skin = m.gameObject.AddComponent<IxroliaSkin>();
            skin.Init(m, false);
            Assert.False(skin.Retargeted);
            Assert.Contains("missing thigh.L", skin.Report);
            // The single fallback part hangs straight from his root transform.
            Assert.Same(m.transform, Assert.Single(Parts(m)).transform.parent);
        }

        [Fact]
        public void SecondMaskedWithTheSameMesh_ReusesTheFit()
        {
            Mesh[] first = Parts(Dressed(new Vector3(70f, 0f, 0f))).Select(f => f.sharedMesh).ToArray();
            Mesh[] second = Parts(Dressed(new Vector3(70f, 0f, 5f))).Select(f => f.sharedMesh).ToArray();
            Assert.Equal(14, first.Length);
            // Both enemies get part meshes equal element by element, in the same order, rather
            // than 14 newly fitted ones.
            Assert.Equal(first, second);
        }

        [Fact]
        public void Parts_ShowOnlyWhileOneOfHisLodRenderersShows_OnItsLayer()
        {
            IxroliaSkin skin = Dressed(new Vector3(80f, 0f, 0f));
            MaskedPlayerEnemy m = skin.GetComponent<MaskedPlayerEnemy>();
            // With every LOD renderer off, the skin must report not showing and turn its parts'
            // renderers off.
            m.rendererLOD0.enabled = m.rendererLOD1.enabled = m.rendererLOD2.enabled = false;
            // Each short run lets the skin react to the changed renderers before the asserts.
            Engine.Run(0.02f);
            Assert.False(skin.Showing);
            Assert.All(Parts(m), f => Assert.False(f.GetComponent<MeshRenderer>().enabled));

            m.rendererLOD1.enabled = true;
            // An enabled LOD renderer on layer 23 still leaves the skin not showing; once the same
            // renderer is on layer 5, it shows and the parts take layer 5.
            m.rendererLOD1.gameObject.layer = 23;
            Engine.Run(0.02f);
            Assert.False(skin.Showing);

            m.rendererLOD1.gameObject.layer = 5;
            Engine.Run(0.02f);
            Assert.True(skin.Showing);
            Assert.All(Parts(m), f => Assert.Equal(5, f.gameObject.layer));
            Assert.All(Parts(m), f => Assert.True(f.GetComponent<MeshRenderer>().enabled));
        }

        [Fact]
        public void RendererThatAppearsOnHimLater_IsHiddenWithinASecond()
        {
            IxroliaSkin skin = Dressed(new Vector3(90f, 0f, 0f));
            var late = new GameObject("Helmet");
            // A child object added after dressing, carrying a renderer that wasn't there at Init.
            late.transform.SetParent(skin.transform, false);
            MeshRenderer helmet = late.AddComponent<MeshRenderer>();
            // Runs just over a second, the time the test name allows for the skin to find and hide
            // it.
            Engine.Run(1.05f);
            Assert.True(helmet.forceRenderingOff);
            // Hiding the late renderer must leave all 14 parts rendered.
            Assert.Equal(14, Parts(skin).Count(f => !f.GetComponent<MeshRenderer>().forceRenderingOff));
        }
    }
}
