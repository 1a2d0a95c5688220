/*
 * Controls the player's rocket ship in a scrolling section. Input sets joypad and a fire flag, and
 * LateUpdate fires repeatedly while the button is held, checks for being crushed, runs the death
 * protection blink and pulls nearby screws toward the ship. SetPosition adds the scroll body's
 * velocity to the player's own, so the ship moves relative to the scrolling frame. Init must run
 * before the first LateUpdate, because the screw magnet needs the screw list and the sequence
 * transform it stores.
 */
using UnityEngine;
using InControl;

public class PlayerRocket : MonoBehaviour {

    public SpriteRenderer PlayerSprite;
    public Animator RocketAnimator;


    public Rigidbody2D PlayerRB;
    public GameObject EnemyContactObject;

    /// <summary>
    /// Owner of the rocket sequence; collected screws are reparented under its transform.
    /// </summary>
    private Sequence_Rocket SequenceRocketScript;

    public Vector2 joypad;
    public Vector2 PlayerVelocity;
    public PlayerRocketFireSystem FireSystems;
    public float MovementSpeed;
	/// <summary>
	/// Body whose velocity is the scroll speed added in SetPosition.
	/// </summary>
	Rigidbody2D ScrollingPosition;
	public float RepeaterFireTime;
	/// <summary>
	/// Seconds since the last shot; reset to 0 on each shot.
	/// </summary>
	float RepeaterFireActualTime;
	public TriggerContactUniversal TriggerBack;
	public TriggerContactUniversal TriggerFront;
	public GameObject HitObject;
    public float DestroyHitObjectTime = 2.0f; 
    public ProjectileImpactAnim ExplosionPrefab;
    public AudioSource[] HitSounds;

    public float CollectDistance = 64f;

    public MoveToPositionInTimeLerp LerpMovementScript;

    public CollectibleScrew[] AllScrews;
    /// <summary>
    /// One slot per screw, filled with an empty parent object the first time that screw comes in
    /// range.
    /// </summary>
    public GameObject[] AllScrewsParents;
    public AudioSource[] FlySounds;

    private bool PressedFire;

    public void KillShip()
    {
        // The hit effect is parented to the sprite so it follows the ship, and is removed after
        // DestroyHitObjectTime.
        GameObject objHit = Instantiate(HitObject, PlayerSprite.transform);
        MusicJukebox.Get().PlaySound(HitSounds, transform.position);
        Destroy(objHit, DestroyHitObjectTime);
        Player.Get().KillPlayer(PlayerStates.Kill.Contact,  PlayerSprite.transform.position, null, this);
    }

    /// <summary>
    /// Plays a scripted fly-in: physics is switched off and LateUpdate returns early while the lerp
    /// object is active. A startPos of exactly Vector3.one keeps the sprite's current local
    /// position.
    /// </summary>
    public void MoveToPosition(Vector3 startPos, Vector3 localDestination, float time, MoveToPositionInTimeLerp.Eases ease)
    {
        PlayerRB.simulated = false;
        PlayerRB.velocity = Vector3.zero;
        if (startPos != Vector3.one)
        {
            PlayerSprite.transform.localPosition = startPos;
        }
        LerpMovementScript.EaseInOut = ease;
        LerpMovementScript.Destination.transform.localPosition = localDestination;
        LerpMovementScript.TimeToReachPos = time;
        LerpMovementScript.gameObject.SetActive(true);
        RocketAnimator.SetTrigger("FlyIn");
        MusicJukebox.Get().PlaySound(FlySounds, PlayerSprite.transform.position);
    }

	/// <summary>
	/// Stores the scroll body and sequence, places the ship and gathers the screws; the parent
	/// array is sized to match, each slot starting null.
	/// </summary>
	public void Init(Rigidbody2D scrollingPosition, Vector3 startPos, Sequence_Rocket sequenceRocketScript)
    {
        ScrollingPosition = scrollingPosition;
        PlayerVelocity = Vector2.zero;
        PlayerRB.transform.position = startPos;
        SequenceRocketScript = sequenceRocketScript;
        AllScrews = GetScrews();
        AllScrewsParents = new GameObject[AllScrews.Length];
	}


