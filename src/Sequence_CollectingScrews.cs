/*
 * Runs a level's exit once, when ExitTrigger reports state 1. The player is hidden and the level
 * ended, and a separate outro animator placed at the player's position falls faster and faster
 * while the camera follows it. Update launches the sequence, guarded by OutroLaunched, and moves
 * the falling animator every frame once SequenceOutro sets FallingPlayer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sequence_CollectingScrews : MonoBehaviour
{
    public TriggerOutput ExitTrigger;
    public Animator PlayerOutroAnimator;
    public GameObject NewRegionCamera;

    private bool OutroLaunched;

    public float FallingSpeed = 120;

    private bool FallingPlayer;


    // Start is called before the first frame update
    void Start()
    {
        PlayerOutroAnimator.gameObject.SetActive(false);
        OutroLaunched = false;
        FallingPlayer = false;
    }


    // Update is called once per frame
    void Update()
    {
        if (ExitTrigger.TriggerState == 1 && OutroLaunched == false)
        {
            OutroLaunched = true;
            StartCoroutine(SequenceOutro());
        }

        if (FallingPlayer)
        {
            PlayerOutroAnimator.transform.position -= Vector3.up * FallingSpeed * Time.deltaTime;
            // Speed grows by 5 per second, so from the default 120 it reaches 130 after 2 s.
            FallingSpeed += Time.deltaTime * 5f;
        }
    }


    public IEnumerator SequenceOutro()
    {
        Player.Get().ShowPlayer(false, true);
        Player.Get().Cutscene = true;
        Player.Get().EndLevel(false);

        PlayerOutroAnimator.gameObject.SetActive(true);
        PlayerOutroAnimator.transform.position = Player.Get().PlayerAnimator.transform.position;
        PlayerOutroAnimator.SetTrigger("FreeFall");
        FallingPlayer = true;
        Main.Get().MainCamera.SetObjectToFollow(PlayerOutroAnimator.gameObject, 2f);
        NewRegionCamera.SetActive(true);

        yield return new WaitForSeconds(2f);
    }
}
