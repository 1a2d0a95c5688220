/*
 * Drives the player's energy form. Each frame, Update reads the stick or the direction keys into
 * joypad, eases the body along a scripted path during cutscenes, and runs the death protection
 * blink. FixedUpdate turns joypad into a smoothed, speed-capped velocity. Kills and the quick
 * restart are handed to the shared Player object, which also holds the cutscene flag and the
 * protection timer that this script advances.
 */
using UnityEngine;
using InControl;

public class PlayerEnergyForm : MonoBehaviour
{
    public Animator PlayerAnimator;
    public SpriteRenderer PlayerSprite;
    public Rigidbody2D PlayerRB;
    public Vector2 joypad;
    public bool OnWay;
    public float MovementSpeed;
    public GameObject HitPrefab;
    public GameObject DeathPrefab;
    public AudioSource[] HitSounds;
    /// <summary>
    /// Target and start of the scripted move; set by MoveToPosition and used only while OnWay and a
    /// cutscene are both on.
    /// </summary>
    Vector2 PositionTo;
    private Vector2 PositionFrom;
    public float TimeToGetPosition;
    float ActualTime;

    void Start()
    {
        ShowPlayer(true);
    }

    public void ShowPlayer(bool show)
    {
        PlayerAnimator.SetTrigger("FromStorage");
        PlayerRB.velocity = Vector2.zero;
    }

    /// <summary>
    /// Starts a timed move. Update only advances it while the Player cutscene flag is set, so
    /// calling this outside a cutscene leaves the move waiting.
    /// </summary>
    public void MoveToPosition(Vector3 pos, float time)
    {
        PlayerRB.velocity = Vector2.zero;
        PositionTo = pos;
        PositionFrom = PlayerRB.position;
        ActualTime = 0f;
        OnWay = true;
        TimeToGetPosition = time;
    }

    public void KillEnergyForm(PlayerStates.Kill killedBy, Vector3 pos)
    {
        // No effects and no kill while a cutscene runs or death protection is active.
        if (Player.Get().Cutscene || Player.Get().ProtectedFromDeath) return;

        MusicJukebox.Get().PlaySound(HitSounds, PlayerAnimator.transform.position);

        GameObject objHit = Instantiate(HitPrefab, transform);
        objHit.transform.position = PlayerAnimator.transform.position;


        GameObject impact = Instantiate(Player.Get().ImpactPrefab);
        impact.transform.position = transform.position;
        Destroy(impact, 1.0f);
        Player.Get().KillPlayer(killedBy, transform.position, this);
    }

    /// <summary>
    /// Advances the shared protection timer and blinks the sprite. The sine of time times 50 is
    /// negative half the time, so the sprite toggles about every 0.063 s, a full cycle of 2π/50 ≈
    /// 0.126 s. When the timer reaches ProtectedTime, protection is cleared and the next call shows
    /// the sprite again.
    /// </summary>
    private void DeathProtection()
    {
        if (Player.Get().ProtectedFromDeath)
        {
            Player.Get().ActualProtectedTime += Time.deltaTime;

            if (Mathf.Sin(Player.Get().ActualProtectedTime * 50f) < 0f)
            {
                PlayerSprite.enabled = false;
            }
            else
            {
                PlayerSprite.enabled = true;
            }
            if (Player.Get().ActualProtectedTime >= Player.Get().ProtectedTime)
            {
                Player.Get().ProtectedFromDeath = false;




                return;
            }
        
        }

        else
        {
            PlayerSprite.enabled = true;
        }
    }

    void Update()
    {
        SetControlValues();

        // Example: with TimeToGetPosition 2, after 1 s the fraction is 0.5 and the body sits
        // halfway. Once the time passes 2, the body is snapped exactly onto PositionTo.
        if (Player.Get().Cutscene && OnWay)
        {
            ActualTime += Time.deltaTime;
            PlayerRB.MovePosition(Vector2.Lerp(PositionFrom, PositionTo, ActualTime / TimeToGetPosition));

            if (ActualTime > TimeToGetPosition)
            {
                OnWay = false;
                PlayerRB.position = PositionTo;
            }

        }
        DeathProtection();
    }

    private void FixedUpdate()
    {
        // Cutscenes hold the body still here; scripted moves go through MovePosition in Update
        // instead.
        if (Player.Get().Cutscene)
        {
            PlayerRB.velocity = Vector2.zero;
            return;
        }
        SetPosition();
    }

    void SetPosition()
    {
        Vector3 velocity = PlayerRB.velocity;
        velocity.z = 0f;
        PlayerRB.velocity = velocity;
        // Eases toward the input velocity by 15 times the physics step each tick, so with a 0.02 s
        // step the gap shrinks by 30% per tick.
        PlayerRB.velocity = Vector2.Lerp(PlayerRB.velocity, joypad * MovementSpeed, 15f * Time.deltaTime);

        // Caps speed: a diagonal key press gives joypad (1,1) with length about 1.41, which this
        // scales back to MovementSpeed.
        if (PlayerRB.velocity.magnitude > MovementSpeed)
        {
            PlayerRB.velocity = PlayerRB.velocity.normalized * MovementSpeed;
        }
    }


    void SetControlValues()
    {
        // Input is read only while the energy form is active and the game is neither paused nor in
        // a cutscene; otherwise joypad keeps its last value.
        if (Main.Get().Pause || Player.Get().Cutscene || PlayerStates.Instance.ActualForm != PlayerStates.Type.Energy) return;

        // Quick restart needs no dialog, settings or key menu open, and a level id above 0.
        if (Main.Get().InputAdapter.actions.RestartLevel.WasPressed && !Main.Get().Pause && !Main.Get().ConfirmationDialogInstance.isActiveAndEnabled && !Main.Get().SettingsInstance.isActiveAndEnabled && !Main.Get().RedefineKeysInstance.isActiveAndEnabled && Main.Get().ActualLevelId > 0)
        {

            Player.Get().KillPlayer(PlayerStates.Kill.QuickRestart, PlayerAnimator.transform.position, this);

        }

        var inputDevice = InputManager.ActiveDevice;

        joypad.x = inputDevice.LeftStickX.Value;
        joypad.y = inputDevice.LeftStickY.Value;
        // Direction keys are a fallback used only when the stick reads exactly zero. A later check
        // wins, so Right beats Left and Down beats Up.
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

    }
}