    public CollectibleScrew[] GetScrews()
    {
        // includeInactive is true, so currently disabled screws are found too; CollectScrews skips
        // them while they stay inactive.
        return FindObjectsOfType(typeof(CollectibleScrew), true) as CollectibleScrew[];
    }

	void CheckBlockedWay()
	{
		// Both front and back triggers touching something means the ship is pinned between
		// obstacles, which kills it at once.
		if (TriggerBack.InContact > 0 && TriggerFront.InContact > 0)
		{
			Player.Get().KillPlayer(PlayerStates.Kill.InstantDeath, PlayerSprite.transform.position, null, this);
		}
	}

    /// <summary>
    /// Uses the same protection timer as the energy form, but fades alpha instead of disabling the
    /// sprite, and blinks slower: sin(t*30) gives a full cycle of about 0.21 s.
    /// </summary>
    private void DeathProtection()
    {
        if (Player.Get().ProtectedFromDeath)
        {
            Player.Get().ActualProtectedTime += Time.deltaTime;

            if (Mathf.Sin(Player.Get().ActualProtectedTime * 30f) < 0f)
            {
                PlayerSprite.color = new Color(1f, 1f, 1f, 0f);
            }
            else
            {
                PlayerSprite.color = new Color(1f, 1f, 1f, 1f);
            }
            if (Player.Get().ActualProtectedTime >= Player.Get().ProtectedTime)
            {
                Player.Get().ProtectedFromDeath = false;




                return;
            }
        
        }

        else
        {
            PlayerSprite.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    void LateUpdate ()
	{
        // The timer grows even during fly-ins and cutscenes, so the first shot after them may fire
        // at once.
        RepeaterFireActualTime += Time.deltaTime;

        SetControlValues();

		if (LerpMovementScript.gameObject.activeInHierarchy)
		{
			return;
		}

		// Reaching here means the lerp object is inactive, so physics is turned back on.
		PlayerRB.simulated = true;

        if (Player.Get().Cutscene )
        {
            PlayerRB.velocity = Vector2.zero;
            return;
        }

		CheckBlockedWay();

		// With RepeaterFireTime 0.2 and the button held, a shot leaves every 0.2 s; only firing
		// system 0 is used.
		if (PressedFire && RepeaterFireActualTime >= RepeaterFireTime)
		{
			FireSystems.Fire(0);
			RepeaterFireActualTime = 0f;
		}
        DeathProtection();
        CollectScrews();

    }

    /// <summary>
    /// Pulls each active screw in range toward the ship. Example: with CollectDistance 64, a screw
    /// 16 away gives lerp 0.75, so each frame it moves 0.75 × deltaTime × 10 of the remaining gap,
    /// about 12.5% at 60 fps. The pull grows as it nears.
    /// </summary>
    private void CollectScrews()
    {
        for (int i = 0; i < AllScrews.Length; i++)
        {
            if (AllScrews[i].gameObject.activeInHierarchy == true)
            {
                float distance = Vector2.Distance(PlayerRB.position, AllScrews[i].transform.position);

                if (distance < CollectDistance)
                {
                    // On first contact, the screw and its pickup object are moved under a new
                    // empty parent at the pickup's position, so moving that parent carries both.
                    if (AllScrewsParents[i] == null)
                    {
                        AllScrewsParents[i] = new GameObject();
                        AllScrewsParents[i].name = "Screw_" + i.ToString();
                        AllScrewsParents[i].transform.SetParent(SequenceRocketScript.transform);
                        AllScrewsParents[i].transform.position = AllScrews[i].PickupObject.transform.position;
                        AllScrews[i].PickupObject.transform.SetParent(AllScrewsParents[i].transform);
                        AllScrews[i].transform.SetParent(AllScrewsParents[i].transform);
                    }
                    float lerp = Mathf.Lerp(1f, 0f, distance / CollectDistance);
                    Helper.Log("screw magnet: " + lerp);
                    AllScrewsParents[i].transform.position = Vector2.Lerp(AllScrewsParents[i].transform.position, PlayerRB.position, lerp * Time.deltaTime * 10f);
                }
            }
        }
    }

    public void SetPosition()
    {
        // Accelerates with factor 20 but slows with 15, so stopping is a little softer than
        // starting.
        if ((joypad * MovementSpeed).magnitude > 0f)
        {
            PlayerVelocity = Vector2.Lerp(PlayerVelocity, joypad * MovementSpeed, 20f * Time.deltaTime);
        }
        else
        {
            PlayerVelocity = Vector2.Lerp(PlayerVelocity, joypad * MovementSpeed, 15f * Time.deltaTime);
        }
        if (PlayerVelocity.magnitude > MovementSpeed)
        {
            PlayerVelocity = PlayerVelocity.normalized * MovementSpeed;
        }
        // Scroll velocity is added after the cap, so total speed can exceed MovementSpeed. The
        // Player object's transform is then copied from the ship.
        PlayerRB.velocity = PlayerVelocity + ScrollingPosition.velocity;
        Player.Get().transform.position = PlayerRB.transform.position;
    }


    void SetControlValues()
    {
        // Cancel opens the pause dialog, and the flag is cleared so one press opens it once.
        if (Main.Get().CancelWasPressed && !Main.Get().Pause && !Main.Get().ConfirmationDialogInstance.isActiveAndEnabled && !Main.Get().SettingsInstance.isActiveAndEnabled && !Main.Get().RedefineKeysInstance.isActiveAndEnabled)
        {
            Main.Get().CancelWasPressed = false;
            Main.Get().PauseGame(true);
            Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.GamePause);
        }

        // Everything below is skipped while paused or in a cutscene, leaving joypad and
        // PressedFire as they were.
        if (Main.Get().Pause || Player.Get().Cutscene) return;

        if (Main.Get().InputAdapter.actions.RestartLevel.WasPressed && !Main.Get().Pause && !Main.Get().ConfirmationDialogInstance.isActiveAndEnabled && !Main.Get().SettingsInstance.isActiveAndEnabled && !Main.Get().RedefineKeysInstance.isActiveAndEnabled && Main.Get().ActualLevelId > 0)
        {

                Player.Get().KillPlayer(PlayerStates.Kill.QuickRestart, PlayerSprite.transform.position, null, this);

        }

        var inputDevice = InputManager.ActiveDevice;

        joypad.x = inputDevice.LeftStickX.Value;
        joypad.y = inputDevice.LeftStickY.Value;
        // Direction keys are used only when the stick reads exactly zero; Right beats Left and
        // Down beats Up.
        if (joypad.magnitude == 0)
        {
            if (Main.Get().InputAdapter.actions.Left.IsPressed)
            {
                joypad.x = -1f;
            }
            if (Main.Get().InputAdapter.actions.Right.IsPressed)
            {
                joypad.x = +1f;
            }
            if (Main.Get().InputAdapter.actions.Up.IsPressed)
            {
                joypad.y = +1f;
            }
            if (Main.Get().InputAdapter.actions.Down.IsPressed)
            {
                joypad.y = -1f;
            }
        }

        if(Main.Get().InputAdapter.actions.Jump.IsPressed)
        {
            PressedFire = true;
        }
        if (Main.Get().InputAdapter.actions.Jump.WasReleased)
        {
            PressedFire = false;
            // Releasing fire primes the timer to full, so the next press shoots immediately.
            RepeaterFireActualTime = RepeaterFireTime;
		}

    }
}
