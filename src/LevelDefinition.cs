/*
 * Sets up a level and restarts it. The level object hides itself in Awake. Init shows it again,
 * takes the first StartingPoint and EndLevel among its children, and prepares the end door, the
 * bubble particle triggers, the screw count, the timer, the player and the camera. It then places
 * the player and starts StartLevelAnim. That coroutine plays music, fades in and can play the
 * teleport-in animation before giving control back. RestartLevel fades out, resets the player,
 * timer and screws a second later, and fades back in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelDefinition : MonoBehaviour
{
    StartingPoint _StartingPoint;
    public EndLevel EndLevel;

    public bool ShowIntroTeleportAnimation = true;

    [SerializeField]
    public Collider2D CameraBoundingBox;

    public StorageRobot[] RobotStorages;

    public CameraShaderPreset FrontCameraPreset;
    public CameraShaderPreset MiddleCameraPreset;
    public CameraShaderPreset BackgroundCameraPreset;

    public CameraMovement MainCameraInstance;

    public int MusicId;
    public string StageLocalizedName;

    public float TimeToFinish = 20;
    public float CameraShift = 0;
    public Material Outline2d;

    void SetPlayerPosition()
    {
        // The player spawns 8 units above the starting point. The x scale of both the player and
        // the teleport effect mirrors them to face the starting side.
        Player.Get().transform.position = _StartingPoint.transform.position + (Vector3.up * 8);
        
        if (_StartingPoint.StartingLeft)
        {
            Helper.SetGlobalScale(Player.Get().transform, new Vector3(-1, 1, 1));
            _StartingPoint.TeleportingPlayer.transform.localScale = new Vector3(-1, 1, 1);

        }
        else
        {
            Helper.SetGlobalScale(Player.Get().transform, new Vector3(1, 1, 1));
            _StartingPoint.TeleportingPlayer.transform.localScale = new Vector3(1, 1, 1);
        }
    }


    public void Awake()
    {
        // The level stays inactive until Init is called.
        gameObject.SetActive(false);
    }

    public void SetParticleTriggers(ParticleSystem par)
    {
        ParticleSystem.TriggerModule trigger = par.trigger;
        trigger.enabled = true;
        // Each water-tagged object's Collider becomes trigger slot i on the particle system.
        GameObject[] waterZones = GameObject.FindGameObjectsWithTag("Water"); ;

        for (int i = 0; i < waterZones.Length; i++)
        {
            trigger.SetCollider(i, waterZones[i].GetComponent<Collider>());
        }
    }

    public void InitBubbleParticles()
    {
        Player.Get().SetBubbleParticleEmission(0);
        SetParticleTriggers(Player.Get().BubbleParticleInstance);
        SetParticleTriggers(Player.Get().BubbleParticleSmallInstance);
    }

    public void Init()
    {
        Helper.Log("Initializing Level: " + gameObject.name + " - ID: " + Main.Get().ActualLevelId);
        gameObject.SetActive(true);
        // Init needs at least one StartingPoint and one EndLevel among the children.
        _StartingPoint = GetComponentsInChildren<StartingPoint>()[0];
        EndLevel = GetComponentsInChildren<EndLevel>()[0];

        RobotStorages = GetComponentsInChildren<StorageRobot>();

        EndLevel.InitEndDoor();
        InitBubbleParticles();

        // Inactive screws are counted too, so collected screws are still included.
        CollectibleScrew[] screwsInLevel = GetComponentsInChildren<CollectibleScrew>(true);

        Main.Get().IngameBarInstance.InitScrews(screwsInLevel.Length);
        Main.Get().IngameBarInstance.InitTime(TimeToFinish);

        Player.Get().InitLevel(this);
        MainCameraInstance = Main.Get().MainCamera;
        // The camera is placed exactly during setup. StartLevelAnim turns that off at the end.
        MainCameraInstance.UseCameraBoundingBox = true;
        MainCameraInstance.CameraRegionLerpSpeed = 1f;
        MainCameraInstance.ExactPosition = true;

        MainCameraInstance.InitCamera(FrontCameraPreset, MiddleCameraPreset, BackgroundCameraPreset, CameraShift);

        // The player is placed before the camera starts following, so the camera begins at the
        // spawn point.
        SetPlayerPosition();

        MainCameraInstance.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);

        Player.Get().ShowPlayer(false);

        if (Outline2d != null)
        {
            MainCameraInstance.SetCustomCameraShader(Outline2d);
        }


        StartCoroutine(StartLevelAnim());
    }

    public IEnumerator StartLevelAnim(bool forceAnim = false, bool continuingCutscene = false)
    {
        MusicJukebox.Get().PlayMusic(MusicId, 0);

        Player.Get().Cutscene = true;
        Player.Get().ShowPlayer(false);
        SetPlayerPosition();
        // Waiting one frame lets the setup settle before the fade-in starts.
        yield return null;
        Main.Get().FadeScreenInstance.Show(false, Player.Get().transform);
        PlayerStates.Instance.ActualForm = PlayerStates.Type.Robot;
        // The teleport plays outside the main menu when enabled, or when forced. If it is skipped,
        // this coroutine leaves Cutscene on and the player hidden.
        if ((!Main.Get().IsInMainMenu && ShowIntroTeleportAnimation) || forceAnim)
        {
            // Realtime waits run no matter what Time.timeScale is.
            yield return new WaitForSecondsRealtime(0.2f);
            _StartingPoint.TeleportingPlayer.SetTrigger("In");
            yield return new WaitForSecondsRealtime(1);

            _StartingPoint.TeleportingPlayer.SetTrigger("Invisible");
            Player.Get().ShowPlayer(true);
            Player.Get().PlayAnimTriggers(Player.AnimStates.Idle, true);
            // continuingCutscene keeps player control locked after the teleport.
            if (!continuingCutscene)
            {
                Player.Get().Cutscene = false;
            }
            else
            {
                Player.Get().Cutscene = true;
            }
        }

        MainCameraInstance.ExactPosition = false;
    }

    public void RestartLevel(Transform fadePosition)
    {
        // Control is locked before the fade-out starts.
        Player.Get().Cutscene = true;
        StartCoroutine(RestartLevelAnim(fadePosition));
    }

    public IEnumerator RestartLevelAnim(Transform fadePosition)
    {
        Main.Get().FadeScreenInstance.Show(true, fadePosition);


        Player.Get().gameObject.SetActive(false);
        // This wait uses scaled time, unlike the realtime waits in StartLevelAnim.
        yield return new WaitForSeconds(1);
        Player.Get().gameObject.SetActive(true);

        SetPlayerPosition();
        Player.Get().InitLevel(this);
        Player.Get().Cutscene = false;
        Main.Get().PauseGame(false);

        Main.Get().FadeScreenInstance.Show(false, Player.Get().transform);
        Main.Get().IngameBarInstance.InitTime(TimeToFinish);


        // Every screw, including inactive ones, is counted again and restored.
        CollectibleScrew[] screwsInLevel = GetComponentsInChildren<CollectibleScrew>(true);
        Main.Get().IngameBarInstance.InitScrews(screwsInLevel.Length);
        for (int i = 0; i < screwsInLevel.Length; i++)
        {
            screwsInLevel[i].RestoreItem();
        }

        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);

        Player.Get().ShowPlayer(true);

    }
}
