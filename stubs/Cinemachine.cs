// Stand-in for Cinemachine 3 (Unity.Cinemachine): a camera follows its tracking target, and its
// extensions run through the pipeline stages in Engine's Cinemachine step. Not Cinemachine itself.
using UnityEngine;

namespace Unity.Cinemachine
{
    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    public struct CameraState
    {
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
    }

    public struct CameraTarget
    {
        public Transform TrackingTarget;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public abstract Transform Follow { get; set; }
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public CameraTarget Target;
        public override Transform Follow { get => Target.TrackingTarget; set => Target.TrackingTarget = value; }
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);

        internal void RunStage(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime) =>
            PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
    }
}
