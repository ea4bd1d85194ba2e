/*
 * During a round, turns the target object around the camera's axes while the right mouse button is
 * dragged, then lets it coast with per-frame damping after release. Pressing R resets the rotation
 * and stops any spin.
 */
using UnityEngine;

public class ObjectRotation : MonoBehaviour
{
    public Transform targetObject;
    public Camera cam;
    public float rotationSpeed = 5f;
    public float spinDamping = 0.98f;

    private Vector3 lastMousePosition;
    /// <summary>
    /// The last drag delta in screen pixels, reused as the coasting speed.
    /// </summary>
    private Vector3 spinVelocity;

    void Update()
    {
        if (!Singleton<GameManager>.Instance.IsPlaying) return;

        if (Input.GetKeyDown(KeyCode.R))
        {
            // The reset also returns early, so no drag or coast is applied on that frame.
            lastMousePosition = Input.mousePosition;
            spinVelocity = Vector3.zero;
            targetObject.rotation = Quaternion.identity;
            return;
        }
        if (Input.GetMouseButtonDown(1))
        {
            // Taking the position again on press stops the first drag frame from jumping by the
            // mouse movement since the last drag.
            lastMousePosition = Input.mousePosition;
            spinVelocity = Vector3.zero;
        }

        if (Input.GetMouseButton(1))
        {
            Vector3 deltaMouse = Input.mousePosition - lastMousePosition;
            lastMousePosition = Input.mousePosition;

            RotateObject(deltaMouse);

            // Stores the drag for coasting after release; RotateObject scales it by rotationSpeed
            // and deltaTime.
            spinVelocity = deltaMouse;
        }
        else if (spinVelocity.magnitude > 0.01f)
        {
            RotateObject(spinVelocity);
            // Damping is per frame, not per second. At 0.98, about 30% of the speed is left after
            // 60 frames, and coasting stops once the magnitude drops below 0.01.
            spinVelocity *= spinDamping;
        }
    }

    void RotateObject(Vector3 deltaMouse)
    {
        Vector3 camRight = cam.transform.right;
        Vector3 camUp = cam.transform.up;
        // A horizontal move of 10 pixels at speed 5 and 1/60 s turns the object about -0.83
        // degrees around the camera's up axis in world space.
        targetObject.Rotate(camUp, -deltaMouse.x * rotationSpeed * Time.deltaTime, Space.World);
        targetObject.Rotate(camRight, deltaMouse.y * rotationSpeed * Time.deltaTime, Space.World);
    }
}
