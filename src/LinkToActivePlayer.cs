/*
 * Each frame it moves this object to whatever currently stands for the player: the robot, the
 * energy form object, or the main camera's position flattened to z=0.
 */
using UnityEngine;

public class LinkToActivePlayer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 sub = Camera.main.transform.position;
        // z is zeroed so the camera fallback stays on the gameplay plane.
        sub.z = 0;
        if (PlayerStates.Instance == null)
        {
            // Without PlayerStates, the object follows the camera.
            transform.position = sub;
        }
        else
        {
            if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot)
            {
                transform.position = Player.Get().transform.position;
            }
            else if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Energy)
            {
                PlayerEnergyForm playerEnergyForm = PlayerStates.Instance.GetEnergyObject();
                if (playerEnergyForm != null)
                {
                    transform.position = playerEnergyForm.transform.position;
                }
                else
                {
                    transform.position = sub;
                }
            }
            else if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Rocket)
            {
                // In rocket form the object tracks the camera, not a player body. Any form not
                // listed leaves the position unchanged.
                transform.position = sub;
            }
        }
    }
}
