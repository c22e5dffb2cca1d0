using Unity.Cinemachine;

using UnityEngine;

/// <summary>
/// Mouse-look applied at the Aim stage, with pitch clamped and yaw unbounded.
/// </summary>
public class CinemachinePOVExtension : CinemachineExtension
{
    [SerializeField]
    private float clampAngle = 80;
    [SerializeField]
    private float sensitivity = 10;
    private Vector3 startingRotation;

    protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
    {
       // While paused, the camera orientation is left as the pipeline set it.
       if (Time.timeScale == 0f) return;
    
        if (vcam.Follow)
        {
            if (stage == CinemachineCore.Stage.Aim)
            {

                // Zero marks "not read yet". A transform whose rotation is exactly zero is re-read
                // each call until the mouse moves it.
                if(startingRotation == Vector3.zero)
                {
                    // Read as (yaw, pitch), pitch from -180 to 180 so an upward tilt survives the
                    // clamp.
                    Vector3 euler = transform.localRotation.eulerAngles;
                    startingRotation = new Vector3(euler.y, Mathf.DeltaAngle(0f, euler.x), 0f);
                }

                
                Vector2 deltaInput = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
                // x stores yaw and y stores pitch, which is why the last line swaps them into Euler
                // order.
                startingRotation.x += deltaInput.x * Time.deltaTime * sensitivity;
                startingRotation.y += -deltaInput.y * Time.deltaTime * sensitivity;
                startingRotation.y = Mathf.Clamp(startingRotation.y, -clampAngle, clampAngle);

                state.RawOrientation = Quaternion.Euler(startingRotation.y, startingRotation.x, 0);
            }
        }
    }
}
