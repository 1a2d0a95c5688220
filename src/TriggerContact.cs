/*
 * Tracks which objects touch this object's trigger or collider on chosen layers. It keeps them in
 * a list without duplicates, counts them in InContact, and records the tag and position of recent
 * contacts. Trigger enter and exit use the layer filter and, with OnlyWithRB set, ignore colliders
 * without a Rigidbody2D. Collision stay adds contacts every physics step and collision exit
 * removes them, both without the layer filter. With LinkToParent set, touching a moving body on
 * certain layers parents the player to it, and leaving that body unparents the player. Init must
 * supply the Player before collisions arrive, since collision stay reads its Rigidbody2D.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerContact : MonoBehaviour
{
    public int InContact;
    public bool LinkToParent;
    public Player PlayerScript;
    public string Tag;
    public bool OnlyWithRB;
    public Vector2 ParentContactPosition = Vector2.zero;
    public List<int> ContactLayers;
    [HideInInspector]
    public List<GameObject> ContactList;

    private void OnEnable()
    {
        this.ContactList = new List<GameObject>();
        this.InContact = 0;
    }

    /// <summary>
    /// Returns the last matching index or -1; AddContact keeps entries unique, so at most one can
    /// match.
    /// </summary>
    private int IsInContactList(GameObject go)
    {
        int id = -1;
        for (int i = 0; i < this.ContactList.Count; i++)
        {
            if (go == this.ContactList[i])
            {
                id = i;
            }
        }
        return id;
    }

    private void AddContact(GameObject go)
    {
        if (this.IsInContactList(go) < 0)
        {
            this.ContactList.Add(go);
            // ParentContactPosition is recorded only when an object is first added.
            this.ParentContactPosition = go.transform.position;
            this.InContact++;
        }
        // Tag is updated on every add call, even for an object already listed, so it follows the
        // most recent contact event.
        this.Tag = go.tag;
    }

    private void RemoveContact(GameObject go)
    {
        if (this.IsInContactList(go) >= 0)
        {
            this.ContactList.Remove(go);
            this.InContact--;
        }
        // The player is unparented only if its current parent is the leaving object, so leaving
        // some other object keeps the ride.
        if (this.LinkToParent && this.PlayerScript.gameObject.transform.parent == go.transform)
        {
            this.PlayerScript.gameObject.transform.SetParent(null);
        }
    }

    private bool IsTriggerInContact(int triggerLayer)
    {
        bool triggerInContact = false;
        // With no layers listed, only colliders on this object's own layer count.
        if (this.ContactLayers.Count == 0)
        {
            if (gameObject.layer == triggerLayer)
            {
                triggerInContact = true;
            }
        }
        else
        {
            for (int i = 0; i < this.ContactLayers.Count; i++)
            {
                if (this.ContactLayers[i] == triggerLayer)
                {
                    triggerInContact = true;
                }
            }
        }
        return triggerInContact;
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (!this.IsTriggerInContact(col.gameObject.layer))
        {
            return;
        }
        if (col.GetComponent<Rigidbody2D>() == null && this.OnlyWithRB)
        {
            return;
        }
        Helper.Log("Entered trigger: " + col.gameObject.name + " by:" + gameObject.name);
        this.AddContact(col.gameObject);
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (!this.IsTriggerInContact(col.gameObject.layer))
        {
            return;
        }
        Helper.Log(
            "Object: " + this.gameObject.name + " exit trigger: " + col.gameObject.name + ", layer: " + col.gameObject.layer.ToString()
        );
        // This repeats the enter filter, so an exit from a collider without a Rigidbody2D is
        // ignored just as its entry was.
        if (col.GetComponent<Rigidbody2D>() == null && this.OnlyWithRB)
        {
            return;
        }
        this.RemoveContact(col.gameObject);
    }

    private void SetCollision(Collision2D col, Rigidbody2D rb)
    {
        this.AddContact(col.gameObject);
        // Static or body-less colliders are counted as contacts but never become the player's
        // parent.
        if (rb == null || (rb != null && rb.bodyType == RigidbodyType2D.Static))
        {
            return;
        }
        // Parenting is skipped while the player is in a cutscene and applies only to the three
        // listed layers.
        if (this.LinkToParent && !this.PlayerScript.Cutscene && (col.gameObject.layer == 17 || col.gameObject.layer == 10 || col.gameObject.layer == 29))
        {
            this.PlayerScript.gameObject.transform.SetParent(col.gameObject.transform);
        }
    }

    private void OnCollisionStay2D(Collision2D col)
    {
        if (!col.gameObject.activeInHierarchy)
        {
            return;
        }
        Rigidbody2D rb = col.gameObject.GetComponent<Rigidbody2D>();
        bool isVerticalSpeedZero = false;
        Vector2 velocity;
        if (rb != null)
        {
            // Subtracting the other body's velocity gives relative motion, so standing still on a
            // moving body reads as zero vertical speed.
            velocity = this.PlayerScript.PlayerRB.velocity - rb.velocity;
        }
        else
        {
            velocity = this.PlayerScript.PlayerRB.velocity;
        }
        // Relative vertical speed below 0.01 counts as at rest.
        if (Mathf.Abs(velocity.y) >= 0f && Mathf.Abs(velocity.y) < 0.01f)
        {
            isVerticalSpeedZero = true;
        }
        // A FromTopCollider contact that is currently disabled is ignored unless the relative
        // vertical speed is near zero.
        if (col.collider.tag == "FromTopCollider" && !col.enabled && !isVerticalSpeedZero)
        {
            return;
        }
        this.SetCollision(col, rb);
    }

    private void OnCollisionExit2D(Collision2D col)
    {
        this.RemoveContact(col.gameObject);
    }

    public void Init(Player player)
    {
        this.PlayerScript = player;
        // Only the count is reset here; ContactList itself is recreated in OnEnable.
        this.InContact = 0;
    }

    private void Update()
    {
        for (int i = 0; i < this.ContactList.Count; i++)
        {
            // Destroyed objects compare equal to null, so contacts destroyed without an exit event
            // are dropped here and InContact is lowered.
            if (this.ContactList[i] == null)
            {
                this.ContactList.RemoveAt(i);
                this.InContact--;
            }
        }
    }
}
