/*
 * Tracks which form the player is in and switches between them. ShowForm spawns the energy form or
 * moves the robot back, retargets the camera and toggles collisions between the player layer and
 * layer 25. ShowDoorsState sets the storage doors, the camera effect and the reverb zone to match
 * the form. The static Instance holds one object that survives scene loads.
 */
using UnityEngine;

public class PlayerStates : MonoBehaviour
{
    #region enums
    public enum Type
    {
        Robot,
        Energy,
        Rocket
    }

    public enum Kill
    {
        Projectile,
        Contact,
        Poison,
        InstantDeath,
        QuickRestart,
        FallDown
    }
    #endregion

    #region variables
    public Type ActualForm;

    public AudioReverbZone ReverbZone;
    #endregion

    #region references
    PlayerEnergyForm PlayerEnergyInstance;
    #endregion

    #region properties
    public static PlayerStates Instance { get; set; }
    #endregion

    #region Mono
    void Awake()
    {
        // Only the first instance registers and is kept across scenes; later ones skip Init while
        // Instance is set.
        if (Instance == null)
        {
            Init();
        }
    }
    #endregion

    /// <summary>
    /// returns the Energy Form instance
    /// </summary>
    public PlayerEnergyForm GetEnergyObject()
    {
        return PlayerEnergyInstance;
    }
    public void Init()
    {
        DontDestroyOnLoad(this.gameObject);
        Instance = this;
        // Every Init resets the form to Robot.
        ActualForm = PlayerStates.Type.Robot;
    }

    /// <summary>
    /// For Rocket this only sets ActualForm; the spawn, camera and collision changes cover Energy
    /// and Robot.
    /// </summary>
    public void ShowForm(Type type, Vector3 pos)
    {
        ActualForm = type;
        if (type == Type.Energy)
        {
            // A new energy object is loaded from Resources on each switch to Energy; the stored
            // reference is the latest one.
            PlayerEnergyInstance = Instantiate(Resources.Load("Prefabs/Controllable/MainCharacterEnergy", typeof(PlayerEnergyForm))) as PlayerEnergyForm;
            PlayerEnergyInstance.transform.SetParent(Player.Get().LevelDefinitionScript.transform);
            PlayerEnergyInstance.gameObject.SetActive(true);
            PlayerEnergyInstance.transform.position = pos;
            Camera.main.GetComponent<CameraMovement>().SetObjectToFollow(PlayerEnergyInstance.gameObject,0.5f);

            Physics2D.IgnoreLayerCollision((int)PhysicsLayer.PLAYER, 25, true);
        }
        if (type == Type.Robot)
        {
            // The robot reappears 8 units above the given position.
            Player.Get().transform.position = pos+Vector3.up *8;
            Camera.main.GetComponent<CameraMovement>().SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);

            Physics2D.IgnoreLayerCollision((int)PhysicsLayer.PLAYER, 25, false);
        }
    }

    public void ShowEffects(bool show)
    {
        
        if (show)
        {
            Camera.main.GetComponent<Animator>().SetTrigger("ShowEnergy");
            ReverbZone.gameObject.SetActive(true);
        }
        else
        {
            Camera.main.GetComponent<Animator>().SetTrigger("HideEnergy");
            ReverbZone.gameObject.SetActive(false);
        }
    }

    public void ShowDoorsState(StorageRobot actualStorage)
    {
        // In robot form only the storage in use is fully open and all others are closed. In energy
        // form every storage shows the light effect. Rocket form changes nothing.
        if (ActualForm == Type.Robot)
        {
            ShowEffects(false);

            for (int i = 0; i < Player.Get().LevelDefinitionScript.RobotStorages.Length; i++)
            {
                if (actualStorage!=Player.Get().LevelDefinitionScript.RobotStorages[i])
                {
                    Player.Get().LevelDefinitionScript.RobotStorages[i].SetDoorState(StorageRobot.DoorStatus.Closed);
                }
                else
                {
                    Player.Get().LevelDefinitionScript.RobotStorages[i].SetDoorState(StorageRobot.DoorStatus.FullOpen);
                }
            }

        }
        else if(ActualForm == Type.Energy)
        {
            ShowEffects(true);

            for (int i = 0; i < Player.Get().LevelDefinitionScript.RobotStorages.Length; i++)
            {
                Player.Get().LevelDefinitionScript.RobotStorages[i].SetDoorState(StorageRobot.DoorStatus.LightEffect);
            }
        }
    }
}
