// Stand-in for the game's player (Assembly-CSharp): the inventory slots and the grab steps that
// the plug-in runs, which put an item into a free slot after the grab time, using up a held
// item, and death.
using System;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;
        public GrabbableObject currentlyHeldObjectServer, currentlyGrabbingObject;
        public bool isHoldingObject, isGrabbingObjectAnimation, inSpecialInteractAnimation, grabInvalidated;
        public bool twoHanded, isPlayerDead, isInsideFactory;
        public float carryWeight = 1f, grabObjectAnimationTime;
        public Animator playerBodyAnimator;
#pragma warning disable CS0169 // the plug-in reads and sets it by reflection
        Coroutine grabObjectCoroutine;
#pragma warning restore CS0169

        void Awake() { playerBodyAnimator = gameObject.AddComponent<Animator>(); }

        // The slot in hand when it is free, else the first free one; -1 when all are taken. Any
        // item fits any slot.
        int FirstEmptyItemSlot(GrabbableObject item)
        {
            return ItemSlots[currentItemSlot] == null ? currentItemSlot : Array.IndexOf(ItemSlots, null);
        }

        void SetSpecialGrabAnimationBool(bool setTrue, GrabbableObject currentItem) { playerBodyAnimator.SetBool("Grab", setTrue); }

        // The server refuses an item that is gone, already held or not grabbable.
        void GrabObjectServerRpc(NetworkObjectReference grabbedObject)
        {
            GrabbableObject g = grabbedObject.TryGet(out NetworkObject no) ? no.GetComponent<GrabbableObject>() : null;
            if (g == null || g.isHeld || !g.grabbable) grabInvalidated = true;
        }

        IEnumerator GrabObject()
        {
            yield return new WaitForSeconds(grabObjectAnimationTime);
            isGrabbingObjectAnimation = false;
            GrabbableObject g = currentlyGrabbingObject;
            int slot = FirstEmptyItemSlot(g);
            if (grabInvalidated || g == null || slot < 0) yield break;
            ItemSlots[slot] = g;
            currentItemSlot = slot;
            currentlyHeldObjectServer = g;
            isHoldingObject = true;
            g.isHeld = true;
            g.playerHeldBy = this;
        }

        /// <summary>The item in hand is used up: out of its slot and gone from the world.</summary>
        public void DespawnHeldObject()
        {
            GrabbableObject held = currentlyHeldObjectServer;
            if (held == null) return;
            ItemSlots[currentItemSlot] = null;
            currentlyHeldObjectServer = null;
            isHoldingObject = false;
            held.isHeld = false;
            held.playerHeldBy = null;
            Destroy(held.gameObject);
        }

        public void KillPlayer(Vector3 bodyVelocity) { isPlayerDead = true; }
    }
}
