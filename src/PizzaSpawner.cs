/*
 * Spawns a pizza on the network and moves one into a player's hands. Spawn is a coroutine that
 * instantiates the prefab near a point, calls NetworkObject.Spawn, which Netcode allows only on
 * the server, and then sets and syncs a random scrap value. Catch is a separate coroutine that
 * polls for a new pizza near the same point and hands it to ForceGrab. ForceGrab replays the
 * player's grab sequence by calling private members through Harmony.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace VelbeVio
{
    // One pizza box, spawned the way the game spawns scrap, then put
    // into the player's hands.
    public static class PizzaSpawner
    {
        /// <summary>
        /// Overwritten by every spawn.
        /// </summary>
        public static GrabbableObject LastSpawned;

        public static IEnumerator Spawn(Vector3 pos, bool inside, GameNetcodeStuff.PlayerControllerB holder)
        {
            // Waits a quarter second before spawning.
            yield return new WaitForSeconds(.25f);
            if (PizzaRegistry.Item == null || RoundManager.Instance == null)
            {
                Plugin.Log.LogError("Can't spawn the golden pizza.");
                yield break;
            }

            // Places the box 0.6 m up and 0.4 m ahead of the holder: pos (0,0,0) with the holder
            // facing +Z gives (0,0.6,0.4).
            Vector3 at = pos + Vector3.up * .6f;
            if (holder != null) at += holder.transform.forward * .4f;

            // Only the holder's yaw is copied, and the object is parented under the round's
            // spawned-scrap container.
            GameObject go = Object.Instantiate(PizzaRegistry.Item.spawnPrefab, at,
                Quaternion.Euler(0, holder != null ? holder.transform.eulerAngles.y : 0, 0),
                RoundManager.Instance.spawnedScrapContainer);
            var grab = go.GetComponent<GrabbableObject>();
            grab.fallTime = 0;
            grab.isInFactory = inside;

            // Random.Range excludes its integer upper bound, so +1 makes maxValue reachable:
            // 280..340 covers both ends.
            int value = Random.Range(PizzaRegistry.Item.minValue, PizzaRegistry.Item.maxValue + 1);
            NetworkObject no = go.GetComponent<NetworkObject>();
            // The object must be spawned before a NetworkObjectReference to it can be made for the
            // RPC below.
            no.Spawn(false);
            grab.SetScrapValue(value);
            // Sets the value locally first, then sends it to every client.
            RoundManager.Instance.SyncScrapValuesClientRpc(new[] { (NetworkObjectReference)no }, new[] { value });
            LastSpawned = grab;
            Plugin.Log.LogInfo("Golden pizza spawned (value " + value + ").");
        }

        // Puts the item in the player's hands by running the game's grab steps directly.
        public static bool ForceGrab(GameNetcodeStuff.PlayerControllerB me, GrabbableObject g)
        {
            try
            {
                // Traverse reaches private fields and methods by name.
                var tr = HarmonyLib.Traverse.Create(me);
                // Refuses while the player is already busy or the item is already held or
                // pocketed.
                if (me.inSpecialInteractAnimation || me.isGrabbingObjectAnimation || g.isHeld || g.isPocketed) return false;
                // FirstEmptyItemSlot returns -1 when the inventory is full.
                int slot = tr.Method("FirstEmptyItemSlot", new[] { typeof(GrabbableObject) }).GetValue<int>(g);
                if (slot == -1) return false;
                // The private grab fields are set before InteractItem runs.
                tr.Field("currentlyGrabbingObject").SetValue(g);
                tr.Field("grabInvalidated").SetValue(false);
                g.InteractItem();
                if (!g.grabbable) return false;
                // Clears animator state that an earlier grab or throw may have left behind.
                me.playerBodyAnimator.SetBool("GrabInvalidated", false);
                me.playerBodyAnimator.SetBool("GrabValidated", false);
                me.playerBodyAnimator.SetBool("cancelHolding", false);
                me.playerBodyAnimator.ResetTrigger("Throw");
                tr.Method("SetSpecialGrabAnimationBool", new[] { typeof(bool), typeof(GrabbableObject) }).GetValue(true, null);
                me.isGrabbingObjectAnimation = true;
                me.twoHanded = g.itemProperties.twoHanded;
                // Adds the item's weight minus 1, kept in the range 1 to 10: 1.0 + (1.77 − 1)
                // gives 1.77.
                me.carryWeight = Mathf.Clamp(me.carryWeight + (g.itemProperties.weight - 1f), 1f, 10f);
                // Falls back to 0.4 s when the item sets no grab time.
                me.grabObjectAnimationTime = g.itemProperties.grabAnimationTime > 0f ? g.itemProperties.grabAnimationTime : 0.4f;
                tr.Method("GrabObjectServerRpc", new[] { typeof(NetworkObjectReference) })
                  .GetValue(new NetworkObjectReference(g.NetworkObject));
                // Stops any grab coroutine still running before starting a new one.
                Coroutine running = tr.Field("grabObjectCoroutine").GetValue<Coroutine>();
                if (running != null) me.StopCoroutine(running);
                var body = (IEnumerator)HarmonyLib.AccessTools.Method(typeof(GameNetcodeStuff.PlayerControllerB), "GrabObject").Invoke(me, null);
                tr.Field("grabObjectCoroutine").SetValue(me.StartCoroutine(body));
                return true;
            }
            catch (System.Exception e) { Plugin.Log.LogError("Giving the golden pizza failed: " + e); return false; }
        }

        // Wait for it to appear, then put it in the player's hands.
        public static IEnumerator Catch(GameNetcodeStuff.PlayerControllerB me, Vector3 pos)
        {
            // Snapshots the existing objects so that only newly spawned ones count.
            var seen = new System.Collections.Generic.HashSet<GrabbableObject>();
            foreach (var g in Object.FindObjectsOfType<GrabbableObject>()) seen.Add(g);
            // Six-second deadline in real time, which does not depend on Time.timeScale.
            float endTime = Time.realtimeSinceStartup + 6f;
            while (Time.realtimeSinceStartup < endTime)
            {
                yield return new WaitForSeconds(.1f);
                // Stops if the player is gone or dead.
                if (me == null || me.isPlayerDead) yield break;
                foreach (var g in Object.FindObjectsOfType<GrabbableObject>())
                {
                    if (seen.Contains(g)) continue;
                    if (g.itemProperties != PizzaRegistry.Item || g.isHeld) continue;
                    // Accepts only a spawned pizza within 6 m of pos.
                    if (!g.IsSpawned || Vector3.Distance(g.transform.position, pos) > 6f) continue;
                    // Short pause before grabbing.
                    yield return new WaitForSeconds(.2f);
                    if (!ForceGrab(me, g))
                        Plugin.Log.LogInfo("Couldn't put the pizza in your hands; it's on the floor in front of you.");
                    // Ends after the first match, whether or not the grab worked.
                    yield break;
                }
            }
            // Reached only when the deadline passes without a match.
            Plugin.Log.LogWarning("The golden pizza never arrived.");
        }
    }
}
