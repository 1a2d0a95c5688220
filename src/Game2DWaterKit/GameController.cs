/*
 * Lets the mouse drag tagged rigidbodies and the movement axes pan the main camera, all polled
 * once per frame in Update. A left click raycasts from the cursor's world point, and a hit body
 * tagged Pickable is made kinematic and follows the cursor until the button is released. On
 * release it is handed back to physics.
 */
using UnityEngine;

namespace Game2DWaterKit
{
    /// <summary>
    /// Game controller used in the demo scenes.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        public float MoveSpeed;
        Rigidbody2D pickedGameObject;
        /// <summary>
        /// Mask of every layer except layer 4, so the pick raycast ignores that layer.
        /// </summary>
        LayerMask raycastMask = ~(1 << 4);

        void Update()
        {
            Camera mainCamera = Camera.main;

            Vector2 worldPoint = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit2D hit2D = Physics2D.Raycast(worldPoint, mainCamera.transform.forward, float.MaxValue, raycastMask);
                if (hit2D.rigidbody != null && hit2D.rigidbody.CompareTag("Pickable"))
                {
                    pickedGameObject = hit2D.rigidbody;
                    pickedGameObject.isKinematic = true;
                }
            }

            if (pickedGameObject && Input.GetMouseButtonUp(0))
            {
                pickedGameObject.isKinematic = false;
                pickedGameObject = null;
            }

            if (pickedGameObject)
            {
                pickedGameObject.MovePosition(worldPoint);
            }

            if (MoveSpeed > 0)
            {
                Vector3 newpos = mainCamera.transform.position;
                // Multiplying by deltaTime makes MoveSpeed world units per second at full axis
                // input; zero or negative turns panning off.
                float dist = Time.deltaTime * MoveSpeed;

                newpos.x += Input.GetAxis("Horizontal") * dist;
                newpos.y += Input.GetAxis("Vertical") * dist;

                mainCamera.transform.position = newpos;
            }
        }
    }
}
