/*
 * Runs a side-scrolling rocket section. On start it deactivates and unparents the player, makes
 * the camera follow the scrolling rigidbody, spawns the rocket as that rigidbody's child with an
 * entry move, and sets the player form to Rocket. Each frame outside a cutscene it pushes the
 * scroll anchor right and lets the rocket update its own position.
 */
using InControl;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Sequence_Rocket : MonoBehaviour {

    public Rigidbody2D ScrollingPosition;

    private Vector3 ScrollingSpeedVector;

    public float ScrollingSpeed;

    public PlayerRocket RocketPrefab;

    public PlayerRocket RocketInstance;

    public GameObject ShipStartPosition;

    // Use this for initialization
    void Start()
    {
        //Deactivate player
        Player.Get().gameObject.SetActive(false);

        Player.Get().transform.parent = null;

        //Camera Setting
        Main.Get().MainCamera.SetObjectToFollow(ScrollingPosition.gameObject, 0.5f);

        ScrollingSpeedVector = new Vector3();

        //Instantiate ship
        RocketInstance = Instantiate(RocketPrefab, ScrollingPosition.transform);
        RocketInstance.Init(ScrollingPosition, ShipStartPosition.transform.position, this);
        RocketInstance.MoveToPosition(Vector3.left * 450, Vector3.zero, 1.0f, MoveToPositionInTimeLerp.Eases.Out);

        PlayerStates.Instance.ActualForm = PlayerStates.Type.Rocket;

    }

    // Update is called once per frame
    void Update()
    {
        if (Player.Get().Cutscene)
        {
            return;
        }

        // Speed is in units per second: at ScrollingSpeed 100 and 60 fps the anchor moves about
        // 1.67 units per frame.
        ScrollingPosition.transform.position += new Vector3(Time.deltaTime * ScrollingSpeed, 0, 0);

        RocketInstance.SetPosition();
    }

}
